namespace sdk
{
    // Enums of the storage library, passed to and from the native side as int.
    // Native stand-ins use the values written here. An enum with no member is only ever
    // cast from or to the int the native side passes; the code names none of its values.

    /// <summary>
    /// Status of a clip copy size measurement (PARAMS_CLIPCOPYSIZE._completeStatus,
    /// PARAMS_CLIPCOPYSIZE_EX._status).
    /// </summary>
    public enum CLIP_COPY_MEASURE_STATUS
    {
    }

    /// <summary>
    /// Step of a clip copy (PARAMS_CLIPCOPY_EX._step).
    /// </summary>
    public enum CLIP_COPY_STATUS
    {
        READY = 0,
        RUNNING = 1,
        STOPPING = 2,
        POST_PROCESSING = 3,
        COMPLETED = 4,
        CANCELED = 5,
        TERMINATED = 6,
    }

    /// <summary>
    /// Generation of the clip player written beside a copied clip.
    /// </summary>
    public enum CLIP_PLAYER_GENERATION
    {
    }

    /// <summary>
    /// Where the clip player written beside a copied clip comes from.
    /// </summary>
    public enum CLIP_PLAYER_SOURCE
    {
    }

    /// <summary>
    /// Level given to storage_enableLog.
    /// </summary>
    public enum LOG_LEVEL
    {
    }

    /// <summary>
    /// Precision of storage_moveToSpot.
    /// </summary>
    public enum MOVE_PRECISION
    {
        MANUAL = 0,
    }

    /// <summary>
    /// Error reported by the player (callback id 46, lparam).
    /// </summary>
    public enum PLAY_ERROR
    {
    }

    /// <summary>
    /// Option switched by storage_setPlayOption.
    /// </summary>
    public enum PLAY_OPTION
    {
    }

    /// <summary>
    /// Feature asked by storage_isSupport.
    /// </summary>
    public enum STORAGE_SUPPORT_TYPE
    {
    }

    /// <summary>
    /// Direction of storage_loadRecTimes.
    /// </summary>
    public enum TRACKER_DIRECTION
    {
    }

    /// <summary>
    /// Ids of the callbacks Storage.ClipData registers (storage_register_callback with a uint id).
    /// Storage.cs registers ids 0-47 by number; these take 48-63, so no id is shared.
    /// </summary>
    public enum CB_TYPE : uint
    {
        CB_ASYNC_RESPONSE_CLIPCOPY_PROGRESS = 48,
        CB_ASYNC_RESPONSE_CLIPCOPY = 49,
        CB_ASYNC_RESPONSE_CLIPCOPY_SIZE = 50,
        CB_LOADED_FRAME_SPOT_BEGUN = 51,
        CB_LOADED_FRAME_SPOT = 52,
        CB_LOADED_FRAME_SPOT_ENDED = 53,
        CB_LOADED_FRAME_BEGUN = 54,
        CB_LOADED_FRAME_BY_FRAME_LOADER = 55,
        CB_LOADED_FRAME_ENDED = 56,
        CB_LOADED_SERIALIZED_FRAME = 57,
        CB_LOADED_SCOPE_LIST_BEGUN = 58,
        CB_LOADED_SCOPE_LIST_ENDED = 59,
        CB_LOADED_SCOPE_LIST_CANCELED = 60,
        CB_LOADED_SCOPE_LIST_FAILED = 61,
        CB_CLIPCOPY_SECTION_STARTED = 62,
        CB_CLIPCOPY_SECTION_FINISHED = 63,
    }

    /// <summary>
    /// Last-error value (storage_getLastError) asking for a larger wide-char buffer: the call
    /// then reports the length it needs. Distinct from every STORAGE_ERROR code.
    /// </summary>
    public enum ERR
    {
        ERR_INSUFFICIENT_BUFFER = 122,
    }

    /// <summary>
    /// Flag value Storage.wideToString starts from when it has no buffer to fill: neither 0
    /// (success) nor ERR_INSUFFICIENT_BUFFER, so the loop ends with an empty string.
    /// </summary>
    public enum FLAG
    {
        FLAG_INVALID_WIDE_CHARACTER_STRING = -1,
    }

    /// <summary>
    /// Keys of the numbered clip user data (storage_getClipUserDataByNumber).
    /// </summary>
    public enum NUMBERED_USER_DATA : uint
    {
        CLIP_WEBCLIENT_RECORDING_SERIAL = 0,
        CLIP_WEBCLIENT_SITE_ADDRESS = 1,
    }

    /// <summary>
    /// Version of a clip's privacy metadata header. Known versions are 0 and up; unknown is -1.
    /// </summary>
    public enum META_HEADER_VER
    {
        unknown = -1,
    }
}
