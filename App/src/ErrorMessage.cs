/*
 * Turns the error enums of the save, copy, frame-loading, reading and metadata components into
 * StringTable message indexes. Each toString reads the StringTable singleton at the index its
 * toStringCode returns. Indexes are a mix of named StringTable constants and numeric literals, and
 * several errors share one index. Unmatched values fall back differently: VideoSaver, ClipCopier
 * and MetaDataWriter return -1, while ClipFrameLoader, ClipReader and MetaDataReader return
 * ERRMSG_SAVE_ERROR_ETC. toReaderError converts a time-expiration error into the ClipReader error
 * whose message is then used.
 */
using sdk;
using System;

namespace solnevo
{

    public static class ErrorMessage
    {
        /// <summary>
        /// Any value not listed, including one outside the named members, returns -1. Example:
        /// VIDEO_SAVE_ERR_NO_SPACE gives 258, the same index ClipCopier uses for
        /// CLIP_COPY_ERR_NO_SPACE.
        /// </summary>
        public static Int32 toStringCode(this VideoSaver.ERROR error)
        {
            var errorCode = -1;
            switch (error) {

                // 177 is also the index for the CANCELED cases of ClipFrameLoader, ClipReader and
                // MetaDataReader.
                case VideoSaver.ERROR.VIDEO_SAVE_ERR_SOURCE_RELEASED: errorCode = 177; break;
                case VideoSaver.ERROR.VIDEO_SAVE_ERR_NO_SPACE: errorCode = 258; break;
                case VideoSaver.ERROR.VIDEO_SAVE_ERR_HEADER: errorCode = StringTable.ERRMSG_SAVE_ERROR_HEADER; break;
                case VideoSaver.ERROR.VIDEO_SAVE_ERR_VIDEO: errorCode = StringTable.ERRMSG_SAVE_ERROR_VIDEO; break;
                case VideoSaver.ERROR.VIDEO_SAVE_ERR_AUDIO: errorCode = StringTable.ERRMSG_SAVE_ERROR_AUDIO; break;
                case VideoSaver.ERROR.VIDEO_SAVE_ERR_BODY: errorCode = StringTable.ERRMSG_SAVE_ERROR_BODY; break;
                case VideoSaver.ERROR.VIDEO_SAVE_ERR_FOOTER: errorCode = StringTable.ERRMSG_SAVE_ERROR_FOOTER; break;
                // Shares its message constant with VIDEO_SAVE_STOP_REASON_FAILED_TO_GET_IMAGES in
                // SAVE_VIDEO_STOP_REASON_EXTENSION.toStringCode.
                case VideoSaver.ERROR.VIDEO_SAVE_ERR_SRC_FILE: errorCode = StringTable.RQMSG_CLIP_SAVE_STOP_REASON_FAILED_TO_GET_IMAGES; break;
                case VideoSaver.ERROR.VIDEO_SAVE_ERR_ETC: errorCode = StringTable.ERRMSG_SAVE_ERROR_ETC; break;

                case VideoSaver.ERROR.VIDEO_SAVE_ERR_UNDEFINED: errorCode = 303; break;
            }
            return errorCode;
        }

        /// <summary>
        /// An unmapped value reaches the StringTable indexer as -1; what comes back then is up to
        /// that indexer.
        /// </summary>
        public static String toString(this VideoSaver.ERROR phase)
        {
            return Singleton<StringTable>.get()[phase.toStringCode()];
        }

        /// <summary>
        /// Any value not listed returns -1. EVENT_VERSION, EVENT_FRAG_SIZE, INVALID_STATE,
        /// CANCELED, TIMEOUT and UNDEFINED all collapse to ERRMSG_SAVE_ERROR_ETC, so their messages
        /// cannot be told apart.
        /// </summary>
        public static Int32 toStringCode(this ClipCopier.ERROR error)
        {
            var errorCode = -1;
            switch (error)
            {
                // 76 is also the index for MetaDataWriter.ERROR.CANCELED.
                case ClipCopier.ERROR.CLIP_COPY_ERR_SAVE_ERROR:                     errorCode = 76; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_EVENT_PARSE:                    errorCode = 293; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_EVENT_LEN_MISMATCH:             errorCode = 294; break;
                // 91 is also the index for ClipReader UNSUPPORTED_STORAGE.
                case ClipCopier.ERROR.CLIP_COPY_ERR_EVENT_HEADER:                   errorCode = 91; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_EVENT_DATA:                     errorCode = 111; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_EVENT_FORMAT:                   errorCode = 110; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_EVENT_VERSION:                  errorCode = StringTable.ERRMSG_SAVE_ERROR_ETC; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_EVENT_FRAG_SIZE:                errorCode = StringTable.ERRMSG_SAVE_ERROR_ETC; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_INVALID_STATE:                  errorCode = StringTable.ERRMSG_SAVE_ERROR_ETC; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_CANCELED:                       errorCode = StringTable.ERRMSG_SAVE_ERROR_ETC; break;
                // 105 is shared with ClipReader INVALID_META_HEADER and with MetaDataReader
                // INVALID_META_DATA and INVALID_JSON_MAGIC.
                case ClipCopier.ERROR.CLIP_COPY_ERR_META_MISSING:                   errorCode = 105; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_META_PARSE:                     errorCode = 116; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_TIMEOUT:                        errorCode = StringTable.ERRMSG_SAVE_ERROR_ETC; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_META_SIZE:                      errorCode = 117; break;
                // 124 is also the index for ClipReader BROKEN_SYSTEM_LOCALE.
                case ClipCopier.ERROR.CLIP_COPY_ERR_EVENT_MISSING:                  errorCode = 124; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_DST_FILE:                       errorCode = 257; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_SRC_FILE:                       errorCode = 256; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NO_SPACE:                       errorCode = 258; break;
                // The NODEJS_ERROR cases take consecutive indexes 259 to 277 in the order listed.
                // The FACEMETA and FACE_META cases follow at 278 to 284, EVENT_ETC at 285 and the
                // CHANNEL cases at 286 to 292. EVENT_PARSE and EVENT_LEN_MISMATCH above add 293
                // and 294. A new case needs an index that is not already taken in this range.
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_META_DISABLED:     errorCode = 259; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_EVENT_UNSUPPORT:   errorCode = 260; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_EVENT_EMPTY:       errorCode = 261; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_EVENT_SIZE:        errorCode = 262; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_EVENT_PARSE:       errorCode = 263; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_CAMERA_DISABLED:   errorCode = 264; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_META_MISSING:      errorCode = 265; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_META_HEADER:       errorCode = 266; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_META_FORMAT:       errorCode = 267; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_META_VERSION:      errorCode = 268; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_META_DATA:         errorCode = 269; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_EVENT_SMALL_SIZE:  errorCode = 270; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_GW_EVENT_MISSING:  errorCode = 271; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_CAM_EVENT_MISSING: errorCode = 272; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_EMPTY_SEGMENT:     errorCode = 273; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_SMALL_SEGMENT:     errorCode = 274; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_FRAG_CAMEVENT:     errorCode = 275; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_FRAG_GWEVENT:      errorCode = 276; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_NODEJS_ERROR_ETC:               errorCode = 277; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_FACEMETA_HEADER_INVALID:        errorCode = 278; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_FACEMETA_HEADER_MISSING:        errorCode = 279; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_FACEMETA_START_INVALID:         errorCode = 280; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_FACEMETA_UNDEFINED:             errorCode = 281; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_FACE_META_PARSE:                errorCode = 282; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_FACE_META_VERSION:              errorCode = 283; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_FACE_META_SIZE:                 errorCode = 284; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_EVENT_ETC:                      errorCode = 285; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_CHANNEL_NO_META:                errorCode = 286; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_CHANNEL_META_PARSE:             errorCode = 287; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_CHANNEL_NO_META_FRAGMENT:       errorCode = 288; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_CHANNEL_EVENT_BUFFER_ALLOC:     errorCode = 289; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_CHANNEL_EVENT_PARSE:            errorCode = 290; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_CHANNEL_NO_EVENT:               errorCode = 291; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_CHANNEL_NO_EVENT_FRAGMENT:      errorCode = 292; break;
                // 344 is the only index above 300 in this mapping.
                case ClipCopier.ERROR.CLIP_COPY_ERR_KEYFRAME_INVALID:               errorCode = 344; break;
                case ClipCopier.ERROR.CLIP_COPY_ERR_UNDEFINED:                      errorCode = StringTable.ERRMSG_SAVE_ERROR_ETC; break;
            }
            return errorCode;
        }
        public static String toString(this ClipCopier.ERROR error)
        {
            // An unmapped copy error reaches the StringTable indexer as -1.
            return Singleton<StringTable>.get()[error.toStringCode()];
        }

        /// <summary>
        /// Starts at ERRMSG_SAVE_ERROR_ETC, so unlisted frame-loader errors still get a message.
        /// Indexing and collecting failures share one range message.
        /// </summary>
        public static Int32 toStringCode(this ClipFrameLoader.ERROR error)
        {
            var resultCode = StringTable.ERRMSG_SAVE_ERROR_ETC;
            switch (error)
            {
                case ClipFrameLoader.ERROR.CANCELED: resultCode = 177; break;
                case ClipFrameLoader.ERROR.CLIP_NOT_OPENED: resultCode = StringTable.ERRMSG_CLIP_FRAME_LOAD_ERROR_NO_SEGMENT; break;
                case ClipFrameLoader.ERROR.FRAME_INDEXING_FAILED: resultCode = StringTable.ERRMSG_CLIP_FRAME_LOAD_ERROR_INVAILD_RANGE; break;
                case ClipFrameLoader.ERROR.FRAME_COLLECTING_FAILED: resultCode = StringTable.ERRMSG_CLIP_FRAME_LOAD_ERROR_INVAILD_RANGE; break;
            }
            return resultCode;
        }
        public static String toString(this ClipFrameLoader.ERROR error)
        {
            // Every frame-loader error resolves to a named message or the ETC fallback.
            return Singleton<StringTable>.get()[error.toStringCode()];
        }

        /// <summary>
        /// Unlisted reader errors fall back to ERRMSG_SAVE_ERROR_ETC. The three TIME_ cases (338,
        /// 339, 335) are the values toReaderError produces, so expiration failures reach these
        /// messages.
        /// </summary>
        public static Int32 toStringCode(this ClipReader.ERROR error)
        {
            var resultCode = StringTable.ERRMSG_SAVE_ERROR_ETC;
            switch (error)
            {
                case ClipReader.ERROR.CANCELED: resultCode = 177; break;
                case ClipReader.ERROR.CLIP_NOT_INITIALIZED: resultCode = 240; break;
                case ClipReader.ERROR.UNSUPPORTED_STORAGE: resultCode = 91; break;
                case ClipReader.ERROR.INVALID_PASSWORD: resultCode = 44; break;
                case ClipReader.ERROR.FILE_NOT_EXIST: resultCode = 125; break;
                case ClipReader.ERROR.BROKEN_SYSTEM_LOCALE: resultCode = 124; break;
                case ClipReader.ERROR.REQUIRES_UNSUPPORTED_META_FEATURE: resultCode = 161; break;
                case ClipReader.ERROR.INVALID_META_HEADER: resultCode = 105; break;
                case ClipReader.ERROR.FILE_IO_FAILURE: resultCode = 249; break;
                case ClipReader.ERROR.TIME_EXPIRATION_INFO_INVALID: resultCode = 338; break;
                case ClipReader.ERROR.TIME_SERVER_CONNECTION_FAILURE: resultCode = 339; break;
                case ClipReader.ERROR.TIME_EXPIRED: resultCode = 335; break;
            }
            return resultCode;
        }
        public static String toString(this ClipReader.ERROR error)
        {
            return Singleton<StringTable>.get()[error.toStringCode()];
        }

        /// <summary>
        /// The result is built as an Int32 and cast back. Any value other than the three listed
        /// becomes (ClipReader.ERROR)0. Example: OVER_THE_EXPIRING_TIME becomes TIME_EXPIRED, whose
        /// toStringCode is 335.
        /// </summary>
        public static ClipReader.ERROR toReaderError(this TIME_EXPIRATION_ERROR exp)
        {
            var errorCode = 0;
            switch (exp)
            {
                case TIME_EXPIRATION_ERROR.CHECK_TIME:
                    errorCode = (Int32)ClipReader.ERROR.TIME_SERVER_CONNECTION_FAILURE; break;
                case TIME_EXPIRATION_ERROR.OVER_THE_EXPIRING_TIME:
                    errorCode = (Int32)ClipReader.ERROR.TIME_EXPIRED; break;
                case TIME_EXPIRATION_ERROR.INIT_FAILED:
                    errorCode = (Int32)ClipReader.ERROR.TIME_EXPIRATION_INFO_INVALID; break;
            }
            return (ClipReader.ERROR)errorCode;
        }

        /// <summary>
        /// Unlisted values fall back to ERRMSG_SAVE_ERROR_ETC. INVALID_META_DATA and
        /// INVALID_JSON_MAGIC share 105. FILE_NOT_EXIST uses 125, as ClipReader does, and
        /// NO_ELEMENT uses 211, as MetaDataWriter does.
        /// </summary>
        public static Int32 toStringCode(this MetaDataReader.ERROR error)
        {
            var resultCode = StringTable.ERRMSG_SAVE_ERROR_ETC;
            switch (error)
            {
                case MetaDataReader.ERROR.NO_ELEMENT: resultCode = 211; break;
                case MetaDataReader.ERROR.FAILED_BEGIN: resultCode = 212; break;
                case MetaDataReader.ERROR.FAILED_READ_ELEMENT: resultCode = 213; break;
                case MetaDataReader.ERROR.FAILED_END: resultCode = 214; break;
                case MetaDataReader.ERROR.INVALID_JSON_VERSION: resultCode = 216; break;
                case MetaDataReader.ERROR.DATA_CONTEXT_UPDATE_FAILED: resultCode = 217; break;
                case MetaDataReader.ERROR.CANCELED: resultCode = 177; break;
                case MetaDataReader.ERROR.INVALID_META_DATA: resultCode = 105; break;
                case MetaDataReader.ERROR.INVALID_JSON_MAGIC: resultCode = 105; break;
                case MetaDataReader.ERROR.FILE_NOT_EXIST: resultCode = 125; break;
            }
            return resultCode;
        }

        public static String toString(this MetaDataReader.ERROR error)
        {
            return Singleton<StringTable>.get()[error.toStringCode()];
        }

        /// <summary>
        /// Unlisted values return -1. FAILED_MEASURE_BEGIN, FAILED_MEASURE and FAILED_END share
        /// 296. FAILED_WRITING, FILE_IO_FAILED, UNKNOWN and INVALID_PARAM share 87. CANCELED maps
        /// to 76, not the 177 used by the reader cancellations.
        /// </summary>
        public static Int32 toStringCode(this MetaDataWriter.ERROR error)
        {
            var resultCode = -1;
            switch (error)
            {
                case MetaDataWriter.ERROR.CANCELED: resultCode = 76; break;
                case MetaDataWriter.ERROR.NO_ELEMENT: resultCode = 211; break;
                case MetaDataWriter.ERROR.FAILED_GEN: resultCode = 297; break;
                case MetaDataWriter.ERROR.FAILED_WRITING: resultCode = 87; break;
                case MetaDataWriter.ERROR.FAILED_FINALIZING: resultCode = 298; break;
                case MetaDataWriter.ERROR.FAILED_INDEX_CALC: resultCode = 299; break;
                case MetaDataWriter.ERROR.INVALID_INDEX_RANGE: resultCode = 300; break;
                case MetaDataWriter.ERROR.FAILED_MEASURE_BEGIN: resultCode = 296; break;
                case MetaDataWriter.ERROR.FAILED_MEASURE: resultCode = 296; break;
                case MetaDataWriter.ERROR.FAILED_END: resultCode = 296; break;
                case MetaDataWriter.ERROR.FILE_IO_FAILED: resultCode = 87; break;
                case MetaDataWriter.ERROR.UNKNOWN: resultCode = 87; break;
                case MetaDataWriter.ERROR.INVALID_PARAM: resultCode = 87; break;
            }
            return resultCode;
        }

        public static String toString(this MetaDataWriter.ERROR error)
        {
            // An unmapped writer error reaches the StringTable indexer as -1.
            return Singleton<StringTable>.get()[error.toStringCode()];
        }
    }
}
