using System;
using System.Runtime.InteropServices;

namespace solnevo
{
	/// <summary>
	/// The kernel32 calls of GlobalKeyHooker (Windows only).
	/// </summary>
	public static class Kernel32
	{
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr LoadLibrary(string lpLibFileName);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool FreeLibrary(IntPtr hLibModule);
	}
}
