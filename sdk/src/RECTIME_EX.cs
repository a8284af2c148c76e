/*
 * Variable-length form of RECTIME, in which the REC_TYPES are reached through a pointer instead of
 * 32 inline slots.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RECTIME_EX
    {
        /// PARAM_SPOT->PARAM_SPOT
        public SPOT _spot;

        /// int
        public int _resolution;

        /// REC_TYPES*
        public System.IntPtr _recType;      // REC_TYPES[_cameraCount]

        /// int
        public int _cameraCount;
    }
}
