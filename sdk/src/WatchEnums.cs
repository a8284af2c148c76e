namespace sdk
{
    // Constants of the watch library. Native stand-ins use the values written here.

    /// <summary>
    /// Kind of a frame (PARAMWS_FRAMEINFO._frameType, PARAMD_DECODERS_V2._byFrameType), one byte.
    /// I is a key frame; 1 to 7 are left for the other video frame kinds, which the code never
    /// names (the stand-ins use 1 for a non-key video frame); END marks the end of play and
    /// INVALID a frame that is not set.
    /// </summary>
    public enum FRAME_TYPE : byte
    {
        I = 0,
        WIS_AUDIO = 8,
        END = 0xFE,
        INVALID = 0xFF,
    }

    /// <summary>
    /// Bits of the authority word returned by watch_checkAuthority.
    /// </summary>
    public static class AUTH_INDEX
    {
        public const int AUTHORITY_PTZ = 0x01;
        public const int AUTHORITY_COLORCONTROL = 0x02;
        public const int AUTHORITY_ALARMOUT = 0x04;
        public const int AUTHORITY_SEARCH = 0x08;
    }

    /// <summary>
    /// Index given to watch_checkG2Authority.
    /// </summary>
    public enum AUTH_G2_INDEX
    {
        AUTH_G2_INDEX_REMOTEAUDIO_INFO = 0,
    }

    /// <summary>
    /// Query ids of watch_getProductInfo; they are the PRODUCT_INFO query ids of the same item.
    /// </summary>
    public static class WPROD_QUERY
    {
        public const int WPROD_INFO_NUM_CHANNEL = PRODUCT_INFO.QUERY_CAMERA_COUNT;
        public const int WPROD_INFO_NUM_ALARMIN = PRODUCT_INFO.QUERY_ALARMIN_COUNT;
        public const int WPROD_INFO_NUM_ALARMOUT = PRODUCT_INFO.QUERY_ALARMOUT_COUNT;
        public const int WPROD_INFO_NUM_AUDIOIN = PRODUCT_INFO.QUERY_AUDIO_IN_COUNT;
        public const int WPROD_INFO_NUM_AUDIOOUT = PRODUCT_INFO.QUERY_AUDIO_OUT_COUNT;
        public const int WPROD_INFO_MACADDRESS = PRODUCT_INFO.QUERY_MAC_ADDRESS;
        public const int WPROD_INFO_SWBUILD = PRODUCT_INFO.QUERY_SW_BUILD;
        public const int WPROD_INFO_SWVER = PRODUCT_INFO.QUERY_SW_VERSION;
        public const int WPROD_INFO_NET_ADMIN_CONNECTABLE = PRODUCT_INFO.QUERY_ADMIN_CONNECTABLE;
        public const int WPROD_INFO_NET_WATCH_CONNECTABLE = PRODUCT_INFO.QUERY_WATCH_CONNECTABLE;
        public const int WPROD_INFO_NET_SEARCH_CONNECTABLE = PRODUCT_INFO.QUERY_SEARCH_CONNECTABLE;
        public const int WPROD_INFO_NET_AUDIO_CONNECTABLE = PRODUCT_INFO.QUERY_AUDIO_CONNECTABLE;
        public const int WPROD_INFO_NET_ADMIN_PORT = PRODUCT_INFO.QUERY_ADMIN_PORT;
        public const int WPROD_INFO_NET_WATCH_PORT = PRODUCT_INFO.QUERY_WATCH_PORT;
        public const int WPROD_INFO_NET_SEARCH_PORT = PRODUCT_INFO.QUERY_SEARCH_PORT;
        public const int WPROD_INFO_NET_AUDIO_PORT = PRODUCT_INFO.QUERY_AUDIO_PORT;
        public const int WPROD_INFO_PRODUCTID = PRODUCT_INFO.QUERY_PRODUCT_ID;
        public const int WPROD_INFO_AUDIO = PRODUCT_INFO.QUERY_WATCH_AUDIO;
        public const int WPROD_INFO_PORT_UNIFIEDMODE = PRODUCT_INFO.QUERY_PORT_TYPE;
        public const int WPROD_INFO_NUM_STREAMCOUNT = PRODUCT_INFO.QUERY_STREAM_COUNT;
        public const int WPROD_INFO_SUPPORT_REQ_KEYFRAME = PRODUCT_INFO.QUERY_SUPPORT_REQ_KEYFRAME;
    }
}
