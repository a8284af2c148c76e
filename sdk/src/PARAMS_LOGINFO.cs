/*
 * One event log entry, packed with no padding: type and id bytes, a uint camera field at offset 2,
 * a SPOT, and a label in an inline 32-character buffer.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAMS_LOGINFO
    {
        /// UINT->unsigned int
        public byte _eventType;
        public byte _eventId;

        /// UINT->unsigned int
        public uint _recordCameras;

        /// PARAM_SPOT->PARAM_SPOT
        public SPOT _spot;

        /// char[32]
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string _label;
    }
}
