/*
 * Helpers for an on-screen overlay editor and its text placement. MOUSE_OPERATION.select turns a
 * pointer position into a move or resize action for a rectangle, and CursorSelector maps that
 * action to a WPF cursor, so a hit test decides the cursor shown under the pointer. OSD_POSITION
 * is an int-backed nine-cell placement code. It converts both ways to sdk OSD_WATER_MARK.POS and
 * picks a text alignment. OSDPositioner places sdk rectangles by such a code, and a parallel
 * extension gives the same alignment straight from a POS. Unknown values fall back to defaults
 * instead of throwing.
 */
using System;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Threading;
using sdk;
using System.Windows.Input;

namespace solnevo
{
    public static class ScreenPaneExtension
    {
        /// <summary>
        /// A null screen counts as not paused, so callers can test a pane that may not exist yet
        /// without their own null check.
        /// </summary>
        public static bool paused(this ScreenPane screen) {
            return screen?.Paused ?? false;
        }
    }

    /// <summary>
    /// Int-backed operation code with implicit conversions both ways, so the constants below work
    /// directly in switch statements while values still print with readable names. Any int
    /// converts, including ones outside the named set, which is why Valid exists.
    /// </summary>
    public struct MOUSE_OPERATION
    {
        public const int INVALID = -2; /* INVALID, NEVER CREATED WITH THIS VALUE */
        public const int NONE = -1; /* IDLE VALUE */
        public const int DRAW_NEW = 0;
        public const int RESIZE_LT = 1;
        public const int RESIZE_RT = 2;
        public const int RESIZE_RB = 3;
        public const int RESIZE_LB = 4;
        public const int RESIZE_HZ_W = 5;
        public const int RESIZE_HZ_E = 6;
        public const int RESIZE_VT_N = 7;
        public const int RESIZE_VT_S = 8;
        public const int MOVE = 9;
        public const int COUNT = 10;

        /// <summary>
        /// default(MOUSE_OPERATION) leaves _value at 0, which is DRAW_NEW, not NONE; create() is
        /// the way to get the idle value.
        /// </summary>
        int _value;

        public MOUSE_OPERATION(int v)
        {
            _value = v;
        }

        public static MOUSE_OPERATION create() { return new MOUSE_OPERATION(NONE); }

        public static implicit operator int(MOUSE_OPERATION p)
        {
            return p._value;
        }

        public static implicit operator MOUSE_OPERATION(int v)
        {
            return new MOUSE_OPERATION(v);
        }

        /// <summary>
        /// INVALID (-2) and COUNT (10) lie outside the NONE and MOVE bounds handed to INDEX.valid.
        /// </summary>
        public static bool valid(int v)
        {
            return INDEX.valid(v, NONE, MOVE);
        }

        public bool Valid { get { return valid(_value); } }

        /// <summary>
        /// Values without a named case, INVALID and COUNT among them, print as "MouseOperation -
        /// Invalid".
        /// </summary>
        public override string ToString()
        {
            var tag = "Invalid";
            switch (_value)
            {
                case NONE: tag = "None"; break;
                case DRAW_NEW: tag = "Draw New"; break;
                case RESIZE_LT: tag = "Resize LT"; break;
                case RESIZE_RT: tag = "Resize RT"; break;
                case RESIZE_RB: tag = "Resize RB"; break;
                case RESIZE_LB: tag = "Resize LB"; break;
                case RESIZE_HZ_W: tag = "Resize HZ_W"; break;
                case RESIZE_HZ_E: tag = "Resize HZ_E"; break;
                case RESIZE_VT_N: tag = "Resize VT_N"; break;
                case RESIZE_VT_S: tag = "Resize VT_S"; break;
                case MOVE: tag = "Move"; break;
                default: break;
            }
            return string.Format("MouseOperation - {0}", tag);
        }

        /// <summary>
        /// Hit-tests pt against handle zones built around mask, using scaleTarget's size as the
        /// scale factor and its top-left as the offset. It returns the matching operation constant,
        /// or NONE when pt lies in no zone, so pt must be in the same offset space as the zones.
        /// </summary>
        public static int select(System.Windows.Point pt, System.Windows.Rect mask, System.Windows.Rect scaleTarget)
        {
            var lt = scaleTarget.TopLeft;
            var scale = scaleTarget.Size;
            var od = mask;
            od.scale(scale);
            // The handle unit is square, with a side of one eighth of the smaller dimension of od.
            // The first comparison keeps the smaller eighth in max, and the second then always
            // copies it into vt, since max is no longer greater. E.g. od 160 by 80 gives eighths
            // 20 and 10, so unit becomes 10 by 10.
            var max = od.Width / 8.0;
            var vt = od.Height / 8.0;
            max = max > vt ? vt : max;
            vt = max > vt ? vt : max;
            var unit = new System.Windows.Size(max, vt);

            System.Windows.Rect rt = new System.Windows.Rect(),
                rb = new System.Windows.Rect(),
                lb = new System.Windows.Rect(),
                lt2 = new System.Windows.Rect();

            // Each corner zone starts as a zero-size rect on one corner of mask and goes through
            // the scale, inflate-by-unit and offset-by-target chain, so all four corner handles
            // share the same unit.
            var tmp = mask.BottomRight;
            rb = new System.Windows.Rect(tmp, tmp);
            rb.scale(scale).inflate(unit).offset(lt);

            tmp = mask.TopRight;
            rt = new System.Windows.Rect(tmp, tmp);
            rt.scale(scale).inflate(unit).offset(lt);

            tmp = mask.BottomLeft;
            lb = new System.Windows.Rect(tmp, tmp);
            lb.scale(scale).inflate(unit).offset(lt);

            tmp = mask.TopLeft;
            lt2 = new System.Windows.Rect(tmp, tmp);
            lt2.scale(scale).inflate(unit).offset(lt);

            // Edge bands are spanned between facing corners of neighbouring corner zones. A
            // System.Windows.Rect built from two points covers the box between them, so each band
            // fills the strip along one side between two corner handles.
            var xt = new System.Windows.Rect(
                lt2.TopRight,
                rt.BottomLeft
            );

            var xb = new System.Windows.Rect(
                lb.TopRight,
                rb.BottomLeft
            );

            var xl = new System.Windows.Rect(
                lt2.BottomLeft,
                lb.TopRight
            );

            var xr = new System.Windows.Rect(
                rt.BottomLeft,
                rb.TopRight
            );

            /* Move */
            var xc = new System.Windows.Rect(
                lt2.BottomRight,
                rb.TopLeft
            );

            // xc spans the inner corners of the top-left and bottom-right zones, the interior left
            // after the handles. r starts as NONE, so a point outside every zone returns NONE.
            var r = NONE;

            // Tests run from the centre outward: MOVE first, then the four edges, then the
            // corners. Where zones touch or overlap, the earlier test wins, which matters because
            // Rect.Contains counts points on a zone's border.
            if (xc.Contains(pt))
                r = MOVE;
            else if (xt.Contains(pt))
                r = RESIZE_VT_N;
            else if (xb.Contains(pt))
                r = RESIZE_VT_S;
            else if (xl.Contains(pt))
                r = RESIZE_HZ_W;
            else if (xr.Contains(pt))
                r = RESIZE_HZ_E;
            else if (rb.Contains(pt))
                r = RESIZE_RB;
            else if (rt.Contains(pt))
                r = RESIZE_RT;
            else if (lb.Contains(pt))
                r = RESIZE_LB;
            else if (lt2.Contains(pt))
                r = RESIZE_LT;

            return r;
        }
    }

    public class CursorSelector
    {
        /// <summary>
        /// The switch works on op through its implicit int conversion. NONE, DRAW_NEW and any
        /// unnamed value give null rather than a default cursor. Diagonal pairs share a cursor:
        /// top-left with bottom-right, and top-right with bottom-left.
        /// </summary>
        public static Cursor get(MOUSE_OPERATION op)
        {
            Cursor cur = null;
            switch (op)
            {
                case MOUSE_OPERATION.RESIZE_LT:
                case MOUSE_OPERATION.RESIZE_RB:
                    cur = System.Windows.Input.Cursors.SizeNWSE;
                    break;
                case MOUSE_OPERATION.RESIZE_RT:
                case MOUSE_OPERATION.RESIZE_LB:
                    cur = System.Windows.Input.Cursors.SizeNESW;
                    break;
                case MOUSE_OPERATION.RESIZE_HZ_W:
                case MOUSE_OPERATION.RESIZE_HZ_E:
                    cur = System.Windows.Input.Cursors.SizeWE;
                    break;
                case MOUSE_OPERATION.RESIZE_VT_N:
                case MOUSE_OPERATION.RESIZE_VT_S:
                    cur = System.Windows.Input.Cursors.SizeNS;
                    break;
                case MOUSE_OPERATION.MOVE:
                    cur = System.Windows.Input.Cursors.Hand;
                    break;
                default:
                    cur = null;
                    break;
            }

            return cur;
        }
    }


    /// <summary>
    /// Nine-cell placement grid numbered row by row from the top-left (0) to the bottom-right (8),
    /// so value / 3 is the row and value % 3 the column; e.g. RIGHT = 5 is row 1, column 2.
    /// UNDEFINED marks an unset position.
    /// </summary>
    public struct OSD_POSITION
    {
        public const int UNDEFINED = -1;
        public const int LEFT_TOP = 0;
        public const int TOP = 1;
        public const int RIGHT_TOP = 2;
        public const int LEFT = 3;
        public const int CENTER = 4;
        public const int RIGHT = 5;
        public const int LEFT_BOTTOM = 6;
        public const int BOTTOM = 7;
        public const int RIGHT_BOTTOM = 8;

        /// <summary>
        /// As with MOUSE_OPERATION, default(OSD_POSITION) holds 0, which is LEFT_TOP rather than
        /// UNDEFINED; create() gives an unset value.
        /// </summary>
        int _value;

        public OSD_POSITION(int value)
        {
            _value = value;
        }

        public static OSD_POSITION create() { return new OSD_POSITION(UNDEFINED); }

        public static implicit operator OSD_POSITION(int value)
        {
            return new OSD_POSITION(value);
        }

        public static implicit operator int(OSD_POSITION param)
        {
            return param._value;
        }

        /// <summary>
        /// base.ToString() on a struct yields the full type name, so CENTER prints as
        /// "solnevo.OSD_POSITION.CENTER" and unnamed values end in "UNDEFINED".
        /// </summary>
        public override string ToString()
        {
            var tag = "UNDEFINED";
            switch (_value)
            {
                case LEFT_TOP: tag = "LEFT_TOP"; break;
                case TOP: tag = "TOP"; break;
                case RIGHT_TOP: tag = "RIGHT_TOP"; break;
                case LEFT: tag = "LEFT"; break;
                case CENTER: tag = "CENTER"; break;
                case RIGHT: tag = "RIGHT"; break;
                case LEFT_BOTTOM: tag = "LEFT_BOTTOM"; break;
                case BOTTOM: tag = "BOTTOM"; break;
                case RIGHT_BOTTOM: tag = "RIGHT_BOTTOM"; break;
                default: break;
            }

            return string.Format("{0}.{1}", base.ToString(), tag);
        }

        /// <summary>
        /// The two naming schemes order their words differently (TOP_LEFT becomes LEFT_TOP). A POS
        /// matching no case keeps the UNDEFINED result from create().
        /// </summary>
        public static implicit operator OSD_POSITION(OSD_WATER_MARK.POS pos)
        {
            OSD_POSITION r = OSD_POSITION.create();
            switch (pos)
            {
                case OSD_WATER_MARK.POS.TOP_LEFT:
                    r = LEFT_TOP;
                    break;
                case OSD_WATER_MARK.POS.TOP_CENTER:
                    r = TOP;
                    break;
                case OSD_WATER_MARK.POS.TOP_RIGHT:
                    r = RIGHT_TOP;
                    break;
                case OSD_WATER_MARK.POS.CENTER_LEFT:
                    r = LEFT;
                    break;
                case OSD_WATER_MARK.POS.CENTER:
                    r = CENTER;
                    break;
                case OSD_WATER_MARK.POS.CENTER_RIGHT:
                    r = RIGHT;
                    break;
                case OSD_WATER_MARK.POS.BOTTOM_LEFT:
                    r = LEFT_BOTTOM;
                    break;
                case OSD_WATER_MARK.POS.BOTTOM_CENTER:
                    r = BOTTOM;
                    break;
                case OSD_WATER_MARK.POS.BOTTOM_RIGHT:
                    r = RIGHT_BOTTOM;
                    break;
                default:
                    break;
            }
            return r;
        }

        /// <summary>
        /// Reverse of the operator above, so each of the nine named values survives a round trip
        /// unchanged. UNDEFINED and any unnamed value yield whatever OSD_WATER_MARK.POS.create()
        /// returns.
        /// </summary>
        public static implicit operator OSD_WATER_MARK.POS (OSD_POSITION pos)
        {
            var r = OSD_WATER_MARK.POS.create();
            switch (pos)
            {
                case LEFT_TOP:
                    r = OSD_WATER_MARK.POS.TOP_LEFT;
                    break;
                case TOP:
                    r = OSD_WATER_MARK.POS.TOP_CENTER;
                    break;
                case RIGHT_TOP:
                    r = OSD_WATER_MARK.POS.TOP_RIGHT;
                    break;
                case LEFT:
                    r = OSD_WATER_MARK.POS.CENTER_LEFT;
                    break;
                case CENTER:
                    r = OSD_WATER_MARK.POS.CENTER;
                    break;
                case RIGHT:
                    r = OSD_WATER_MARK.POS.CENTER_RIGHT;
                    break;
                case LEFT_BOTTOM:
                    r = OSD_WATER_MARK.POS.BOTTOM_LEFT;
                    break;
                case BOTTOM:
                    r = OSD_WATER_MARK.POS.BOTTOM_CENTER;
                    break;
                case RIGHT_BOTTOM:
                    r = OSD_WATER_MARK.POS.BOTTOM_RIGHT;
                    break;
                default:
                    break;
            }

            return r;
        }

        /// <summary>
        /// The grid column decides the alignment: left column gives Left, middle column Center,
        /// right column Right. UNDEFINED and unnamed values fall through to Left.
        /// </summary>
        public System.Windows.TextAlignment textAlignment()
        {
            var r = System.Windows.TextAlignment.Left;
            switch (_value)
            {
                case LEFT_TOP:
                case LEFT:
                case LEFT_BOTTOM:
                    r = System.Windows.TextAlignment.Left;
                    break;
                case RIGHT_TOP:
                case RIGHT:
                case RIGHT_BOTTOM:
                    r = System.Windows.TextAlignment.Right;
                    break;
                case TOP:
                case CENTER:
                case BOTTOM:
                    r = System.Windows.TextAlignment.Center;
                    break;
                default:
                    break;
            }
            return r;
        }
    } // OSD_POSITION

    public static partial class OSDPositioner
    {
        /// <summary>
        /// Each overload hands off to the generic position with its element type (float, int,
        /// ushort) and wraps a non-null result in a new sdk rectangle of the same kind; a null
        /// result is returned as null.
        /// </summary>
        public static RectF position(this RectF osd, RectF container, OSD_POSITION pos)
        {
            return position<float, RectF>(osd, container, pos) is var p && p != null ? new sdk.RectF(p) : null;
        }

        public static Rect position(this Rect osd, Rect container, OSD_POSITION pos)
        {
            return position<int, Rect>(osd, container, pos) is var p && p != null ? new sdk.Rect(p) : null;
        }

        public static RectHF position(this RectHF osd, RectHF container, OSD_POSITION pos)
        {
            return position<ushort, RectHF>(osd, container, pos) is var p && p != null ? new sdk.RectHF(p) : null;
        }
    }

    public static class OSD_WATER_MARK_POS_EXTENSION
    {
        /// <summary>
        /// Same column-to-alignment rule as OSD_POSITION.textAlignment, applied to a POS directly;
        /// a POS matching none of the nine comparisons gets Left.
        /// </summary>
        public static System.Windows.TextAlignment textAlignment(this sdk.OSD_WATER_MARK.POS pos)
        {
            System.Windows.TextAlignment r = System.Windows.TextAlignment.Left;

            if (pos == OSD_WATER_MARK.POS.TOP_LEFT ||
                pos == OSD_WATER_MARK.POS.CENTER_LEFT ||
                pos == OSD_WATER_MARK.POS.BOTTOM_LEFT)
            {
                r = System.Windows.TextAlignment.Left;
            }
            else if (pos == OSD_WATER_MARK.POS.TOP_CENTER ||
                     pos == OSD_WATER_MARK.POS.CENTER ||
                     pos == OSD_WATER_MARK.POS.BOTTOM_CENTER)
            {
                r = System.Windows.TextAlignment.Center;
            }
            else if (pos == OSD_WATER_MARK.POS.TOP_RIGHT ||
                     pos == OSD_WATER_MARK.POS.CENTER_RIGHT ||
                     pos == OSD_WATER_MARK.POS.BOTTOM_RIGHT)
            {
                r = System.Windows.TextAlignment.Right;
            }

            return r;
        }
    }
}
