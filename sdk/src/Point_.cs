/*
 * Represents a two-coordinate point over any value type in two layers: a packed struct holding the
 * raw pair, and a class wrapping one copy of that struct. The class compares, hashes and prints
 * through the wrapped struct, and converts implicitly to and from it. Its operators and offset
 * methods hand each Add, Subtract, Multiply and Divide to the object from the virtual
 * GetArithmetic, which the base class leaves null, so a subclass must supply it. Operators return
 * new points while the offset methods change the point in place.
 */
using System;
using System.Runtime.InteropServices;

namespace sdk {
    /// <summary>
    /// Sequential layout with one-byte packing keeps _x immediately followed by _y in memory, with
    /// no padding between them.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct POINT_<T> : IEquatable<POINT_<T>>
        where T : struct
    {
        public T _x;
        public T _y;

        public POINT_(T x, T y) {
            _x = x;
            _y = y;
        }

        /// <summary>
        /// Returns the default pair, where both coordinates are default(T), for example (0, 0) when
        /// T is int.
        /// </summary>
        public static POINT_<T> create() {
            return new POINT_<T>();
        }

        public static bool operator ==(POINT_<T> l, POINT_<T> r) {
            // Compares each coordinate with Equals, because T is only constrained to struct and
            // has no == operator available here.
            return l._x.Equals(r._x) && l._y.Equals(r._y);
        }
        public static bool operator !=(POINT_<T> l, POINT_<T> r) {
            return !(l == r);
        }

        /// <summary>
        /// 获取此Point的HashCode值。
        /// </summary>
        public override int GetHashCode() {
            // Folds _x and then _y into a seed of 0 and narrows the result to int; it uses the
            // same two fields that == compares, so equal pairs hash alike.
            return (int)Hash.combine<T>(0, _x).combine<T>(_y);
        }

        public bool Equals(POINT_<T> other) {
            return this == other;
        }

        public override bool Equals(object obj) {
            // Only a boxed POINT_<T> of the same T can match; any other object, including null,
            // gives false.
            return obj is POINT_<T> && Equals((POINT_<T>)obj);
        }

        /// <summary>
        /// 获取此Point的文本描述
        /// </summary>
        public override string ToString() {
            // base.ToString() supplies the type name, so a pair (1, 2) prints as that name
            // followed by _(X:1, Y:2).
            return string.Format("{0}_(X:{1}, Y:{2})", base.ToString(), _x, _y);
        }
    }

    public class Point_<T> : IEquatable<Point_<T>>
        where T : struct
    {
        // 像素点结构
        protected POINT_<T> _pt;


        /// <summary>
        /// Each read creates a new point at default coordinates, so a caller can modify the result
        /// without affecting later reads.
        /// </summary>
        public static Point_<T> Origin {
            get { return new Point_<T>(); }
        }

        public Point_() {
            _pt = new POINT_<T>();
        }
        public Point_(POINT_<T> pt) {
            _pt = pt;
        }
        public Point_(T x, T y) {
            _pt = new POINT_<T>(x, y);
        }

        public static bool operator ==(Point_<T> l, Point_<T> r) {
            // True when both references are the same, including both null; otherwise both must be
            // non-null with equal pairs. ReferenceEquals is used because l == null here would call
            // this operator again.
            return System.Object.ReferenceEquals(l, r)
                || (!System.Object.ReferenceEquals(l, null) && !System.Object.ReferenceEquals(r, null) && l._pt == r._pt);
        }
        public static bool operator !=(Point_<T> l, Point_<T> r) {
            return !(l == r);
        }
        public override int GetHashCode() {
            return _pt.GetHashCode();
        }


        public bool Equals(Point_<T> other) {
            return this == other;
        }

        public override bool Equals(object obj) {
            // A non-Point_ object becomes null through as, which then compares unequal because
            // this is non-null.
            return Equals(obj as Point_<T>);
        }

        /// <summary>
        /// 获取此Point的文本描述
        /// </summary>
        public override string ToString() {
            return _pt.ToString();
        }

        public static implicit operator POINT_<T>(Point_<T> p) {
            return p._pt;
        }
        public static implicit operator Point_<T>(POINT_<T> pt) {
            return new Point_<T>(pt);
        }

        // x,y
        public T X {
            get { return _pt._x; }
            set { _pt._x = value; }
        }
        public T Y {
            get { return _pt._y; }
            set { _pt._y = value; }
        }

        /// <summary>
        /// The base class returns null, which makes the arithmetic operators throw
        /// ArithmeticException and turns offset and offsetNegative into no-ops; a subclass
        /// overrides this to give T its arithmetic.
        /// </summary>
        public virtual IArithmetic_<T> GetArithmetic() {
            return null;
        }

        // utilities - 这些操作用于在窗体内画图形用的
        public static Size_<T> operator -(Point_<T> l, Point_<T> r) {
            if (l == null || r == null) {
                throw new ArgumentNullException();
            }
            // The arithmetic comes from the left operand only; r just supplies its coordinates.
            IArithmetic_<T> arithmetic = l.GetArithmetic();
            if (arithmetic == null) {
                throw new ArithmeticException();
            }
            // The difference is a Size_, e.g. (5, 7) - (2, 3) gives width 3 and height 4 with an
            // arithmetic that subtracts normally.
            return new Size_<T>(arithmetic.Subtract(l.X, r.X), arithmetic.Subtract(l.Y, r.Y));
        }
        // utilities - 这些操作用于在窗体内画图形用的
        public static Point_<T> operator +(Point_<T> l, Size_<T> r) {
            if (l == null || r == null) {
                throw new ArgumentNullException();
            }
            IArithmetic_<T> arithmetic = l.GetArithmetic();
            if (arithmetic == null) {
                throw new ArithmeticException();
            }
            return withValues(l, arithmetic.Add(l.X, r.Width), arithmetic.Add(l.Y, r.Height));
        }
        public static Point_<T> operator -(Point_<T> l, Size_<T> r) {
            if (l == null || r == null) {
                throw new ArgumentNullException();
            }
            IArithmetic_<T> arithmetic = l.GetArithmetic();
            if (arithmetic == null) {
                throw new ArithmeticException();
            }
            return withValues(l, arithmetic.Subtract(l.X, r.Width), arithmetic.Subtract(l.Y, r.Height));
        }
        public static Point_<T> operator *(Point_<T> l, Size_<T> r) {
            if (l == null || r == null) {
                throw new ArgumentNullException();
            }
            IArithmetic_<T> arithmetic = l.GetArithmetic();
            if (arithmetic == null) {
                throw new ArithmeticException();
            }
            return withValues(l, arithmetic.Multiply(l.X, r.Width), arithmetic.Multiply(l.Y, r.Height));
        }
        public static Point_<T> operator /(Point_<T> l, Size_<T> r) {
            if (l == null || r == null) {
                throw new ArgumentNullException();
            }
            IArithmetic_<T> arithmetic = l.GetArithmetic();
            if (arithmetic == null) {
                throw new ArithmeticException();
            }
            return withValues(l, arithmetic.Divide(l.X, r.Width), arithmetic.Divide(l.Y, r.Height));
        }
        // Copies l, keeping its runtime type, and sets the new coordinates.
        private static Point_<T> withValues(Point_<T> l, T x, T y) {
            // Cloning rather than constructing lets the result keep the subclass's GetArithmetic,
            // and replacing _pt afterwards leaves l untouched.
            Point_<T> result = (Point_<T>)l.MemberwiseClone();
            result._pt = new POINT_<T>(x, y);
            return result;
        }
        public static Point_<T> operator *(Point_<T> l, T multiplier) {
            if (l == null) {
                throw new ArgumentNullException();
            }
            // Scales both coordinates by one value, e.g. (2, 5) * 3 becomes (2, 5) * Size_(3, 3),
            // which is (6, 15) with an arithmetic that multiplies normally.
            return l * new Size_<T>(multiplier, multiplier);
        }
        public static Point_<T> operator /(Point_<T> l, T divisor) {
            if (l == null) {
                throw new ArgumentNullException();
            }
            return l / new Size_<T>(divisor, divisor);
        }

        /// <summary>
        /// Changes this point in place and returns it for chaining; with no arithmetic the point is
        /// returned unchanged.
        /// </summary>
        public Point_<T> offset(T cx, T cy) {
            IArithmetic_<T> arithmetic = GetArithmetic();
            if (arithmetic != null) {
                X = arithmetic.Add(X, cx);
                Y = arithmetic.Add(Y, cy);
            }
            return this;
        }
        public Point_<T> offset(Point_<T> pt) {
            // A null pt offsets by default(T) on each axis, which is (0, 0) when T is int.
            return offset(pt == null ? default(T) : pt.X, pt == null ? default(T) : pt.Y);
        }
        public Point_<T> offset(Size_<T> sz) {
            return offset(sz == null ? default(T) : sz.Width, sz == null ? default(T) : sz.Height);
        }

        /// <summary>
        /// Mirrors offset with Subtract, again changing this point in place and returning it.
        /// </summary>
        public Point_<T> offsetNegative(T cx, T cy) {
            IArithmetic_<T> arithmetic = GetArithmetic();
            if (arithmetic != null) {
                X = arithmetic.Subtract(X, cx);
                Y = arithmetic.Subtract(Y, cy);
            }
            return this;
        }
        public Point_<T> offsetNegative(Point_<T> pt) {
            return offsetNegative(pt == null ? default(T) : pt.X, pt == null ? default(T) : pt.Y);
        }
        public Point_<T> offsetNegative(Size_<T> sz) {
            // As with offset, a null size subtracts default(T) from each coordinate.
            return offsetNegative(sz == null ? default(T) : sz.Width, sz == null ? default(T) : sz.Height);
        }
    }
}
