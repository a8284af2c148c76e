using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Why a clip copy failed (lparam): the copy context, the error code and the
    /// STORAGE_GENERATION whose code table _ec belongs to.
    /// Native layout: int32_t _contextId, _ec, _generation.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CLIP_COPY_ERROR_INFO
    {
        public int _contextId;
        public int _ec;
        public int _generation;

        public static CLIP_COPY_ERROR_INFO create()
        {
            CLIP_COPY_ERROR_INFO p;
            p._contextId = 0;
            p._ec = 0;
            p._generation = STORAGE_GENERATION.create();
            return p;
        }

        public static CLIP_COPY_ERROR_INFO from(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? create() : Marshal.PtrToStructure<CLIP_COPY_ERROR_INFO>(ptr);
        }

        public override string ToString()
        {
            return $"context:{_contextId}, error:{_ec}, generation:{_generation}";
        }
    }
}
