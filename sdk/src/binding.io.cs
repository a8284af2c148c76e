/*
 * Moves privacy zone lists between a managed class and a packed pointer-and-count struct for
 * native code. Building the struct from a List converts each PrivacyZoneInfo into a
 * PRIVACY_ZONE_INFO stored behind _content; the implicit conversion back reads _length elements
 * and converts each into a new list. free releases every element first, then the buffer, and
 * clears the count only if the buffer free succeeds. PrivacyZoneInfo holds a channel and a copied
 * list of float rectangles and compares by value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sdk
{
    /// <summary>
    /// Sequential layout with Pack = 1 sets the field order and removes padding, so _content,
    /// _length and _fnAlloc must keep their declared order to match the native struct.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct PRIVACY_ZONE_INFO_ARRAY : IGCHandleManagerFreeable
    {
        /// <summary>
        /// Default allocator: builds a buffer of size PRIVACY_ZONE_INFO elements, each set up by
        /// PRIVACY_ZONE_INFO.create(), and returns its pointer.
        /// </summary>
        static public System.IntPtr FnAlloc(uint size)
        {
            System.IntPtr p = new System.IntPtr();
            return PointerExtension.alloc<PRIVACY_ZONE_INFO>(ref p, (int)size, () => { return PRIVACY_ZONE_INFO.create(); });
        }
        public PRIVACY_ZONE_INFO_ARRAY(System.IntPtr content = new System.IntPtr(), uint length = 0, FN_BUF_ALLOC fnAlloc = null)
        {
            _content = content;
            _length = length;
            // A null allocator falls back to FnAlloc, so this constructor never leaves _fnAlloc
            // null.
            _fnAlloc = fnAlloc == null ? FnAlloc : fnAlloc;
        }
        public PRIVACY_ZONE_INFO_ARRAY(System.Collections.Generic.List<PrivacyZoneInfo> list)
        {
            _content = PointerExtension.toPointer<PRIVACY_ZONE_INFO, PrivacyZoneInfo>(list, (PrivacyZoneInfo pzi) => { return (PRIVACY_ZONE_INFO)pzi; });
            _length = (uint)CollectionExtension.count(list);
            _fnAlloc = FnAlloc;
        }
        static public PRIVACY_ZONE_INFO_ARRAY create()
        {
            // Since IntPtr cannot be null, the null argument binds to the List constructor, so the
            // result depends on how toPointer and count treat a null list.
            return new PRIVACY_ZONE_INFO_ARRAY(null);
        }
        static public bool valid(PRIVACY_ZONE_INFO_ARRAY p)
        {
            // Both a valid pointer and a non-zero count are required, so a buffer with zero
            // elements counts as invalid.
            return PointerExtension.valid(p._content) && p._length != 0;
        }
        public bool Valid { get { return valid(this); } }
        static public implicit operator List<PrivacyZoneInfo>(PRIVACY_ZONE_INFO_ARRAY p) { return PointerExtension.from<PRIVACY_ZONE_INFO, PrivacyZoneInfo>(new List<PrivacyZoneInfo>(), p._content, (int)p._length, (PRIVACY_ZONE_INFO rf) => { return (PrivacyZoneInfo)rf; }) as List<PrivacyZoneInfo>; }
        static public implicit operator PRIVACY_ZONE_INFO_ARRAY(List<PrivacyZoneInfo> l) { return new PRIVACY_ZONE_INFO_ARRAY(l); }
        public System.IntPtr _content;      // list<PRIVACY_ZONE_INFO>
        public uint _length;                // number of elements in list
        public FN_BUF_ALLOC _fnAlloc;       // function to allocate buffer for this instance
    #region IGCHandleManagerFreeable
        /// <summary>
        /// Elements are freed before the buffer because they are read out of it; reversing the
        /// order would read released memory. A failed buffer free leaves _length unchanged.
        /// </summary>
        public bool free()
        {
            if (PointerExtension.valid(_content))
                PointerExtension.for_<PRIVACY_ZONE_INFO>(_content, MathExtension.toInt32(_length),
                    (PRIVACY_ZONE_INFO info) =>
                    {
                        info.free();
                    });
            bool res = PointerExtension.free(ref _content);
            if(res)
                _length = 0;
            return res;
        }
        /// <summary>
        /// The result of free is ignored, and the default allocator is restored even if a custom
        /// one was set.
        /// </summary>
        public void reset() { free(); _fnAlloc = FnAlloc;}
        #endregion
    };

    /// <summary>
    /// The struct denotes the info of the privacy zones. 
    /// </summary>
    public class PrivacyZoneInfo : System.IEquatable<PrivacyZoneInfo>, System.ICloneable
    {
        public PrivacyZoneInfo() { }
        /// <summary>
        /// The list is cloned so later changes to the caller's list do not alter this zone info.
        /// </summary>
        public PrivacyZoneInfo(int channel, List<RectF> rects) { _channel = channel; _rects = CollectionExtension.clone(rects); }
        public PrivacyZoneInfo(PRIVACY_ZONE_INFO p) { _channel = p._channel; _rects = p._rects; }

        /// <summary>
        /// The channelID of the camera.
        /// </summary>
        public int Channel { get { return _channel; } set { InterlockedExtension.exchange(ref _channel, value); } }
        /// <summary>
        /// The position of privacy zones. 
        /// </summary>
        public List<RectF> Zones { get { return _rects; } set { _rects = CollectionExtension.clone(value); } }

        /// <summary>
        /// -1 is the channel until one is assigned.
        /// </summary>
        private int _channel = -1;
        private System.Collections.Generic.List<RectF> _rects = new List<RectF>();

        #region IEquatable_Interface
        /// <summary>
        /// Equality needs the same channel and equal rectangle lists as judged by the equals
        /// extension; GetHashCode below combines the same two fields.
        /// </summary>
        public bool Equals(PrivacyZoneInfo other) { return other != null && _channel == other._channel && _rects.equals(other._rects); }
        public override bool Equals(object obj) { return Equals(obj as PrivacyZoneInfo); }
        public override int GetHashCode() { return (int)Hash.combine(0, _channel).combine_collection(_rects); }
        /// <summary>
        /// Clone goes through the constructor, which clones the rectangle list instead of sharing
        /// it.
        /// </summary>
        public object Clone() { return new PrivacyZoneInfo(this._channel, this._rects); }
        #endregion
    }
    static public class PRIVACY_ZONE_INFO_EXTENSION
    {
        /// <summary>
        /// Wraps the struct value in a ScopedNullable for scoped use.
        /// </summary>
        static public ScopedNullable<PRIVACY_ZONE_INFO> @scoped(this ref PRIVACY_ZONE_INFO p)
        {
            return new ScopedNullable<PRIVACY_ZONE_INFO>(p);
        }
    }
    static public class PRIVACY_ZONE_INFO_ARRAY_EXTENSION
    {
        static public ScopedNullable<PRIVACY_ZONE_INFO_ARRAY> @scoped(this ref PRIVACY_ZONE_INFO_ARRAY p)
        {
            return new ScopedNullable<PRIVACY_ZONE_INFO_ARRAY>(p);
        }
    }
}
