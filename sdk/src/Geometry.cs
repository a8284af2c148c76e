/*
 * Integer and float rectangle types built on a generic rectangle base, adding conversions between
 * them, non-negative width and height, typed corner points, a center point, and operators that
 * cast to the base type, apply the base operator and wrap the result again. Converting float edges
 * to integers rounds each edge on its own with Math.Round, while integer edges are copied straight
 * into floats. The offset, inflate and deflate wrappers change the instance itself through the
 * base and return it so calls can be chained. Each class supplies its arithmetic object through
 * the GetArithmetic override.
 */
using System;
using System.Linq;

namespace sdk
{
    public class Rect : Rect_<int>, ICloneable
    {
        /// <summary>
        /// Each access builds a new instance, so a caller that changes the returned rectangle never
        /// affects other users of Empty.
        /// </summary>
        static public Rect Empty { get { return new Rect(); } }
        /// <summary>
        /// ctor()
        /// </summary>
        public Rect() { }
        /// <summary>
        /// ctor(RECT)
        /// </summary>
        public Rect(RECT r) : this(r._l, r._t, r._r, r._b) { }
        /// <summary>
        /// ctor(RECT_<int>r)
        /// </summary>
        public Rect(RECT_<int> r) : base(r) { }
        /// <summary>
        /// ctor(Rect_<int>)
        /// </summary>
        public Rect(Rect_<int> b) : base(b) { }
        /// <summary>
        /// A null source is replaced by Empty, so passing null gives a default rectangle instead of
        /// throwing, unlike the RectF and RectHF constructors below.
        /// </summary>
        public Rect(Rect rect) : base((RECT_<int>)(rect ?? Empty)) { }
        /// <summary>
        /// ctor(l, t, r, b)
        /// </summary>
        public Rect(int l, int t, int r, int b) : base(l, t, r, b) { }
        /// <summary>
        /// Convert from floats to integers.
        /// </summary>
        public Rect(float l, float t, float r, float b) : base((int)Math.Round(l), (int)Math.Round(t), (int)Math.Round(r), (int)Math.Round(b)) { }
        /// <summary>
        /// ctor(RectF)
        /// By rounding the source of floating point.
        /// </summary>
        public Rect(RectF rf)
        {
            // The cast to object forces a reference comparison, so any overloaded == on the type
            // is bypassed.
            if((object)rf == null)
                throw new ArgumentNullException();
            // Math.Round defaults to rounding half to even, so 2.5 becomes 2 and 3.5 becomes 4.
            // Because each edge is rounded on its own, Left 0.5 and Right 2.5 give 0 and 2, a
            // width of 2.
            _rect = new RECT_<int>((int)Math.Round(rf.Left), (int)Math.Round(rf.Top), (int)Math.Round(rf.Right), (int)Math.Round(rf.Bottom));
        }
        public Rect(RectHF rhf)
        {
            if ((object)rhf == null)
                throw new ArgumentNullException();
            _rect = new RECT_<int>((int)Math.Round(rhf.Left), (int)Math.Round(rhf.Top), (int)Math.Round(rhf.Right), (int)Math.Round(rhf.Bottom));
        }

        /// <summary>
        /// Math.Abs keeps the width non-negative even when the edges are reversed; Left 10 and
        /// Right 4 give 6.
        /// </summary>
        public int Width { get { return Math.Abs(Right - Left); } }
        public int Height { get { return Math.Abs(Bottom - Top); } }
        public Size Size { get { return new Size(Width, Height); } }

        /// <summary>
        /// Each corner from the base is wrapped again as an sdk.Point through POINT_&lt;int&gt;, so
        /// callers can cast the result down to Point.
        /// </summary>
        public override Point_<int> LeftTop { get { return new sdk.Point((POINT_<int>)base.LeftTop); } }
        public override Point_<int> RightTop { get { return new sdk.Point((POINT_<int>)base.RightTop); } }
        public override Point_<int> RightBottom { get { return new sdk.Point((POINT_<int>)base.RightBottom); } }
        public override Point_<int> LeftBottom { get { return new sdk.Point((POINT_<int>)base.LeftBottom); } }

        /// <summary>
        /// The sum is turned into a float before halving, so an odd sum keeps its half and is then
        /// rounded instead of cut off; Left 1 and Right 4 give 2.5 before round(), where integer
        /// division would give 2.
        /// </summary>
        public Point Center { get { return new Point(((Left + Right).toFloat32() / 2f).round(), ((Top + Bottom).toFloat32() / 2f).round()); } }
        #region operator+-
        /// <summary>
        /// Each operator casts both operands to their base types, applies the base operator and
        /// wraps the base result in a new Rect.
        /// </summary>
        static public Rect operator +(Rect l, Size r) { return new Rect((Rect_<int>)l + (Size_<int>)r); }
        static public Rect operator -(Rect l, Size r) { return new Rect((Rect_<int>)l - (Size_<int>)r); }
        #endregion
        #region operator*/
        static public Rect operator *(Rect l, Size r) { return new Rect((Rect_<int>)l * (Size_<int>)r); }
        static public Rect operator /(Rect l, Size r) { return new Rect((Rect_<int>)l / (Size_<int>)r); }
        #endregion
        #region operator^
        static public Rect operator ^(Rect l, Rect r) { return new Rect((Rect_<int>)l ^ (Rect_<int>)r); }
        #endregion
        #region operator*/int
        static public Rect operator *(Rect l, int r) { return new Rect((Rect_<int>)l * r); }
        static public Rect operator /(Rect l, int r) { return new Rect((Rect_<int>)l / r); }
        #endregion
        #region extended methods
        /// <summary>
        /// These change this rectangle in place and return it, so r.offset(1, 1) moves r itself;
        /// Clone first if the original must be kept.
        /// </summary>
        public Rect offset(int x, int y) { base.offset(x, y); return this; }
        public Rect offset(Point pt) { base.offset(pt); return this; }
        public Rect offset(Size sz) { base.offset(sz); return this; }
        public Rect deflate(int x, int y) { base.deflate(x, y); return this; }
        public Rect inflate(int x, int y) { base.inflate(x, y); return this; }
        /// <summary>
        /// Returns null instead of an empty rectangle when the two do not intersect, so callers
        /// must check the result.
        /// </summary>
        public Rect intersection(Rect rect) { return intersects(rect) ? new Rect(intersection(rect, false)) : null; }
        #endregion
        /// <summary>
        /// Base-class callers of center() get the rounded integer Center.
        /// </summary>
        public override Point_<int> center() { return this.Center; }
        public static implicit operator Rect(RECT p) { return new Rect(p); }
        public static implicit operator Rect(RECT_<int> p) { return new Rect(p); }

        #region Rect_I
        /// <summary>
        /// A new Arithmetic is created on every call, whereas RectF hands out a shared singleton.
        /// </summary>
        public override IArithmetic_<int> GetArithmetic() { return new Arithmetic(); }
        #endregion
        #region ICloneable members
        /// <summary>
        /// The copy is built from the four edges, so later offset or inflate calls on either
        /// rectangle leave the other unchanged.
        /// </summary>
        public object Clone() { return new Rect(Left, Top, Right, Bottom); }
        #endregion
    }
    public class RectF : Rect_<float>, ICloneable
    {
        static public RectF Empty { get { return new RectF(); } }
        /// <summary>
        /// ctor()
        /// </summary>
        public RectF() { }
        /// <summary>
        /// ctor(RECT)
        /// </summary>
        public RectF(RECT_F r) : this(r._l, r._t, r._r, r._b) { }
        /// <summary>
        /// ctor(RECT_<T>r)
        /// </summary>
        public RectF(RECT_<float> r) : base(r) { }
        /// <summary>
        /// ctor(Rect_<float>)
        /// </summary>
        public RectF(Rect_<float> b) : base(b) { }
        /// <summary>
        /// As with Rect, a null source becomes Empty instead of throwing.
        /// </summary>
        public RectF(RectF rectf) : base((RECT_<float>)(rectf ?? Empty)) { }
        /// <summary>
        /// ctor(l, t, r, b)
        /// </summary>
        public RectF(float l, float t, float r, float b) : base(l, t, r, b) { }
        /// <summary>
        /// Convert from integral to floating point.
        /// </summary>
        public RectF(int l, int t, int r, int b) : base(l, t, r, b) { }
        /// <summary>
        /// Integer edges widen to float, which is exact only up to 2^24 in magnitude; larger values
        /// may lose low bits.
        /// </summary>
        public RectF(Rect r) { if((object)r == null) throw new ArgumentNullException(); _rect = new RECT_<float>(r.Left, r.Top, r.Right, r.Bottom); }
        public RectF(RectHF rhf) { if ((object)rhf == null) throw new ArgumentNullException(); _rect = new RECT_<float>(rhf.Left, rhf.Top, rhf.Right, rhf.Bottom); }

        public float Width { get { return Math.Abs(Right - Left); } }
        public float Height { get { return Math.Abs(Bottom - Top); } }
        public SizeF Size { get { return new SizeF(Width, Height); } }

        public override Point_<float> LeftTop { get { return new sdk.PointF((POINT_<float>)base.LeftTop); } }
        public override Point_<float> RightTop { get { return new sdk.PointF((POINT_<float>)base.RightTop); } }
        public override Point_<float> RightBottom { get { return new sdk.PointF((POINT_<float>)base.RightBottom); } }
        public override Point_<float> LeftBottom { get { return new sdk.PointF((POINT_<float>)base.LeftBottom); } }

        /// <summary>
        /// Unlike Rect.Center there is no rounding; Left 1 and Right 4 give 2.5.
        /// </summary>
        public PointF Center { get { return new PointF((Left + Right) / 2.0f, (Top + Bottom) / 2.0f); } }
        #region operator+-
        static public RectF operator +(RectF l, SizeF r) { return new RectF((Rect_<float>)l + (Size_<float>)r); }
        static public RectF operator -(RectF l, SizeF r) { return new RectF((Rect_<float>)l - (Size_<float>)r); }
        #endregion
        #region operator*/
        static public RectF operator *(RectF l, SizeF r) { return new RectF((Rect_<float>)l * (Size_<float>)r); }
        static public RectF operator /(RectF l, SizeF r) { return new RectF((Rect_<float>)l / (Size_<float>)r); }
        #endregion
        #region operator^
        static public RectF operator ^(RectF l, RectF r) { return new RectF((Rect_<float>)l ^ (Rect_<float>)r); }
        #endregion
        #region operator*/float
        static public RectF operator *(RectF l, float r) { return new RectF((Rect_<float>)l * r); }
        static public RectF operator /(RectF l, float r) { return new RectF((Rect_<float>)l / r); }
        #endregion
        #region extended methods
        /// <summary>
        /// These mutate this instance and return it for chaining.
        /// </summary>
        public RectF offset(float x, float y) { base.offset(x, y); return this; }
        public RectF offset(PointF pt) { base.offset(pt); return this; }
        public RectF offset(SizeF sz) { base.offset(sz); return this; }
        public RectF deflate(float x, float y) { base.deflate(x, y); return this; }
        public RectF inflate(float x, float y) { base.inflate(x, y); return this; }
        /// <summary>
        /// Returns null when the rectangles do not overlap.
        /// </summary>
        public RectF intersection(RectF rect) { return intersects(rect) ? new RectF(intersection(rect, false)) : null; }
        #endregion
        public override Point_<float> center() { return this.Center; }
        public static implicit operator RectF(RECT_F p) { return new RectF(p); }
        public static implicit operator RectF(RECT_<float> p) { return new RectF(p); }

        #region Rect_I
        /// <summary>
        /// One ArithmeticF instance from Singleton is shared by all RectF objects.
        /// </summary>
        public override IArithmetic_<float> GetArithmetic() { return Singleton<ArithmeticF>.get(); }
        #endregion
        #region ICloneable members
        public object Clone() { return new RectF(this.Left, this.Top, this.Right, this.Bottom); }
        #endregion
    }
}
