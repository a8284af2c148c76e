using System;
using System.Runtime.InteropServices;
using System.Text;

namespace sdk {
public static class StringExtension2 {
    /// <summary>
    /// The UTF-8 bytes of s in a new zero-terminated buffer from GCHandleManager (free with
    /// PointerExtension.free), with the byte count not counting the terminator; null for null.
    /// </summary>
    public static Tuple<IntPtr, int> stringToUTF8Ptr(this string s) {
        if (s == null)
            return null;
        byte[] bytes = Encoding.UTF8.GetBytes(s);
        IntPtr p = GCHandleManager.get().allocate_pinned(bytes.Length + 1);
        Marshal.Copy(bytes, 0, p, bytes.Length);
        Marshal.WriteByte(p, bytes.Length, 0);
        return Tuple.Create(p, bytes.Length);
    }
}
}
