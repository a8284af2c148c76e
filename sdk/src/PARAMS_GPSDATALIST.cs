/*
 * A count followed by an array of PARAMS_GPSDATA entries, laid out with Pack = 1 so there is no
 * padding.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAMS_GPSDATALIST
    {
        /// UINT->unsigned int
        public uint _count;

        /// PARAMS_GPSDATA*
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)]
        public PARAMS_GPSDATA[] _gpsData;
    }
}
