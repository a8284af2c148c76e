/*
 * Wraps Win32 window constants in small structs: SET_WINDOW_POSITION holds SetWindowPos flags and
 * SYSTEM_COMMAND holds system command codes. Each struct converts implicitly to and from int and
 * uint, so values can be passed to interop calls or compared with message parameters directly.
 * SYSTEM_COMMAND.ToString names the known commands.
 */
using System.Runtime.InteropServices;

namespace solnevo
{
    // SET WINDOW POSITION: https://developer.mozilla.org/en-US/docs/Mozilla/Projects/NXR/SetWindowPos
    public struct SET_WINDOW_POSITION
    {
        public const uint NO_SIZE = 0x0001;
        public const uint NO_MOVE = 0x0002;
        public const uint NO_ZORDER = 0x0004;
        public const uint NO_REDRAW = 0x0008;
        public const uint NO_ACTIVATE = 0x0010;
        public const uint FRAME_CHANGED = 0x0020;
        /// <summary>
        /// DRAW_FRAME has the same bit as FRAME_CHANGED, and NO_REPOSITION has the same bit as
        /// NO_OWNER_ZORDER, so OR-ing a pair together sets one bit.
        /// </summary>
        public const uint DRAW_FRAME = 0x0020;
        public const uint SHOW_WINDOW = 0x0040;
        public const uint HIDE_WINDOW = 0x0080;
        public const uint NO_COPY_BITS = 0x0100;
        public const uint NO_OWNER_ZORDER = 0x0200;
        public const uint NO_REPOSITION = 0x0200;
        public const uint NO_SEND_CHANGING = 0x0400;
        public const uint DEFER_ERASE = 0x2000;
        public const uint ASYNC_WINDOW_POS = 0x4000;
        private uint _value;
        public SET_WINDOW_POSITION(uint v) { _value = v; }
        public static implicit operator uint(SET_WINDOW_POSITION p) { return p._value; }
        public static implicit operator SET_WINDOW_POSITION(uint v) { return new SET_WINDOW_POSITION(v); }
        public static implicit operator int(SET_WINDOW_POSITION p) { return (int)p._value; }
        public static implicit operator SET_WINDOW_POSITION(int v) { return new SET_WINDOW_POSITION((uint)v); }

    }


    // 윈도우 메세지 받고 처리할때 시스템 커멘드 넘버에 대한 정의
    public struct SYSTEM_COMMAND
    {
        /// <summary>
        /// INVALID is an int while the codes are uint, so SYSTEM_COMMAND(INVALID) stores
        /// uint.MaxValue, and ToString reports it as "Invalid (4294967295)".
        /// </summary>
        public const int INVALID = -1;
        public const uint MOVE = 0xF010, MOVE_FROM_TITLE = 0xF012, MAXIMIZE = 0xF030, MAXIMIZE_FROM_TITLE = 0xF032,
                            MINIMIZE = 0xF020, MINIMIZE_FROM_TITLE = 0xF022, CLOSE = 0xF060, RESTORE = 0xF120, RESTORE_FROM_TITLE = 0xF122;
        private uint _value;
        public SYSTEM_COMMAND(uint v) { _value = v; }
        public static implicit operator uint(SYSTEM_COMMAND p) { return p._value; }
        public static implicit operator SYSTEM_COMMAND(uint v) { return new SYSTEM_COMMAND(v); }
        public static implicit operator int(SYSTEM_COMMAND p) { return (int)p._value; }
        public static implicit operator SYSTEM_COMMAND(int v) { return new SYSTEM_COMMAND((uint)v); }
        /// <summary>
        /// Exact matches are required: 0xF010 gives "Move", while 0xF011 falls to the default
        /// branch and gives "Invalid (61457)".
        /// </summary>
        public override string ToString()
        {
            string content = "Invalid";
            switch (_value)
            {
                case MOVE: content = "Move"; break;
                case MOVE_FROM_TITLE: content = "Move from Title"; break;
                case MAXIMIZE: content = "Maximize"; break;
                case MAXIMIZE_FROM_TITLE: content = "Maximize from Title"; break;
                case MINIMIZE: content = "Minimize"; break;
                case MINIMIZE_FROM_TITLE: content = "Minimize from Title"; break;
                case CLOSE: content = "Close"; break;
                case RESTORE: content = "Restore"; break;
                case RESTORE_FROM_TITLE: content = "Restore from Title"; break;
                default: content = string.Format("Invalid ({0})", _value); break;
            }
            // base.ToString() on a struct gives the type name, so the output looks like
            // "solnevo.SYSTEM_COMMAND_Move".
            return string.Format("{0}_{1}", base.ToString(), content);
        }
    }
}
