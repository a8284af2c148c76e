/*
 * A count followed by an array of RECTIME entries, each of which carries 32 inline REC_TYPES
 * slots.
 */
using System.Runtime.InteropServices;

namespace sdk
{

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAMS_RECTIMELIST
    {
        /// UINT->unsigned int
        public uint _count;

        /// REC_TIME*
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)]
        public RECTIME[] _recTime; //REC_TIME* 
    }
}
