/*
 * Loads one string resource dictionary per language from XAML files in the App assembly and copies
 * the current language into a table keyed by integer STR id. build loads every language in
 * Language.MAP that is not yet cached, resource hands out one language's dictionary and fills its
 * gaps from KOR, and fillTable copies each STR.TABLE entry of the current language into _table.
 * Integer lookups return only empty strings until build and then fillTable have run. String-key
 * lookups skip the table and read the dictionary directly. Each operation also has an overload
 * taking a locked flag, which hands the unflagged overload to _la.access.
 */
using System.Collections.Generic;
using sdk;
using System;
using System.Windows;

namespace solnevo
{
    /// <summary>
    /// Holds one resource dictionary per language plus an id-to-string table filled for the current
    /// language; KOR is both the default and the fallback language.
    /// </summary>
    class StringTable : SharedSection<StringTable>
    {
        #region message ids under their operation names (each is an STR id)
        /// <summary>
        /// Several aliases share one STR id, so different operations can show identical text.
        /// </summary>
        public const int PH_CLIP_HOUR = STR.SEGMENT;
        public const int CLIP_SCOPE_SELECTION_WINDOW_TITLE = STR.SELECT_SCOPE;

        public const int ERRMSG_SAVE_ERROR_HEADER = STR.SAVE_VIDEO_ERROR_FAILED_FILE_CREATE;
        public const int ERRMSG_SAVE_ERROR_VIDEO = STR.SAVE_VIDEO_ERROR_FAILED_CREATE_STREAM;
        /// <summary>
        /// The audio and video save errors resolve to the same stream-creation message, so the text
        /// cannot tell them apart.
        /// </summary>
        public const int ERRMSG_SAVE_ERROR_AUDIO = STR.SAVE_VIDEO_ERROR_FAILED_CREATE_STREAM;
        public const int ERRMSG_SAVE_ERROR_BODY = STR.FILE_IO_FAILED;
        public const int ERRMSG_SAVE_ERROR_FOOTER = STR.FINALIZE_FAILED;
        public const int ERRMSG_SAVE_ERROR_ETC = STR.ERROR_UNKNOWN;
        public const int ERRMSG_CLIP_FRAME_LOAD_ERROR_NO_SEGMENT = STR.THERE_IS_NO_RECORDED_IMAGE;
        public const int ERRMSG_CLIP_FRAME_LOAD_ERROR_INVAILD_RANGE = STR.INVALID_FRAME_RANGE;

        public const int MESSAGE_CLIP_COPY_PHASE_UNDEFINED = STR.CLIPCOPY_READY;
        public const int MESSAGE_CLIP_COPY_PHASE_INITIALIZE = STR.CLIPCOPY_OPEN_STORAGE;
        public const int MESSAGE_CLIP_COPY_PHASE_VIDEO_LOAD = STR.CLIPCOPY_COPYDATA;
        public const int MESSAGE_CLIP_COPY_PHASE_VIDEO_MERGE = STR.CLIPCOPY_COPYEXEC;
        public const int MESSAGE_CLIP_COPY_PHASE_VIDEO_STORE = STR.CLIPCOPY_FORMAT_STORAGE;
        public const int MESSAGE_CLIP_COPY_PHASE_META_LOAD_PARSE = STR.CLIPCOPY_GEN_METADATA;
        public const int MESSAGE_CLIP_COPY_PHASE_META_WRITE = STR.CLIPCOPY_WRITE_METADATA;
        public const int MESSAGE_CLIP_COPY_PHASE_FINALIZE = STR.CLIPCOPY_FINALIZE;

        public const int MESSAGE_CLIP_LOADING = STR.OPENING_CLIP;
        /// <summary>
        /// MESSAGE_CLIP_LOADING and its INITIALIZE phase map to the same string.
        /// </summary>
        public const int MESSAGE_CLIP_LOADING_INITIALIZE = STR.OPENING_CLIP;
        public const int MESSAGE_CLIP_LOADING_CLEAR = STR.LOADING_CAMERA_INFO;
        public const int MESSAGE_CLIP_LOADING_META_LOAD = STR.LOADING_PRIVACY_ZONES;
        public const int MESSAGE_CLIP_LOADING_META_STORE = STR.LOADING_OSD_WATER_MARK;
        public const int MESSAGE_CLIP_LOADING_EVENT_LOAD = STR.LOADING_BEGIN_SPOT_INFO;
        public const int MESSAGE_CLIP_LOADING_EVENT_STORE = STR.LOADING_USER_DATA;
        public const int MESSAGE_CLIP_LOADING_FINALIZE = STR.CLOSING_CLIP;
        public const int MESSAGE_CLIP_LOADING_FRAMES = STR.LOADING_FRAMES;

        public const int MESSAGE_CLIP_LOAD_PHASE_BEGIN = STR.LOADING_META_DATA_ELEMENTS;
        public const int MESSAGE_CLIP_LOAD_PHASE_CONTENTS = STR.PARSING_META_DATA_ELEMENTS;
        public const int MESSAGE_CLIP_LOAD_PHASE_END = STR.REFLECTING_META_DATA_ELEMENTS;

        public const int MESSAGE_CLIP_META_STORE_PHASE_PREPROCESS = STR.META_DATA_MEASURING;
        public const int MESSAGE_CLIP_META_STORE_PHASE_CONTENTS = STR.META_DATA_WRITING;
        /// <summary>
        /// The meta-store end phase reuses the clip-copy finalize text instead of a message of its
        /// own.
        /// </summary>
        public const int MESSAGE_CLIP_META_STORE_PHASE_END = STR.CLIPCOPY_FINALIZE;

        public const int MESSAGE_SAVE_PHASE_HEADER = STR.MASK_ADDING;
        public const int MESSAGE_SAVE_PHASE_BODY = STR.VIDEO_SAVING;
        public const int MESSAGE_SAVE_PHASE_FOOTER = STR.COMPLETED;

        public const int RQMSG_CLIP_SAVE_STOP_REASON_COMPLETED = STR.SAVE_VIDEO_STOP_COMPLETE;
        public const int RQMSG_CLIP_SAVE_STOP_REASON_CANCELED = STR.SAVE_VIDEO_STOP_BY_USER;
        public const int RQMSG_CLIP_SAVE_STOP_REASON_FAILED_TO_GET_IMAGES = STR.SAVE_VIDEO_REQ_STOP_NO_FRAME;
        public const int RQMSG_CLIP_SAVE_STOP_REASON_ERROR = STR.SAVE_VIDEO_STOP_OCCUR_ERROR;
        /// <summary>
        /// ERROR and FATAL share one message, as do TIMEOUT and FAILED_TO_GET_IMAGES below.
        /// </summary>
        public const int RQMSG_CLIP_SAVE_STOP_REASON_FATAL = STR.SAVE_VIDEO_STOP_OCCUR_ERROR;
        public const int RQMSG_CLIP_SAVE_STOP_REQ_CANCEL = STR.SAVE_VIDEO_REQ_STOP_USER_CANCEL;
        public const int RQMSG_CLIP_SAVE_STOP_REQ_RELEASE_SOURCE = STR.SAVE_VIDEO_STOP_CANCELED;
        public const int RQMSG_CLIP_SAVE_STOP_REQ_TIMEOUT = STR.SAVE_VIDEO_REQ_STOP_NO_FRAME;
        #endregion

        /// <summary>
        /// Maps an STR id to its display string and is written only by fillTable. Entries are
        /// overwritten but never removed, so after a language switch and refill, any key missing in
        /// the new language keeps the earlier language's string.
        /// </summary>
        Dictionary<int, string> _table;
        /// <summary>
        /// Kept as an int and cast to Language.ID at each use; the setter does not validate it.
        /// </summary>
        int _langId;
        /// <summary>
        /// Cache of loaded dictionaries, and only build(int) adds entries, each non-null.
        /// </summary>
        Dictionary<Language.ID, ResourceDictionary> _resources;

        public StringTable()
        {
            // KOR is the starting language, and the table stays empty until fillTable runs.
            _langId = (int)Language.ID.KOR;
            _resources = new Dictionary<Language.ID,ResourceDictionary>();
            _table = new Dictionary<int, string>();
        }

        /// <summary>
        /// Passes this as the second argument along with the unflagged build and the flag.
        /// </summary>
        public StringTable build(bool locked)
        {
            return _la.access<StringTable>(true, this, build, locked);
        }

        /// <summary>
        /// Loads only the languages not yet present, so repeated calls do not reload dictionaries.
        /// </summary>
        public StringTable build()
        {
            foreach (Language.ID id in Language.MAP.Keys)
            {
                ResourceDictionary res = null;
                if (!_resources.TryGetValue(id, out res))
                {
                    // Calls the unflagged build(int) directly, so each language load happens
                    // inside this one call.
                    build((int)id);
                }
            }

            return this;
        }

        public StringTable build(int langId, bool locked)
        {
            return _la.access<int, StringTable>(true, this, build, langId, locked);
        }

        public StringTable build(int langId)
        {
            try
            {
                ResourceDictionary resource = null;

                if (_resources != null)
                {
                    // A null entry is treated as absent and loading is retried.
                    if (!_resources.TryGetValue((Language.ID)langId, out resource) ||
                        resource == null)
                    {
                        // An invalid id is ignored without logging, and the cache stays unchanged.
                        if (Language.ID.valid((Language.ID)langId))
                        {
                            string filename = Language.MAP[(Language.ID)langId];

                            // A language whose map value is null or empty is skipped, so it never
                            // gets a dictionary.
                            if (!string.IsNullOrEmpty(filename))
                            {
                                // The language's map value names the XAML file, so
                                // StringResources.<name>.xaml must exist in the App assembly.
                                resource = ResourceHelper.GenerateDictionary(new Uri("/App;component/Resource/Language/StringResources." + filename + ".xaml", UriKind.Relative));

                                if (resource != null)
                                {
                                    // Only a non-null result is stored, so a failed generate
                                    // leaves the language absent and it is tried again on the next
                                    // build.
                                    _resources[(Language.ID)langId] = resource;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Load failures are only logged; the language stays absent and later lookups fall
                // back to KOR.
                Profile.printGeneral(0, "StringTable Build {0} {1}", (Language.ID)langId, e);
            }

            // Returns this whether or not a dictionary was loaded, so success must be checked
            // through resource or fillTable.
            return this;
        }

        public ResourceDictionary resource(Language.ID id, bool locked)
        {
            return _la.access<Language.ID, ResourceDictionary>(resource, id, locked);
        }

        public ResourceDictionary resource(Language.ID id)
        {
            ResourceDictionary res = null;
            if (_resources != null)
            {
                if (_resources.TryGetValue(id, out res))
                {
                    // A dictionary with fewer entries than STR.TABLE is treated as incomplete, and
                    // missing ids are copied in from KOR; this changes the stored dictionary in
                    // place, so it happens once.
                    if (res != null && res.Count < STR.TABLE.Count)
                    {
                        Profile.printGeneral(0, "Requires Fallback Language");
                        // KOR is never patched, so gaps in the KOR file stay gaps in every
                        // language that falls back to it.
                        if (id != Language.ID.KOR)
                        {
                            ResourceDictionary resFallback = null;
                            if (_resources.TryGetValue(Language.ID.KOR, out resFallback) && resFallback != null)
                            {
                                foreach (int key in STR.TABLE.Keys)
                                {
                                    string strid;
                                    strid = STR.TABLE[key];

                                    if (!string.IsNullOrEmpty(strid))
                                    {
                                        // Existing translations are kept; only keys absent from
                                        // this language and present in KOR are copied. For
                                        // example, a dictionary with 280 entries against 300 STR
                                        // ids gains at most 20 KOR strings, depending on which
                                        // keys are missing.
                                        if (!res.Contains(strid) && resFallback.Contains(strid))
                                        {
                                            res[strid] = resFallback[strid];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // An unloaded language falls back to the KOR dictionary, or null if KOR is not
                    // loaded either.
                    res = _resources.TryGetValue(Language.ID.KOR, out res) ? res : null;
                }
            }
            return res;
        }

        public bool fillTable(bool locked)
        {
            return _la.access<bool>(true, fillTable, locked);
        }

        public bool fillTable()
        {
            bool ret = false;

            if (_table != null)
            {
                // With an invalid current language, the method returns false and leaves the table
                // untouched.
                if (Language.ID.valid((Language.ID)_langId))
                {
                    // Called with locked=false, so this lookup goes through the guarded path even
                    // while fillTable itself runs.
                    ResourceDictionary res = resource((Language.ID)_langId, false);
                    if (res != null)
                    {
                        ret = true;
                        foreach (int key in STR.TABLE.Keys)
                        {
                            string strid;
                            string value = "";
                            strid = STR.TABLE[key];
                            if (!string.IsNullOrEmpty(strid))
                            {
                                // A stored value that is not a string makes this cast throw, and
                                // fillTable has no catch for it.
                                value = (string)res[strid];
                                if (!string.IsNullOrEmpty(value))
                                {
                                    _table[key] = value;
                                }
                                else
                                {
                                    // One empty or missing string marks the fill as incomplete,
                                    // yet the remaining keys are still copied.
                                    ret = false;
                                }
                            }
                        }
                    }

                    // A null dictionary leaves ret false, so the count check below never reads a
                    // null res.
                    if (ret)
                    {
                        // Succeeds only if the table size equals the dictionary's entry count, so
                        // extra entries in the resource file also make it false.
                        ret = _table.Count == res.Count;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Overload that takes a locked flag for integer lookups, handing the unflagged fromId to
        /// _la.access.
        /// </summary>
        public string fromId(int id, bool locked = false)
        {
            return _la.access<int, string>(fromId, id, locked);
        }

        public string fromId(int id)
        {
            string ret;
            // Reads only _table, so before fillTable every id gives an empty string.
            if (!_table.TryGetValue(id, out ret))
            {
                // Unknown ids yield an empty string rather than null.
                ret = "";
            }

            return ret; 
        }

        public string fromId(string idStr, bool locked = false)
        {
            return _la.access<string, string>(fromId, idStr, locked);
        }


        public string fromId(string idStr)
        {
            string ret = "";
            // Uses the unflagged resource, so this call can also patch the current dictionary from
            // KOR. If the language was never loaded, it reads the KOR dictionary instead.
            ResourceDictionary res = resource((Language.ID)_langId);
            if (res != null)
            {
                try
                {
                    // Reads the dictionary directly, so a key missing from _table but present in
                    // the resource still resolves.
                    ret = (string)res[idStr];
                }
                catch (Exception e)
                {
                    // A failed read or cast is logged, and the method then returns the empty
                    // string it started with.
                    Profile.printGeneral(0, "StringTable.fromId({0}) - {1} : No Resource Content", idStr, e);
                }
            }
            return ret;
        }

        public bool contains(int id, bool locked = false)
        {
            return _la.access<int, bool>(contains, id, locked);
        }

        public bool contains(int id)
        {
            // Checks only the filled table, not the resource dictionaries, so this is false for
            // every id before fillTable.
            return _table.contains(id);
        }

        public string this[int id]
        {
            // Both indexers pass locked=true, like the properties in the other files.
            get { return fromId(id, true); }
        }

        public string this[string id]
        {
            get { return fromId(id, true); }
        }

        public int LanguageID
        {
            get { return _langId; }
            // Setting the language only stores the number. String-key lookups use it at once, but
            // integer lookups keep the old strings until fillTable runs again.
            set { _langId = value; }
        }
    }
}
