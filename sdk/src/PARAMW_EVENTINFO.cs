/*
 * Native layout of one event notification, packed with no padding so that each field sits at a
 * fixed byte offset. It holds a size, a sequence number, type and id bytes, two time fields, a
 * camera field, a flag byte, a 32-character label and two trailing bytes. The nested enums are
 * private, so only code inside the struct can name them.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAMW_EVENTINFO
    {
        /// UINT->unsigned int
        public uint _dwSize;
        /// <summary>
        /// With Pack = 1 the offsets run 0, 4, 8, 9, 10, 14, 18 and 22, and the label starts at 23.
        /// </summary>
        public uint _seqnum;
        public byte _evtType;
        public byte _evtId;
        public uint _tmTime;
        public uint _tmMsec;
        public uint _cameraRef;
        public byte _fisIDR;
        
        /// <summary>
        /// Marshaled as a 32-element inline array, the same length as MAX_LEN_LOG_LABEL below.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public char[] _evtLabel;

        public byte _evtLevel;
        public byte _netAlarmType;

        enum _const
        {
            MAX_LEN_LOG_LABEL = 32,
            MAX_ALARMOUT_BUTTONS_EX = 32
        }

        /// <summary>
        /// Values are explicit and skip 25 to 27, 31 to 33, 45 and 46, so a raw code cast to this
        /// enum can hold a number with no name; the largest value, 80, fits in a byte.
        /// </summary>
        enum _event_type
        {
            DISK_ALMOST_FULL = 0,
            ALARM_IN = 1,
            TEXT_IN = 2,
            MOTION = 3,
            VIDEOLOSS = 4,
            ALARM_RESET_IN = 5,
            SENSORMANUAL = 6,
            RECORDING = 7,
            DISK_FULL = 8,
            RECORDER_BAD = 9,
            ALARM_IN_BAD = 10,
            DISK_BAD = 11,
            DISK_TEMPERATURE = 12,
            DISK_SMART = 13,
            SYSTEM_ALIVE = 14,
            PANIC_RECORD = 15,
            SIPASS_REC_ON = 16,
            SIPASS_REC_OFF = 17,
            OBJECT_TRACK = 18,
            VIDEOBLIND = 19,
            /// <summary>
            /// Many conditions have an ON value and a later OFF value that is not always adjacent,
            /// for example PANIC_RECORD is 15 and PANIC_RECORD_OFF is 20.
            /// </summary>
            PANIC_RECORD_OFF = 20,
            ALARM_IN_OFF = 21,
            STOP_RECORDING = 22,
            FAN_ERROR_ON = 23,
            FAN_ERROR_OFF = 24,
            VIDEOON = 28,
            MOTION_OFF = 29,
            VIDEO_BLIND_OFF = 30,
            NETWORK_ALARM_ON = 34,
            NETWORK_ALARM_OFF = 35,
            DISK_CONFIG_CHANGE = 36,
            SYSTEM_BOOT_UP = 37,
            SYSTEM_RESTART = 38,
            SYSTEM_SHUTDOWN = 39,
            STORAGE_ON = 40,
            STORAGE_OFF = 41,
            VIDEO_ANALYTICS = 42,
            VIDEO_ANALYTICS_OFF = 43,
            IGNORED_MOTION_ON = 44,
            ALARM_IN_BAD_OFF = 47,
            OBJECT_TRACKER_OFF = 48,
            VIDEO_INIT = 49,
            TEXT_IN_OFF = 50,
            RECORDER_BAD_OFF = 51,
            DISK_FULL_OFF = 52,
            DISK_ALMOST_FULL_OFF = 53,
            DISK_TEMPERATURE_OFF = 54,
            DISK_SMART_OFF = 55,
            CAR_OVERSPEED_ON = 56,
            CAR_OVERSPEED_OFF = 57,
            CAR_SUDDEN_ACCELERATION = 58,
            CAR_SUDDEN_STOP = 59,
            CAR_STARTING_WITH_DOORS_OPEN = 60,
            AUDIO_ON = 61,
            AUDIO_OFF = 62,
            IGNORED_AUDIO_ON = 63,
            TRIPZONE_ON = 64,
            TRIPZONE_OFF = 65,
            IGNORED_TRIPZONE_ON = 66,
            TAMPER_ON = 67,
            TAMPER_OFF = 68,
            IGNORED_VIDEO_ANALYTICS_ON = 69,
            NO_DISK = 70,
            TEXT_IN_BAD_ON = 71,
            TEXT_IN_BAD_OFF = 72,
            USER_DEFINED_ALARM_ON = 73,
            USER_DEFINED_ALARM_OFF = 74,
            GPS_RECEIVE_ERROR_ON = 75,
            GPS_RECEIVE_ERROR_OFF = 76,
            LOGIN_FAILED_SEVERAL_TIMES = 77,
            USER_LOGIN = 78,
            USER_LOGOUT = 79,
            SETUP_CHANGED = 80
        }
    }
}
