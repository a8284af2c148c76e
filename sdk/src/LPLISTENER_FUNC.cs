/*
 * Callback signature taking an int module handle plus two pointer-sized values.
 */
using System;

namespace sdk
{
    public delegate void LPLISTENER_FUNC(int hModule, UIntPtr wParam, IntPtr lParam);
}
