namespace sdk
{
    /// <summary>
    /// A 32-bit value made of a high and a low 16-bit half.
    /// </summary>
    public static class DWORD
    {
        public static uint Create(ushort high, ushort low)
        {
            return ((uint)high << 16) | low;
        }

        public static ushort GetHighPart(uint value)
        {
            return (ushort)(value >> 16);
        }

        public static ushort GetLowPart(uint value)
        {
            return (ushort)(value & 0xFFFF);
        }
    }

    /// <summary>
    /// A 64-bit value read as a high and a low 32-bit half.
    /// </summary>
    public struct QWORD
    {
        private ulong _value;

        public QWORD(ulong value)
        {
            _value = value;
        }

        public uint HIGH_PART { get { return (uint)(_value >> 32); } }
        public uint LOW_PART { get { return (uint)(_value & 0xFFFFFFFF); } }

        public static explicit operator QWORD(ulong value) { return new QWORD(value); }
    }
}
