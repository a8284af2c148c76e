using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// A picture of up to four planes: plane pointers and their line sizes in bytes.
    /// Native layout: void* _data[4]; uint32_t _linesize[4].
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMD_PICTURE
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public IntPtr[] _data;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public uint[] _linesize;

        /// <summary>
        /// Four empty planes; the arrays exist so they can be filled entry by entry.
        /// </summary>
        public static PARAMD_PICTURE create()
        {
            PARAMD_PICTURE p;
            p._data = new IntPtr[4];
            p._linesize = new uint[4];
            return p;
        }
    }
}
