using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// An event query of any channel count (storage_queryEventEx): the scope, then at
    /// _queryEventTypes ten blocks of _channelLength bytes (0 or 1 per channel), one block per
    /// EVT_KEY in key order. The caller owns that memory.
    /// Native layout: uint64_t _begin; uint64_t _end (TIME64 values); int32_t _channelLength;
    /// uint8_t* _queryEventTypes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct EVENT_QUERY_CONDITION_EX
    {
        /// <summary>
        /// Event kinds, numbered from 0 in block order.
        /// </summary>
        public enum EVT_KEY
        {
            ALARM_IN = 0,
            MOTION_DETECT = 1,
            OBJECT_TRACKING = 2,
            VIDEO_LOSS = 3,
            VIDEO_BLIND = 4,
            INPUT_TEXT = 5,
            CAMERA = 6,
            SYSTEM = 7,
            VEHICLE = 8,
            NETWORK = 9,
        }

        public ulong _begin;
        public ulong _end;
        public int _channelLength;
        public IntPtr _queryEventTypes;

        public static EVENT_QUERY_CONDITION_EX create()
        {
            return new EVENT_QUERY_CONDITION_EX();
        }
    }
}
