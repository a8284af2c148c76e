using System.Runtime.InteropServices;

namespace solnevo
{
	/// <summary>
	/// Win32 DISPLAY_DEVICEW: the names of a display adapter or monitor and its state flags.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct DISPLAY_DEVICE
	{
		public int cb;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] public char[] DeviceName;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public char[] DeviceString;
		public uint StateFlags;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public char[] DeviceID;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public char[] DeviceKey;

		public static DISPLAY_DEVICE create()
		{
			return new DISPLAY_DEVICE()
			{
				cb = Marshal.SizeOf<DISPLAY_DEVICE>(),
				DeviceName = new char[32],
				DeviceString = new char[128],
				DeviceID = new char[128],
				DeviceKey = new char[128]
			};
		}
	}
}
