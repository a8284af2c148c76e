/*
 * Reverses the byte order of 32-bit and 64-bit unsigned integers by masking each byte and shifting
 * it to its mirrored position.
 */
using System.Security.Cryptography;


namespace sdk {
    public class Endian {
        public static uint byteReverse(uint v) {
            // Example: 0x11223344 becomes 0x44332211.
            return (0x000000FFu & v) << 24 | (0x0000FF00u & v) << 8 | (0x00FF0000u & v) >> 8 | (0xFF000000u & v) >> 24;
        }

        public static ulong byteReverse(ulong v) {
            return (0x00000000000000FFul & v) << 56 | (0x000000000000FF00ul & v) << 40 | (0x0000000000FF0000ul & v) << 24 | (0x00000000FF000000ul & v) << 8 | (0xFF00000000000000ul & v) >> 56 | (0x00FF000000000000ul & v) >> 40 | (0x0000FF0000000000ul & v) >> 24 | (0x000000FF00000000u & v) >> 8;
        }
    }
}
