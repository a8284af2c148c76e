using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// A section (split file) of a clip copy (CB_CLIPCOPY_SECTION_STARTED/FINISHED, lparam): the
    /// copy instance, the zero-based section index and the number of sections.
    /// Native layout: int32_t _instance, _section, _total.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CLIP_COPY_SECTION
    {
        public int _instance;
        public int _section;
        public int _total;

        public static CLIP_COPY_SECTION create()
        {
            return new CLIP_COPY_SECTION();
        }

        public static CLIP_COPY_SECTION from(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? create() : Marshal.PtrToStructure<CLIP_COPY_SECTION>(ptr);
        }

        public override string ToString()
        {
            return $"instance:{_instance}, section:{_section}/{_total}";
        }
    }
}
