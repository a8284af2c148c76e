/*
 * Pairs a packed struct of two T values, SIZE_, with a class wrapper, Size_, that exposes it as
 * Width and Height and adds an emptiness check and per-component arithmetic. Size_ never does
 * arithmetic itself: GetArithmetic returns null here, so empty() and every operator throw
 * ArithmeticException unless a subclass overrides it to supply an IArithmetic_<T>. Each operator
 * result is a clone of the left operand, so it keeps that operand's runtime subclass and therefore
 * its arithmetic. Implicit conversions in both directions let either form stand where the other is
 * expected.
 */
using System;
using System.Runtime.InteropServices;

namespace sdk
{
/// <summary>
/// Sequential layout with Pack = 1 keeps _x and then _y adjacent with no padding between them.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct SIZE_<T>
        : IEquatable<SIZE_<T>>
where T : struct
{
    public T _x;
    public T _y;

    public SIZE_(T x, T y)
    {
        this._x = x;
        this._y = y;
    }
    public static SIZE_<T> create()
    {
        return new SIZE_<T>(
            default(T), default(T)
        );
    }

    public static bool operator ==(SIZE_<T> l, SIZE_<T> r)
    {
        return l._x.Equals(r._x)
            && l._y.Equals(r._y);
    }
    public static bool operator !=(SIZE_<T> l, SIZE_<T> r)
    {
        return !(l == r);
    }
    public override int GetHashCode()
    {
        // Folds _x and then _y into a seed of 0 and narrows the result to int.
        return (int)Hash.combine(0, _x)
            .combine(_y);
    }
    public bool Equals(SIZE_<T> other)
    {
        return this == other;
    }
    public override bool Equals(object obj)
    {
        return obj is SIZE_<T> && this.Equals((SIZE_<T>)obj);
    }
    public override string ToString()
    {
        // base.ToString() on a struct gives the type name, so a SIZE_<int> of (3, 4) prints as
        // "sdk.SIZE_`1[System.Int32]_(X:3, Y:4)".
        return $"{base.ToString()}_(X:{_x}, Y:{_y})";
    }
}

public class Size_<T>
        : IEquatable<Size_<T>>
where T : struct
{
    protected SIZE_<T> _sz;

    public Size_()
    {
        _sz = default(SIZE_<T>);
    }
    public Size_(SIZE_<T> sz)
    {
        _sz = sz;
    }
    public Size_(T x, T y)
    {
        _sz = new SIZE_<T>(x, y);
    }

    /// <summary>
    /// True when either side is zero or negative: (5, 0) and (-1, 3) are empty, but (5, 3) is not.
    /// </summary>
    public bool empty()
    {
        var arithmetic = GetArithmetic();
        if (null == arithmetic) {
            throw new ArithmeticException();
        }
        return arithmetic.LesserThanOrEqualTo(_sz._x, default(T))
            || arithmetic.LesserThanOrEqualTo(_sz._y, default(T));
    }
    public bool valid()
    {
        return !empty();
    }

    public static bool operator ==(Size_<T> l, Size_<T> r)
    {
        // Because && binds tighter than ||, two null operands compare equal, a single null
        // compares unequal, and otherwise the SIZE_ values are compared.
        return System.Object.ReferenceEquals(l, r)
            || ((object)l != null && (object)r != null)
            && (l._sz == r._sz)
        ;
    }
    public static bool operator !=(Size_<T> l, Size_<T> r)
    {
        return !(l == r);
    }
    public override int GetHashCode()
    {
        return _sz.GetHashCode();
    }
    public bool Equals(Size_<T> other)
    {
        return this == other;
    }
    public override bool Equals(object obj)
    {
        // Any subclass instance passes the type test, so two sizes with equal values are equal
        // whatever their runtime types.
        return obj is Size_<T> && this.Equals((Size_<T>)obj);
    }
    public override string ToString()
    {
        return _sz.ToString();
    }

    /// <summary>
    /// Reads the field directly, so converting a null Size_ throws NullReferenceException.
    /// </summary>
    public static implicit operator SIZE_<T>(Size_<T> s)
    {
        return s._sz;
    }
    public static implicit operator Size_<T>(SIZE_<T> sz)
    {
        return new Size_<T>(sz);
    }
        
    public T Width
    {
        get { return _sz._x; }
        set { _sz._x = value; }
    }
    public T Height
    {
        get { return _sz._y; }
        set { _sz._y = value; }
    }

    /// <summary>
    /// The hook that every arithmetic operation and empty() depend on; subclasses return an
    /// implementation for their T.
    /// </summary>
    public virtual IArithmetic_<T> GetArithmetic()
    {
        return null;
    }

    /// <summary>
    /// MemberwiseClone keeps the runtime type and any subclass fields of src, and only _sz is
    /// replaced, so src itself is left unchanged.
    /// </summary>
    private static Size_<T> WithSize(Size_<T> src, T x, T y)
    {
        var s = (Size_<T>)src.MemberwiseClone();
        s._sz = new SIZE_<T>(x, y);
        return s;
    }

    public static Size_<T> operator +(Size_<T> l, Size_<T> r)
    {
        // The casts to object bypass the overloaded ==, so these checks test only for null
        // references.
        if ((object)l == null || (object)r == null) {
            throw new ArgumentNullException();
        }
        // Only the left operand's arithmetic is used; for example (4, 6) + (1, 2) gives (5, 8),
        // typed like the left operand.
        var arithmetic = l.GetArithmetic();
        if (null == arithmetic) {
            throw new ArithmeticException();
        }
        return WithSize(l,
            arithmetic.Add(l.Width, r.Width),
            arithmetic.Add(l.Height, r.Height)
        );
    }
    public static Size_<T> operator -(Size_<T> l, Size_<T> r)
    {
        if ((object)l == null || (object)r == null) {
            throw new ArgumentNullException();
        }
        var arithmetic = l.GetArithmetic();
        if (null == arithmetic) {
            throw new ArithmeticException();
        }
        return WithSize(l,
            arithmetic.Subtract(l.Width, r.Width),
            arithmetic.Subtract(l.Height, r.Height)
        );
    }
    public static Size_<T> operator *(Size_<T> l, Size_<T> r)
    {
        if ((object)l == null || (object)r == null) {
            throw new ArgumentNullException();
        }
        var arithmetic = l.GetArithmetic();
        if (null == arithmetic) {
            throw new ArithmeticException();
        }
        return WithSize(l,
            arithmetic.Multiply(l.Width, r.Width),
            arithmetic.Multiply(l.Height, r.Height)
        );
    }
    public static Size_<T> operator /(Size_<T> l, Size_<T> r)
    {
        if ((object)l == null || (object)r == null) {
            throw new ArgumentNullException();
        }
        var arithmetic = l.GetArithmetic();
        if (null == arithmetic) {
            throw new ArithmeticException();
        }
        // Each component is divided separately; what a zero divisor does depends on the
        // IArithmetic_ implementation.
        return WithSize(l,
            arithmetic.Divide(l.Width, r.Width),
            arithmetic.Divide(l.Height, r.Height)
        );
    }
    public static Size_<T> operator *(Size_<T> l, T multiplier)
    {
        if ((object)l == null) {
            throw new ArgumentNullException();
        }
        // The scalar is applied to both sides: (4, 6) * 2 becomes (4, 6) * (2, 2) = (8, 12). The
        // temporary base Size_ has no arithmetic, but only l's arithmetic is consulted.
        return l * new Size_<T>(multiplier, multiplier);
    }
    public static Size_<T> operator /(Size_<T> l, T divisor)
    {
        if ((object)l == null) {
            throw new ArgumentNullException();
        }
        // For example (8, 12) / 4 becomes (8, 12) / (4, 4) = (2, 3).
        return l / new Size_<T>(divisor, divisor);
    }
//end Size_ class
}
}//end namespace sdk
