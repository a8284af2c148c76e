using System;
using System.Runtime.InteropServices;

namespace solnevo
{
    /// <summary>
    /// Kinds of the core library's save-video option tables. The description look-ups (count, name,
    /// value) read types 0..3 as codec, codec base, resolution and aspect ratio; the range look-up
    /// (Core.saveVideoOptionRange) reads types 0..2 as bitrate, key frame interval and quality and
    /// type 3 as the file size range of a codec.
    /// </summary>
    public enum SAVE_VIDEO_OPTION_TYPE
    {
        SAVE_VIDEO_OPTION_CODEC = 0,
        SAVE_VIDEO_OPTION_CODEC_BASE = 1,
        SAVE_VIDEO_OPTION_RESOLUTION = 2,
        SAVE_VIDEO_OPTION_RANGE = 3,
    }

    /// <summary>
    /// Why the video saver stopped (PK_CALLBACK_FN_ON_STOP). NONE: not stopped; valid() holds for
    /// every reported reason.
    /// </summary>
    public struct SAVE_VIDEO_STOP_REASON
    {
        public const int NONE = -1;
        public const int VIDEO_SAVE_STOP_REASON_UNDEFINED = 0;
        public const int VIDEO_SAVE_STOP_REASON_COMPLETED = 1;
        public const int VIDEO_SAVE_STOP_REASON_CANCELED = 2;
        public const int VIDEO_SAVE_STOP_REASON_SOURCE_RELEASED = 3;
        public const int VIDEO_SAVE_STOP_REASON_FAILED_TO_GET_IMAGES = 4;
        public const int VIDEO_SAVE_STOP_REASON_ERROR = 5;
        public const int VIDEO_SAVE_STOP_REASON_FATAL = 6;
        /// <summary>The output reached its size limit (without splitting).</summary>
        public const int STORAGE_LIMIT = 7;
        public const int COUNT = 8;

        private int _value;

        public SAVE_VIDEO_STOP_REASON(int v) { _value = v; }

        public static implicit operator int(SAVE_VIDEO_STOP_REASON r) { return r._value; }
        public static implicit operator SAVE_VIDEO_STOP_REASON(int v) { return new SAVE_VIDEO_STOP_REASON(v); }

        public static bool valid(int v) { return v >= VIDEO_SAVE_STOP_REASON_UNDEFINED && v < COUNT; }

        public override string ToString() { return _value.ToString(); }
    }

    /// <summary>
    /// The part of the output that failed when the saver stops for VIDEO_SAVE_STOP_REASON_ERROR.
    /// </summary>
    public struct SAVE_VIDEO_STOP_ERROR
    {
        public const int NO_ERROR = 0;
        public const int VIDEO_SAVE_STOP_ERROR_HEADER = 1;
        public const int VIDEO_SAVE_STOP_ERROR_VIDEO = 2;
        public const int VIDEO_SAVE_STOP_ERROR_AUDIO = 3;
        public const int VIDEO_SAVE_STOP_ERROR_BODY = 4;
        public const int VIDEO_SAVE_STOP_ERROR_FOOTER = 5;
        public const int VIDEO_SAVE_STOP_ERROR_UNDEFINED = 6;
        public const int VIDEO_SAVE_STOP_ERROR_ETC = 7;

        private int _value;

        public SAVE_VIDEO_STOP_ERROR(int v) { _value = v; }

        public static implicit operator int(SAVE_VIDEO_STOP_ERROR e) { return e._value; }
        public static implicit operator SAVE_VIDEO_STOP_ERROR(int v) { return new SAVE_VIDEO_STOP_ERROR(v); }

        public override string ToString() { return _value.ToString(); }
    }

    /// <summary>
    /// Who asked the saver to stop (PK_CALLBACK_FN_ON_STOP_REQUESTED). The request sources share the
    /// values of the requests: the user's agent stops (AGENT_QUERY = STOP), the server cancels
    /// (STOP_FROM_SERVER = CANCEL) or times out (BY_SERVER = TIME_OUT).
    /// </summary>
    public struct SAVE_VIDEO_STOP_REQ
    {
        public const int NONE = 0;
        public const int VIDEO_SAVE_STOP_REQ_CANCEL = 1;
        public const int VIDEO_SAVE_STOP_REQ_STOP = 2;
        public const int VIDEO_SAVE_STOP_REQ_TIME_OUT = 3;
        public const int AGENT_QUERY = VIDEO_SAVE_STOP_REQ_STOP;
        public const int STOP_FROM_SERVER = VIDEO_SAVE_STOP_REQ_CANCEL;
        public const int BY_SERVER = VIDEO_SAVE_STOP_REQ_TIME_OUT;

        private int _value;

        public SAVE_VIDEO_STOP_REQ(int v) { _value = v; }

        public static implicit operator int(SAVE_VIDEO_STOP_REQ r) { return r._value; }
        public static implicit operator SAVE_VIDEO_STOP_REQ(int v) { return new SAVE_VIDEO_STOP_REQ(v); }

        public override string ToString() { return _value.ToString(); }
    }

    /// <summary>
    /// SaveVideoOption as the core library takes it (Core.startSaveVideo). bools are 4-byte ints.
    /// Native layout: int32_t codec, codecBase; uint32_t resolution (width &lt;&lt; 16 | height, 0 = as the
    /// source); int32_t aspectRatio, interpolation, bitrate, keyInterval, quality, maxFileSize (MiB),
    /// fileSplit, fileLimit, includeAudio, usePreview; void *parentHandle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAM_SAVE_VIDEO
    {
        /// <summary>The codec ids of the core library's option table.</summary>
        public enum VIDEO_CODEC
        {
            MJPEG = 1,
            MPEG4 = 2,
            H264 = 3,
        }

        public int _codec;
        public int _codecBase;
        public uint _resolution;
        public int _aspectRatio;
        public int _interpolation;
        public int _bitrate;
        public int _keyInterval;
        public int _quality;
        public int _maxFileSize;
        public int _fileSplit;
        public int _fileLimit;
        public int _includeAudio;
        public int _usePreview;
        public IntPtr _parentHandle;

        public static explicit operator PARAM_SAVE_VIDEO(SaveVideoOption o)
        {
            return new PARAM_SAVE_VIDEO
            {
                _codec = o.Codec,
                _codecBase = o.CodecBase,
                _resolution = o.Resolution,
                _aspectRatio = o.AspectRatio,
                _interpolation = o.Interpolation ? 1 : 0,
                _bitrate = o.Bitrate,
                _keyInterval = o.KeyInterval,
                _quality = o.Quality,
                _maxFileSize = o.MaxFileSize,
                _fileSplit = o.FileSplit ? 1 : 0,
                _fileLimit = o.FileLimit ? 1 : 0,
                _includeAudio = o.IncludeAudio ? 1 : 0,
                _usePreview = o.UsePreview ? 1 : 0,
                _parentHandle = o.ParentHandle,
            };
        }
    }

    public static class PARAM_SAVE_VIDEO_EXTENSION
    {
        /// <summary>The save dialog's filter for the container the codec is written in.</summary>
        public static string containerFileFilter(PARAM_SAVE_VIDEO.VIDEO_CODEC codec)
        {
            switch (codec)
            {
                case PARAM_SAVE_VIDEO.VIDEO_CODEC.H264: return "MP4 (*.mp4)|*.mp4";
                default: return "AVI (*.avi)|*.avi";
            }
        }
    }
}
