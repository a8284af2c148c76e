/*
 * Wraps a COLOR value in a reference type and converts it to and from NativeColor, uint, and byte
 * or int arrays in RGB or ARGB order. Every constructor and setter writes into the single _value
 * field, and every getter, conversion, equality check and hash reads from it. Arrays with three
 * elements are read as R, G, B with alpha set to 255. Arrays with four elements are read as A, R,
 * G, B. Channel setters and int-array input reject values outside 0 to 255, and byte input cannot
 * leave that range.
 */
using System;

namespace sdk
{
    public class Color : IEquatable<Color>, ICloneable
    {
        public COLOR _value;

        public Color()
        {
            _value = COLOR.create();
        }
        public Color(Color color)
        {
            // A null source falls back to a new COLOR.create() value. Otherwise the implicit
            // Color-to-COLOR operator below unwraps the source's _value.
            _value = color ?? (Color)COLOR.create();
        }
        public Color(COLOR param)
        {
            _value = param;
        }
        public Color(NativeColor nc)
        {
            // A null NativeColor leaves _value at its default and does not call COLOR.create().
            if (nc != null)
                _value = new COLOR(nc.Value);
        }
        public Color(byte r, byte g, byte b)
        {
            // The three-channel form is always fully opaque, with alpha fixed at 255.
            _value = new COLOR(255, r, g, b);
        }
        public Color(byte a, byte r, byte g, byte b)
        {
            _value = new COLOR(a, r, g, b);
        }

        public Color(byte[] array)
        {
            // Null input returns early and leaves _value at its default.
            if (array == null)
                return;

            // Length picks the layout: [10, 20, 30] gives A=255, R=10, G=20, B=30, while [128, 10,
            // 20, 30] puts alpha first.
            if (array.Length == 3)
            {
                _value.A = 255;
                _value.R = array[0];
                _value.G = array[1];
                _value.B = array[2];
            }
            else if (array.Length == 4)
            {
                _value.A = array[0];
                _value.R = array[1];
                _value.G = array[2];
                _value.B = array[3];
            }
            else
            {
                // Any other length, including zero, throws.
                throw new ArgumentException(typeof(Color) + " : Invalid Type Argument");
            }
        }
        public Color(int[] array)
        {
            if (array == null)
                return;

            if (array.Length == 3)
            {
                // Every element is checked before any cast, because a (byte) cast would turn 256
                // into 0 instead of failing.
                foreach (int val in array)
                {
                    if (val < 0 || val > 255)
                    {
                        throw new ArgumentOutOfRangeException(typeof(Color) + " : Argument out of [0, 255] Value");
                    }
                }
                _value = new COLOR(255, (byte)array[0], (byte)array[1], (byte)array[2]);
                return;
            }
            else if (array.Length == 4)
            {
                foreach (int val in array)
                {
                    if (val < 0 || val > 255)
                    {
                        throw new ArgumentOutOfRangeException(typeof(Color) + " : Argument out of [0, 255] Value");
                    }
                }
                _value = new COLOR((byte)array[0], (byte)array[1], (byte)array[2], (byte)array[3]);
                return;
            }

            // Only lengths other than 3 or 4 reach this point.
            throw new ArgumentException(typeof(Color) + " : Invalid Type Argument");
        }

        public int A
        {
            set
            {
                // The range check stops the (byte) cast below from wrapping out-of-range ints. The
                // R, G and B setters follow the same rule.
                if (value < 0 || value > 255)
                {
                    throw new ArgumentOutOfRangeException(typeof(Color) + " : Argument out of [0, 255] Value");
                }
                _value.A = (byte) value;
            }
            get => _value.A;
        }
        public int R
        {
            set
            {
                if (value < 0 || value > 255)
                {
                    throw new ArgumentOutOfRangeException(typeof(Color) + " : Argument out of [0, 255] Value");
                }
                _value.R = (byte)value;
            }
            get => _value.R;
        }
        public int G
        {
            set
            {
                if (value < 0 || value > 255)
                {
                    throw new ArgumentOutOfRangeException(typeof(Color) + " : Argument out of [0, 255] Value");
                }
                _value.G = (byte)value;
            }
            get => _value.G;
        }
        public int B
        {
            set
            {
                if (value < 0 || value > 255)
                {
                    throw new ArgumentOutOfRangeException(typeof(Color) + " : Argument out of [0, 255] Value");
                }
                _value.B = (byte)value;
            }
            get => _value.B;
        }
        public static implicit operator uint(Color c)
        {
            if (c == null)
            {
                throw new ArgumentException("Color conversion operator got invalid argument");
            }

            // Null is rejected with ArgumentException. The uint's numeric layout comes from
            // COLOR's own conversion.
            return (uint)c._value;
        }
        public static implicit operator COLOR(Color c)
        {
            if (c == null)
            {
                throw new ArgumentException("Color conversion operator got invalid argument");
            }

            return c._value;
        }

        public static implicit operator Color(COLOR param)
        {
            return new Color(param);
        }

        public static implicit operator NativeColor(Color c)
        {
            // Null passes through as null in both NativeColor directions rather than throwing.
            if (c != null)
                return new NativeColor(c);

            return null;
        }
        public static implicit operator Color(NativeColor nc)
        {
            if (nc != null)
                return new Color(nc);

            return null;
        }
        public static implicit operator ARRAY_3<byte>(Color c)
        {
            // The three-element forms drop alpha, so any color whose A is not 255 loses that
            // channel.
            return new byte[3] { (byte)c.R, (byte)c.G, (byte)c.B };
        }
        public static implicit operator ARRAY_4<byte>(Color c)
        {
            return new byte[4] { (byte)c.A, (byte)c.R, (byte)c.G, (byte)c.B };
        }

        public static implicit operator ARRAY_3<int>(Color c)
        {
            return new int[3] { c.R, c.G, c.B };
        }
        public static implicit operator ARRAY_4<int>(Color c)
        {
            return new int[4] { c.A, c.R, c.G, c.B };
        }


        public static implicit operator Color(byte[] array)
        {
            return new Color(array);
        }
        public static implicit operator Color(int[] array)
        {
            return new Color(array);
        }

        public static implicit operator int[](Color c)
        {
            // Opaque colors yield [R, G, B] and all others [A, R, G, B], the two lengths the int[]
            // constructor accepts. Passing the result back rebuilds the same channels: an alpha of
            // 255 is dropped here and restored as 255 there.
            if (c.A == 255)
            {
                return (ARRAY_3<int>)c;
            }

            return (ARRAY_4<int>)c;
        }

        public bool Equals(Color other)
        {
            // Null never matches. Otherwise identity short-circuits before the wrapped COLOR
            // values are compared.
            return other != null && (ReferenceEquals(this, other) || _value.Equals(other._value));
        }

        public object Clone()
        {
            // Returns a shallow, field-by-field copy of this object.
            return base.MemberwiseClone();
        }

        public override int GetHashCode()
        {
            // The hash is the wrapped value's _value field cast to int.
            return (int)_value._value;
        }
        override public string ToString()
        {
            return $"{typeof(Color)}:({_value.ToString()})";
        }
        public static bool operator == (Color left, Color right)
        {
            // A non-null left defers to Equals, which handles a null right. A null left equals
            // only a null right.
            if (!(left is null))
                return left.Equals(right);

            return right is null;
        }

        public static bool operator != (Color left, Color right)
        {
            return !(left == right);
        }
    }
}
