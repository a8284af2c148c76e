/*
 * Turns the progress-phase enums of the save, copy, frame-loading, reading and metadata components
 * into StringTable message indexes, with a matching toString that reads the StringTable singleton.
 * Unmatched phases fall back to -1 for VideoSaver, ClipCopier and MetaDataWriter, and to 0 for
 * ClipFrameLoader, ClipReader and MetaDataReader. The MetaDataReader mapping also depends on the
 * Preference singleton's UseDetailedPhaseMessage, read on every call.
 */
using sdk;
using System;

namespace solnevo
{
    public static class PhaseMessage
    {
        /// <summary>
        /// Only header, content and footer have messages; any other phase yields -1.
        /// </summary>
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
            // An unmatched save phase reaches the StringTable indexer as -1.
            return Singleton<StringTable>.get()[phase.toStringCode()];
        }

        /// <summary>
        /// Every listed phase, UNDEFINED included, gets its own message; -1 comes back only for
        /// values outside the list.
        /// </summary>
        public static Int32 toStringCode(this ClipCopier.PHASE phase)
        {
            var resultCode = -1;
            switch (phase)
            {
                case ClipCopier.PHASE.CLIP_COPY_UNDEFINED: resultCode = StringTable.MESSAGE_CLIP_COPY_PHASE_UNDEFINED; break;
                case ClipCopier.PHASE.CLIP_COPY_INTIALIZE: resultCode = StringTable.MESSAGE_CLIP_COPY_PHASE_INITIALIZE; break;
                case ClipCopier.PHASE.CLIP_COPY_VIDEO_MERGE: resultCode = StringTable.MESSAGE_CLIP_COPY_PHASE_VIDEO_MERGE; break;
                case ClipCopier.PHASE.CLIP_COPY_VIDEO_LOAD: resultCode = StringTable.MESSAGE_CLIP_COPY_PHASE_VIDEO_LOAD; break;
                case ClipCopier.PHASE.CLIP_COPY_VIDEO_STORE: resultCode = StringTable.MESSAGE_CLIP_COPY_PHASE_VIDEO_STORE; break;
                case ClipCopier.PHASE.CLIP_COPY_META_LOAD: resultCode = StringTable.MESSAGE_CLIP_COPY_PHASE_META_LOAD_PARSE; break;
                case ClipCopier.PHASE.CLIP_COPY_META_STORE: resultCode = StringTable.MESSAGE_CLIP_COPY_PHASE_META_WRITE; break;
                case ClipCopier.PHASE.CLIP_COPY_FINALIZE: resultCode = StringTable.MESSAGE_CLIP_COPY_PHASE_FINALIZE; break;
            }
            return resultCode;
        }

        public static String toString(this ClipCopier.PHASE phase)
        {
            return Singleton<StringTable>.get()[phase.toStringCode()];
        }

        /// <summary>
        /// Only IN_PROGRESS has a message. Every other phase returns 0, which toString then looks
        /// up as index 0.
        /// </summary>
        public static Int32 toStringCode(this ClipFrameLoader.PHASE phase)
        {
            var resultCode = 0;
            switch (phase)
            {
                case ClipFrameLoader.PHASE.IN_PROGRESS: resultCode = StringTable.MESSAGE_CLIP_LOADING_FRAMES; break;
            }
            return resultCode;
        }

        public static String toString(this ClipFrameLoader.PHASE phase)
        {
            return Singleton<StringTable>.get()[phase.toStringCode()];
        }

        /// <summary>
        /// Each of the seven listed phases gets its own MESSAGE_CLIP_LOADING_ constant; any other
        /// phase returns 0.
        /// </summary>
        public static Int32 toStringCode(this ClipReader.PHASE phase)
        {
            var resultCode = 0;
            switch (phase)
            {
                case ClipReader.PHASE.OPENING_CLIP: resultCode = StringTable.MESSAGE_CLIP_LOADING_INITIALIZE; break;
                case ClipReader.PHASE.LOADING_CLIP_CAMERAS: resultCode = StringTable.MESSAGE_CLIP_LOADING_CLEAR; break;
                case ClipReader.PHASE.LOADING_CLIP_PRIVACY_ZONES: resultCode = StringTable.MESSAGE_CLIP_LOADING_META_LOAD; break;
                case ClipReader.PHASE.LOADING_CLIP_OSD_WATER_MARK: resultCode = StringTable.MESSAGE_CLIP_LOADING_META_STORE; break;
                case ClipReader.PHASE.LOADING_CLIP_BEGIN_SPOT_INFO: resultCode = StringTable.MESSAGE_CLIP_LOADING_EVENT_LOAD; break;
                case ClipReader.PHASE.LOADING_CLIP_USER_DATA: resultCode = StringTable.MESSAGE_CLIP_LOADING_EVENT_STORE; break;
                case ClipReader.PHASE.CLOSING_CLIP: resultCode = StringTable.MESSAGE_CLIP_LOADING_FINALIZE; break;
            }
            return resultCode;
        }

        public static String toString(this ClipReader.PHASE phase)
        {
            return Singleton<StringTable>.get()[phase.toStringCode()];
        }


        /// <summary>
        /// Because the preference is read on each call, a change takes effect at the next phase
        /// message. When UseDetailedPhaseMessage is false, the three phases get separate begin,
        /// contents and end messages; when true, all three share MESSAGE_CLIP_LOADING. Example:
        /// PARSING with the flag false gives MESSAGE_CLIP_LOAD_PHASE_CONTENTS.
        /// </summary>
        public static Int32 toStringCode(this MetaDataReader.PHASE phase)
        {
            var resultCode = 0;
            if (Singleton<Preference>.get().UseDetailedPhaseMessage == false)
            {
                switch (phase)
                {
                    case MetaDataReader.PHASE.LOADING: resultCode = StringTable.MESSAGE_CLIP_LOAD_PHASE_BEGIN; break;
                    case MetaDataReader.PHASE.REFLECTING: resultCode = StringTable.MESSAGE_CLIP_LOAD_PHASE_END; break;
                    case MetaDataReader.PHASE.PARSING: resultCode = StringTable.MESSAGE_CLIP_LOAD_PHASE_CONTENTS; break;
                }
            }
            else
            {
                switch (phase)
                {
                    case MetaDataReader.PHASE.LOADING: resultCode = StringTable.MESSAGE_CLIP_LOADING; break;
                    case MetaDataReader.PHASE.REFLECTING: resultCode = StringTable.MESSAGE_CLIP_LOADING; break;
                    case MetaDataReader.PHASE.PARSING: resultCode = StringTable.MESSAGE_CLIP_LOADING; break;
                }
            }
            return resultCode;
        }

        public static String toString(this MetaDataReader.PHASE phase)
        {
            return Singleton<StringTable>.get()[phase.toStringCode()];
        }

        /// <summary>
        /// IDLE shares MESSAGE_SAVE_PHASE_HEADER with VideoSaver's header phase. The other three
        /// phases use META_STORE constants, and unlisted values give -1.
        /// </summary>
        public static Int32 toStringCode(this MetaDataWriter.PHASE phase)
        {
            var resultCode = -1;
            switch (phase)
            {
                case MetaDataWriter.PHASE.IDLE: resultCode = StringTable.MESSAGE_SAVE_PHASE_HEADER; break;
                case MetaDataWriter.PHASE.DONE: resultCode = StringTable.MESSAGE_CLIP_META_STORE_PHASE_END; break;
                case MetaDataWriter.PHASE.WRITING: resultCode = StringTable.MESSAGE_CLIP_META_STORE_PHASE_CONTENTS; break;
                case MetaDataWriter.PHASE.MEASURING: resultCode = StringTable.MESSAGE_CLIP_META_STORE_PHASE_PREPROCESS; break;
            }
            return resultCode;
        }

        public static String toString(this MetaDataWriter.PHASE phase)
        {
            // An unmatched writer phase reaches the StringTable indexer as -1.
            return Singleton<StringTable>.get()[phase.toStringCode()];
        }
    }
}
