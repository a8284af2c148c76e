/*
 * Two ints, a channel and its zone count, taking eight bytes with Pack = 1.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAM_PRIVACY_ZONE_COUNT_INFO
    {
        /// int
        public int _channel;

        /// int
        public int _zoneCount;
    }
}
