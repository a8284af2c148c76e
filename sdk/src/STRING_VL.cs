using System;
using System.Runtime.InteropServices;
using System.Text;

namespace sdk
{
    /// <summary>
    /// Variable-length string passed to and from the native side: _content points to _length
    /// bytes of UTF-8 text (no terminator counted; buffers made here add a 0 byte after it).
    /// To return a string the native side calls _fnAlloc(n) for an n-byte buffer, writes the
    /// text into it and sets _content and _length. Buffers come from GCHandleManager pinned
    /// memory and free() gives them back.
    /// Native layout: { void* _content; uint32_t _length; void* (*_fnAlloc)(uint32_t size); }.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct STRING_VL : IGCHandleManagerFreeable
    {
        static public IntPtr FnAlloc(uint size)
        {
            return GCHandleManager.get().allocate_pinned((int)size);
        }
        /// <summary>
        /// One delegate for the default allocator, kept alive for as long as the process.
        /// </summary>
        static private readonly FN_BUF_ALLOC _defaultFnAlloc = FnAlloc;

        public STRING_VL(IntPtr content = new IntPtr(), uint length = 0, FN_BUF_ALLOC fnAlloc = null)
        {
            _content = content;
            _length = length;
            _fnAlloc = fnAlloc ?? _defaultFnAlloc;
        }

        public IntPtr _content;         // UTF-8 bytes
        public uint _length;            // number of bytes at _content
        public FN_BUF_ALLOC _fnAlloc;   // function to allocate buffer for this instance

        /// <summary>
        /// Copies the text into a new buffer; null and "" give an empty string with no buffer.
        /// </summary>
        public static explicit operator STRING_VL(string s)
        {
            var vl = new STRING_VL(IntPtr.Zero, 0, null);
            if (!string.IsNullOrEmpty(s))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(s);
                vl._content = FnAlloc((uint)bytes.Length + 1);
                Marshal.Copy(bytes, 0, vl._content, bytes.Length);
                Marshal.WriteByte(vl._content, bytes.Length, 0);
                vl._length = (uint)bytes.Length;
            }
            return vl;
        }

        /// <summary>
        /// The text at _content, "" when there is none.
        /// </summary>
        public static explicit operator string(STRING_VL vl)
        {
            if (vl._content == IntPtr.Zero || vl._length == 0)
                return "";
            return Marshal.PtrToStringUTF8(vl._content, (int)vl._length);
        }

        #region IGCHandleManagerFreeable
        public bool free()
        {
            bool res = true;
            if (_content != IntPtr.Zero)
                res = GCHandleManager.get().free_allocation(ref _content);
            if (res)
                _length = 0;
            return res;
        }
        /// <summary>
        /// Releases the buffer and puts back the default allocator.
        /// </summary>
        public void reset() { free(); _fnAlloc = _defaultFnAlloc; }
        #endregion
    }

    static public class STRING_VL_EXTENSION
    {
        static public ScopedNullable<STRING_VL> @scoped(this ref STRING_VL p)
        {
            return new ScopedNullable<STRING_VL>(p);
        }
    }
}
