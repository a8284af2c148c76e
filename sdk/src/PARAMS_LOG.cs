using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// A log line (callback id 30, lparam): _length bytes of UTF-8 text at _content.
    /// Native layout: const char* _content; int32_t _length.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMS_LOG
    {
        public IntPtr _content;
        public int _length;

        public PARAMS_LOG(IntPtr utf8, int length)
        {
            _content = utf8;
            _length = length;
        }

        public static PARAMS_LOG create()
        {
            return new PARAMS_LOG(IntPtr.Zero, 0);
        }

        public static PARAMS_LOG from(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? create() : Marshal.PtrToStructure<PARAMS_LOG>(ptr);
        }

        /// <summary>
        /// The text, or null when there is none.
        /// </summary>
        public string Content
        {
            get { return _content == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(_content, _length); }
        }
    }
}
