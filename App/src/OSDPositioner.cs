using System;
using sdk;

namespace solnevo
{
    public static partial class OSDPositioner
    {
        /// <summary>
        /// Places a rect of osd's size in container at one of the nine OSD_POSITION anchors: the
        /// column (pos % 3) puts it at the left edge, centred or at the right edge, the row (pos / 3)
        /// at the top, centred or at the bottom. Example: a 20x10 osd in (0,0,100,50) at RIGHT_BOTTOM
        /// gives (80,40,100,50). Null for a null rect or a position outside LEFT_TOP..RIGHT_BOTTOM.
        /// </summary>
        public static Rect_<T> position<T, R>(R osd, R container, OSD_POSITION pos)
            where T : struct, IComparable<T>
            where R : Rect_<T>
        {
            if ((object)osd == null || (object)container == null || !INDEX.valid(pos, OSD_POSITION.RIGHT_BOTTOM + 1))
                return null;

            IArithmetic_<T> a = container.GetArithmetic();
            T two = (T)Convert.ChangeType(2, typeof(T));
            T w = osd.Width, h = osd.Height;

            Func<T, T, T, int, T> place = (begin, end, size, slot) =>
                slot == 0 ? begin
                : slot == 1 ? a.Add(begin, a.Divide(a.Subtract(a.Subtract(end, begin), size), two))
                : a.Subtract(end, size);

            T x = place(container.Left, container.Right, w, pos % 3);
            T y = place(container.Top, container.Bottom, h, pos / 3);
            return new Rect_<T>(x, y, a.Add(x, w), a.Add(y, h));
        }
    }
}
