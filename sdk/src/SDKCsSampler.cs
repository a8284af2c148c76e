/*
 * Declares the integer code groups, callback kinds and fixed-layout structures that managed code
 * exchanges with unmanaged code through interop marshaling. The code groups are structs with no
 * instance fields that only hold constants, so a value travels as a plain int or uint and is
 * compared against these names. The structures carry StructLayout and MarshalAs attributes so
 * their unmanaged size and field order stay fixed. The second namespace groups the fish-eye
 * setting codes apart from the event and status definitions.
 */
namespace sdk
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// NONE and UNKNOWN share 0, so a zero code cannot tell them apart. Each X_ON that has a
    /// matching X_OFF sits one below it, for example MOTION_ON 10 and MOTION_OFF 11, or
    /// VIDEO_LOSS_ON 0x15 (21) and VIDEO_LOSS_OFF 0x16 (22). CAR_SUDDEN_ACCELERATION_OFF (220) is
    /// not one above CAR_SUDDEN_ACCELERATION (0x5c, 92).
    /// </summary>
    public struct STORAGE_EVENT
    {
        public const int NONE = 0;
        public const int UNKNOWN = 0;
        public const int ALARM_IN_ON = 1;
        public const int ALARM_IN_OFF = 2;
        public const int ALARM_IN_BAD_ON = 3;
        public const int ALARM_IN_BAD_OFF = 4;
        public const int MOTION_ON = 10;
        public const int MOTION_OFF = 11;
        public const int OBJECT_TRACK_ON = 12;
        public const int OBJECT_TRACK_OFF = 13;
        public const int VIDEO_INIT = 20;
        public const int VIDEO_LOSS_ON = 0x15;
        public const int VIDEO_LOSS_OFF = 0x16;
        public const int VIDEO_BLIND_ON = 0x17;
        public const int VIDEO_BLIND_OFF = 0x18;
        public const int TAMPER_ON = 0x19;
        public const int TAMPER_OFF = 0x1a;
        public const int TEXT_IN_ON = 30;
        public const int TEXT_IN_OFF = 0x1f;
        public const int RECORDER_BAD_ON = 40;
        public const int RECORDER_BAD_OFF = 0x29;
        public const int STORAGE_FULL_ON = 50;
        public const int STORAGE_FULL_OFF = 0x33;
        public const int STORAGE_ALMOST_FULL_ON = 0x34;
        public const int STORAGE_ALMOST_FULL_OFF = 0x35;
        public const int DISK_BAD = 60;
        public const int DISK_TEMPERATURE_ON = 0x3d;
        public const int DISK_TEMPERATURE_OFF = 0x3e;
        public const int DISK_SMART_ON = 0x3f;
        public const int DISK_SMART_OFF = 0x40;
        public const int DISK_CONFIG_CHANGE = 0x41;
        public const int DISK_ON = 0x42;
        public const int DISK_OFF = 0x43;
        public const int SYSTEM_ALIVE = 70;
        public const int PANIC_ON = 0x47;
        public const int PANIC_OFF = 0x48;
        public const int DC_FAN_ERROR_ON = 0x49;
        public const int DC_FAN_ERROR_OFF = 0x4a;
        public const int SYSTEM_BOOT_UP = 0x4b;
        public const int SYSTEM_RESTART = 0x4c;
        public const int SYSTEM_SHUTDOWN = 0x4d;
        public const int SIPASS_REC_ON = 80;
        public const int SIPASS_REC_OFF = 0x51;
        public const int CAR_OVERSPEED_ON = 90;
        public const int CAR_OVERSPEED_OFF = 0x5b;
        public const int CAR_SUDDEN_ACCELERATION = 0x5c;
        public const int CAR_SUDDEN_STOP = 0x5d;
        public const int CAR_STARTING_WITH_DOORS_OPEN = 0x5e;
        public const int NETWORK_ALARM_ON = 0x80;
        public const int NETWORK_ALARM_OFF = 0x81;
        public const int USER_DEFINED_ALARM_ON = 130;
        public const int USER_DEFINED_ALARM_OFF = 0x83;
        public const int VIDEO_ANALYTICS_ON = 0x8e;
        public const int VIDEO_ANALYTICS_OFF = 0x8f;
        public const int IGNORED_MOTION_ON = 0x90;
        public const int IGNORED_TRIPZONE_ON = 0x91;
        public const int TEXT_IN_DATA = 0x9a;
        public const int IGNORED_FACE_DETECTION_ON = 0xa2;
        public const int INSTANT_RECORDING_ON = 170;
        public const int INSTANT_RECORDING_OFF = 0xab;
        public const int CAMERA_RECORD_BAD_ON = 0xac;
        public const int CAMERA_RECORD_BAD_OFF = 0xad;
        public const int IGNORED_AUDIO_ON = 180;
        public const int USER_DEFINED = 190;
        public const int CAMERA_FAN_ERROR_ON = 200;
        public const int CAMERA_FAN_ERROR_OFF = 0xc9;
        public const int NETWORK_CAMERA_CONNECTED = 210;
        public const int NETWORK_CAMERA_DISCONNECTED = 0xd3;
        public const int CAR_SUDDEN_ACCELERATION_OFF = 220;
    }

    /// <summary>
    /// With Pack=1 there is no padding, so the unmanaged block is 16 + 16 + 4 = 36 bytes. Both
    /// arrays are marshaled inline and need exactly 16 elements when sent to unmanaged code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct SystemCheck
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x10)]
        public byte[] camera;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x10)]
        public byte[] alarm;
        public int record;
    }

    /// <summary>
    /// The codes run from 0 to 3 in the order of their names.
    /// </summary>
    public struct TEXTIN_TRANSACTION_TYPE
    {
        public const int BEGIN = 0;
        public const int CONTINUE = 1;
        public const int END = 2;
        public const int COMPLETE = 3;
    }

    /// <summary>
    /// ComVisible(false) keeps this type out of COM type libraries. When marshaled, the bool field
    /// becomes a 4-byte value by default.
    /// </summary>
    [ComVisible(false)]
    public struct TransmissionContext
    {
        public bool _enabled;
        public PARAMWS_AUDIOCODECINFO _audioCodecInfo;
    }

    /// <summary>
    /// These are bit masks to be ORed together and tested with AND. ALL sets the low 30 bits, which
    /// matches COUNT 0x1e (30). REMOTE_AUDIO 0x23 sets three bits (0x20, 0x02 and 0x01), so (mask
    /// &amp; REMOTE_AUDIO) != 0 is already true when only one of them is present.
    /// </summary>
    public struct USER_AUTH
    {
        public const uint REMOTE_AUDIO = 0x23;
        public const uint COLOR_CONTROL = 0x40;
        public const uint PTZ_CONTROL = 0x80;
        public const uint ALARM_OUT_CONTROL = 0x100;
        public const uint COVERT_CAMERA_VIEW = 0x200;
        public const uint SEARCH = 0x1000;
        public const uint ALL = 0x3fffffff;
        public const uint COUNT = 0x1e;
    }

    /// <summary>
    /// Members number from 0 in declaration order. MAX_LISTENER is 21, the count of the members
    /// before it, so it can size a per-callback table.
    /// </summary>
    public enum WATCH_CALLBACK
    {
        ON_CONNECTED_WATCH, ON_DISCONNECTED_WATCH, ON_FRAME_LOADED, ON_EVENT_LOADED, ON_STATUS_LOADED, ON_RECEIVE_PTZ_PRESET, ON_RECEIVE_G2_PTZ_PRESET, ON_RECEIVE_PTZ_PRESET_IDR, ON_RECEIVE_IDR_TEXTIN, ON_RECEIVE_IDR_TEXTIN_DATA,
        ON_RECEIVE_IDR_TITLE_CHANGED, ON_RECEIVE_TEXTIN, ON_RECEIVE_PTZ_ADVANCE_MENU, ON_IDR_STATUS_LOADED, ON_DEVICE_STATUS_LOADED, ON_AUDIO_OUT_OPEN_RESULT, ON_AUDIO_CAPTURED, ON_AUDIO_STREAM_CLOSED, ON_AUDIO_CAPTURE_STARTED, ON_AUDIO_CAPTURE_FINISHED,
        ON_DEVICE_STATUS_LOADED_V2, MAX_LISTENER
    }

    /// <summary>
    /// CharSet.Unicode makes _szSiteDesc an inline buffer of 32 UTF-16 characters that includes the
    /// terminator, so at most 31 characters survive marshaling. Each byte array holds 32 entries,
    /// which gives one slot per index of _szCameraDesc.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
    public struct WATCH_NETSTATUS
    {
        public uint _dwSize;
        public ushort _cameraCount;
        public ushort _sensorCount;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x20)]
        public string _szSiteDesc;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x20)]
        public STRING_32[] _szCameraDesc;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x20)]
        public byte[] _camStatus;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x20)]
        public byte[] _ptzAvailable;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x20)]
        public byte[] _audioAvailable;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x20)]
        public byte[] _covertLevel;
    }

    /// <summary>
    /// A delegate passed to unmanaged code as a function pointer must stay referenced from managed
    /// code for as long as native code may call it. Otherwise the garbage collector can reclaim it.
    /// </summary>
    public delegate void WAVE_CALLBACK(IntPtr handle, uint uMsg, UIntPtr instance, UIntPtr param1, UIntPtr param2);

    public struct WAVE_FORMAT_TAG
    {
        /// <summary>
        /// 1 is the standard Windows wave format tag for uncompressed PCM.
        /// </summary>
        public const ushort WAVE_FORMAT_PCM = 1;
    }
}
namespace sdk.G2FishEyeDefs
{
    /// <summary>
    /// VERSION equals VERSION_1_0_0 (1), while 0 is kept for an unknown version.
    /// </summary>
    public struct _
    {
        public const int VERSION_UNKNOWN = 0;
        public const int VERSION_1_0_0 = 1;
        public const int VERSION = 1;
    }

    /// <summary>
    /// Each defined filter is a single bit: 1, 2, 4 and 0x40.
    /// </summary>
    public struct FILTER
    {
        public const int UNDEFINED = 0;
        public const int NN = 1;
        public const int LINEAR = 2;
        public const int CUBIC = 4;
        public const int NN_ONePTZ = 0x40;
    }

    /// <summary>
    /// UNDEFINED is -1, the mounting positions run from 0 to 2, and AUTO sits apart at 0x80.
    /// </summary>
    public struct MOUNT
    {
        public const int UNDEFINED = -1;
        public const int WALL = 0;
        public const int CEILING = 1;
        public const int DESKTOP = 2;
        public const int AUTO = 0x80;
    }

    /// <summary>
    /// The two negative codes are not formats. The actual pixel layouts run from 0 to 2.
    /// </summary>
    public struct PIX_FMT
    {
        public const int DONTCARE = -2;
        public const int UNDEFINED = -1;
        public const int RGB32 = 0;
        public const int RGB24 = 1;
        public const int YUV420P = 2;
    }

    /// <summary>
    /// UNDEFINED is -1 and the view modes are numbered from 0.
    /// </summary>
    public struct VIEW
    {
        public const int UNDEFINED = -1;
        public const int ePTZ = 0;
        public const int QUAD = 1;
        public const int PANORAMIC = 2;
    }
}
