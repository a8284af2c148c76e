/*
 * Gives each user-facing text a fixed integer ID and maps that ID to a string key, through one
 * static Dictionary, TABLE. A key is the constant's name with STR_ in front. A STR value wraps a
 * single int. It is built from a constant by the constructor or the implicit int-to-STR
 * conversion, or as the zero default by create, and it turns back into an int through the opposite
 * conversion. ToString looks the wrapped ID up in TABLE and returns the key, or the text "Invalid
 * String ID" when the ID has no entry. The constants and TABLE must be kept in step, because a
 * constant with no TABLE entry still compiles but prints the fallback text.
 */
using System;
using System.Collections.Generic;
using System.Windows;


namespace solnevo
{
    /// <summary>
    /// Being a struct, a STR is copied on each assignment, and its default value holds _value 0,
    /// which is WAIT. Nothing in the struct limits the wrapped int to the range of the constants
    /// below. Equals uses the default struct comparison of the single field, so two STR values with
    /// the same ID compare equal.
    /// </summary>
    internal struct STR
    {
        /// <summary>
        /// Filled by one Add per entry when the type is initialized, which happens no later than
        /// the first read of TABLE. Two entries with the same ID would throw ArgumentException
        /// there, and the code using STR would then get a TypeInitializationException on its first
        /// use of TABLE or ToString. Reading a const does not run this initializer, since C#
        /// inlines const values. readonly fixes only the reference, so an Add or Remove at run time
        /// changes what ToString returns for every STR. Example: the CLIPCOPY_READY entry stores
        /// key 78 with "STR_CLIPCOPY_READY".
        /// </summary>
        public static readonly Dictionary<int, string> TABLE = new Dictionary<int, string>
        {
            { WAIT, "STR_WAIT" },
            { NOW_LOADING, "STR_NOW_LOADING" },
            { FILE, "STR_FILE" },
            { FILE_NAME, "STR_FILE_NAME" },
            { OPEN, "STR_OPEN" },
            { SAVE, "STR_SAVE" },
            { CLOSE, "STR_CLOSE" },
            { CLOSE_CLIP, "STR_CLOSE_CLIP" },
            { EXIT, "STR_EXIT" },
            { EXIT_PROGRAM, "STR_EXIT_PROGRAM" },
            { OBJECT, "STR_OBJECT" },
            { PLAY_MODE, "STR_PLAY_MODE" },
            { ADD_OBJECT, "STR_ADD_OBJECT" },
            { DELETE_OBJECT, "STR_DELETE_OBJECT" },
            { EDIT_OBJECT, "STR_EDIT_OBJECT" },
            { SELECT_OBJECT, "STR_SELECT_OBJECT" },
            { DESELECT_OBJECT, "STR_DESELECT_OBJECT" },
            { MASK, "STR_MASK" },
            { INTERPOLATE_MASKS, "STR_INTERPOLATE_MASKS" },
            { DELETE_MASKS, "STR_DELETE_MASKS" },
            { SHOW_MOSAIC, "STR_SHOW_MOSAIC" },
            { PLAY_FIRST, "STR_PLAY_FIRST" },
            { PLAY_LAST, "STR_PLAY_LAST" },
            { PLAY_PREV, "STR_PLAY_PREV" },
            { PLAY_PAUSE, "STR_PLAY_PAUSE" },
            { PLAY_NEXT, "STR_PLAY_NEXT" },
            { HELP, "STR_HELP" },
            { ABOUT, "STR_ABOUT" },
            { EULA, "STR_EULA" },
            { EULA_DESC, "STR_EULA_DESC" },
            { NOTICE, "STR_NOTICE" },
            { CHANNEL, "STR_CHANNEL" },
            { CHOOSE_COLOR, "STR_CHOOSE_COLOR" },
            { INPUT_NAME, "STR_INPUT_NAME" },
            { OPEN_CLIPFILE, "STR_OPEN_CLIPFILE" },
            { INPUT_FRAMERANGE, "STR_INPUT_FRAMERANGE" },
            { INPUT_NUMBER, "STR_INPUT_NUMBER" },
            { INVALID_FRAME_NUMBER, "STR_INVALID_FRAME_NUMBER" },
            { INVALID_VERSION, "STR_INVALID_VERSION" },
            { FILE_NOTEXIST, "STR_FILE_NOTEXIST" },
            { PREV, "STR_PREV" },
            { NEXT, "STR_NEXT" },
            { INPUT_PASSWORD, "STR_INPUT_PASSWORD" },
            { PASSWORD, "STR_PASSWORD" },
            { INVALID_PASSWORD, "STR_INVALID_PASSWORD" },
            { PASSWORD_CONFIRM, "STR_PASSWORD_CONFIRM" },
            { CONFIRM, "STR_CONFIRM" },
            { CANCEL, "STR_CANCEL" },
            { START, "STR_START" },
            { FINISH, "STR_FINISH" },
            { BEGIN, "STR_BEGIN" },
            { END, "STR_END" },
            { FIRST, "STR_FIRST" },
            { LAST, "STR_LAST" },
            { PROGRESS_STATUS, "STR_PROGRESS_STATUS" },
            { ADD_OBJECT_FIRST, "STR_ADD_OBJECT_FIRST" },
            { SELECT_OBJECT_FIRST, "STR_SELECT_OBJECT_FIRST" },
            { CONFIRM_DELETE, "STR_CONFIRM_DELETE" },
            { CONFIRM_OBJECT_DELETE_DESC, "STR_CONFIRM_OBJECT_DELETE_DESC" },
            { YES, "STR_YES" },
            { NO, "STR_NO" },
            { OBJECT_TRACKING, "STR_OBJECT_TRACKING" },
            { TOGGLE_TO_TRACKING_PLAY, "STR_TOGGLE_TO_TRACKING_PLAY" },
            { TRACKING_PLAY, "STR_TRACKING_PLAY" },
            { TRACKING_OBJECT_NOT_SELECTED, "STR_TRACKING_OBJECT_NOT_SELECTED" },
            { CHECK_OBJECT_TRACKING_STATUS_WIDGET, "STR_CHECK_OBJECT_TRACKING_STATUS_WIDGET" },
            { NORMAL_PLAY, "STR_NORMAL_PLAY" },
            { TRACKER_INIT_FAIL, "STR_TRACKER_INIT_FAIL" },
            { TRACKER_START_FAIL, "STR_TRACKER_START_FAIL" },
            { NAME_FOR_ETC_MASKS, "STR_NAME_FOR_ETC_MASKS" },
            { CONFIRM_OVERWRITE, "STR_CONFIRM_OVERWRITE" },
            { ONLY_SUPPORT_PASSWORD, "STR_ONLY_SUPPORT_PASSWORD" },
            { CLIPCOPY_SOURCE_CLIP_REQUIRED, "STR_CLIPCOPY_SOURCE_CLIP_REQUIRED" },
            { CLIPCOPY_EXTENSION_EXE, "STR_CLIPCOPY_EXTENSION_EXE" },
            { CLIPCOPY_PASSWORD_REQUIRED, "STR_CLIPCOPY_PASSWORD_REQUIRED" },
            { CLIPCOPY_NO_METADATA, "STR_CLIPCOPY_NO_METADATA" },
            { CLIPCOPY_CANCELED, "STR_CLIPCOPY_CANCELED" },
            { CLIPCOPY_FAILED, "STR_CLIPCOPY_FAILED" },
            { CLIPCOPY_READY, "STR_CLIPCOPY_READY" },
            { CLIPCOPY_MEASURESIZE, "STR_CLIPCOPY_MEASURESIZE" },
            { CLIPCOPY_FORMAT_STORAGE, "STR_CLIPCOPY_FORMAT_STORAGE" },
            { CLIPCOPY_COPYDATA, "STR_CLIPCOPY_COPYDATA" },
            { CLIPCOPY_COPYEXEC, "STR_CLIPCOPY_COPYEXEC" },
            { CLIPCOPY_OPEN_STORAGE, "STR_CLIPCOPY_OPEN_STORAGE" },
            { CLIPCOPY_FINALIZE, "STR_CLIPCOPY_FINALIZE" },
            { CLIPCOPY_WRITE_METADATA, "STR_CLIPCOPY_WRITE_METADATA" },
            { CLIPCOPY_COMPLETE, "STR_CLIPCOPY_COMPLETE" },
            { METADATA_WRITING_FAILED, "STR_METADATA_WRITING_FAILED" },
            { METADATA_FAILED, "STR_METADATA_FAILED" },
            { WARN_INVALID_PATH, "STR_WARN_INVALID_PATH" },
            { CLIPCOPY_NOT_SUPPORTED, "STR_CLIPCOPY_NOT_SUPPORTED" },
            { UNSUPPORTED_STORAGE_TYPE, "STR_UNSUPPORTED_STORAGE_TYPE" },
            { ALREADY_USED_COLOR, "STR_ALREADY_USED_COLOR" },
            { ALREADY_USED_NAME, "STR_ALREADY_USED_NAME" },
            { ALERT, "STR_ALERT" },
            { ERROR, "STR_ERROR" },
            { NOTIFICATION, "STR_NOTIFICATION" },
            { APP_SHUTDOWN_DUE_TO_LICENSE, "STR_APP_SHUTDOWN_DUE_TO_LICENSE" },
            { ASK_SHUT_DOWN, "STR_ASK_SHUT_DOWN" },
            { NO_DRAWN_OBJECT, "STR_NO_DRAWN_OBJECT" },
            { CANNOT_START_TRACKING, "STR_CANNOT_START_TRACKING" },
            { NO_DRAWN_OBJECT_TO_START_FROM, "STR_NO_DRAWN_OBJECT_TO_START_FROM" },
            { OPEN_SOURCE_LICENSE, "STR_OPEN_SOURCE_LICENSE" },
            { CLIPCOPY, "STR_CLIPCOPY" },
            { SAVE_AS_CLIP, "STR_SAVE_AS_CLIP" },
            { INVALID_META_DATA, "STR_INVALID_META_DATA" },
            { INVALID_INPUT_FOR_CURRENT_FORMAT, "STR_INVALID_INPUT_FOR_CURRENT_FORMAT" },
            { EDIT_PASSWORD, "STR_EDIT_PASSWORD" },
            { NOT_USE_EDIT_PASSWORD, "STR_NOT_USE_EDIT_PASSWORD" },
            { INPUT_EDIT_PASSWORD, "STR_INPUT_EDIT_PASSWORD" },
            { CLIP_COPY_SIZE_LIMIT, "STR_CLIP_COPY_SIZE_LIMIT" },
            { CLIP_COPY_NOT_ENOUGH_SPACE, "STR_CLIP_COPY_NOT_ENOUGH_SPACE" },
            { INVALID_EDIT_PASSWORD_DESC, "STR_INVALID_EDIT_PASSWORD_DESC" },
            { OPEN_SOURCE_LICENSE_HEADING, "STR_OPEN_SOURCE_LICENSE_HEADING" },
            { OPEN_SOURCE_LICENSE_FILE_MISSING, "STR_OPEN_SOURCE_LICENSE_FILE_MISSING" },
            { DOES_NOT_HAVE_RIGHT_TO_ACCESS_LICENSE_FILES, "STR_DOES_NOT_HAVE_RIGHT_TO_ACCESS_LICENSE_FILES" },
            { CLIP_NOT_ENCRYPTABLE_DO_YOU_WANT_TO_CONTINUE, "STR_CLIP_NOT_ENCRYPTABLE_DO_YOU_WANT_TO_CONTINUE" },
            { CLIP_COPY_FILE_IO_ERROR, "STR_CLIP_COPY_FILE_IO_ERROR" },
            { TRY_STRING_OF_LENGTH_LESS_OR_EQUAL_TO_16, "STR_TRY_STRING_OF_LENGTH_LESS_OR_EQUAL_TO_16" },
            { CONTAINING_DAMAGED_PRIVACY_INFO, "STR_CONTAINING_DAMAGED_PRIVACY_INFO" },
            { STOPPED_OPENING_CLIP, "STR_STOPPED_OPENING_CLIP" },
            { TRACKING_REQUIRES_AT_LEAST_SSE2, "STR_TRACKING_REQUIRES_AT_LEAST_SSE2" },
            { PLEASE_CHECK_MACHINE_SPEC, "STR_PLEASE_CHECK_MACHINE_SPEC" },
            { CLIP_COPY_FILE_NOT_FOUND, "STR_CLIP_COPY_FILE_NOT_FOUND" },
            { INVALID_SYSTEM_LOCALE, "STR_INVALID_SYSTEM_LOCALE" },
            { FILE_NOT_EXIST, "STR_FILE_NOT_EXIST" },
            { PLAY_ERROR_OCCURRED, "STR_PLAY_ERROR_OCCURRED" },
            { CLIPCOPY_GEN_METADATA, "STR_CLIPCOPY_GEN_METADATA" },
            { ERROR_GENERATING_META_DATA_STRING, "STR_ERROR_GENERATING_META_DATA_STRING" },
            { CLIPCOPY_IN_PROGRESS, "STR_CLIPCOPY_IN_PROGRESS" },
            { TOUCHED_OBJECT_COUNT_LIMIT, "STR_TOUCHED_OBJECT_COUNT_LIMIT" },
            { CLIPCOPY_CONFIRM_PASSWORD_REQUIRED, "STR_CLIPCOPY_CONFIRM_PASSWORD_REQUIRED" },
            { CLIPCOPY_PASSWORD_CONFIRM_MISMATCH, "STR_CLIPCOPY_PASSWORD_CONFIRM_MISMATCH" },
            { ERROR_PASSWORD_LENGTH_8_TO_16, "STR_ERROR_PASSWORD_LENGTH_8_TO_16" },
            { ERROR_PASSWORD_REPEAT_CHARACTER, "STR_ERROR_PASSWORD_REPEAT_CHARACTER" },
            { ERROR_PASSWORD_SEQUENCE_DECIMAL, "STR_ERROR_PASSWORD_SEQUENCE_DECIMAL" },
            { ERROR_PASSWORD_COMPOUNDING, "STR_ERROR_PASSWORD_COMPOUNDING" },
            { ERROR_PASSWORD_SEQUENCE_CHARACTER, "STR_ERROR_PASSWORD_SEQUENCE_CHARACTER" },
            { ERROR_PASSWORD_SEQUENCE_SPECIAL_CHARACTER, "STR_ERROR_PASSWORD_SEQUENCE_SPECIAL_CHARACTER" },
            { ERROR_PASSWORD_RULE_1_0_DESC, "STR_ERROR_PASSWORD_RULE_1_0_DESC" },
            { RULE, "STR_RULE" },
            { CLIPCOPY_CANNOT_OVERWRITE_SOURCE, "STR_CLIPCOPY_CANNOT_OVERWRITE_SOURCE" },
            { TRY_WITH_OTHER_FILE_PATH, "STR_TRY_WITH_OTHER_FILE_PATH" },
            { APP_ALREADY_RUNNING, "STR_APP_ALREADY_RUNNING" },
            { USE_REVERSED_MASK_AS_DEFAULT, "STR_USE_REVERSED_MASK_AS_DEFAULT" },
            { REVERSED_MASKING_MODE, "STR_REVERSED_MASKING_MODE" },
            { REVERSED, "STR_REVERSED" },
            { CANNOT_SET_OBJECT_TO_TRACK, "STR_CANNOT_SET_OBJECT_TO_TRACK" },
            { REACHED_MAX_TRACKING_OBJECT_COUNT, "STR_REACHED_MAX_TRACKING_OBJECT_COUNT" },
            { CLIPCOPY_OTHER_PROCESS_USING_THE_FILE, "STR_CLIPCOPY_OTHER_PROCESS_USING_THE_FILE" },
            { CLIPCOPY_ASK_OVERWRITE_EXISTING_ONE, "STR_CLIPCOPY_ASK_OVERWRITE_EXISTING_ONE" },
            { THERE_WILL_BE_NO_DRAWN_MASK_TO_START_TRACKING_FROM, "STR_THERE_WILL_BE_NO_DRAWN_MASK_TO_START_TRACKING_FROM" },
            { REMOVING_THIS_MASK_WILL_TOGGLE_TO_NORMAL_PLAY_MODE, "STR_REMOVING_THIS_MASK_WILL_TOGGLE_TO_NORMAL_PLAY_MODE" },
            { EXCLUDING_THIS_OBJECT_WILL_TOGGLE_TO_NORMAL_PLAY_MODE, "STR_EXCLUDING_THIS_OBJECT_WILL_TOGGLE_TO_NORMAL_PLAY_MODE" },
            { ASK_CHANGE_PLAY_MODE, "STR_ASK_CHANGE_PLAY_MODE" },
            { TIME_RANGE, "STR_TIME_RANGE" },
            { CHANNELS, "STR_CHANNELS" },
            { PASSWORD_INPUT, "STR_PASSWORD_INPUT" },
            { ALL_CHANNELS, "STR_ALL_CHANNELS" },
            { GIVEN_TIME_RANGE_INVALID, "STR_GIVEN_TIME_RANGE_INVALID" },
            { THERE_IS_NO_PRIVACY_INFO, "STR_THERE_IS_NO_PRIVACY_INFO" },
            { CLIP_REQUIRES_UNSUPPORTED_FEATURE_FOR_CURRENT_VERSION, "STR_CLIP_REQUIRES_UNSUPPORTED_FEATURE_FOR_CURRENT_VERSION" },
            { SAVE_AS_VIDEO, "STR_SAVE_AS_VIDEO" },
            { CODEC_CONFIG, "STR_CODEC_CONFIG" },
            { FILE_SIZE, "STR_FILE_SIZE" },
            { FILE_SIZE_LIMIT, "STR_FILE_SIZE_LIMIT" },
            { SLICE_FILE, "STR_SLICE_FILE" },
            { COMPRESSION_METHOD, "STR_COMPRESSION_METHOD" },
            { RESOLUTION, "STR_RESOLUTION" },
            { REDUCE_BLOCK, "STR_REDUCE_BLOCK" },
            { BITRATE, "STR_BITRATE" },
            { KBPS, "STR_KBPS" },
            { KEY_FRAME_INTERVAL, "STR_KEY_FRAME_INTERVAL" },
            { FRAMES, "STR_FRAMES" },
            { VIDEO_QUALITY, "STR_VIDEO_QUALITY" },
            { MAX_FILE_SIZE, "STR_MAX_FILE_SIZE" },
            { MEGA_BYTES_ABBR, "STR_MEGA_BYTES_ABBR" },
            { CANCELED, "STR_CANCELED" },
            { FAILED, "STR_FAILED" },
            { READY, "STR_READY" },
            { MASK_ADDING, "STR_MASK_ADDING" },
            { VIDEO_SAVING, "STR_VIDEO_SAVING" },
            { COMPLETED, "STR_COMPLETED" },
            { SAVE_VIDEO_REQ_STOP_NO_FRAME, "STR_SAVE_VIDEO_REQ_STOP_NO_FRAME" },
            { SAVE_VIDEO_REQ_STOP_NO_SCOPE, "STR_SAVE_VIDEO_REQ_STOP_NO_SCOPE" },
            { SAVE_VIDEO_REQ_STOP_USER_CANCEL, "STR_SAVE_VIDEO_REQ_STOP_USER_CANCEL" },
            { SAVE_VIDEO_ASK_SAVE_PARTIAL, "STR_SAVE_VIDEO_ASK_SAVE_PARTIAL" },
            { SAVE_VIDEO_STOP_SIZE_LIMIT, "STR_SAVE_VIDEO_STOP_SIZE_LIMIT" },
            { SAVE_VIDEO_STOP_NO_FREESPACE, "STR_SAVE_VIDEO_STOP_NO_FREESPACE" },
            { SAVE_VIDEO_STOP_OCCUR_ERROR, "STR_SAVE_VIDEO_STOP_OCCUR_ERROR" },
            { SAVE_VIDEO_STOP_COMPLETE, "STR_SAVE_VIDEO_STOP_COMPLETE" },
            { SAVE_VIDEO_STOP_CANCELED, "STR_SAVE_VIDEO_STOP_CANCELED" },
            { SAVE_VIDEO_STOP_BY_USER, "STR_SAVE_VIDEO_STOP_BY_USER" },
            { SAVE_VIDEO_ERROR_NOT_ENOUGH_MEMORY, "STR_SAVE_VIDEO_ERROR_NOT_ENOUGH_MEMORY" },
            { SAVE_VIDEO_ERROR_FAILED_FILE_OPEN, "STR_SAVE_VIDEO_ERROR_FAILED_FILE_OPEN" },
            { SAVE_VIDEO_ERROR_FAILED_FILE_CREATE, "STR_SAVE_VIDEO_ERROR_FAILED_FILE_CREATE" },
            { SAVE_VIDEO_ERROR_FAILED_CREATE_STREAM, "STR_SAVE_VIDEO_ERROR_FAILED_CREATE_STREAM" },
            { SAVE_VIDEO_ERROR_UNSUPPORT_CODEC, "STR_SAVE_VIDEO_ERROR_UNSUPPORT_CODEC" },
            { ERROR_UNKNOWN, "STR_ERROR_UNKNOWN" },
            { INSUFFICIENT_FREE_SPACE, "STR_INSUFFICIENT_FREE_SPACE" },
            { SAVE_AS_VIDEO_COMPLETE, "STR_SAVE_AS_VIDEO_COMPLETE" },
            { SAVE_AS_VIDEO_IN_PROGRESS, "STR_SAVE_AS_VIDEO_IN_PROGRESS" },
            { DATA_INCLUDE, "STR_DATA_INCLUDE" },
            { AUDIO, "STR_AUDIO" },
            { NO_CHANNEL_SELECTED, "STR_NO_CHANNEL_SELECTED" },
            { DEMO, "STR_DEMO" },
            { EXPIRING_DATE, "STR_EXPIRING_DATE" },
            { CLIP_COPY_MEASURED_INFO, "STR_CLIP_COPY_MEASURED_INFO" },
            { SIZE, "STR_SIZE" },
            { DURATION, "STR_DURATION" },
            { ASK_CONTINUE_WITH_THIS_INFO, "STR_ASK_CONTINUE_WITH_THIS_INFO" },
            { META_DATA_ELEMENT_NOT_EXIST, "STR_META_DATA_ELEMENT_NOT_EXIST" },
            { META_DATA_ELEMENT_READ_BEGIN_FAILURE, "STR_META_DATA_ELEMENT_READ_BEGIN_FAILURE" },
            { META_DATA_ELEMENT_READ_FAILURE, "STR_META_DATA_ELEMENT_READ_FAILURE" },
            { META_DATA_ELEMENT_READ_END_FAILURE, "STR_META_DATA_ELEMENT_READ_END_FAILURE" },
            { META_DATA_ELEMENT_INVALID, "STR_META_DATA_ELEMENT_INVALID" },
            { META_DATA_ELEMENT_INVALID_DATA_VERSION, "STR_META_DATA_ELEMENT_INVALID_DATA_VERSION" },
            { META_DATA_ELEMENT_CONTEXT_UPDATE_FAILURE, "STR_META_DATA_ELEMENT_CONTEXT_UPDATE_FAILURE" },
            { NEW_CLIP_CREATED, "STR_NEW_CLIP_CREATED" },
            { MAXIMIZE, "STR_MAXIMIZE" },
            { MINIMIZE, "STR_MINIMIZE" },
            { RESTORE, "STR_RESTORE" },
            { PASSWORD_SHOULD_BE_IN_LENGTH_OF_1_TO_16, "STR_PASSWORD_SHOULD_BE_IN_LENGTH_OF_1_TO_16" },
            { SAVED_PARTIALLY, "STR_SAVED_PARTIALLY" },
            { INPUT_NUMBER_OF_VALID_RANGE, "STR_INPUT_NUMBER_OF_VALID_RANGE" },
            { TRACKING_STATUS_WIDGET, "STR_TRACKING_STATUS_WIDGET" },
            { STOP, "STR_STOP" },
            { ASK_STOP_CLIP_COPY, "STR_ASK_STOP_CLIP_COPY" },
            { ASK_STOP_SAVE_AS_VIDEO, "STR_ASK_STOP_SAVE_AS_VIDEO" },
            { STOP_CLIP_COPY_DETAIL, "STR_STOP_CLIP_COPY_DETAIL" },
            { STOP_SAVE_AS_VIDEO_DETAIL, "STR_STOP_SAVE_AS_VIDEO_DETAIL" },
            { ASK_QUIT_THIS_APPLICATION, "STR_ASK_QUIT_THIS_APPLICATION" },
            { ASK_CLOSE_CLIP_CURRENTLY_WORKING_ON, "STR_ASK_CLOSE_CLIP_CURRENTLY_WORKING_ON" },
            { INQUIRY, "STR_INQUIRY" },
            { LOADING_MODULES, "STR_LOADING_MODULES" },
            { LOADING_RESOURCES, "STR_LOADING_RESOURCES" },
            { LOADING_CAMERA_INFO, "STR_LOADING_CAMERA_INFO" },
            { LOADING_PRIVACY_ZONES, "STR_LOADING_PRIVACY_ZONES" },
            { LOADING_PRIVACY_META_INFO, "STR_LOADING_PRIVACY_META_INFO" },
            { OPENING_CLIP, "STR_OPENING_CLIP" },
            { CLIP_NOT_INITIALIZED, "STR_CLIP_NOT_INITIALIZED" },
            { CLIP_CAMERAS_INFO_UPDATE_FAILED, "STR_CLIP_CAMERAS_INFO_UPDATE_FAILED" },
            { CLIP_PRIVACY_ZONES_UPDATE_FAILED, "STR_CLIP_PRIVACY_ZONES_UPDATE_FAILED" },
            { LOADING_FRAMES, "STR_LOADING_FRAMES" },
            { CLIP_NOT_OPENED, "STR_CLIP_NOT_OPENED" },
            { FRAME_INDEXING_FAILED, "STR_FRAME_INDEXING_FAILED" },
            { LOADING_META_DATA_ELEMENTS, "STR_LOADING_META_DATA_ELEMENTS" },
            { PARSING_META_DATA_ELEMENTS, "STR_PARSING_META_DATA_ELEMENTS" },
            { REFLECTING_META_DATA_ELEMENTS, "STR_REFLECTING_META_DATA_ELEMENTS" },
            { CLIP_READING_FAILURE, "STR_CLIP_READING_FAILURE" },
            { FRAME_LOADING_FAILURE, "STR_FRAME_LOADING_FAILURE" },
            { META_DATA_READING_FAILURE, "STR_META_DATA_READING_FAILURE" },
            { ASK_CANCEL_OPERATION, "STR_ASK_CANCEL_OPERATION" },
            { WILL_CANCEL_CURRENT_OPERATION, "STR_WILL_CANCEL_CURRENT_OPERATION" },
            { CANCELING_OPERATION, "STR_CANCELING_OPERATION" },
            { CLOSING_CLIP, "STR_CLOSING_CLIP" },
            { FAILED_TO_LOCATE_PLAYER_EXECUTABLE, "STR_FAILED_TO_LOCATE_PLAYER_EXECUTABLE" },
            { BUFFER_SIZE_IS_INSUFFICIENT, "STR_BUFFER_SIZE_IS_INSUFFICIENT" },
            { CANCELATION_FAILED, "STR_CANCELATION_FAILED" },
            { BANK_UPDATED, "STR_BANK_UPDATED" },
            { STORAGE_FORMAT_FAILED, "STR_STORAGE_FORMAT_FAILED" },
            { STORAGE_OPEN_FAILED, "STR_STORAGE_OPEN_FAILED" },
            { CLIP_COPY_EXE_NOT_FOUND, "STR_CLIP_COPY_EXE_NOT_FOUND" },
            { CLIP_COPY_EXE_COPY_FAILED, "STR_CLIP_COPY_EXE_COPY_FAILED" },
            { DATA_COPY_FAILED, "STR_DATA_COPY_FAILED" },
            { FINALIZE_FAILED, "STR_FINALIZE_FAILED" },
            { CLIP_COPY_STORAGE_FULL, "STR_CLIP_COPY_STORAGE_FULL" },
            { LESS_FREE_SPACE_THAN_MIN_SIZE, "STR_LESS_FREE_SPACE_THAN_MIN_SIZE" },
            { INVALID_FINGER_PRINT_FOUND, "STR_INVALID_FINGER_PRINT_FOUND" },
            { INVALID_SKIP_INTERVAL, "STR_INVALID_SKIP_INTERVAL" },
            { FILE_IO_FAILED, "STR_FILE_IO_FAILED" },
            { DEVICE_ERROR, "STR_DEVICE_ERROR" },
            { MOUNT_ERROR, "STR_MOUNT_ERROR" },
            { NO_MEDIA, "STR_NO_MEDIA" },
            { INVALID_MEDIA, "STR_INVALID_MEDIA" },
            { FILE_EXISTS, "STR_FILE_EXISTS" },
            { NOT_ENOUGH_SPACE, "STR_NOT_ENOUGH_SPACE" },
            { MAKE_FILE_FAIL, "STR_MAKE_FILE_FAIL" },
            { OPEN_DISK_FAIL, "STR_OPEN_DISK_FAIL" },
            { FORMAT_DISK_FAIL, "STR_FORMAT_DISK_FAIL" },
            { BANK_CHANGED, "STR_BANK_CHANGED" },
            { APPEND_FAIL, "STR_APPEND_FAIL" },
            { BAD_OCCURRED, "STR_BAD_OCCURRED" },
            { NO_EXECUTABLE, "STR_NO_EXECUTABLE" },
            { OPEN_EXECUTABLE_FAILED, "STR_OPEN_EXECUTABLE_FAILED" },
            { WRITE_EXECUTABLE_FAILED, "STR_WRITE_EXECUTABLE_FAILED" },
            { MAKE_IMAGE_FAILED, "STR_MAKE_IMAGE_FAILED" },
            { BURN_FAILED, "STR_BURN_FAILED" },
            { BURN_TIMEOUT, "STR_BURN_TIMEOUT" },
            { DEVICE_NOT_CONNECTED, "STR_DEVICE_NOT_CONNECTED" },
            { DEVICE_BUSY, "STR_DEVICE_BUSY" },
            { DEVICE_NOT_SUPPORTED_FS_TYPE, "STR_DEVICE_NOT_SUPPORTED_FS_TYPE" },
            { VERIFY_FAILED, "STR_VERIFY_FAILED" },
            { PAUSE_FAILED, "STR_PAUSE_FAILED" },
            { RESUME_FAILED, "STR_RESUME_FAILED" },
            { CLIP_EXAMINATION, "STR_CLIP_EXAMINATION" },
            { META_DATA_MEASURING_FAILED, "STR_META_DATA_MEASURING_FAILED" },
            { META_DATA_GENERATION_FAILED, "STR_META_DATA_GENERATION_FAILED" },
            { META_DATA_FINALIZATION_FAILED, "STR_META_DATA_FINALIZATION_FAILED" },
            { META_DATA_INDEX_CALCULATION_FAILED, "STR_META_DATA_INDEX_CALCULATION_FAILED" },
            { META_DATA_INDEX_RANGE_IS_INVALID, "STR_META_DATA_INDEX_RANGE_IS_INVALID" },
            { META_DATA_MEASURING, "STR_META_DATA_MEASURING" },
            { META_DATA_WRITING, "STR_META_DATA_WRITING" },
            { SAVE_VIDEO_START_FAILED, "STR_SAVE_VIDEO_START_FAILED" },
            { SAVE_VIDEO_INCOMPLETE, "STR_SAVE_VIDEO_INCOMPLETE" },
            { SAVE_VIDEO_ASK_COMPLETE_BY_PARTIAL, "STR_SAVE_VIDEO_ASK_COMPLETE_BY_PARTIAL" },
            { EMPTY_PASSWORD, "STR_EMPTY_PASSWORD" },
            { SPLIT_FILE_SIZE, "STR_SPLIT_FILE_SIZE" },
            { FILE_COUNT, "STR_FILE_COUNT" },
            { REQUIRES_MORE_VIDEO_MEMORY_FOR_OPERATION, "STR_REQUIRES_MORE_VIDEO_MEMORY_FOR_OPERATION" },
            { LOW_VIDEO_MEMORY, "STR_LOW_VIDEO_MEMORY" },
            { LOADING_DEVICE_INFO, "STR_LOADING_DEVICE_INFO" },
            { INVALID_FRAME_RANGE, "STR_INVALID_FRAME_RANGE" },
            { OPERATION_IN_PROGRESS_SHOULD_BE_DONE_FIRST, "STR_OPERATION_IN_PROGRESS_SHOULD_BE_DONE_FIRST" },
            { CANNOT_SLICE_CLIP_TO_GIVEN_SIZE, "STR_CANNOT_SLICE_CLIP_TO_GIVEN_SIZE" },
            { OPENED_CLIP_WILL_BE_CLOSED, "STR_OPENED_CLIP_WILL_BE_CLOSED" },
            { SELECT_SCOPE, "STR_SELECT_SCOPE" },
            { OK, "STR_OK" },
            { SEGMENT, "STR_SEGMENT" },
            { SELECT_SPOT, "STR_SELECT_SPOT" },
            { THERE_IS_NO_RECORDED_IMAGE, "STR_THERE_IS_NO_RECORDED_IMAGE" },
            { GOTO, "STR_GOTO" },
            { LOADING_OSD_WATER_MARK, "STR_LOADING_OSD_WATER_MARK" },
            { LOADING_BEGIN_SPOT_INFO, "STR_LOADING_BEGIN_SPOT_INFO" },
            { LOADING_USER_DATA, "STR_LOADING_USER_DATA" },
            { FAILED_TO_CONNECT_WEB_SERVICE, "STR_FAILED_TO_CONNECT_WEB_SERVICE" },
            { APP_VERSION_LOW, "STR_APP_VERSION_LOW" },
            { REQUIRES_LATEST_VERSION_INSTALL, "STR_REQUIRES_LATEST_VERSION_INSTALL" },
            { ERROR_PASSWORD_RULE_1_0_TTA_DESC, "STR_ERROR_PASSWORD_RULE_1_0_TTA_DESC" },
            { ERROR_PASSWORD_LENGTH_9_TO_16, "STR_ERROR_PASSWORD_LENGTH_9_TO_16" },
            { ERROR_PASSWORD_RULE_1_1_DESC, "STR_ERROR_PASSWORD_RULE_1_1_DESC" },
            { ERROR_PASSWORD_LENGTH_9_TO_15, "STR_ERROR_PASSWORD_LENGTH_9_TO_15" },
            { ERROR_PASSWORD_CONSECUTIVE_DIGIT, "STR_ERROR_PASSWORD_CONSECUTIVE_DIGIT" },
            { ERROR_PASSWORD_RECENTLY_USED, "STR_ERROR_PASSWORD_RECENTLY_USED" },
            { ERROR_PASSWORD_USER_NOT_FOUND, "STR_ERROR_PASSWORD_USER_NOT_FOUND" },
            { CLIP_IS_EXPIRED, "STR_CLIP_IS_EXPIRED" },
            { CLIP_CLOSE_DUE_TO_VALID_DATE_EXPIRATION, "STR_CLIP_CLOSE_DUE_TO_VALID_DATE_EXPIRATION" },
            { APP_SHUTDOWN, "STR_APP_SHUTDOWN" },
            { CLIP_TIME_EXPIRATION_INFO_INVALID, "STR_CLIP_TIME_EXPIRATION_INFO_INVALID" },
            { TIME_SERVER_CONNECTION_FAILURE, "STR_TIME_SERVER_CONNECTION_FAILURE" },
            { GUIDE_VIEW, "STR_GUIDE_VIEW" },
            { DETAILED_VERSION_LOW_HEADER, "STR_DETAILED_VERSION_LOW_HEADER" },
            { DETAILED_VERSION_LOW_BODY, "STR_DETAILED_VERSION_LOW_BODY" },
            { FOR_EXPORT, "STR_FOR_EXPORT" },
            { CANNOT_SLICE_CLIP_TO_GIVEN_SIZE_DETAIL, "STR_CANNOT_SLICE_CLIP_TO_GIVEN_SIZE_DETAIL" },
            { PLAYABLE_TIME_EXPIRATION, "STR_PLAYABLE_TIME_EXPIRATION" },
            { PLAYABLE_TIME_EXPIRING_DATE, "STR_PLAYABLE_TIME_EXPIRING_DATE" },
            { FMT_CLIP_PLAYABLE_BY, "STR_FMT_CLIP_PLAYABLE_BY" },
            { CAUTION_FOR_NO_EXPIRATION, "STR_CAUTION_FOR_NO_EXPIRATION" },
            { NO_EXPIRATION_WARNING, "STR_NO_EXPIRATION_WARNING" },
            { NO_LIMITATION, "STR_NO_LIMITATION" },
        };
        /// <summary>
        /// Sentinel -1 has no TABLE entry, so new STR(INVALID_).ToString() falls through to
        /// "Invalid String ID" rather than returning a key.
        /// </summary>
        public const int INVALID_ = -1;
        /// <summary>
        /// WAIT holds 0, the same value a default STR or create() carries, so an STR that was never
        /// given an ID prints "STR_WAIT" rather than the fallback text.
        /// </summary>
        public const int WAIT = 0;
        public const int NOW_LOADING = 1;
        public const int FILE = 2;
        public const int FILE_NAME = 3;
        public const int OPEN = 4;
        public const int SAVE = 5;
        public const int CLOSE = 6;
        public const int CLOSE_CLIP = 7;
        public const int EXIT = 8;
        public const int EXIT_PROGRAM = 9;
        public const int OBJECT = 10;
        public const int PLAY_MODE = 11;
        public const int ADD_OBJECT = 12;
        public const int DELETE_OBJECT = 13;
        public const int EDIT_OBJECT = 14;
        public const int SELECT_OBJECT = 15;
        public const int DESELECT_OBJECT = 16;
        public const int MASK = 17;
        public const int INTERPOLATE_MASKS = 18;
        public const int DELETE_MASKS = 19;
        public const int SHOW_MOSAIC = 20;
        public const int PLAY_FIRST = 21;
        public const int PLAY_LAST = 22;
        public const int PLAY_PREV = 23;
        public const int PLAY_PAUSE = 24;
        public const int PLAY_NEXT = 25;
        public const int HELP = 26;
        public const int ABOUT = 27;
        public const int EULA = 28;
        public const int EULA_DESC = 29;
        public const int NOTICE = 30;
        public const int CHANNEL = 31;
        public const int CHOOSE_COLOR = 32;
        public const int INPUT_NAME = 33;
        public const int OPEN_CLIPFILE = 34;
        public const int INPUT_FRAMERANGE = 35;
        public const int INPUT_NUMBER = 36;
        public const int INVALID_FRAME_NUMBER = 37;
        public const int INVALID_VERSION = 38;
        /// <summary>
        /// Distinct from FILE_NOT_EXIST (125). The two IDs map to different keys, STR_FILE_NOTEXIST
        /// and STR_FILE_NOT_EXIST, so using one in place of the other compiles but changes which
        /// key ToString returns.
        /// </summary>
        public const int FILE_NOTEXIST = 39;
        public const int PREV = 40;
        public const int NEXT = 41;
        public const int INPUT_PASSWORD = 42;
        public const int PASSWORD = 43;
        public const int INVALID_PASSWORD = 44;
        public const int PASSWORD_CONFIRM = 45;
        /// <summary>
        /// Near-named pairs are separate IDs with separate keys: PASSWORD_CONFIRM (45) and CONFIRM
        /// (46), or CLIPCOPY_CANCELED (76) and CANCELED (177). Picking the wrong one still compiles
        /// and shows only in the key that ToString returns.
        /// </summary>
        public const int CONFIRM = 46;
        public const int CANCEL = 47;
        public const int START = 48;
        public const int FINISH = 49;
        public const int BEGIN = 50;
        public const int END = 51;
        public const int FIRST = 52;
        public const int LAST = 53;
        public const int PROGRESS_STATUS = 54;
        public const int ADD_OBJECT_FIRST = 55;
        public const int SELECT_OBJECT_FIRST = 56;
        public const int CONFIRM_DELETE = 57;
        public const int CONFIRM_OBJECT_DELETE_DESC = 58;
        public const int YES = 59;
        public const int NO = 60;
        public const int OBJECT_TRACKING = 61;
        public const int TOGGLE_TO_TRACKING_PLAY = 62;
        public const int TRACKING_PLAY = 63;
        public const int TRACKING_OBJECT_NOT_SELECTED = 64;
        public const int CHECK_OBJECT_TRACKING_STATUS_WIDGET = 65;
        public const int NORMAL_PLAY = 66;
        public const int TRACKER_INIT_FAIL = 67;
        public const int TRACKER_START_FAIL = 68;
        public const int NAME_FOR_ETC_MASKS = 69;
        public const int CONFIRM_OVERWRITE = 70;
        public const int ONLY_SUPPORT_PASSWORD = 71;
        /// <summary>
        /// IDs 72 through 86 follow the order in which TABLE lists them. Every value is written out
        /// by hand, so moving a line here renumbers nothing. A new constant needs its own unused
        /// number and its own TABLE entry.
        /// </summary>
        public const int CLIPCOPY_SOURCE_CLIP_REQUIRED = 72;
        public const int CLIPCOPY_EXTENSION_EXE = 73;
        public const int CLIPCOPY_PASSWORD_REQUIRED = 74;
        public const int CLIPCOPY_NO_METADATA = 75;
        public const int CLIPCOPY_CANCELED = 76;
        public const int CLIPCOPY_FAILED = 77;
        public const int CLIPCOPY_READY = 78;
        public const int CLIPCOPY_MEASURESIZE = 79;
        public const int CLIPCOPY_FORMAT_STORAGE = 80;
        public const int CLIPCOPY_COPYDATA = 81;
        public const int CLIPCOPY_COPYEXEC = 82;
        public const int CLIPCOPY_OPEN_STORAGE = 83;
        public const int CLIPCOPY_FINALIZE = 84;
        public const int CLIPCOPY_WRITE_METADATA = 85;
        public const int CLIPCOPY_COMPLETE = 86;
        public const int METADATA_WRITING_FAILED = 87;
        public const int METADATA_FAILED = 88;
        public const int WARN_INVALID_PATH = 89;
        public const int CLIPCOPY_NOT_SUPPORTED = 90;
        public const int UNSUPPORTED_STORAGE_TYPE = 91;
        public const int ALREADY_USED_COLOR = 92;
        public const int ALREADY_USED_NAME = 93;
        public const int ALERT = 94;
        /// <summary>
        /// ERROR is 95 and ERROR_UNKNOWN is 198. Both have TABLE entries, so neither reaches the
        /// "Invalid String ID" fallback.
        /// </summary>
        public const int ERROR = 95;
        public const int NOTIFICATION = 96;
        public const int APP_SHUTDOWN_DUE_TO_LICENSE = 97;
        public const int ASK_SHUT_DOWN = 98;
        public const int NO_DRAWN_OBJECT = 99;
        public const int CANNOT_START_TRACKING = 100;
        public const int NO_DRAWN_OBJECT_TO_START_FROM = 101;
        public const int OPEN_SOURCE_LICENSE = 102;
        public const int CLIPCOPY = 103;
        public const int SAVE_AS_CLIP = 104;
        public const int INVALID_META_DATA = 105;
        public const int INVALID_INPUT_FOR_CURRENT_FORMAT = 106;
        public const int EDIT_PASSWORD = 107;
        public const int NOT_USE_EDIT_PASSWORD = 108;
        public const int INPUT_EDIT_PASSWORD = 109;
        public const int CLIP_COPY_SIZE_LIMIT = 110;
        public const int CLIP_COPY_NOT_ENOUGH_SPACE = 111;
        public const int INVALID_EDIT_PASSWORD_DESC = 112;
        public const int OPEN_SOURCE_LICENSE_HEADING = 113;
        public const int OPEN_SOURCE_LICENSE_FILE_MISSING = 114;
        public const int DOES_NOT_HAVE_RIGHT_TO_ACCESS_LICENSE_FILES = 115;
        public const int CLIP_NOT_ENCRYPTABLE_DO_YOU_WANT_TO_CONTINUE = 116;
        public const int CLIP_COPY_FILE_IO_ERROR = 117;
        /// <summary>
        /// The length in this name is part of the key text only; this struct checks no string
        /// length.
        /// </summary>
        public const int TRY_STRING_OF_LENGTH_LESS_OR_EQUAL_TO_16 = 118;
        public const int CONTAINING_DAMAGED_PRIVACY_INFO = 119;
        public const int STOPPED_OPENING_CLIP = 120;
        public const int TRACKING_REQUIRES_AT_LEAST_SSE2 = 121;
        public const int PLEASE_CHECK_MACHINE_SPEC = 122;
        public const int CLIP_COPY_FILE_NOT_FOUND = 123;
        public const int INVALID_SYSTEM_LOCALE = 124;
        public const int FILE_NOT_EXIST = 125;
        public const int PLAY_ERROR_OCCURRED = 126;
        public const int CLIPCOPY_GEN_METADATA = 127;
        public const int ERROR_GENERATING_META_DATA_STRING = 128;
        public const int CLIPCOPY_IN_PROGRESS = 129;
        public const int TOUCHED_OBJECT_COUNT_LIMIT = 130;
        public const int CLIPCOPY_CONFIRM_PASSWORD_REQUIRED = 131;
        public const int CLIPCOPY_PASSWORD_CONFIRM_MISMATCH = 132;
        /// <summary>
        /// Password messages occupy two separate runs, 133 to 139 and 328 to 334. Code that treats
        /// one numeric span as "all password errors" would miss the other run.
        /// </summary>
        public const int ERROR_PASSWORD_LENGTH_8_TO_16 = 133;
        public const int ERROR_PASSWORD_REPEAT_CHARACTER = 134;
        public const int ERROR_PASSWORD_SEQUENCE_DECIMAL = 135;
        public const int ERROR_PASSWORD_COMPOUNDING = 136;
        public const int ERROR_PASSWORD_SEQUENCE_CHARACTER = 137;
        public const int ERROR_PASSWORD_SEQUENCE_SPECIAL_CHARACTER = 138;
        public const int ERROR_PASSWORD_RULE_1_0_DESC = 139;
        public const int RULE = 140;
        public const int CLIPCOPY_CANNOT_OVERWRITE_SOURCE = 141;
        public const int TRY_WITH_OTHER_FILE_PATH = 142;
        public const int APP_ALREADY_RUNNING = 143;
        public const int USE_REVERSED_MASK_AS_DEFAULT = 144;
        public const int REVERSED_MASKING_MODE = 145;
        public const int REVERSED = 146;
        public const int CANNOT_SET_OBJECT_TO_TRACK = 147;
        public const int REACHED_MAX_TRACKING_OBJECT_COUNT = 148;
        public const int CLIPCOPY_OTHER_PROCESS_USING_THE_FILE = 149;
        public const int CLIPCOPY_ASK_OVERWRITE_EXISTING_ONE = 150;
        public const int THERE_WILL_BE_NO_DRAWN_MASK_TO_START_TRACKING_FROM = 151;
        public const int REMOVING_THIS_MASK_WILL_TOGGLE_TO_NORMAL_PLAY_MODE = 152;
        public const int EXCLUDING_THIS_OBJECT_WILL_TOGGLE_TO_NORMAL_PLAY_MODE = 153;
        public const int ASK_CHANGE_PLAY_MODE = 154;
        public const int TIME_RANGE = 155;
        public const int CHANNELS = 156;
        public const int PASSWORD_INPUT = 157;
        public const int ALL_CHANNELS = 158;
        public const int GIVEN_TIME_RANGE_INVALID = 159;
        public const int THERE_IS_NO_PRIVACY_INFO = 160;
        public const int CLIP_REQUIRES_UNSUPPORTED_FEATURE_FOR_CURRENT_VERSION = 161;
        /// <summary>
        /// IDs 162 to 176 are the next contiguous run. A constant's value only has to be unique
        /// among the TABLE keys; its position in this list has no effect on lookup.
        /// </summary>
        public const int SAVE_AS_VIDEO = 162;
        public const int CODEC_CONFIG = 163;
        public const int FILE_SIZE = 164;
        public const int FILE_SIZE_LIMIT = 165;
        public const int SLICE_FILE = 166;
        public const int COMPRESSION_METHOD = 167;
        public const int RESOLUTION = 168;
        public const int REDUCE_BLOCK = 169;
        public const int BITRATE = 170;
        public const int KBPS = 171;
        public const int KEY_FRAME_INTERVAL = 172;
        public const int FRAMES = 173;
        public const int VIDEO_QUALITY = 174;
        public const int MAX_FILE_SIZE = 175;
        public const int MEGA_BYTES_ABBR = 176;
        public const int CANCELED = 177;
        public const int FAILED = 178;
        public const int READY = 179;
        public const int MASK_ADDING = 180;
        public const int VIDEO_SAVING = 181;
        public const int COMPLETED = 182;
        /// <summary>
        /// The save-as-video stop and error IDs run 183 through 197. Each one is a separate TABLE
        /// key, so ToString on 190 yields "STR_SAVE_VIDEO_STOP_COMPLETE".
        /// </summary>
        public const int SAVE_VIDEO_REQ_STOP_NO_FRAME = 183;
        public const int SAVE_VIDEO_REQ_STOP_NO_SCOPE = 184;
        public const int SAVE_VIDEO_REQ_STOP_USER_CANCEL = 185;
        public const int SAVE_VIDEO_ASK_SAVE_PARTIAL = 186;
        public const int SAVE_VIDEO_STOP_SIZE_LIMIT = 187;
        public const int SAVE_VIDEO_STOP_NO_FREESPACE = 188;
        public const int SAVE_VIDEO_STOP_OCCUR_ERROR = 189;
        public const int SAVE_VIDEO_STOP_COMPLETE = 190;
        public const int SAVE_VIDEO_STOP_CANCELED = 191;
        public const int SAVE_VIDEO_STOP_BY_USER = 192;
        public const int SAVE_VIDEO_ERROR_NOT_ENOUGH_MEMORY = 193;
        public const int SAVE_VIDEO_ERROR_FAILED_FILE_OPEN = 194;
        public const int SAVE_VIDEO_ERROR_FAILED_FILE_CREATE = 195;
        public const int SAVE_VIDEO_ERROR_FAILED_CREATE_STREAM = 196;
        public const int SAVE_VIDEO_ERROR_UNSUPPORT_CODEC = 197;
        public const int ERROR_UNKNOWN = 198;
        public const int INSUFFICIENT_FREE_SPACE = 199;
        public const int SAVE_AS_VIDEO_COMPLETE = 200;
        public const int SAVE_AS_VIDEO_IN_PROGRESS = 201;
        public const int DATA_INCLUDE = 202;
        public const int AUDIO = 203;
        public const int NO_CHANNEL_SELECTED = 204;
        public const int DEMO = 205;
        public const int EXPIRING_DATE = 206;
        public const int CLIP_COPY_MEASURED_INFO = 207;
        public const int SIZE = 208;
        public const int DURATION = 209;
        public const int ASK_CONTINUE_WITH_THIS_INFO = 210;
        /// <summary>
        /// IDs 211 to 217 form the metadata-element run. Since the int conversions accept any
        /// value, code can, for example, add an offset to 211 to reach a neighbour. That only
        /// resolves to a key while the result stays inside the run.
        /// </summary>
        public const int META_DATA_ELEMENT_NOT_EXIST = 211;
        public const int META_DATA_ELEMENT_READ_BEGIN_FAILURE = 212;
        public const int META_DATA_ELEMENT_READ_FAILURE = 213;
        public const int META_DATA_ELEMENT_READ_END_FAILURE = 214;
        public const int META_DATA_ELEMENT_INVALID = 215;
        public const int META_DATA_ELEMENT_INVALID_DATA_VERSION = 216;
        public const int META_DATA_ELEMENT_CONTEXT_UPDATE_FAILURE = 217;
        public const int NEW_CLIP_CREATED = 218;
        public const int MAXIMIZE = 219;
        public const int MINIMIZE = 220;
        public const int RESTORE = 221;
        public const int PASSWORD_SHOULD_BE_IN_LENGTH_OF_1_TO_16 = 222;
        public const int SAVED_PARTIALLY = 223;
        public const int INPUT_NUMBER_OF_VALID_RANGE = 224;
        public const int TRACKING_STATUS_WIDGET = 225;
        public const int STOP = 226;
        public const int ASK_STOP_CLIP_COPY = 227;
        public const int ASK_STOP_SAVE_AS_VIDEO = 228;
        public const int STOP_CLIP_COPY_DETAIL = 229;
        public const int STOP_SAVE_AS_VIDEO_DETAIL = 230;
        public const int ASK_QUIT_THIS_APPLICATION = 231;
        public const int ASK_CLOSE_CLIP_CURRENTLY_WORKING_ON = 232;
        public const int INQUIRY = 233;
        public const int LOADING_MODULES = 234;
        public const int LOADING_RESOURCES = 235;
        public const int LOADING_CAMERA_INFO = 236;
        public const int LOADING_PRIVACY_ZONES = 237;
        public const int LOADING_PRIVACY_META_INFO = 238;
        public const int OPENING_CLIP = 239;
        public const int CLIP_NOT_INITIALIZED = 240;
        public const int CLIP_CAMERAS_INFO_UPDATE_FAILED = 241;
        public const int CLIP_PRIVACY_ZONES_UPDATE_FAILED = 242;
        public const int LOADING_FRAMES = 243;
        public const int CLIP_NOT_OPENED = 244;
        public const int FRAME_INDEXING_FAILED = 245;
        public const int LOADING_META_DATA_ELEMENTS = 246;
        public const int PARSING_META_DATA_ELEMENTS = 247;
        public const int REFLECTING_META_DATA_ELEMENTS = 248;
        public const int CLIP_READING_FAILURE = 249;
        public const int FRAME_LOADING_FAILURE = 250;
        public const int META_DATA_READING_FAILURE = 251;
        public const int ASK_CANCEL_OPERATION = 252;
        public const int WILL_CANCEL_CURRENT_OPERATION = 253;
        public const int CANCELING_OPERATION = 254;
        /// <summary>
        /// 255 is only the next value in sequence. IDs are plain ints, so the values above it,
        /// starting with 256 on the next line, need no special handling in TABLE or the
        /// conversions.
        /// </summary>
        public const int CLOSING_CLIP = 255;
        public const int FAILED_TO_LOCATE_PLAYER_EXECUTABLE = 256;
        public const int BUFFER_SIZE_IS_INSUFFICIENT = 257;
        public const int CANCELATION_FAILED = 258;
        public const int BANK_UPDATED = 259;
        public const int STORAGE_FORMAT_FAILED = 260;
        public const int STORAGE_OPEN_FAILED = 261;
        public const int CLIP_COPY_EXE_NOT_FOUND = 262;
        public const int CLIP_COPY_EXE_COPY_FAILED = 263;
        public const int DATA_COPY_FAILED = 264;
        public const int FINALIZE_FAILED = 265;
        public const int CLIP_COPY_STORAGE_FULL = 266;
        public const int LESS_FREE_SPACE_THAN_MIN_SIZE = 267;
        public const int INVALID_FINGER_PRINT_FOUND = 268;
        public const int INVALID_SKIP_INTERVAL = 269;
        public const int FILE_IO_FAILED = 270;
        /// <summary>
        /// IDs 271 to 294 continue without gaps. A gap in the numbering would not break anything,
        /// since TryGetValue simply misses for an unused ID and ToString returns the fallback text.
        /// </summary>
        public const int DEVICE_ERROR = 271;
        public const int MOUNT_ERROR = 272;
        public const int NO_MEDIA = 273;
        public const int INVALID_MEDIA = 274;
        public const int FILE_EXISTS = 275;
        public const int NOT_ENOUGH_SPACE = 276;
        public const int MAKE_FILE_FAIL = 277;
        public const int OPEN_DISK_FAIL = 278;
        public const int FORMAT_DISK_FAIL = 279;
        public const int BANK_CHANGED = 280;
        public const int APPEND_FAIL = 281;
        public const int BAD_OCCURRED = 282;
        public const int NO_EXECUTABLE = 283;
        public const int OPEN_EXECUTABLE_FAILED = 284;
        public const int WRITE_EXECUTABLE_FAILED = 285;
        public const int MAKE_IMAGE_FAILED = 286;
        public const int BURN_FAILED = 287;
        public const int BURN_TIMEOUT = 288;
        public const int DEVICE_NOT_CONNECTED = 289;
        public const int DEVICE_BUSY = 290;
        public const int DEVICE_NOT_SUPPORTED_FS_TYPE = 291;
        public const int VERIFY_FAILED = 292;
        public const int PAUSE_FAILED = 293;
        public const int RESUME_FAILED = 294;
        public const int CLIP_EXAMINATION = 295;
        public const int META_DATA_MEASURING_FAILED = 296;
        public const int META_DATA_GENERATION_FAILED = 297;
        public const int META_DATA_FINALIZATION_FAILED = 298;
        public const int META_DATA_INDEX_CALCULATION_FAILED = 299;
        public const int META_DATA_INDEX_RANGE_IS_INVALID = 300;
        public const int META_DATA_MEASURING = 301;
        public const int META_DATA_WRITING = 302;
        public const int SAVE_VIDEO_START_FAILED = 303;
        public const int SAVE_VIDEO_INCOMPLETE = 304;
        public const int SAVE_VIDEO_ASK_COMPLETE_BY_PARTIAL = 305;
        public const int EMPTY_PASSWORD = 306;
        public const int SPLIT_FILE_SIZE = 307;
        public const int FILE_COUNT = 308;
        public const int REQUIRES_MORE_VIDEO_MEMORY_FOR_OPERATION = 309;
        public const int LOW_VIDEO_MEMORY = 310;
        public const int LOADING_DEVICE_INFO = 311;
        public const int INVALID_FRAME_RANGE = 312;
        public const int OPERATION_IN_PROGRESS_SHOULD_BE_DONE_FIRST = 313;
        public const int CANNOT_SLICE_CLIP_TO_GIVEN_SIZE = 314;
        public const int OPENED_CLIP_WILL_BE_CLOSED = 315;
        public const int SELECT_SCOPE = 316;
        /// <summary>
        /// OK is 317, distinct from CONFIRM (46) and YES (59), so new STR(OK).ToString() returns
        /// "STR_OK".
        /// </summary>
        public const int OK = 317;
        public const int SEGMENT = 318;
        public const int SELECT_SPOT = 319;
        public const int THERE_IS_NO_RECORDED_IMAGE = 320;
        public const int GOTO = 321;
        public const int LOADING_OSD_WATER_MARK = 322;
        public const int LOADING_BEGIN_SPOT_INFO = 323;
        public const int LOADING_USER_DATA = 324;
        public const int FAILED_TO_CONNECT_WEB_SERVICE = 325;
        public const int APP_VERSION_LOW = 326;
        public const int REQUIRES_LATEST_VERSION_INSTALL = 327;
        /// <summary>
        /// Start of the second password run, 328 to 334, which sits apart from 133 to 139.
        /// </summary>
        public const int ERROR_PASSWORD_RULE_1_0_TTA_DESC = 328;
        public const int ERROR_PASSWORD_LENGTH_9_TO_16 = 329;
        public const int ERROR_PASSWORD_RULE_1_1_DESC = 330;
        public const int ERROR_PASSWORD_LENGTH_9_TO_15 = 331;
        public const int ERROR_PASSWORD_CONSECUTIVE_DIGIT = 332;
        public const int ERROR_PASSWORD_RECENTLY_USED = 333;
        public const int ERROR_PASSWORD_USER_NOT_FOUND = 334;
        public const int CLIP_IS_EXPIRED = 335;
        public const int CLIP_CLOSE_DUE_TO_VALID_DATE_EXPIRATION = 336;
        public const int APP_SHUTDOWN = 337;
        public const int CLIP_TIME_EXPIRATION_INFO_INVALID = 338;
        public const int TIME_SERVER_CONNECTION_FAILURE = 339;
        public const int GUIDE_VIEW = 340;
        public const int DETAILED_VERSION_LOW_HEADER = 341;
        public const int DETAILED_VERSION_LOW_BODY = 342;
        public const int FOR_EXPORT = 343;
        public const int CANNOT_SLICE_CLIP_TO_GIVEN_SIZE_DETAIL = 344;
        public const int PLAYABLE_TIME_EXPIRATION = 345;
        public const int PLAYABLE_TIME_EXPIRING_DATE = 346;
        /// <summary>
        /// ToString returns only the key "STR_FMT_CLIP_PLAYABLE_BY". No argument substitution
        /// happens anywhere in this struct.
        /// </summary>
        public const int FMT_CLIP_PLAYABLE_BY = 347;
        public const int CAUTION_FOR_NO_EXPIRATION = 348;
        public const int NO_EXPIRATION_WARNING = 349;
        /// <summary>
        /// Highest ID. The next free value is 351, and a constant given that value needs a matching
        /// TABLE line; otherwise ToString on it returns "Invalid String ID".
        /// </summary>
        public const int NO_LIMITATION = 350;

        /// <summary>
        /// The only instance state. The constructor, create and the int-to-STR conversion set it,
        /// and ToString and the STR-to-int conversion read it. It is never range-checked, so it may
        /// hold -1, 351 or any other int.
        /// </summary>
        private int _value;

        /// <summary>
        /// Stores the ID as given without consulting TABLE, so new STR(1000) builds without error
        /// and shows as invalid only when ToString runs.
        /// </summary>
        public STR(int value)
        {
            _value = value;
        }

        /// <summary>
        /// Returns the parameterless default, whose _value is 0. The result is therefore WAIT and
        /// prints "STR_WAIT", not an empty or invalid entry.
        /// </summary>
        public static STR create()
        {
            return new STR();
        }

        /// <summary>
        /// Returns the key for the wrapped ID, not a display text. For example, an STR made from
        /// 317 yields "STR_OK", while one made from 351 yields "Invalid String ID". String
        /// concatenation and interpolation call this override, so an STR placed in such text shows
        /// the key.
        /// </summary>
        public override string ToString()
        {
            string result;
            // TryGetValue avoids the KeyNotFoundException that the indexer would throw for an
            // unknown ID. On a miss it sets result to null, which the next step replaces.
            if (!TABLE.TryGetValue(_value, out result))
            {
                // Fallback for any ID without an entry, such as INVALID_ (-1). Callers get this
                // fixed English text and never null.
                result = "Invalid String ID";
            }
            return result;
        }

        /// <summary>
        /// Unwraps the ID so an STR can stand wherever an int is expected, for example as a TABLE
        /// key. The conversion cannot fail and performs no lookup.
        /// </summary>
        public static implicit operator int(STR p)
        {
            return p._value;
        }

        /// <summary>
        /// Wraps any int, including one with no TABLE entry, so STR s = STR.SAVE; gives an STR
        /// holding 5. Because the conversion is implicit, it also applies when an int is passed to
        /// a parameter typed STR.
        /// </summary>
        public static implicit operator STR(int p)
        {
            return new STR(p);
        }
    }
}
