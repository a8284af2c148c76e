using System.Runtime.InteropServices;
using sdk;

namespace solnevo
{
	/// <summary>
	/// Win32 MONITORINFOEXW: monitor and work rectangles, flags and the device name.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct MONITOR_INFO_EX
	{
		public const int CCHDEVICENAME = 32;

		public int cbSize;
		public RECT rcMonitor;
		public RECT rcWork;
		public uint dwFlags;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = CCHDEVICENAME)] public char[] szDevice;

		public static MONITOR_INFO_EX create()
		{
			return new MONITOR_INFO_EX() { cbSize = Marshal.SizeOf<MONITOR_INFO_EX>(), szDevice = new char[CCHDEVICENAME] };
		}
	}
}
