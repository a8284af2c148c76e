using System;

namespace sdk
{
    /// <summary>
    /// Integer, single and 16-bit float points over Point_&lt;T&gt;, the counterparts of Rect/RectF/RectHF
    /// and Size/SizeF/SizeHF.
    /// </summary>
    public class Point : Point_<int>
    {
        #region Constructor and Deconstructor

        public Point(POINT_<int> pt) : base(pt) { }

        public Point(int x, int y) : base(x, y) { }

        #endregion

        #region Virtual Methods

        public override IArithmetic_<int> GetArithmetic()
        {
            return Singleton<Arithmetic>.get();
        }

        #endregion
    }

    public class PointF : Point_<float>
    {
        #region Constructor and Deconstructor

        public PointF(POINT_<float> pt) : base(pt) { }

        public PointF(float x, float y) : base(x, y) { }

        #endregion

        #region Virtual Methods

        public override IArithmetic_<float> GetArithmetic()
        {
            return Singleton<ArithmeticF>.get();
        }

        #endregion
    }

    /// <summary>
    /// Stores the raw 16-bit float patterns; X and Y read and write them as floats.
    /// </summary>
    public class PointHF : Point_<ushort>
    {
        #region Constructor and Deconstructor

        public PointHF(POINT_<ushort> pt) : base(pt) { }

        /// <summary>
        /// Values are narrowed to 16-bit floats, so they can differ slightly when read back.
        /// </summary>
        public PointHF(float x, float y)
        {
            X = x;
            Y = y;
        }

        #endregion

        #region Public Property

        public new float X
        {
            get { return Common.common_floatB32FromB16(_pt._x); }
            set { _pt._x = Common.common_floatB16FromB32(value); }
        }
        public new float Y
        {
            get { return Common.common_floatB32FromB16(_pt._y); }
            set { _pt._y = Common.common_floatB16FromB32(value); }
        }

        #endregion

        #region Virtual Methods

        public override IArithmetic_<ushort> GetArithmetic()
        {
            return Singleton<ArithmeticHF>.get();
        }

        #endregion
    }
}
