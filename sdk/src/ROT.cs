/*
 * Rotates 32-bit and 64-bit unsigned integers left or right by r bits.
 */
using System;


namespace sdk {
    public class ROT {
        public static UInt32 L32(UInt32 value, byte r) {
            // An r of 0 still works because C# masks shift counts, which turns 32 - 0 into 0.
            return value << r | value >> (32 - r);
        }

        public static UInt32 R32(UInt32 value, byte r) {
            return value >> r | value << (32 - r);
        }

        public static UInt64 L64(UInt64 value, byte r) {
            return (value << r) | (value >> (64 - r));
        }

        public static UInt64 R64(UInt64 value, byte r) {
            return (value >> r) | (value << (64 - r));
        }
    }
}
