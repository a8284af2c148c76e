using System;
using System.Runtime.InteropServices;

namespace solnevo
{
	/// <summary>
	/// Low-level keyboard hook data (Win32 KBDLLHOOKSTRUCT).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct KBDLLHOOKSTRUCT
	{
		public uint vkCode;
		public uint scanCode;
		public uint flags;
		public uint time;
		public UIntPtr dwExtraInfo;
	}
}
