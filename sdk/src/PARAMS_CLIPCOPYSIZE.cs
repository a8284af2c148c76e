using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Result of a clip copy size measurement (lparam): the measured scope, the size in bytes and
    /// the CLIP_COPY_MEASURE_STATUS.
    /// Native layout: uint64_t _begin; uint64_t _end (TIME64 values); uint32_t _clipCopySize;
    /// int32_t _completeStatus.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMS_CLIPCOPYSIZE
    {
        public ulong _begin;
        public ulong _end;
        public uint _clipCopySize;
        public int _completeStatus;

        public static PARAMS_CLIPCOPYSIZE create()
        {
            return new PARAMS_CLIPCOPYSIZE();
        }

        public static PARAMS_CLIPCOPYSIZE from(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? create() : Marshal.PtrToStructure<PARAMS_CLIPCOPYSIZE>(ptr);
        }
    }
}
