/*
 * A count followed by an array of RECTIME_EX entries, whose per-camera types are each reached
 * through a pointer.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAMS_RECTIME_EX_LIST
    {
        /// UINT->unsigned int
        public uint _count;

        /// REC_TIME_EX*
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)]
        public RECTIME_EX[] _recTime; //REC_TIME_EX* 
    }
}
