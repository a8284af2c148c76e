/*
 * Integer codes for pan, tilt, zoom, focus, iris, preset, menu and auxiliary device commands, with
 * -1 for unknown. Values run from 0 to 49 without gaps and then 52, so no constant has the value
 * 50 or 51.
 */
namespace sdk
{
    public struct PTZ_COMMAND
    {
        public const int PTZ_UNKNOWN = -1;
        /// <summary>
        /// The eight moves go clockwise round the compass, from N at 0 to NW at 7, 45 degrees per
        /// step.
        /// </summary>
        public const int PTZ_MOVE_N = 0;
        public const int PTZ_MOVE_NE = 1;
        public const int PTZ_MOVE_E = 2;
        public const int PTZ_MOVE_SE = 3;
        public const int PTZ_MOVE_S = 4;
        public const int PTZ_MOVE_SW = 5;
        public const int PTZ_MOVE_W = 6;
        public const int PTZ_MOVE_NW = 7;
        /// <summary>
        /// Zoom, focus and iris each take two adjacent codes, one per direction, covering 8 to 13.
        /// </summary>
        public const int PTZ_ZOOM_OUT = 8;
        public const int PTZ_ZOOM_IN = 9;
        public const int PTZ_FOCUS_NEAR = 10;
        public const int PTZ_FOCUS_FAR = 11;
        public const int PTZ_IRIS_CLOSE = 12;
        public const int PTZ_IRIS_OPEN = 13;
        public const int PTZ_MOVE_PRESET = 14;
        public const int PTZ_SET_PRESET = 15;
        /// <summary>
        /// The four stop codes, 16 to 19, follow the order of the groups above: move, zoom, focus,
        /// iris.
        /// </summary>
        public const int PTZ_STOP_MOVE = 16;
        public const int PTZ_STOP_ZOOM = 17;
        public const int PTZ_STOP_FOCUS = 18;
        public const int PTZ_STOP_IRIS = 19;
        public const int PTZ_SET_SPEED = 20;
        public const int PTZ_MOVETO_ORIGIN = 21;
        /// <summary>
        /// From 22 to 31 and from 40 to 49, each even code switches a feature on and the next odd
        /// code switches it off, for example TOUR_ON is 28 and TOUR_OFF is 29.
        /// </summary>
        public const int PTZ_AUTO_PAN_ON = 22;
        public const int PTZ_AUTO_PAN_OFF = 23;
        public const int PTZ_SCAN_ON = 24;
        public const int PTZ_SCAN_OFF = 25;
        public const int PTZ_PATTERN_ON = 26;
        public const int PTZ_PATTERN_OFF = 27;
        public const int PTZ_TOUR_ON = 28;
        public const int PTZ_TOUR_OFF = 29;
        public const int PTZ_MENU_ON = 30;
        public const int PTZ_MENU_OFF = 31;
        public const int PTZ_MENU_UP = 32;
        public const int PTZ_MENU_DOWN = 33;
        public const int PTZ_MENU_RIGHT = 34;
        public const int PTZ_MENU_LEFT = 35;
        public const int PTZ_MENU_ENTER = 36;
        public const int PTZ_MENU_ESC = 37;
        public const int PTZ_NUMBERKEY = 38;
        public const int PTZ_SETCTRL_ON = 39;
        public const int PTZ_LIGHT_TURNON = 40;
        public const int PTZ_LIGHT_TURNOFF = 41;
        public const int PTZ_POWER_TURNON = 42;
        public const int PTZ_POWER_TURNOFF = 43;
        public const int PTZ_PUMP_TURNON = 44;
        public const int PTZ_PUMP_TURNOFF = 45;
        public const int PTZ_WIPER_TURNON = 46;
        public const int PTZ_WIPER_TURNOFF = 47;
        public const int PTZ_AUX_TURNON = 48;
        public const int PTZ_AUX_TURNOFF = 49;
        public const int PTZ_ONE_PUSH = 52;
    }
}
