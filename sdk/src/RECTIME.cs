/*
 * Recording entry for one spot: a SPOT, an int resolution and exactly 32 inline REC_TYPES, unlike
 * the pointer-based RECTIME_EX.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RECTIME
    {
        /// PARAM_SPOT->PARAM_SPOT
        public SPOT _spot;

        /// int
        public int _resolution;

        /// REC_TYPES[32]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32, ArraySubType = UnmanagedType.Struct)]
        public REC_TYPES[] _recType;
    }
}
