using System;

namespace sdk
{
    /// <summary>
    /// A frame from the storage library with its own copy of the compressed data (the library's
    /// buffer lives only during the callback). Dispose frees the copy. Discard and Dummy are
    /// flags of the player's own; Display starts as the library gave it.
    /// </summary>
    public class FrameElement : DisposableBase, ICloneable
    {
        private FRAME _frame;
        private bool _discard;
        private bool _dummy;

        /// <summary>
        /// An INVALID frame with no data.
        /// </summary>
        public FrameElement()
        {
            _frame = FRAME.create();
        }

        /// <summary>
        /// Copies the frame and the _length bytes at its _data.
        /// </summary>
        public FrameElement(ref FRAME frame)
        {
            _frame = frame;
            _frame._data = PointerExtension.copy(frame._data, (int)frame._length);
            if (!_frame._data.valid())
                _frame._length = 0;
        }

        private FrameElement(FRAME_TYPE type) : this()
        {
            _frame._frameType = type;
        }

        ~FrameElement()
        {
            Dispose(false);
        }

        /// <summary>
        /// Marker frames; each read gives a new instance.
        /// </summary>
        public static FrameElement End { get { return new FrameElement(FRAME_TYPE.END); } }
        public static FrameElement Invalid { get { return new FrameElement(FRAME_TYPE.INVALID); } }

        public Spot Spot { get { return new Spot(ref _frame._spot); } }
        public Time Time { get { return (Time)_frame._spot._time; } }
        public uint Tick { get { return _frame._spot._tick; } }
        public uint SegmentId { get { return _frame._spot._segmentId; } }
        public byte HostCamera { get { return _frame._hostCamera; } }
        public int StreamId { get { return _frame._streamId; } }
        public CameraSpot CameraSpot { get { return new CameraSpot(HostCamera, Spot); } }
        public CameraStreamSpot CameraStreamSpot { get { return new CameraStreamSpot(HostCamera, StreamId, Spot); } }
        public ushort Width { get { return _frame._width; } }
        public ushort Height { get { return _frame._height; } }
        public string Title { get { return _frame._title ?? ""; } }
        public FRAME_TYPE FrameType { get { return _frame._frameType; } }

        public bool IsVideo { get { return FrameType.isIFrame() || FrameType.isPFrame() || FrameType.isBFrame() || FrameType.isX2Frame(); } }
        public bool IsEnd { get { return FrameType == FRAME_TYPE.END; } }
        public bool IsInvalid { get { return FrameType == FRAME_TYPE.INVALID; } }
        /// <summary>
        /// A real frame (not a marker) of a valid camera, stream and spot.
        /// </summary>
        public bool Valid { get { return !IsInvalid && !IsEnd && CameraStreamSpot.Valid; } }

        public bool Discard { get { return _discard; } set { _discard = value; } }
        public bool Display { get { return BOOL.IsTrue(_frame._display); } set { _frame._display = (int)(BOOL)value; } }
        public bool Dummy { get { return _dummy; } set { _dummy = value; } }

        /// <summary>
        /// This object's copy of the compressed data; IntPtr.Zero when there is none or after
        /// Dispose.
        /// </summary>
        public IntPtr RawFrameData { get { return _frame._data; } }
        public uint RawFrameDataLength { get { return _frame._length; } }

        public FishEyeInfo FishEyeInfo { get { return new FishEyeInfo(ref _frame._fishEye); } }

        public static explicit operator FrameElement(FRAME frame)
        {
            return new FrameElement(ref frame);
        }

        public static implicit operator PARAMWS_FRAMEINFO(FrameElement fe)
        {
            PARAMWS_FRAMEINFO p = new PARAMWS_FRAMEINFO();
            p._hostcamera = fe._frame._hostCamera;
            p._tmTick = fe._frame._spot._tick;
            p._frameType = fe._frame._frameType;
            p._byField = fe._frame._field;
            p._fvolHeader = fe._frame._volHeader;
            p._cxImage = fe._frame._width;
            p._cyImage = fe._frame._height;
            p._decoder = fe._frame._decoder;
            p._lpBuffer = fe._frame._data;
            p._szBuffer = fe._frame._length;
            return p;
        }

        /// <summary>
        /// A new element with its own copy of the data and the same flags.
        /// </summary>
        public object Clone()
        {
            FrameElement fe = new FrameElement(ref _frame);
            fe._discard = _discard;
            fe._dummy = _dummy;
            return fe;
        }

        public override string ToString()
        {
            return string.Format("[{0}] {1:D04}x{2:D04} <Ch.{3:D02}({4:D02})> {5}", FrameType, Width, Height, HostCamera, StreamId, Spot);
        }

        protected override void onDisposingUnmanaged(bool disposing)
        {
            if (_frame._data.valid())
            {
                PointerExtension.free(ref _frame._data);
                _frame._length = 0;
            }
        }
    }

    /// <summary>
    /// Kinds of FRAME_TYPE. FRAME_TYPE names I, WIS_AUDIO, END and INVALID; the other video
    /// frame types have the values P = 1, B = 2 and X2 = 3.
    /// </summary>
    public static class FRAME_TYPE_EXTENSION
    {
        public static bool isIFrame(this FRAME_TYPE type) { return type == FRAME_TYPE.I; }
        public static bool isPFrame(this FRAME_TYPE type) { return (byte)type == 1; }
        public static bool isBFrame(this FRAME_TYPE type) { return (byte)type == 2; }
        public static bool isX2Frame(this FRAME_TYPE type) { return (byte)type == 3; }
    }

    public static class FrameElementExtension
    {
        /// <summary>
        /// Null-safe: a null frame reports false.
        /// </summary>
        public static bool valid(this FrameElement fe)
        {
            return fe?.Valid ?? false;
        }
    }
}
