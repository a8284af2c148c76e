using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// A serialized frame (CB_LOADED_SERIALIZED_FRAME, lparam): _bufLen bytes at _buf, owned by
    /// the native side, and whether the frame is to be shown.
    /// Native layout: void* _buf; int32_t _bufLen; int32_t _display (BOOL).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAM_BINARY_FRAME
    {
        public IntPtr _buf;
        public int _bufLen;
        public bool _display;

        public static PARAM_BINARY_FRAME create()
        {
            return new PARAM_BINARY_FRAME();
        }

        public static PARAM_BINARY_FRAME from(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? create() : Marshal.PtrToStructure<PARAM_BINARY_FRAME>(ptr);
        }
    }
}
