using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Clip copy data delivered by the clip copy callbacks (lparam): _length bytes at _data
    /// holding _count items, whether the copy completed and its progress in percent.
    /// Native layout: void* _data; uint32_t _length; uint32_t _count; int32_t _completed (BOOL);
    /// int32_t _progress.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMS_CLIPCOPY
    {
        public IntPtr _data;
        public uint _length;
        public uint _count;
        public bool _completed;
        public int _progress;

        public static PARAMS_CLIPCOPY create()
        {
            return new PARAMS_CLIPCOPY();
        }

        public static PARAMS_CLIPCOPY from(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? create() : Marshal.PtrToStructure<PARAMS_CLIPCOPY>(ptr);
        }
    }
}
