using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Integer size as the native side takes it (the Win32 SIZE layout). Native layout: int32_t _cx, _cy.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SIZE
    {
        public int _cx;
        public int _cy;

        public SIZE(int cx, int cy)
        {
            _cx = cx;
            _cy = cy;
        }

        public static SIZE create()
        {
            return new SIZE(0, 0);
        }

        public static implicit operator SIZE(Size s)
        {
            return new SIZE(s.Width, s.Height);
        }

        public static implicit operator SIZE_<int>(SIZE s)
        {
            return new SIZE_<int>(s._cx, s._cy);
        }
    }
}
