using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// One hour of recording info for a segment: 64 channel flags and, channel-major, 64 * 60
    /// minute record types. _dateHour is the hour as a TIME64 value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMS_TIMEMINUTEINFO
    {
        public uint _segmentId;
        public long _dateHour;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.U1)]
        public bool[] _channels;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64 * 60)]
        public int[] _minuteCamInfos;

        public PARAMS_TIMEMINUTEINFO(uint segmentId, int dateHour, bool[] channels, int[] minuteCamInfos)
        {
            _segmentId = segmentId;
            _dateHour = dateHour;
            _channels = channels;
            _minuteCamInfos = minuteCamInfos;
        }

        public static PARAMS_TIMEMINUTEINFO create()
        {
            PARAMS_TIMEMINUTEINFO p;
            p._segmentId = uint.MaxValue;
            p._dateHour = (long)TIME64.INVALID;
            p._channels = new bool[64];
            p._minuteCamInfos = new int[64 * 60];
            return p;
        }
    }
}
