using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Result of the asynchronous clip copy size measurement (CB_ASYNC_RESPONSE_CLIPCOPY_SIZE,
    /// lparam): the measured scope, the size in bytes and the CLIP_COPY_MEASURE_STATUS.
    /// Native layout: int64_t _begin; int64_t _end (TIME64 values); uint64_t _size;
    /// int8_t _status.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMS_CLIPCOPYSIZE_EX
    {
        public long _begin;
        public long _end;
        public ulong _size;
        public sbyte _status;

        public static PARAMS_CLIPCOPYSIZE_EX create()
        {
            return new PARAMS_CLIPCOPYSIZE_EX();
        }

        public static PARAMS_CLIPCOPYSIZE_EX from(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? create() : Marshal.PtrToStructure<PARAMS_CLIPCOPYSIZE_EX>(ptr);
        }

        /// <summary>
        /// Back to the created state: all fields 0.
        /// </summary>
        public void reset()
        {
            this = create();
        }
    }
}
