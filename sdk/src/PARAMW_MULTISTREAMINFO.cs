using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// One stream of a camera (watch_getMultiStreamInfo): resolution packed as in VideoResolution
    /// (width high 16 bits, height low 16 bits), frame rate, bit rate and codec.
    /// Native layout: uint32_t _resolution; uint16_t _fps; uint32_t _bitrate; uint8_t _codec.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMW_MULTISTREAMINFO
    {
        public uint _resolution;
        public ushort _fps;
        public uint _bitrate;
        public byte _codec;
    }
}
