using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// The privacy zones of one channel: the channel and its zone rectangles.
    /// Native layout: int32_t _channel; RECT_F_ARRAY _rects.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PRIVACY_ZONE_INFO : IGCHandleManagerFreeable
    {
        public int _channel;
        public RECT_F_ARRAY _rects;

        /// <summary>
        /// Channel -1 and no rectangles, with the default allocator.
        /// </summary>
        public static PRIVACY_ZONE_INFO create()
        {
            PRIVACY_ZONE_INFO p;
            p._channel = -1;
            p._rects = new RECT_F_ARRAY(IntPtr.Zero, 0, null);
            return p;
        }

        /// <summary>
        /// Copies the zones into a new rectangle buffer that this value owns until free().
        /// </summary>
        public static explicit operator PRIVACY_ZONE_INFO(PrivacyZoneInfo info)
        {
            PRIVACY_ZONE_INFO p = create();
            if (info != null)
            {
                p._channel = info.Channel;
                p._rects = new RECT_F_ARRAY(info.Zones);
            }
            return p;
        }

        public static explicit operator PrivacyZoneInfo(PRIVACY_ZONE_INFO p)
        {
            return new PrivacyZoneInfo(p);
        }

        #region IGCHandleManagerFreeable
        public bool free() { return _rects.free(); }
        public void reset() { _rects.reset(); }
        #endregion
    }

    /// <summary>
    /// A native list of RECT_F: _length entries at _content. The native side fills one through
    /// _fnAlloc(n), which returns zeroed room for n entries. Buffers come from PointerExtension
    /// (GCHandleManager pinned memory) and free() gives them back.
    /// Native layout: RECT_F* _content; uint32_t _length; RECT_F* (*_fnAlloc)(uint32_t count).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT_F_ARRAY : IGCHandleManagerFreeable
    {
        static public IntPtr FnAlloc(uint size)
        {
            IntPtr p = new IntPtr();
            return PointerExtension.alloc<RECT_F>(ref p, (int)size, () => { return new RECT_F(); });
        }
        /// <summary>
        /// One delegate for the default allocator, kept alive for as long as the process.
        /// </summary>
        static private readonly FN_BUF_ALLOC _defaultFnAlloc = FnAlloc;

        public RECT_F_ARRAY(IntPtr content = new IntPtr(), uint length = 0, FN_BUF_ALLOC fnAlloc = null)
        {
            _content = content;
            _length = length;
            _fnAlloc = fnAlloc ?? _defaultFnAlloc;
        }

        /// <summary>
        /// Copies the rectangles (null entries skipped) into a new buffer owned by this value.
        /// </summary>
        public RECT_F_ARRAY(List<RectF> rects) : this(IntPtr.Zero, 0, null)
        {
            var list = rects?.FindAll((RectF r) => { return r != null; });
            _content = PointerExtension.toPointer<RECT_F, RectF>(list, (RectF r) => { return (RECT_F)r; });
            _length = PointerExtension.valid(_content) ? (uint)list.Count : 0;
        }

        public IntPtr _content;         // RECT_F[_length]
        public uint _length;            // number of elements
        public FN_BUF_ALLOC _fnAlloc;   // function to allocate buffer for this instance

        /// <summary>
        /// Copies _length native entries into a new managed list.
        /// </summary>
        public static implicit operator List<RectF>(RECT_F_ARRAY p)
        {
            var list = new List<RectF>();
            if (PointerExtension.valid(p._content))
                PointerExtension.from<RECT_F, RectF>(list, p._content, (int)p._length, (RECT_F r) => { return (RectF)r; });
            return list;
        }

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
