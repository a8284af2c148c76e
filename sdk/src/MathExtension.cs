using System;

namespace sdk {
/// <summary>
/// Numeric conversions and rounding. In the conversions, check (default true) makes a narrowing
/// conversion throw OverflowException when the value does not fit; false converts as a plain cast
/// (integers keep their low bits). round/floor/ceil give an int for a float and a long for a
/// double; round takes halves away from zero.
/// </summary>
public static class MathExtension {
    public static int toInt32(this bool v) { return v ? 1 : 0; }
    public static int toInt32(this uint v, bool check = true) { return check ? checked((int)v) : unchecked((int)v); }
    public static int toInt32(this long v, bool check = true) { return check ? checked((int)v) : unchecked((int)v); }
    public static int toInt32(this double v, bool check = true) { return check ? checked((int)v) : unchecked((int)v); }
    public static long toInt64(this ulong v, bool check = true) { return check ? checked((long)v) : unchecked((long)v); }
    public static uint toUInt32(this int v, bool check = true) { return check ? checked((uint)v) : unchecked((uint)v); }
    public static uint toUInt32(this ulong v, bool check = true) { return check ? checked((uint)v) : unchecked((uint)v); }
    public static ulong toUInt64(this int v, bool check = true) { return check ? checked((ulong)v) : unchecked((ulong)v); }
    public static ulong toUInt64(this long v, bool check = true) { return check ? checked((ulong)v) : unchecked((ulong)v); }
    public static ulong toUInt64(this IntPtr p) { return (ulong)p.ToInt64(); }
    public static float toFloat32(this int v, bool check = true) { return (float)v; }
    public static float toFloat32(this double v, bool check = true) { return (float)v; }
    public static double toFloat64(this ulong v) { return (double)v; }
    public static IntPtr toIntPtr(this int v) { return new IntPtr(v); }
    public static IntPtr toIntPtr(this ulong v) { return new IntPtr(unchecked((long)v)); }

    public static int round(this float v) { return (int)Math.Round(v, MidpointRounding.AwayFromZero); }
    public static long round(this double v) { return (long)Math.Round(v, MidpointRounding.AwayFromZero); }
    public static int floor(this float v) { return (int)Math.Floor(v); }
    public static long floor(this double v) { return (long)Math.Floor(v); }
    public static long ceil(this double v) { return (long)Math.Ceiling(v); }
}
}
