using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// When a clip expires and the lists of internal and external servers that tell the time
    /// (storage_getClipExpirationInfo fills the lists through their allocators).
    /// Native layout: uint64_t _time (TIME64 value); SERVER_INFO_ARRAY _internal;
    /// SERVER_INFO_ARRAY _external.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CLIP_TIME_EXPIRATION_INFO_EX : IGCHandleManagerFreeable
    {
        public ulong _time;
        public SERVER_INFO_ARRAY _internal;
        public SERVER_INFO_ARRAY _external;

        /// <summary>
        /// Time 0 and two empty lists with the default allocator.
        /// </summary>
        public static CLIP_TIME_EXPIRATION_INFO_EX create()
        {
            CLIP_TIME_EXPIRATION_INFO_EX p;
            p._time = 0;
            p._internal = new SERVER_INFO_ARRAY(System.IntPtr.Zero, 0, null);
            p._external = new SERVER_INFO_ARRAY(System.IntPtr.Zero, 0, null);
            return p;
        }

        #region IGCHandleManagerFreeable
        public bool free()
        {
            bool res = _internal.free();
            return _external.free() && res;
        }
        public void reset() { _internal.reset(); _external.reset(); }
        #endregion
    }

    static public class CLIP_TIME_EXPIRATION_INFO_EX_EXTENSION
    {
        /// <summary>
        /// The value is copied: pass the filled struct back with set() before the scope ends.
        /// </summary>
        static public Reseter<CLIP_TIME_EXPIRATION_INFO_EX> @scoped(this ref CLIP_TIME_EXPIRATION_INFO_EX p)
        {
            return new Reseter<CLIP_TIME_EXPIRATION_INFO_EX>(p);
        }
    }
}
