using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// A text-in query (storage_queryTextIn): the scope and one flag per text-in channel
    /// (one byte each: 0 or 1).
    /// Native layout: uint64_t _begin; uint64_t _end (TIME64 values); uint8_t _channels[64].
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TEXTIN_QUERY_CONDITION
    {
        public const int MAX_CHANNEL = 64;

        public ulong _begin;
        public ulong _end;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNEL, ArraySubType = UnmanagedType.U1)]
        public bool[] _channels;

        public static TEXTIN_QUERY_CONDITION create()
        {
            TEXTIN_QUERY_CONDITION p = new TEXTIN_QUERY_CONDITION();
            p._channels = new bool[MAX_CHANNEL];
            return p;
        }
    }

    /// <summary>
    /// A text-in query with the recording cameras (storage_queryTextInEx): the scope, one flag per
    /// text-in channel and one per recording camera (one byte each: 0 or 1).
    /// Native layout: uint64_t _begin; uint64_t _end (TIME64 values); uint8_t _channels[64];
    /// uint8_t _recordCameras[64].
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TEXTIN_QUERY_CONDITION_EX
    {
        public const int MAX_CHANNEL = 64;

        public ulong _begin;
        public ulong _end;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNEL, ArraySubType = UnmanagedType.U1)]
        public bool[] _channels;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_CHANNEL, ArraySubType = UnmanagedType.U1)]
        public bool[] _recordCameras;

        public static TEXTIN_QUERY_CONDITION_EX create()
        {
            TEXTIN_QUERY_CONDITION_EX p = new TEXTIN_QUERY_CONDITION_EX();
            p._channels = new bool[MAX_CHANNEL];
            p._recordCameras = new bool[MAX_CHANNEL];
            return p;
        }
    }
}
