using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Codec of the audio being transmitted, taken from the PARAMW_AUDIOINFO of the opened output.
    /// Native layout: uint16_t _formatTag; uint16_t _channels; uint32_t _samplesPerSec;
    /// uint16_t _bitsPerSample.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMWS_AUDIOCODECINFO
    {
        public ushort _formatTag;
        public ushort _channels;
        public uint _samplesPerSec;
        public ushort _bitsPerSample;

        public static explicit operator PARAMWS_AUDIOCODECINFO(PARAMW_AUDIOINFO info)
        {
            PARAMWS_AUDIOCODECINFO p;
            p._formatTag = info._formatTag;
            p._channels = info._channels;
            p._samplesPerSec = info._samplesPerSec;
            p._bitsPerSample = info._bitsPerSample;
            return p;
        }
    }
}
