using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Record types of one camera in a RECTIME entry: one bit per record type.
    /// Native layout: uint32_t _types.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct REC_TYPES
    {
        public uint _types;
    }
}
