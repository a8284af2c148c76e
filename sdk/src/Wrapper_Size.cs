/*
 * Defines three size types over Size_<T>: Size with int components, SizeF with float components,
 * and SizeHF. SizeHF keeps 16-bit half-float values in ushort fields and exposes them as float
 * properties. Constructors convert among the three, rounding when moving to int, and each class
 * reports its own arithmetic object through GetArithmetic. Each type also keeps a shared Empty
 * instance built by its parameterless constructor.
 */
using System;

namespace sdk
{
    public class Size : Size_<int>
    {
        #region Constructor and Deconstructor

        public Size() { }

        public Size(SIZE_<int> sz) : base(sz) { }
        
        public Size(int x, int y) : base(x, y) { }

        /// <summary>
        /// Math.Round with no mode rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4 before
        /// the cast to int.
        /// </summary>
        public Size(float x, float y) : base((int)Math.Round(x, 0), (int)Math.Round(y, 0)) { }

        /// <summary>
        /// Throws on null instead of returning Empty; the width and height are rounded the same way
        /// as in the float constructor.
        /// </summary>
        public Size(SizeF s)
        {
            if (s == null)
                throw new ArgumentNullException();
            _sz = new SIZE_<int>((int)Math.Round(s.Width, 0), (int)Math.Round(s.Height, 0));
        }

        /// <summary>
        /// Reads the float-decoded Width and Height of SizeHF, not the raw 16-bit fields.
        /// </summary>
        public Size(SizeHF s)
        {
            if (s == null)
                throw new ArgumentNullException();
            _sz = new SIZE_<int>((int)Math.Round(s.Width, 0), (int)Math.Round(s.Height, 0));
        }

        #endregion

        #region Virtual Methods

        public override IArithmetic_<int> GetArithmetic()
        {
            return Singleton<Arithmetic>.get();
        }

        #endregion

        #region Static Field

        public static readonly Size Empty = new Size();

        #endregion

        #region ToString

        public override string ToString()
        {
            // D4 pads to four digits, so a width of 5 prints as 0005 and -5 prints as -0005.
            return string.Format("Size(cx:{0:D4}, cy:{1:D4})", _sz._x, _sz._y);
        }

        #endregion
    }

    public class SizeF : Size_<float>
    {
        #region Constructor and Deconstructor

        public SizeF() { }

        public SizeF(SIZE_<float> sz) : base(sz) { }
        
        public SizeF(float x, float y) : base(x, y) { }

        public SizeF(int x, int y) : base((float)x, (float)y) { }

        public SizeF(Size s)
        {
            if (s == null)
                throw new ArgumentNullException();
            _sz = new SIZE_<float>(s.Width, s.Height);
        }

        public SizeF(SizeHF s)
        {
            if (s == null)
                throw new ArgumentNullException();
            _sz = new SIZE_<float>(s.Width, s.Height);
        }

        #endregion

        #region Virtual Methods

        public override IArithmetic_<float> GetArithmetic()
        {
            return Singleton<ArithmeticF>.get();
        }

        #endregion

        #region Static Field

        public static readonly SizeF Empty = new SizeF();

        #endregion
    }

    public class SizeHF : Size_<ushort>
    {
        #region Constructor and Deconstructor

        public SizeHF() { }

        public SizeHF(SIZE_<ushort> sz) : base(sz) { }
        
        public SizeHF(ushort x, ushort y) : base(x, y) { }

        /// <summary>
        /// Goes through the Width and Height setters so the floats are encoded to 16-bit form.
        /// </summary>
        public SizeHF(float x, float y)
        {
            Width  = x;
            Height = y;
        }
        
        /// <summary>
        /// The ints widen to float and are then encoded the same way as in the float overload.
        /// </summary>
        public SizeHF(int x, int y)
        {
            Width  = x;
            Height = y;
        }

        public SizeHF(Size s)
        {
            if (s == null)
                throw new ArgumentNullException();
            Width  = s.Width;
            Height = s.Height;
        }
        
        public SizeHF(SizeF s)
        {
            if (s == null)
                throw new ArgumentNullException();
            Width  = s.Width;
            Height = s.Height;
        }

        #endregion

        #region Public Property

        /// <summary>
        /// A float view over the raw _sz._x bits, decoded on each read and encoded on each write,
        /// so stored values carry half-float precision.
        /// </summary>
        public float Width
        {
            get { return Common.common_floatB32FromB16(_sz._x); }
            set { _sz._x = Common.common_floatB16FromB32(value); }
        }
        public float Height
        {
            get { return Common.common_floatB32FromB16(_sz._y); }
            set { _sz._y = Common.common_floatB16FromB32(value); }
        }

        #endregion

        #region Virtual Methods

        public override IArithmetic_<ushort> GetArithmetic()
        {
            return Singleton<ArithmeticHF>.get();
        }

        #endregion

        #region Static Field

        public static readonly SizeHF Empty = new SizeHF();

        #endregion
    }
}
