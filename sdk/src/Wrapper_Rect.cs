/*
 * Defines RectHF, a rectangle whose four edges are kept as 16-bit half-float bit patterns in the
 * ushort fields of Rect_<ushort>. The edges are exposed as float properties that convert on every
 * read and write. Constructors and the float-taking methods convert their inputs through Common.
 * The arithmetic operators and the offset overloads taking PointHF or SizeHF pass the raw 16-bit
 * values to the base class and wrap the result. Null-tolerant extension classes for RectF, Rect
 * and RectHF add validity and emptiness checks, centre lookup, and conversions between the three
 * rectangle kinds.
 */
using System;

namespace sdk
{
    /// <summary>
    ///   16-bit float type rectangle
    ///   Slower than <see cref="sdk.Rect"/> and <see cref="sdk.RectF"/>.
    /// </summary>
    public class RectHF : Rect_<ushort>, ICloneable
    {
        #region Public Static Property

        public static RectHF Empty
        {
            get { return new RectHF(); }
        }

        #endregion

        #region Constructor and Deconstructor

        public RectHF() { }
        public RectHF(RECT_<ushort> r) : base(r) { }
        public RectHF(Rect_<ushort> b) : base(b) { }
        /// <summary>
        /// A null argument yields an empty rectangle here, while the Rect and RectF overloads below
        /// throw ArgumentNullException instead.
        /// </summary>
        public RectHF(RectHF recthf) : base((RECT_<ushort>)(recthf ?? Empty)) { }
        public RectHF(ushort l, ushort t, ushort r, ushort b) : base(l, t, r, b) { }

        /// <summary>
        /// Each setter converts its float to the 16-bit form, so a value read back can differ from
        /// the one passed in.
        /// </summary>
        public RectHF(float l, float t, float r, float b)
        {
            Left   = l;
            Top    = t;
            Right  = r;
            Bottom = b;
        }

        public RectHF(Rect r)
        {
            if (r == null)
                throw new ArgumentNullException();

            Left   = r.Left;
            Top    = r.Top;
            Right  = r.Right;
            Bottom = r.Bottom;
        }

        public RectHF(RectF rf)
        {
            if (rf == null)
                throw new ArgumentNullException();

            Left   = rf.Left;
            Top    = rf.Top;
            Right  = rf.Right;
            Bottom = rf.Bottom;
        }

        #endregion

        #region Public Property

        /// <summary>
        /// Decoded from the stored half-float bits on every read; nothing is cached.
        /// </summary>
        public float Left
        {
            get { return Common.common_floatB32FromB16(_rect._l); }
            set { _rect._l = Common.common_floatB16FromB32(value); }
        }
        public float Top
        {
            get { return Common.common_floatB32FromB16(_rect._t); }
            set { _rect._t = Common.common_floatB16FromB32(value); }
        }
        public float Right
        {
            get { return Common.common_floatB32FromB16(_rect._r); }
            set { _rect._r = Common.common_floatB16FromB32(value); }
        }
        public float Bottom
        {
            get { return Common.common_floatB32FromB16(_rect._b); }
            set { _rect._b = Common.common_floatB16FromB32(value); }
        }
        /// <summary>
        /// Math.Abs keeps the result non-negative even when Right is less than Left; for example,
        /// Left 10 and Right 4 give 6.
        /// </summary>
        public float Width
        {
            get { return Math.Abs(Right - Left); }
        }
        public float Height
        {
            get { return Math.Abs(Bottom - Top); }
        }
        public SizeF Size
        {
            get { return new SizeF(Width, Height); }
        }
        /// <summary>
        /// Rewraps the base corner as a PointHF so callers get the half-float point type.
        /// </summary>
        public override Point_<ushort> LeftTop
        {
            get { return new PointHF((POINT_<ushort>)base.LeftTop); }
        }
        public override Point_<ushort> RightTop
        {
            get { return new PointHF((POINT_<ushort>)base.RightTop); }
        }
        public override Point_<ushort> RightBottom
        {
            get { return new PointHF((POINT_<ushort>)base.RightBottom); }
        }
        public override Point_<ushort> LeftBottom
        {
            get { return new PointHF((POINT_<ushort>)base.LeftBottom); }
        }
        /// <summary>
        /// Averaged in float after decoding, then handed to the PointHF float constructor; for
        /// example, Left 0 and Right 3 give an X of 1.5.
        /// </summary>
        public PointHF Center
        {
            get { return new PointHF((Left + Right) / 2.0f, (Top + Bottom) / 2.0f); }
        }

        #endregion

        #region Arithmetic Operation

        /// <summary>
        /// Each operator casts to the base types so the base operator runs on the raw 16-bit
        /// values, then wraps the result as a new RectHF.
        /// </summary>
        public static RectHF operator+(RectHF l, SizeHF r)
        {
            return new RectHF((Rect_<ushort>)l + (Size_<ushort>)r);
        }

        public static RectHF operator-(RectHF l, SizeHF r)
        {
            return new RectHF((Rect_<ushort>)l - (Size_<ushort>)r);
        }

        public static RectHF operator*(RectHF l, SizeHF r)
        {
            return new RectHF((Rect_<ushort>)l * (Size_<ushort>)r);
        }

        public static RectHF operator/(RectHF l, SizeHF r)
        {
            return new RectHF((Rect_<ushort>)l / (Size_<ushort>)r);
        }

        public static RectHF operator^(RectHF l, RectHF r)
        {
            return new RectHF((Rect_<ushort>)l ^ (Rect_<ushort>)r);
        }

        public static RectHF operator*(RectHF l, ushort r)
        {
            return new RectHF((Rect_<ushort>)l * r);
        }

        public static RectHF operator/(RectHF l, ushort r)
        {
            return new RectHF((Rect_<ushort>)l / r);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Converts the float offsets to 16-bit form before the base call, then returns this same
        /// instance so calls can be chained.
        /// </summary>
        public RectHF offset(float x, float y)
        {
            base.offset(Common.common_floatB16FromB32(x), Common.common_floatB16FromB32(y));
            return this;
        }

        public RectHF offset(PointHF pt)
        {
            base.offset(pt);
            return this;
        }

        public RectHF offset(SizeHF sz)
        {
            base.offset(sz);
            return this;
        }

        /// <summary>
        /// Both amounts are converted to 16-bit form before the base call, as in offset.
        /// </summary>
        public RectHF deflate(float x, float y)
        {
            base.deflate(Common.common_floatB16FromB32(x), Common.common_floatB16FromB32(y));
            return this;
        }

        public RectHF inflate(float x, float y)
        {
            base.inflate(Common.common_floatB16FromB32(x), Common.common_floatB16FromB32(y));
            return this;
        }

        /// <summary>
        /// Returns null when the rectangles do not intersect, rather than an empty rectangle.
        /// </summary>
        public RectHF intersection(RectHF rect)
        {
            if (!intersects(rect))
                return null;

            return new RectHF(intersection(rect, false));
        }

        /// <summary>
        /// Routes the base center() to the Center property so the midpoint is computed in float.
        /// </summary>
        public override Point_<ushort> center()
        {
            return Center;
        }

        /// <summary>
        /// Prints the base string followed by the decoded float edges.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}_(L:{1}, T:{2}, R:{3}, B:{4})", base.ToString(), Left, Top, Right, Bottom);
        }
        #endregion

        #region Operator Overloading

        public static implicit operator RectHF(RECT_<ushort> p)
        {
            return new RectHF(p);
        }

        #endregion

        #region Virtual Methods

        /// <summary>
        /// Supplies the ArithmeticHF instance obtained from Singleton, matching the ushort
        /// half-float storage.
        /// </summary>
        public override IArithmetic_<ushort> GetArithmetic()
        {
            return Singleton<ArithmeticHF>.get();
        }

        #endregion

        #region Interface Implementation (ICloneable)

        /// <summary>
        /// Copies through the float properties, so each edge is decoded and then re-encoded.
        /// </summary>
        public object Clone()
        {
            return new RectHF(Left, Top, Right, Bottom);
        }

        #endregion
    }

    /// <summary>
    /// Each extension tolerates a null receiver: valid gives false, empty gives true, and center
    /// and the conversions give null. This differs from the RectHF constructors, which throw on
    /// null.
    /// </summary>
    public static class RectFExtension
    {
        #region Extension Methods

        public static bool valid(this RectF rf)
        {
            return rf?.Valid ?? false;
        }

        public static bool empty(this RectF rf)
        {
            return rf?.IsEmpty ?? true;
        }

        public static PointF center(this RectF rf)
        {
            return rf?.Center;
        }

        public static RectHF toHalf(this RectF rf)
        {
            if (rf == null)
                return null;

            return new RectHF(rf);
        }

        public static Rect round(this RectF rf)
        {
            if (rf == null)
                return null;

            return new Rect(rf);
        }

        #endregion
    }

    /// <summary>
    /// Same null rules as RectFExtension; toSingle and toHalf return null for a null Rect.
    /// </summary>
    public static class RectExtension
    {
        #region Extension Methods

        public static bool valid(this Rect r)
        {
            return r?.Valid ?? false;
        }

        public static bool empty(this Rect r)
        {
            return r?.IsEmpty ?? true;
        }

        public static Point center(this Rect r)
        {
            return r?.Center;
        }

        public static RectF toSingle(this Rect r)
        {
            if (r == null)
                return null;

            return new RectF(r);
        }

        public static RectHF toHalf(this Rect r)
        {
            if (r == null)
                return null;

            return new RectHF(r);
        }

        #endregion
    }

    /// <summary>
    /// Same null rules as RectFExtension, applied to RectHF receivers.
    /// </summary>
    public static class RectHFExtension
    {
        #region Extension Methods

        public static bool valid(this RectHF rhf)
        {
            return rhf?.Valid ?? false;
        }

        public static bool empty(this RectHF rhf)
        {
            return rhf?.IsEmpty ?? true;
        }

        public static PointHF center(this RectHF rhf)
        {
            return rhf?.Center;
        }

        public static RectF toSingle(this RectHF rhf)
        {
            if (rhf == null)
                return null;

            return new RectF(rhf);
        }

        public static Rect round(this RectHF rhf)
        {
            if (rhf == null)
                return null;

            return new Rect(rhf);
        }

        #endregion
    }
}
