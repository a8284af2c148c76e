using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// A compressed frame as the watch library and the decoder take it: host camera, time tick,
    /// frame type, field and VOL-header flags, image size, decoder kind and the _szBuffer bytes
    /// at _lpBuffer.
    /// Native layout: uint8_t _hostcamera; int64_t _tmTick; uint8_t _frameType (FRAME_TYPE);
    /// uint8_t _byField; uint8_t _fvolHeader; uint16_t _cxImage; uint16_t _cyImage;
    /// uint8_t _decoder; void* _lpBuffer; uint32_t _szBuffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMWS_FRAMEINFO
    {
        public byte _hostcamera;
        public long _tmTick;
        public FRAME_TYPE _frameType;
        public byte _byField;
        public byte _fvolHeader;
        public ushort _cxImage;
        public ushort _cyImage;
        public byte _decoder;
        public IntPtr _lpBuffer;
        public uint _szBuffer;
    }
}
