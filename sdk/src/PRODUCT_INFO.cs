/*
 * Pairs a set of query codes with one field per answer. The 29 QUERY_ constants and the 29 fields
 * follow the same order, so the nth code lines up with the nth field, for example QUERY_SW_VERSION
 * (23) with _swVersion. Unlike the packed PARAMS structs, it has no layout attributes and mixes
 * strings and bools with counts, ports and an id.
 */
namespace sdk
{
    public struct PRODUCT_INFO
    {
        /// <summary>
        /// Codes run from 1 to 8 and then jump to 21 through 41, so no constant has a value from 9
        /// to 20.
        /// </summary>
        public const int QUERY_CAMERA_COUNT = 1;
        public const int QUERY_ALARMIN_COUNT = 2;
        public const int QUERY_ALARMOUT_COUNT = 3;
        public const int QUERY_TEXTIN_COUNT = 4;
        public const int QUERY_AUDIO_IN_COUNT = 5;
        public const int QUERY_AUDIO_OUT_COUNT = 6;
        public const int QUERY_SUPPORT_EVENT_LOG = 7;
        public const int QUERY_SUPPORT_PARTIAL_SETUP = 8;
        public const int QUERY_MAC_ADDRESS = 21;
        public const int QUERY_SW_BUILD = 22;
        public const int QUERY_SW_VERSION = 23;
        public const int QUERY_ADMIN_CONNECTABLE = 24;
        public const int QUERY_WATCH_CONNECTABLE = 25;
        public const int QUERY_SEARCH_CONNECTABLE = 26;
        public const int QUERY_AUDIO_CONNECTABLE = 27;
        public const int QUERY_ADMIN_PORT = 28;
        public const int QUERY_WATCH_PORT = 29;
        public const int QUERY_SEARCH_PORT = 30;
        public const int QUERY_AUDIO_PORT = 31;
        public const int QUERY_PRODUCT_ID = 32;
        public const int QUERY_SUPPORT_EVENT_LOG_FILTER = 33;
        public const int QUERY_NAME = 34;
        public const int QUERY_SEARCH_TICK_TYPE = 35;
        public const int QUERY_WATCH_AUDIO = 36;
        public const int QUERY_NETWORK_CAMERA_COUNT = 37;
        public const int QUERY_PORT_TYPE = 38;
        public const int QUERY_RESERVED_NUMBER = 39;
        public const int QUERY_STREAM_COUNT = 40;
        public const int QUERY_SUPPORT_REQ_KEYFRAME = 41;
        
        /// <summary>
        /// The count fields are single bytes, so each holds 0 to 255.
        /// </summary>
        public byte _cameraCount;
        public byte _alarmInCount;
        public byte _alarmOutCount;
        public byte _textInCount;
        public byte _audioInCount;
        public byte _audioOutCount;
        public bool _supportEventLog;
        public bool _supportPartialSetup;
        public string _macAddress;
        public string _swBuild;
        public string _swVersion;
        public bool _adminConnectable;
        public bool _watchConnectable;
        public bool _searchConnectable;
        public bool _audioConnectable;
        /// <summary>
        /// The port fields are 16-bit, holding 0 to 65535.
        /// </summary>
        public ushort _amdinPort;
        public ushort _watchPort;
        public ushort _searchPort;
        public ushort _audioPort;
        /// <summary>
        /// _productId is the only 32-bit field among the answers.
        /// </summary>
        public uint _productId;
        public bool _supportEventLogFilter;
        public string _name;
        public byte _searchTickType;
        public bool _watchAudio;
        public byte _networkCameraCount;
        public byte _portType;
        public byte _reservedNumber;
        public byte _streamCount;
        public bool _supportRequestKeyFrame;

    }
}
