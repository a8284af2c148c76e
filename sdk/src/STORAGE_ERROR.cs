namespace sdk
{
    /// <summary>
    /// Error codes of the storage library (storage_getLastError, storage_enableLog). An int with
    /// named values: it converts to and from int both ways, so it works in a switch over int and
    /// over STORAGE_ERROR alike, and `using static sdk.STORAGE_ERROR` brings the names in.
    /// Native stand-ins use these values; NONE, NO_ERROR and STORAGE_NO_ERROR are all 0.
    /// NOT_INITIALIZED (11), FILE_NOT_EXIST (37) and CANCELED (200) are the numbers App reads as
    /// such (ClipFrameLoader: 11 not opened, 200 canceled; MetaDataReader: 37 no file).
    /// </summary>
    public struct STORAGE_ERROR
    {
        public const int NONE = 0;
        public const int NO_ERROR = 0;
        public const int STORAGE_NO_ERROR = 0;
        public const int NOT_INITIALIZED = 11;
        public const int FILE_NOT_EXIST = 37;
        public const int INVALID_PASSWORD = 3;
        public const int UNSUPPORTED_STORAGE = 4;
        public const int INVALID_FILE_in_READ = 5;
        public const int INVALID_META_HEADER = 6;
        public const int BROKEN_SYSTEM_LOCALE_SETTINGS = 7;
        public const int READ_FAILED = 8;
        public const int WRITE_FAILED = 9;
        public const int NOT_ENOUGH_SPACE = 10;
        public const int CANCELED = 200;
        public const int META_DATA_SEND_FAILED = 12;
        public const int DST_CREATE_FAILED = 13;
        public const int DST_INITIALIZE_FAILED = 14;
        public const int DST_STORE_FAILED = 15;
        public const int DST_FLUSH_FAILED = 16;
        public const int DST_FORCE_CANCEL = 17;
        public const int DST_HANDLE_IS_INVALID = 18;

        private int _value;

        public STORAGE_ERROR(int value)
        {
            _value = value;
        }

        public static bool IS_NO_ERROR(int value)
        {
            return value == NO_ERROR;
        }

        public static implicit operator int(STORAGE_ERROR e)
        {
            return e._value;
        }

        public static implicit operator STORAGE_ERROR(int value)
        {
            return new STORAGE_ERROR(value);
        }

        public override string ToString()
        {
            return _value.ToString();
        }
    }
}
