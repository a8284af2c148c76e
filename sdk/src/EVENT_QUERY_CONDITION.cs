using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// An event query (storage_queryEvent): the scope, then per event kind one flag per channel
    /// (MAX_CHANNEL channels, one byte each: 0 or 1), in EVENT_QUERY_CONDITION_EX.EVT_KEY order.
    /// Native layout: uint64_t _begin; uint64_t _end (TIME64 values); then ten
    /// uint8_t[64] arrays _alarmIn, _motion, _objectTracker, _videoLoss, _videoBlind, _textIn,
    /// _cameras, _system, _vehicle, _network.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct EVENT_QUERY_CONDITION
    {
        public const int MAX_CHANNEL = 64;

        public ulong _begin;
        public ulong _end;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNEL, ArraySubType = UnmanagedType.U1)]
        public bool[] _alarmIn;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNEL, ArraySubType = UnmanagedType.U1)]
        public bool[] _motion;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNEL, ArraySubType = UnmanagedType.U1)]
        public bool[] _objectTracker;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNEL, ArraySubType = UnmanagedType.U1)]
        public bool[] _videoLoss;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNEL, ArraySubType = UnmanagedType.U1)]
        public bool[] _videoBlind;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNEL, ArraySubType = UnmanagedType.U1)]
        public bool[] _textIn;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNEL, ArraySubType = UnmanagedType.U1)]
        public bool[] _cameras;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNEL, ArraySubType = UnmanagedType.U1)]
        public bool[] _system;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNEL, ArraySubType = UnmanagedType.U1)]
        public bool[] _vehicle;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNEL, ArraySubType = UnmanagedType.U1)]
        public bool[] _network;

        /// <summary>
        /// Zero scope and every flag off; the arrays exist so they can be filled in place.
        /// </summary>
        public static EVENT_QUERY_CONDITION create()
        {
            EVENT_QUERY_CONDITION p = new EVENT_QUERY_CONDITION();
            p._alarmIn = new bool[MAX_CHANNEL];
            p._motion = new bool[MAX_CHANNEL];
            p._objectTracker = new bool[MAX_CHANNEL];
            p._videoLoss = new bool[MAX_CHANNEL];
            p._videoBlind = new bool[MAX_CHANNEL];
            p._textIn = new bool[MAX_CHANNEL];
            p._cameras = new bool[MAX_CHANNEL];
            p._system = new bool[MAX_CHANNEL];
            p._vehicle = new bool[MAX_CHANNEL];
            p._network = new bool[MAX_CHANNEL];
            return p;
        }
    }
}
