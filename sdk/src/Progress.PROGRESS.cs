using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Progress of a clip copy (CB_ASYNC_RESPONSE_CLIPCOPY_PROGRESS, lparam): percent and stage.
    /// Native layout: int32_t _progress, _step.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PROGRESS
    {
        public int _progress;
        public int _step;

        public static PROGRESS create()
        {
            return new PROGRESS();
        }

        public static PROGRESS from(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? create() : Marshal.PtrToStructure<PROGRESS>(ptr);
        }
    }
}
