/*
 * Defines the video play mode as a struct around an int that converts implicitly both ways, so the
 * int constants NORMAL, TRACKING and COUNT can be used as mode values. PlayMode gives the names
 * PLAY and ANALYZE to those same two modes. VIEW_ELEMENT lays out rows of fixed height below a top
 * margin and converts between a row index and that row's top y coordinate.
 */
using sdk;

namespace solnevo
{
    public struct PLAY_MODE
    {
        // Video playback mode
        public const int NORMAL = 0;
        public const int TRACKING = 1;
        public const int COUNT = 2;

        // Constructors

        private int _value;
        public PLAY_MODE(int v)
        {
            _value = v;
        }

        public static PLAY_MODE create()
        {
            // NORMAL is an int, so the implicit int-to-PLAY_MODE conversion builds the returned
            // value.
            return NORMAL;
        }

        public static bool valid(int v)
        {
            // Passes COUNT as the bound, so validity depends only on the two defined modes.
            return INDEX.valid(v, COUNT);
        }

        // Helper properties

        public bool Valid
        {
            get { return PLAY_MODE.valid(_value); }
        }

        // Operator overloadings

        public static implicit operator int(PLAY_MODE p)
        {
            return p._value;
        }

        public static implicit operator PLAY_MODE(int v)
        {
            // Any int is wrapped unchecked; callers read Valid afterwards to test the result.
            return new PLAY_MODE(v);
        }
    }

    /// <summary>
    /// The play mode as ObjectView's FnGetPlayMode and FnSetPlayMode pass it: PLAY is the
    /// tracking play (PLAY_MODE.TRACKING), ANALYZE the normal mode (PLAY_MODE.NORMAL) that leaving
    /// tracking play returns to.
    /// </summary>
    public static class PlayMode
    {
        public const int PLAY = PLAY_MODE.TRACKING;
        public const int ANALYZE = PLAY_MODE.NORMAL;
    }

    public struct VIEW_ELEMENT
    {
        public struct MARGIN
        {
            public const int LEFT = 0;
            public const int TOP = 4;
            public const int RIGHT = LEFT;
            public const int BOTTOM = TOP;

            public const int HORIZONTAL = LEFT + RIGHT;
            public const int VERTICAL = TOP + BOTTOM;
        }

        public struct SIZE
        {
            public const int WIDTH = 0;
            public const int HEIGHT = 24;
        }

        public static double top(int index)
        {
            // Index 2 gives 4 + 2 * 24 = 52.
            return MARGIN.TOP + index * SIZE.HEIGHT;
        }

        public static int index(double y)
        {
            // Inverse of top: y = 60 gives floor(56 / 24) = 2, and y = 0, above the margin, gives
            // floor(-4 / 24) = -1.
            return MathExtension.toInt32(MathExtension.floor((y - MARGIN.TOP) / SIZE.HEIGHT), false);
        }
    }
}
