using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Native 32-bit time of the foundation library: seconds since 1970-01-01 00:00:00 of the plain
    /// calendar (no time zone). All bits set is the invalid sentinel.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TIME
    {
        public uint _time;
    }
}
