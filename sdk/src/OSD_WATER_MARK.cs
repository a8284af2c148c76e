using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// The OSD watermark of a clip (storage_getOsdWaterMark, storage_getServiceOsdWaterMark): its
    /// text, position, text colour and outline colour. The native side fills _text through
    /// _text._fnAlloc.
    /// Native layout: STRING_VL _text; int32_t _pos (POS); COLOR _color; COLOR _outline.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct OSD_WATER_MARK : IGCHandleManagerFreeable
    {
        /// <summary>
        /// Place of the watermark in a 3x3 grid, row by row from TOP_LEFT (0) to BOTTOM_RIGHT (8).
        /// An int with named values, converting to and from int both ways.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POS
        {
            public const int TOP_LEFT = 0;
            public const int TOP_CENTER = 1;
            public const int TOP_RIGHT = 2;
            public const int CENTER_LEFT = 3;
            public const int CENTER = 4;
            public const int CENTER_RIGHT = 5;
            public const int BOTTOM_LEFT = 6;
            public const int BOTTOM_CENTER = 7;
            public const int BOTTOM_RIGHT = 8;

            private int _value;

            public POS(int value)
            {
                _value = value;
            }

            /// <summary>
            /// CENTER.
            /// </summary>
            public static POS create()
            {
                return new POS(CENTER);
            }

            public static implicit operator int(POS p)
            {
                return p._value;
            }

            public static implicit operator POS(int value)
            {
                return new POS(value);
            }

            public override string ToString()
            {
                return _value.ToString();
            }
        }

        public STRING_VL _text;
        public POS _pos;
        public COLOR _color;
        public COLOR _outline;

        /// <summary>
        /// No text, CENTER, default colours.
        /// </summary>
        public static OSD_WATER_MARK create()
        {
            OSD_WATER_MARK p;
            p._text = new STRING_VL(System.IntPtr.Zero, 0, null);
            p._pos = POS.create();
            p._color = COLOR.create();
            p._outline = COLOR.create();
            return p;
        }

        #region IGCHandleManagerFreeable
        public bool free() { return _text.free(); }
        public void reset() { _text.reset(); }
        #endregion
    }

    static public class OSD_WATER_MARK_EXTENSION
    {
        static public ScopedNullable<OSD_WATER_MARK> @scoped(this OSD_WATER_MARK p)
        {
            return new ScopedNullable<OSD_WATER_MARK>(p);
        }
    }
}
