/*
 * A segment count and a raw pointer to int hour values, packed with no padding.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential,Pack = 1)]
    public struct RecordedTimeHours
    {

        /// UINT->unsigned int
        public uint _segCount;

        /// int*
        public System.IntPtr _hour;

    }
}
