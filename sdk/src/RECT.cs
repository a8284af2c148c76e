using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Integer rectangle as the native side takes it (left, top, right, bottom; the Win32 RECT
    /// layout). Native layout: int32_t _l, _t, _r, _b.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int _l;
        public int _t;
        public int _r;
        public int _b;

        public RECT(int l, int t, int r, int b)
        {
            _l = l;
            _t = t;
            _r = r;
            _b = b;
        }

        public static implicit operator RECT(Rect r)
        {
            return new RECT(r.Left, r.Top, r.Right, r.Bottom);
        }
    }
}
