using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Fisheye lens data of a camera: whether the camera has one, its mount and lens kind, field
    /// of view, image centre and radii, and whether regions of interest are on.
    /// Native layout: int32_t _has (BOOL); uint8_t _mount; uint8_t _lens; int16_t _lensFoV;
    /// uint32_t _centerX, _centerY, _radiusX, _radiusY; int32_t _ROIs (BOOL).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAM_FISHEYEINFO
    {
        public int _has;
        public byte _mount;
        public byte _lens;
        public short _lensFoV;
        public uint _centerX;
        public uint _centerY;
        public uint _radiusX;
        public uint _radiusY;
        public int _ROIs;

        public static PARAM_FISHEYEINFO create()
        {
            return new PARAM_FISHEYEINFO();
        }
    }
}
