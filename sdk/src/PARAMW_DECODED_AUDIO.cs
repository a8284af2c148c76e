/*
 * Decoded audio description: five 16-bit fields, then, with Pack = 1, the data pointer at offset
 * 10 and a pointer through which the unsigned int size is read or written.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAMW_DECODED_AUDIO
    {
        /// AUDIO_CODEC->int
        public ushort _codec;

        /// AUDIO_SAMPLING_FREQ->int
        public ushort _sampling;

        /// AUDIO_CHANNEL->int
        public ushort _channel;

        /// ushort
        public ushort _countPerSec;

        /// ushort
        public ushort _bitsPerSample;

        /// void*
        public System.IntPtr _lpDecompData;

        /// PUINT->unsigned int*
        public System.IntPtr _lpDecompSize;
    }
}
