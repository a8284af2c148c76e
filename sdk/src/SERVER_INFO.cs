using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// A server address (UTF-8, 0-terminated, at most 255 bytes) and port.
    /// Native layout: char _address[256]; uint16_t _port.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct SERVER_INFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string _address;
        public ushort _port;

        public SERVER_INFO(string address, ushort port)
        {
            _address = address;
            _port = port;
        }
    }

    /// <summary>
    /// A native list of SERVER_INFO: _length entries at _content. The native side fills one
    /// through _fnAlloc(n), which returns room for n entries. Buffers come from PointerExtension
    /// (alloc, or List&lt;ServerInfo&gt;.toPointer) and free() gives them back with
    /// PointerExtension.free.
    /// Native layout: SERVER_INFO* _content; uint32_t _length;
    /// SERVER_INFO* (*_fnAlloc)(uint32_t count).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SERVER_INFO_ARRAY : IGCHandleManagerFreeable
    {
        static public IntPtr FnAlloc(uint size)
        {
            IntPtr p = new IntPtr();
            return PointerExtension.alloc<SERVER_INFO>(ref p, (int)size, () => { return new SERVER_INFO("", 0); });
        }
        /// <summary>
        /// One delegate for the default allocator, kept alive for as long as the process.
        /// </summary>
        static private readonly FN_BUF_ALLOC _defaultFnAlloc = FnAlloc;

        public SERVER_INFO_ARRAY(IntPtr content = new IntPtr(), uint length = 0, FN_BUF_ALLOC fnAlloc = null)
        {
            _content = content;
            _length = length;
            _fnAlloc = fnAlloc ?? _defaultFnAlloc;
        }

        public IntPtr _content;         // SERVER_INFO[_length]
        public uint _length;            // number of elements
        public FN_BUF_ALLOC _fnAlloc;   // function to allocate buffer for this instance

        #region IGCHandleManagerFreeable
        public bool free()
        {
            bool res = PointerExtension.free(ref _content);
            if (res)
                _length = 0;
            return res;
        }
        public void reset() { free(); _fnAlloc = _defaultFnAlloc; }
        #endregion
    }
}
