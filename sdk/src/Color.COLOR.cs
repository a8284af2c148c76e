using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// A colour packed in one 32-bit value as 0xAARRGGBB, the form the painter and the storage
    /// library take. Native layout: uint32_t _value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COLOR
    {
        /// <summary>
        /// The components of a colour.
        /// </summary>
        public struct COMPONENT
        {
            public enum TYPE
            {
                ALPHA = 0,
                RED = 1,
                GREEN = 2,
                BLUE = 3,
            }
        }

        public uint _value;

        public COLOR(uint value)
        {
            _value = value;
        }
        public COLOR(byte a, byte r, byte g, byte b)
        {
            _value = ((uint)a << 24) | ((uint)r << 16) | ((uint)g << 8) | b;
        }

        /// <summary>
        /// Opaque black.
        /// </summary>
        public static COLOR create()
        {
            return new COLOR(255, 0, 0, 0);
        }

        public byte A { get { return (byte)(_value >> 24); } set { _value = (_value & 0x00FFFFFFu) | ((uint)value << 24); } }
        public byte R { get { return (byte)(_value >> 16); } set { _value = (_value & 0xFF00FFFFu) | ((uint)value << 16); } }
        public byte G { get { return (byte)(_value >> 8); } set { _value = (_value & 0xFFFF00FFu) | ((uint)value << 8); } }
        public byte B { get { return (byte)_value; } set { _value = (_value & 0xFFFFFF00u) | value; } }

        public static explicit operator uint(COLOR c)
        {
            return c._value;
        }
    }
}
