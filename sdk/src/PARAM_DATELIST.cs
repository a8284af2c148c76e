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
            // A null pointer gives _count 0 and _dates IntPtr.Zero, which the cast turns into an
            // empty list.
            return ptr == IntPtr.Zero ? new PARAM_DATELIST() : Marshal.PtrToStructure<PARAM_DATELIST>(ptr);
        }

        public static explicit operator List<Time>(PARAM_DATELIST p)
        {
            var list = new List<Time>();
            // An invalid _dates gives an empty list whatever _count says.
            if (PointerExtension.valid(p._dates))
                PointerExtension.from<TIME64, Time>(list, p._dates, (int)p._count, (TIME64 t) => t);
            return list;
        }
    }
}
