using System;
using System.Text;

namespace sdk {
/// <summary>
/// UTF-8 and Base64 conversions, and copying a string into a fixed native char buffer.
/// </summary>
public static class StringEncoding {
    public static byte[] stringToUTF8Bytes(this string s) {
        return s == null ? null : Encoding.UTF8.GetBytes(s);
    }
    public static string utf8BytesToString(this byte[] bytes) {
        return bytes == null ? null : Encoding.UTF8.GetString(bytes);
    }
    public static string toBase64(this byte[] bytes) {
        return bytes == null ? null : Convert.ToBase64String(bytes);
    }
    public static byte[] fromBase64(this string s) {
        return s == null ? null : Convert.FromBase64String(s);
    }
    /// <summary>
    /// Copies s into buf (at most buf.Length - 1 chars), zero-fills the rest and returns buf.
    /// </summary>
    public static char[] toCharArray(this string s, char[] buf) {
        int n = Math.Min(s?.Length ?? 0, buf.Length - 1);
        Array.Clear(buf, 0, buf.Length);
        if (n > 0)
            s.CopyTo(0, buf, 0, n);
        return buf;
    }
}
}
