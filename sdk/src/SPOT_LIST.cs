using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Native list of spots: _count elements of SPOT laid out one after another at _spots.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SPOT_LIST
    {
        public uint _count;
        public IntPtr _spots;       // SPOT[_count]

        public static SPOT_LIST from(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? new SPOT_LIST() : Marshal.PtrToStructure<SPOT_LIST>(ptr);
        }

        public static explicit operator List<Spot>(SPOT_LIST p)
        {
            var list = new List<Spot>();
            if (PointerExtension.valid(p._spots))
                PointerExtension.from<SPOT, Spot>(list, p._spots, (int)p._count, (SPOT s) => (Spot)s);
            return list;
        }
    }
}
