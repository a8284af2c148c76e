using sdk;
using System;

namespace solnevo
{
    /// <summary>
    /// Maps each operation's phase to a string-table id and then to localized text. Phases not
    /// listed here map to -1 or 0, depending on the type.
    /// </summary>
    public static class PhaseMessage
    {
        public static Int32 toStringCode(this VideoSaver.PHASE phase)
        {
            var resultCode = -1;
            switch (phase) {
                case VideoSaver.PHASE.VIDEO_SAVE_PHASE_HEADER:  resultCode = StringTable.MESSAGE_SAVE_PHASE_HEADER; break;
                case VideoSaver.PHASE.VIDEO_SAVE_PHASE_CONTENT: resultCode = StringTable.MESSAGE_SAVE_PHASE_BODY; break;
                case VideoSaver.PHASE.VIDEO_SAVE_PHASE_FOOTER:  resultCode = StringTable.MESSAGE_SAVE_PHASE_FOOTER; break;
            }
            return resultCode;
        }

        public static String toString(this VideoSaver.PHASE phase)
        {
            return Singleton<StringTable>.get()[phase.toStringCode()];
        }

        public static Int32 toStringCode(this ClipCopier.PHASE phase)
        {
            var resultCode = -1;
            switch (phase)
            {
                case ClipCopier.PHASE.CLIP_COPY_UNDEFINED: resultCode = STR.CLIPCOPY_FAILED; break;
                case ClipCopier.PHASE.CLIP_COPY_INTIALIZE: resultCode = STR.CLIPCOPY_READY; break;
                case ClipCopier.PHASE.CLIP_COPY_VIDEO_MERGE: resultCode = STR.CLIPCOPY_OPEN_STORAGE; break;
                case ClipCopier.PHASE.CLIP_COPY_VIDEO_LOAD: resultCode = STR.CLIPCOPY_MEASURESIZE; break;
                case ClipCopier.PHASE.CLIP_COPY_VIDEO_STORE: resultCode = STR.CLIPCOPY_COPYDATA; break;
                case ClipCopier.PHASE.CLIP_COPY_META_LOAD: resultCode = STR.CLIPCOPY_GEN_METADATA; break;
                case ClipCopier.PHASE.CLIP_COPY_META_STORE: resultCode = STR.CLIPCOPY_WRITE_METADATA; break;
                case ClipCopier.PHASE.CLIP_COPY_FINALIZE: resultCode = STR.CLIPCOPY_FINALIZE; break;
            }
            return resultCode;
        }

        public static String toString(this ClipCopier.PHASE phase)
        {
            return Singleton<StringTable>.get()[phase.toStringCode()];
        }

        public static Int32 toStringCode(this ClipFrameLoader.PHASE phase)
        {
            // Unmapped loader and reader phases fall back to id 0, while saver, copier and writer
            // phases fall back to -1.
            var resultCode = 0;
            switch (phase)
            {
                case ClipFrameLoader.PHASE.IN_PROGRESS: resultCode = STR.LOADING_FRAMES; break;
            }
            return resultCode;
        }

        public static String toString(this ClipFrameLoader.PHASE phase)
        {
            return Singleton<StringTable>.get()[phase.toStringCode()];
        }

        public static Int32 toStringCode(this ClipReader.PHASE phase)
        {
            var resultCode = 0;
            switch (phase)
            {
                case ClipReader.PHASE.OPENING_CLIP: resultCode = STR.OPENING_CLIP; break;
                case ClipReader.PHASE.LOADING_CLIP_CAMERAS: resultCode = STR.LOADING_CAMERA_INFO; break;
                case ClipReader.PHASE.LOADING_CLIP_PRIVACY_ZONES: resultCode = STR.LOADING_PRIVACY_ZONES; break;
                case ClipReader.PHASE.LOADING_CLIP_OSD_WATER_MARK: resultCode = STR.LOADING_OSD_WATER_MARK; break;
                case ClipReader.PHASE.LOADING_CLIP_BEGIN_SPOT_INFO: resultCode = STR.LOADING_BEGIN_SPOT_INFO; break;
                case ClipReader.PHASE.LOADING_CLIP_USER_DATA: resultCode = STR.LOADING_USER_DATA; break;
                case ClipReader.PHASE.CLOSING_CLIP: resultCode = STR.CLOSING_CLIP; break;
            }
            return resultCode;
        }

        public static String toString(this ClipReader.PHASE phase)
        {
            return Singleton<StringTable>.get()[phase.toStringCode()];
        }


        public static Int32 toStringCode(this MetaDataReader.PHASE phase)
        {
            var resultCode = 0;
            // The preference selects the wording. When the flag is off, each phase gets its own
            // message; when it is on, every phase shows the same generic loading text.
            if (Singleton<Preference>.get().UseDetailedPhaseMessage == false)
            {
                switch (phase)
                {
                    case MetaDataReader.PHASE.LOADING: resultCode = STR.LOADING_META_DATA_ELEMENTS; break;
                    case MetaDataReader.PHASE.REFLECTING: resultCode = STR.REFLECTING_META_DATA_ELEMENTS; break;
                    case MetaDataReader.PHASE.PARSING: resultCode = STR.PARSING_META_DATA_ELEMENTS; break;
                }
            }
            else
            {
                switch (phase)
                {
                    case MetaDataReader.PHASE.LOADING: resultCode = STR.NOW_LOADING; break;
                    case MetaDataReader.PHASE.REFLECTING: resultCode = STR.NOW_LOADING; break;
                    case MetaDataReader.PHASE.PARSING: resultCode = STR.NOW_LOADING; break;
                }
            }
            return resultCode;
        }

        public static String toString(this MetaDataReader.PHASE phase)
        {
            return Singleton<StringTable>.get()[phase.toStringCode()];
        }

        public static Int32 toStringCode(this MetaDataWriter.PHASE phase)
        {
            var resultCode = -1;
            switch (phase)
            {
                // The BEGIN phase reuses the video-save header message.
                case MetaDataWriter.PHASE.IDLE: resultCode = StringTable.MESSAGE_SAVE_PHASE_HEADER; break;
                case MetaDataWriter.PHASE.DONE: resultCode = STR.CLIPCOPY_WRITE_METADATA; break;
                case MetaDataWriter.PHASE.WRITING: resultCode = STR.META_DATA_WRITING; break;
                case MetaDataWriter.PHASE.MEASURING: resultCode = STR.META_DATA_MEASURING; break;
            }
            return resultCode;
        }

        public static String toString(this MetaDataWriter.PHASE phase)
        {
            return Singleton<StringTable>.get()[phase.toStringCode()];
        }
    }
}
