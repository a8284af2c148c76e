using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Recorded hours of one day in a segment: _hours[h] is set when hour h holds a recording
    /// (native: uint then 24 one-byte flags, 28 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TIMEHOUR
    {
        public uint _segmentId;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 24, ArraySubType = UnmanagedType.U1)]
        public bool[] _hours;

        public static TIMEHOUR create()
        {
            TIMEHOUR p;
            p._segmentId = uint.MaxValue;
            p._hours = new bool[24];
            return p;
        }
    }
}
