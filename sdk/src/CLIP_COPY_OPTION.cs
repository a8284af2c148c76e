using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Options of an encrypted clip copy (storage_encryptCopyClip): password, destination path,
    /// cameras and scope. The strings and the camera list own their buffers until free().
    /// Native layout: STRING_VL _password; STRING_VL _path; CAMERA_LIST _cameras;
    /// int64_t _begin; int64_t _end (TIME64 values).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CLIP_COPY_OPTION : IGCHandleManagerFreeable
    {
        public STRING_VL _password;
        public STRING_VL _path;
        public CAMERA_LIST _cameras;
        public long _begin;
        public long _end;

        public CLIP_COPY_OPTION(STRING_VL password, STRING_VL path, CAMERA_LIST cameras, long begin, long end)
        {
            _password = password;
            _path = path;
            _cameras = cameras;
            _begin = begin;
            _end = end;
        }

        /// <summary>
        /// Empty strings, no cameras, scope 0 to 0.
        /// </summary>
        public static CLIP_COPY_OPTION create()
        {
            return new CLIP_COPY_OPTION(new STRING_VL(System.IntPtr.Zero, 0, null), new STRING_VL(System.IntPtr.Zero, 0, null), new CAMERA_LIST(), 0, 0);
        }

        #region IGCHandleManagerFreeable
        public bool free()
        {
            bool res = _password.free();
            res = _path.free() && res;
            return _cameras.free() && res;
        }
        public void reset() { _password.reset(); _path.reset(); _cameras.free(); }
        #endregion
    }

    static public class CLIP_COPY_OPTION_EXTENSION
    {
        static public ScopedNullable<CLIP_COPY_OPTION> @scoped(this CLIP_COPY_OPTION p)
        {
            return new ScopedNullable<CLIP_COPY_OPTION>(p);
        }
    }
}
