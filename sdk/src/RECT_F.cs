using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Float rectangle as the native side takes it (left, top, right, bottom).
    /// Native layout: float _l, _t, _r, _b.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT_F
    {
        public float _l;
        public float _t;
        public float _r;
        public float _b;

        public RECT_F(float l, float t, float r, float b)
        {
            _l = l;
            _t = t;
            _r = r;
            _b = b;
        }

        public static implicit operator RECT_F(RectF r)
        {
            return new RECT_F(r.Left, r.Top, r.Right, r.Bottom);
        }
    }
}
