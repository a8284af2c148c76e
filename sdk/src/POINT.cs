using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Integer point as the native side takes it (the Win32 POINT layout). Native layout: int32_t _x, _y.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public int _x;
        public int _y;

        public POINT(int x, int y)
        {
            _x = x;
            _y = y;
        }

        public static implicit operator POINT(Point p)
        {
            return new POINT(p.X, p.Y);
        }
    }
}
