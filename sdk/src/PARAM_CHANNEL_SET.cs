using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// A set of channel numbers: _count ints at _channels. One built from int[] owns its buffer
    /// (HGlobal) until free(); one handed over by the native side is only read.
    /// Native layout: int32_t _count; int32_t* _channels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAM_CHANNEL_SET
    {
        public int _count;
        public IntPtr _channels;

        /// <summary>
        /// Copies the numbers into a new buffer; null or empty gives no buffer.
        /// </summary>
        public static explicit operator PARAM_CHANNEL_SET(int[] channels)
        {
            PARAM_CHANNEL_SET p = new PARAM_CHANNEL_SET();
            if (channels != null && channels.Length > 0)
            {
                p._channels = Marshal.AllocHGlobal(sizeof(int) * channels.Length);
                Marshal.Copy(channels, 0, p._channels, channels.Length);
                p._count = channels.Length;
            }
            return p;
        }

        /// <summary>
        /// Copies the numbers out; an empty set gives an empty array, never null.
        /// </summary>
        public static explicit operator int[](PARAM_CHANNEL_SET p)
        {
            int[] channels = new int[p._channels != IntPtr.Zero && p._count > 0 ? p._count : 0];
            if (channels.Length > 0)
                Marshal.Copy(p._channels, channels, 0, channels.Length);
            return channels;
        }

        public bool free()
        {
            if (_channels != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_channels);
                _channels = IntPtr.Zero;
            }
            _count = 0;
            return true;
        }
    }
}
