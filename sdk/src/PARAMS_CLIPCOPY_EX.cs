using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Clip copy data of the asynchronous clip copy (CB_ASYNC_RESPONSE_CLIPCOPY, lparam): _length
    /// bytes at _data holding _count items (each a uint64 offset, a uint32 size, then the bytes),
    /// whether sizes are aligned, whether the copy completed, progress in percent and the
    /// CLIP_COPY_STATUS step.
    /// Native layout: void* _data; uint32_t _length; uint32_t _count; int32_t _alignment (BOOL);
    /// int32_t _completed (BOOL); double _progress; int32_t _step.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMS_CLIPCOPY_EX
    {
        public IntPtr _data;
        public uint _length;
        public uint _count;
        public bool _alignment;
        public bool _completed;
        public double _progress;
        public int _step;

        public static PARAMS_CLIPCOPY_EX from(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? new PARAMS_CLIPCOPY_EX() : Marshal.PtrToStructure<PARAMS_CLIPCOPY_EX>(ptr);
        }
    }
}
