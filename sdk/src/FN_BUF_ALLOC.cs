using System;

namespace sdk
{
    /// <summary>
    /// Allocator the native side calls to get a buffer of size bytes for a variable-length
    /// result (STRING_VL, PRIVACY_ZONE_INFO_ARRAY, ...). Keep the delegate referenced while the
    /// native side may call it.
    /// </summary>
    public delegate IntPtr FN_BUF_ALLOC(uint size);
}
