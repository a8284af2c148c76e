using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// One frame for the decoder (decompress_v2): _dwSize is the struct size, then camera,
    /// decoder kind, frame type, field and VOL-header flags, image size, _lpCompSize compressed
    /// bytes at _lpCompData, the output buffer, the presentation tick and the thread count.
    /// Native layout: uint32_t _dwSize; uint16_t _camId; uint8_t _decoderType;
    /// uint8_t _byFrameType (FRAME_TYPE); uint8_t _byField; uint8_t _byVolHeader;
    /// uint16_t _imgWidth; uint16_t _imgHeight; void* _lpCompData; uint32_t _lpCompSize;
    /// void* _lpDecompData; int64_t _pts; uint8_t _threadsCount.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMD_DECODERS_V2
    {
        public uint _dwSize;
        public ushort _camId;
        public byte _decoderType;
        public FRAME_TYPE _byFrameType;
        public byte _byField;
        public byte _byVolHeader;
        public ushort _imgWidth;
        public ushort _imgHeight;
        public IntPtr _lpCompData;
        public uint _lpCompSize;
        public IntPtr _lpDecompData;
        public long _pts;
        public byte _threadsCount;

        /// <summary>
        /// Sized, empty, an INVALID frame type and one thread.
        /// </summary>
        public static PARAMD_DECODERS_V2 create()
        {
            PARAMD_DECODERS_V2 p = new PARAMD_DECODERS_V2();
            p._dwSize = (uint)Marshal.SizeOf(typeof(PARAMD_DECODERS_V2));
            p._byFrameType = FRAME_TYPE.INVALID;
            p._threadsCount = 1;
            return p;
        }
    }
}
