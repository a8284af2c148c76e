/*
 * Maps the three video-save stop enums (reason, error and request) two ways. toError casts a raw
 * integer to VideoSaver.ERROR; toStringCode picks a StringTable message index. The ERROR stop
 * reason delegates to the stop-error mapping, so a reason plus a stop-error code yields one
 * VideoSaver.ERROR. Unlisted values give 0 from every toError and -1 from every toStringCode.
 */
using System;

namespace solnevo
{
    public static class SAVE_VIDEO_STOP_REASON_EXTENSION
    {
        /// <summary>
        /// stopError is read only for VIDEO_SAVE_STOP_REASON_ERROR, where it is cast to
        /// SAVE_VIDEO_STOP_ERROR. Completed, canceled and undefined give 0; source released and
        /// fatal give -1; failed-to-get-images gives -8. Example: reason ERROR with a stopError
        /// that casts to VIDEO_SAVE_STOP_ERROR_VIDEO yields -4.
        /// </summary>
        public static VideoSaver.ERROR toError(this SAVE_VIDEO_STOP_REASON reason, Int32 stopError = 6)
        {
            var errorCode = 0;
            switch (reason)
            {
                case SAVE_VIDEO_STOP_REASON.VIDEO_SAVE_STOP_REASON_UNDEFINED: errorCode = 0; break;
                case SAVE_VIDEO_STOP_REASON.VIDEO_SAVE_STOP_REASON_COMPLETED: errorCode = 0; break;
                case SAVE_VIDEO_STOP_REASON.VIDEO_SAVE_STOP_REASON_SOURCE_RELEASED: errorCode = -1; break;
                case SAVE_VIDEO_STOP_REASON.VIDEO_SAVE_STOP_REASON_CANCELED: errorCode = 0; break;
                case SAVE_VIDEO_STOP_REASON.VIDEO_SAVE_STOP_REASON_FAILED_TO_GET_IMAGES: errorCode = -8; break;
                // Called as a static method on the extension class; a stopError that matches no
                // case yields 0.
                case SAVE_VIDEO_STOP_REASON.VIDEO_SAVE_STOP_REASON_ERROR: errorCode = (Int32)SAVE_VIDEO_STOP_ERROR_EXTENSION.toError((SAVE_VIDEO_STOP_ERROR)stopError); break;
                case SAVE_VIDEO_STOP_REASON.VIDEO_SAVE_STOP_REASON_FATAL: errorCode = -1; break;
            }
            // The integer is cast to VideoSaver.ERROR without checking that the enum defines it.
            return (VideoSaver.ERROR)errorCode;
        }
        /// <summary>
        /// UNDEFINED has no case and returns -1, as unknown values do. Source released uses the
        /// literal 191 rather than a named constant.
        /// </summary>
        public static Int32 toStringCode(this SAVE_VIDEO_STOP_REASON reason)
        {
            var resultCode = -1;
            switch (reason)
            {
                case SAVE_VIDEO_STOP_REASON.VIDEO_SAVE_STOP_REASON_COMPLETED: resultCode = StringTable.RQMSG_CLIP_SAVE_STOP_REASON_COMPLETED; break;
                case SAVE_VIDEO_STOP_REASON.VIDEO_SAVE_STOP_REASON_SOURCE_RELEASED: resultCode = 191; break;
                case SAVE_VIDEO_STOP_REASON.VIDEO_SAVE_STOP_REASON_CANCELED: resultCode = StringTable.RQMSG_CLIP_SAVE_STOP_REASON_CANCELED; break;
                case SAVE_VIDEO_STOP_REASON.VIDEO_SAVE_STOP_REASON_FAILED_TO_GET_IMAGES: resultCode = StringTable.RQMSG_CLIP_SAVE_STOP_REASON_FAILED_TO_GET_IMAGES; break;
                case SAVE_VIDEO_STOP_REASON.VIDEO_SAVE_STOP_REASON_ERROR: resultCode = StringTable.RQMSG_CLIP_SAVE_STOP_REASON_ERROR; break;
                case SAVE_VIDEO_STOP_REASON.VIDEO_SAVE_STOP_REASON_FATAL: resultCode = StringTable.RQMSG_CLIP_SAVE_STOP_REASON_FATAL; break;
            }
            return resultCode;
        }
    }


    public static class SAVE_VIDEO_STOP_ERROR_EXTENSION
    {
        /// <summary>
        /// Maps the save-phase failures to -3 through -7 and ETC to -99; undefined and unlisted
        /// values give 0.
        /// </summary>
        public static VideoSaver.ERROR toError(this SAVE_VIDEO_STOP_ERROR stopError)
        {
            var errorCode = 0;
            switch (stopError)
            {
                case SAVE_VIDEO_STOP_ERROR.VIDEO_SAVE_STOP_ERROR_HEADER: errorCode = -3; break;
                case SAVE_VIDEO_STOP_ERROR.VIDEO_SAVE_STOP_ERROR_VIDEO: errorCode = -4; break;
                case SAVE_VIDEO_STOP_ERROR.VIDEO_SAVE_STOP_ERROR_AUDIO: errorCode = -5; break;
                case SAVE_VIDEO_STOP_ERROR.VIDEO_SAVE_STOP_ERROR_BODY: errorCode = -6; break;
                case SAVE_VIDEO_STOP_ERROR.VIDEO_SAVE_STOP_ERROR_FOOTER: errorCode = -7; break;
                case SAVE_VIDEO_STOP_ERROR.VIDEO_SAVE_STOP_ERROR_ETC: errorCode = -99; break;
                case SAVE_VIDEO_STOP_ERROR.VIDEO_SAVE_STOP_ERROR_UNDEFINED: errorCode = 0; break;
            }
            return (VideoSaver.ERROR)errorCode;
        }
        /// <summary>
        /// These are the same ERRMSG_SAVE_ERROR_ constants ErrorMessage uses for the matching
        /// VideoSaver errors. UNDEFINED is not listed and returns -1.
        /// </summary>
        public static Int32 toStringCode(this SAVE_VIDEO_STOP_ERROR stopError)
        {
            var resultCode = -1;
            switch (stopError)
            {
                case SAVE_VIDEO_STOP_ERROR.VIDEO_SAVE_STOP_ERROR_HEADER: resultCode = StringTable.ERRMSG_SAVE_ERROR_HEADER; break;
                case SAVE_VIDEO_STOP_ERROR.VIDEO_SAVE_STOP_ERROR_VIDEO: resultCode = StringTable.ERRMSG_SAVE_ERROR_VIDEO; break;
                case SAVE_VIDEO_STOP_ERROR.VIDEO_SAVE_STOP_ERROR_AUDIO: resultCode = StringTable.ERRMSG_SAVE_ERROR_AUDIO; break;
                case SAVE_VIDEO_STOP_ERROR.VIDEO_SAVE_STOP_ERROR_BODY: resultCode = StringTable.ERRMSG_SAVE_ERROR_BODY; break;
                case SAVE_VIDEO_STOP_ERROR.VIDEO_SAVE_STOP_ERROR_FOOTER: resultCode = StringTable.ERRMSG_SAVE_ERROR_FOOTER; break;
                case SAVE_VIDEO_STOP_ERROR.VIDEO_SAVE_STOP_ERROR_ETC: resultCode = StringTable.ERRMSG_SAVE_ERROR_ETC; break;
            }
            return resultCode;
        }
    }

    public static class SAVE_VIDEO_STOP_REQ_EXTENSION
    {
        /// <summary>
        /// Cancel gives -10 and timeout gives -11. Stop gives -1, the same raw value as the
        /// source-released and fatal stop reasons. Anything else gives 0.
        /// </summary>
        public static VideoSaver.ERROR toError(this SAVE_VIDEO_STOP_REQ stopReq)
        {
            var errorCode = 0;
            switch (stopReq)
            {
                case SAVE_VIDEO_STOP_REQ.VIDEO_SAVE_STOP_REQ_CANCEL: errorCode = -10; break;
                case SAVE_VIDEO_STOP_REQ.VIDEO_SAVE_STOP_REQ_STOP: errorCode = -1; break;
                case SAVE_VIDEO_STOP_REQ.VIDEO_SAVE_STOP_REQ_TIME_OUT: errorCode = -11; break;
            }
            return (VideoSaver.ERROR)errorCode;
        }
        /// <summary>
        /// Each of the three requests has its own RQMSG constant; any other value returns -1.
        /// </summary>
        public static Int32 toStringCode(this SAVE_VIDEO_STOP_REQ stopReq)
        {
            var resultCode = -1;
            switch (stopReq)
            {
                case SAVE_VIDEO_STOP_REQ.VIDEO_SAVE_STOP_REQ_STOP: resultCode = StringTable.RQMSG_CLIP_SAVE_STOP_REQ_RELEASE_SOURCE; break;
                case SAVE_VIDEO_STOP_REQ.VIDEO_SAVE_STOP_REQ_CANCEL: resultCode = StringTable.RQMSG_CLIP_SAVE_STOP_REQ_CANCEL; break;
                case SAVE_VIDEO_STOP_REQ.VIDEO_SAVE_STOP_REQ_TIME_OUT: resultCode = StringTable.RQMSG_CLIP_SAVE_STOP_REQ_TIMEOUT; break;
            }
            return resultCode;
        }
    }
}
