using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// The cameras of a clip copy: _count camera numbers at _cameras. One built from a ChannelSet
    /// owns its buffer (HGlobal) until free().
    /// Native layout: int32_t _count; int32_t* _cameras.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CAMERA_LIST
    {
        public int _count;
        public IntPtr _cameras;

        /// <summary>
        /// The camera numbers; an empty list gives an empty array.
        /// </summary>
        public static int[] toArray(CAMERA_LIST p)
        {
            int[] cameras = new int[p._cameras != IntPtr.Zero && p._count > 0 ? p._count : 0];
            if (cameras.Length > 0)
                Marshal.Copy(p._cameras, cameras, 0, cameras.Length);
            return cameras;
        }

        /// <summary>
        /// Copies the cameras into a new buffer; a null or empty set gives no buffer.
        /// </summary>
        public static explicit operator CAMERA_LIST(ChannelSet chs)
        {
            CAMERA_LIST p = new CAMERA_LIST();
            int[] cameras = (chs != null && chs.Count > 0) ? (int[])chs : null;
            if (cameras != null)
            {
                p._cameras = Marshal.AllocHGlobal(sizeof(int) * cameras.Length);
                Marshal.Copy(cameras, 0, p._cameras, cameras.Length);
                p._count = cameras.Length;
            }
            return p;
        }

        public bool free()
        {
            if (_cameras != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_cameras);
                _cameras = IntPtr.Zero;
            }
            _count = 0;
            return true;
        }
    }
}
