using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Native list of recorded dates: _count TIME64 values (8 bytes each) at _dates.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAM_DATELIST
    {
        public uint _count;
        public IntPtr _dates;       // TIME64[_count]

        public static PARAM_DATELIST from(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? new PARAM_DATELIST() : Marshal.PtrToStructure<PARAM_DATELIST>(ptr);
        }

        public static explicit operator List<Time>(PARAM_DATELIST p)
        {
            var list = new List<Time>();
            for (int i = 0; p._dates != IntPtr.Zero && i < (int)p._count; i++)
            {
                list.Add(new Time((ulong)Marshal.ReadInt64(p._dates, i * sizeof(ulong))));
            }
            return list;
        }
    }
}
