using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// One frame as the storage library hands it to the frame callbacks (lparam points at one
    /// FRAME). _data is the library's buffer and lives only during the callback, so FrameElement
    /// copies it. Natural alignment (x64), 208 bytes:
    /// <code>
    ///   0  SPOT     _spot          { uint32 _segmentId; (4 pad) uint64 _time (TIME64); uint32 _tick; (4 pad) }
    ///  24  void*    _data          compressed frame bytes
    ///  32  uint32   _length        bytes at _data
    ///  36  int32    _display       BOOL: shown, or only decoded
    ///  40  uint16   _width
    ///  42  uint16   _height
    ///  44  uint8    _hostCamera    0xFF: none
    ///  45  uint8    _streamId
    ///  46  uint8    _frameType     FRAME_TYPE
    ///  47  uint8    _decoder       decoder kind (PARAMWS_FRAMEINFO._decoder)
    ///  48  uint8    _field         (PARAMWS_FRAMEINFO._byField)
    ///  49  uint8    _volHeader     (PARAMWS_FRAMEINFO._fvolHeader)
    ///  50  uint16   _title[64]     UTF-16 camera title, 0-terminated
    /// 180  PARAM_FISHEYEINFO _fishEye (28 bytes)
    /// </code>
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FRAME
    {
        public const int TITLE_LENGTH = 64;

        public SPOT _spot;
        public IntPtr _data;
        public uint _length;
        public int _display;
        public ushort _width;
        public ushort _height;
        public byte _hostCamera;
        public byte _streamId;
        public FRAME_TYPE _frameType;
        public byte _decoder;
        public byte _field;
        public byte _volHeader;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TITLE_LENGTH)]
        public string _title;
        public PARAM_FISHEYEINFO _fishEye;

        /// <summary>
        /// An INVALID frame with no data, no camera and an invalid spot.
        /// </summary>
        public static FRAME create()
        {
            FRAME f = new FRAME();
            f._spot = SPOT.create();
            f._data = IntPtr.Zero;
            f._length = 0;
            f._display = BOOL.FALSE;
            f._hostCamera = byte.MaxValue;
            f._frameType = FRAME_TYPE.INVALID;
            f._title = "";
            f._fishEye = PARAM_FISHEYEINFO.create();
            return f;
        }

        /// <summary>
        /// Copies the FRAME at ptr; a null pointer gives create(). _data still points into the
        /// library's buffer.
        /// </summary>
        public static FRAME from(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
                return FRAME.create();

            return (FRAME)Marshal.PtrToStructure(ptr, typeof(FRAME));
        }
    }
}
