using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Audio format of an opened audio output (ON_AUDIO_OUT_OPEN_RESULT, lparam): the audio
    /// channel and its PCM format.
    /// Native layout: int32_t _channel; uint16_t _formatTag; uint16_t _channels;
    /// uint32_t _samplesPerSec; uint16_t _bitsPerSample.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMW_AUDIOINFO
    {
        public int _channel;
        public ushort _formatTag;
        public ushort _channels;
        public uint _samplesPerSec;
        public ushort _bitsPerSample;
    }
}
