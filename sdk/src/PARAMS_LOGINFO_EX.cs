/*
 * Extended event log entry in which the cameras and the label are variable length, each marshaled
 * as a pointer beside an explicit length field, unlike the fixed fields of PARAMS_LOGINFO.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAMS_LOGINFO_EX
    {
        /// UINT->unsigned int
        public byte _eventType;
        /// <summary>
        /// With Pack = 1 these two bytes put the _recordCameras pointer at offset 2.
        /// </summary>
        public byte _eventId;

        /// int*
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4)]
        public int[] _recordCameras;

        /// int
        public int _recordCamerasLen;

        /// PARAM_SPOT->PARAM_SPOT
        public SPOT _spot;

        /// char*
        [MarshalAs(UnmanagedType.LPStr)]
        public string _label; // label;

        /// int
        public int _labelLen; //labelLen
    }
}
