/*
 * Builds 32-bit hash values by folding integers, objects' hash codes or whole collections into a
 * running value with a multiply-rotate mix. Instance combine methods overwrite the struct's value
 * and return a copy, so h.combine(a).combine(b) leaves h holding only the step for a, while the
 * returned copy holds both. Collections fold in each element's GetHashCode in enumeration order,
 * so a different order gives a different result.
 */
using System;
using System.Collections.Generic;


namespace sdk {
    public struct Hash : IEquatable<Hash> {
        private int _value;

        private Hash(int value) {
            _value = value;
        }

        public bool Equals(Hash other) {
            return _value == other._value;
        }

        public static implicit operator int(Hash h) {
            return h._value;
        }

        public Hash combine<T>(T v) {
            _value = combine(_value, v);
            return this;
        }

        public Hash combine(int v) {
            _value = combine((uint)_value, (uint)v);
            return this;
        }

        public Hash combine_collection<T>(ICollection<T> c) {
            _value = combine(_value, c);
            return this;
        }

        public static Hash combine<T>(int seed, ICollection<T> c) {
            // A null or empty collection gives the same hash as combining the seed with 0; a null
            // element throws when GetHashCode is called on it.
            Hash h = combine(seed, 0);

            if (null != c) {
                var i = c.GetEnumerator();
                while (i.MoveNext()) {
                    var v = i.Current;
                    h.combine(v);
                }
            }

            return h;
        }

        public static Hash combine<T>(int seed, T v) {
            return combine(seed, v.GetHashCode());
        }

        public static Hash combine(int seed, int v) {
            return combine((uint)seed, (uint)v);
        }

        public static Hash combine(uint lhs, uint rhs) {
            var data = lhs;
            var hval = rhs;

            hval *= 0xcc9e2d51u; //c1 - 32bit constant
            hval = ROT.L32(hval, 15);
            hval *= 0x1b873593u; //c2 - 32bit constant

            var n = hval ^ data;
            return new Hash((int)(ROT.L32(n, 13) ^ n) * 5 - 0x19ab949c);
        }

        public static Hash combine(ulong lhs, ulong rhs) {
            var hval = rhs;
            var data = lhs;

            // 0xc6a4a7935bd1e995LLU is m value
            const ulong m = 0xc6a4a7935bd1e995ul;
            hval *= m;
            hval ^= hval >> (64 - 17);
            hval *= m;

            var hash = (ulong)(((data ^ hval) * m + 0xe6546b64L));

            // The 64-bit mix is cut to 32 bits by folding QWORD's HIGH_PART, then its LOW_PART,
            // into a zero seed.
            return combine((uint)0, ((QWORD)hash).HIGH_PART).combine(((QWORD)hash).LOW_PART);
        }
    }
}
