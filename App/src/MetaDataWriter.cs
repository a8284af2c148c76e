/*
 * Runs as a worker that writes privacy-mask metadata for a clip's cameras into the clip as a
 * series of JSON elements, or, in any mode other than WRITE, only reports its recorded error.
 * write() sets the target path and opens the element write. It combines the requested cameras with
 * the context's channel set, gets a frame range per camera, snapshots each camera's objects and
 * counts the elements due. It then hands each camera to writeImpl, which serializes one element
 * per object and advances a shared done counter. The write is closed only when every counted
 * element went out; a cancel, or a failure after opening, cancels it instead, and error, phase and
 * progress are kept in fields shared by all steps and pushed out through two callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using sdk;

namespace solnevo
{
    public class MetaDataWriter : Worker<MetaDataWriterOption, bool>
    {
        /// <summary>
        /// Passed as the unit size to beginWritePrivacyMetaElements at the start of every write.
        /// </summary>
        public const uint DEFAULT_UNIT_SIZE = 4096;

        private Clip                        _clip = null;

        private MetaDataWriterOption        _option = null;

        private PrivacyContext              _context = null;

        private Progress                    _progress = new Progress(0);

        /// <summary>
        /// Current phase, one of PHASE's values; changed through setPhase so the phase callback
        /// fires only on a real change.
        /// </summary>
        private int                         _phase = (int)PHASE.IDLE;

        private int                         _mode = (int)MODE.INVALID;

        /// <summary>
        /// Recorded error code, NONE or one of ERROR's negative values; Failed and the results of
        /// write and measure all read it.
        /// </summary>
        private int                         _ec = (int)ERROR.NONE;

        private int                         _sec = (int)STORAGE_ERROR.NO_ERROR;

        private  Action<int>                _fnOnPhaseUpdate = null;

        private Action<int, int>            _fnOnProgressUpdate = null;
         
        /// <summary>
        /// Frame range per camera, keyed by camera number; filled by write from scopeToRange and
        /// read by writeImpl, whose channel numbers come from its sorted keys.
        /// </summary>
        private Dictionary<int, Tuple<int, int>> _indexRangeMap = null;

        /// <summary>
        /// Number of elements the run will write, used as the denominator of progress percentages.
        /// </summary>
        private int                         _taskCount = 0;

        /// <summary>
        /// Position of the selected camera within the combined channel set, copied into every
        /// written JSON root.
        /// </summary>
        private int                         _selectedIndex = -1;

        /// <summary>
        /// Serializes each element on a single line with no indentation.
        /// </summary>
        private JsonSerializerSettings      _setting = new JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.None };

        /// <summary>
        /// Clones the option and stores that clone in _p1 as well; mode WRITE binds write as the
        /// work function, and every other value, including MEASURE and INVALID, binds measure.
        /// </summary>
        public MetaDataWriter(Clip clip, PrivacyContext context, MetaDataWriterOption opt, int mode = (int)MODE.WRITE, bool manualStart = true) 
                : base(null, null, null, manualStart)
        {
            _name = "MetaDataWriter";
            _clip = clip;
            _context = context;
            _option = _p1 = opt.clone();
            _mode = mode;
            _doFunc = (mode == (int)MODE.WRITE) ? new Func<MetaDataWriterOption, bool> (write) : new Func<MetaDataWriterOption, bool>(measure);
        }

        /// <summary>
        /// Clears per-run state so the same worker can run again; mode, option, clip, context and
        /// the callbacks are kept.
        /// </summary>
        protected override void resetImpl()
        {
            base.resetImpl();
            _selectedIndex = -1;
            _indexRangeMap = null;
            _taskCount = 0;
            _ec = (int)ERROR.NONE;
            _sec = (int)STORAGE_ERROR.NO_ERROR;
            _phase = (int)PHASE.IDLE;
            _progress = new Progress(0);
        }

        /// <summary>
        /// Does no work of its own: returns true only while no error is recorded.
        /// </summary>
        public bool measure(MetaDataWriterOption option)
        {
            return ERROR.IS_NOT_ERROR(error());
        }

        /// <summary>
        /// The body sits in a do-while(false) so any break jumps to the shared tail, which records
        /// the error and, when needed, cancels the partial write.
        /// </summary>
        public bool write(MetaDataWriterOption option)
        {
            int                     e = (int)ERROR.NONE;
            int                     f = (int)STORAGE_ERROR.NO_ERROR;
            // True from a successful beginWritePrivacyMetaElements until
            // endWritePrivacyMetaElements is called; the tail checks it to decide whether a failed
            // run must cancel.
            bool                    begun = false;

            var clip                = _clip;
            var context             = _context;
            var path                = option.Path;
            var cameras             = option.Cameras;
            var scope               = option.Scope;
            var originalBeginSpot   = option.OriginalBeginSpot;
            var maxFileSize         = option.MaxFileSize;

            // Enters the WRITING phase at 0 percent before any check, so callers see the phase
            // change even if the run stops at once.
            setProgress((int)PHASE.WRITING, 0);

            do
            {
                // A run that must stop before starting ends here with no clip calls; only a cancel
                // request turns this into CANCELED.
                if (respond() || Failed)
                {
                    if (CancelRequested) { e = (int)ERROR.CANCELED; }
                    break;
                }

                Profile.printProtocol(EVENT_LEVEL.GENERAL, "meta data writing path - {0}", path);

                // A false return stops the run only when getLastError also reports a storage
                // error; with NO_ERROR the write goes on.
                if (false == clip.setPrivacyMetaContextTargetFilePath(path))
                {
                    f = clip.getLastError();
                    if (!STORAGE_ERROR.IS_NO_ERROR(f)) { e = (int) ((STORAGE_ERROR) f).toClipCopierError(); }
                }

                if (ERROR.IS_NOT_ERROR(e))
                {
                    //we write meta data as privacy meta element in context of clip writing.
                    if (false == clip.beginWritePrivacyMetaElements(DEFAULT_UNIT_SIZE, maxFileSize))
                    {
                        f = clip.getLastError();
                        // Maps the storage code to this writer's codes, with UNKNOWN as the
                        // fallback.
                        e = (int) ((STORAGE_ERROR)f).toMetaDataWriterError((int)ERROR.UNKNOWN);
                    }

                    if (ERROR.IS_NOT_ERROR(e))
                    {
                        begun = true;

                        // Combines the requested cameras with the context's channel set through
                        // the & operator; an empty result or an invalid scope ends the run with
                        // INVALID_PARAM.
                        var channelSet      = cameras & context.ChannelSet;
                        var scopeV          = scope;

                        //validate scope..!
                        if (channelSet.empty() || false == scopeV.valid()) 
                        { 
                            e = (int)ERROR.INVALID_PARAM;
                            break;
                        }

                        // If the context's selected camera is not in the combined set, the set's
                        // first camera is used instead, so _selectedIndex points at a member of
                        // the set.
                        var selected        = context.Selected;
                        if (false == selected.in_(channelSet))
                        {
                            selected = channelSet.first();
                        }

                        _selectedIndex      = channelSet.findFirstIndexOf(selected);
                        // Turns the scope into a range per camera using originalBeginSpot; a null
                        // or empty map ends the run with FAILED_INDEX_CALC.
                        var r               = context.scopeToRange(channelSet, scopeV, originalBeginSpot);

                        if (r == null || r.empty()) { e = (int)ERROR.FAILED_INDEX_CALC; break; }
                        _indexRangeMap      = r;

                        var set         = (List<int>)channelSet;
                        // Stores objs.clone() per camera, and the writing loop below reads only
                        // this snapshot.
                        var objsMap     = new Dictionary<int, List<PrivacyObject>>();

                        foreach (var v in set)
                        {
                            if (respond()) { break; }
                            if (Failed) { break; }
                            var objs        = context.objects(v);
                            objsMap.setAt(v, objs.clone());
                        }

                        if (CancelRequested) { e = (int)ERROR.CANCELED; }

                        if (ERROR.IS_NOT_ERROR(e))
                        {
                            var taskCount = 0;
                            objsMap.foreach_((kv) =>
                            {
                                // Each camera counts one element per object, or one element when
                                // it has none but is reversed, else nothing; cameras with 3, 0 and
                                // 0 objects where only the second is reversed give 3 + 1 + 0 = 4.
                                taskCount += (kv.Value.count() > 0) ? kv.Value.count() : context.reversed(kv.Key) ? 1 : 0;
                            });

                            // begun is still true at this point, and the tail checks it before
                            // cancelling the opened write.
                            if (taskCount == 0) { e = (int)ERROR.NO_ELEMENT; break; }

                            _taskCount = taskCount;

                            var doneCount = 0;
                            // Writes cameras in the set's order; doneCount is passed by reference
                            // so writeImpl advances one count, and one progress percentage, across
                            // all cameras.
                            foreach (var v in set)
                            {
                                var objs = objsMap.at(v);
                                var reversed = context.reversed(v);
                                if (respond()) { break; }
                                if (Failed) { break; }
                                // Cameras with no objects that are not reversed added nothing to
                                // taskCount and are skipped.
                                if (objs.count() > 0 || reversed)
                                {
                                    e = writeImpl(v, objs, reversed, ref doneCount);
                                    if (false == ERROR.IS_NOT_ERROR(e)) { break; }
                                }
                            }

                            if (respond() || Failed)
                            {
                                if (CancelRequested) { e = (int)ERROR.CANCELED; }
                                break;
                            }

                            if (ERROR.IS_NOT_ERROR(e))
                            {
                                // Closes the write only when every counted element was written,
                                // then marks DONE at 100 percent.
                                if(doneCount == taskCount)
                                {
                                    var pr      = clip.endWritePrivacyMetaElements();
                                    // Cleared before the result is checked, so a failed close is
                                    // not followed by a cancel in the tail.
                                    begun = false;
                                    if(false == pr.Item1)
                                    {
                                        f = pr.Item2;
                                        e = (int)((STORAGE_ERROR)f).toMetaDataWriterError((int)ERROR.FAILED_FINALIZING);
                                        break;
                                    }
                                    setProgress((int)PHASE.DONE, 100);
                                }
                            }
                        }
                    }
                }
            } while (false);

            //return error..!
            if (ERROR.IS_NOT_ERROR(e)) { e = error(); }
            // An error recorded elsewhere during the run was picked up just above; only a code
            // other than NONE is recorded here.
            if (!ERROR.IS_NOT_ERROR(e)) { setError(e); }

            // A cancelled run, or a failed run whose write was begun, asks the clip to discard the
            // partial write; if that also fails, the finalize error replaces the recorded error.
            if (Error == (int)ERROR.CANCELED || (begun && false == ERROR.IS_NOT_ERROR(Error)))
            {
                var pr      = clip.cancelWritingPrivacyMetaElements();
                if (false == pr.Item1)
                {
                    f = pr.Item2;
                    e = (int)((STORAGE_ERROR)f).toMetaDataWriterError((int)ERROR.FAILED_FINALIZING);
                    _ec.exchange(e);
                }
            }
            // Reads the recorded error again, so a failed cancel also makes the result false.
            return ERROR.IS_NOT_ERROR(error());
        }

        /// <summary>
        /// Writes one camera's elements: one JSON element per object, each holding only that object
        /// and its masks over the camera's range, or a single element without masks when the camera
        /// has no objects but is reversed. Returns this camera's error code and advances doneCount
        /// once per element written.
        /// </summary>
        protected int writeImpl(int cam, List<PrivacyObject> objs, bool reversed, ref int doneCount)
        {
            int                         e = (int)ERROR.NONE;
            var                         indexRangeMap = _indexRangeMap;
            var                         context = _context;
            var                         clip = _clip;
            // Valid frames for this camera run from 0 to its last frame index, and the requested
            // range must lie inside them.
            var                         totalRange = new IndexRange((int)0, context.lastFrameIndex(cam));
            // Every element repeats these header fields; SpotInclusion compares two fixed versions
            // and so is true.
            var                         jsonRoot = new JsonPrivacyClipInfo
                                        {
                                            Magic               = "PrivacyMaskInfoForClip",
                                            Version             = Singleton<VersionInfo>.get().Ver.toString(),
                                            MetaDataVersion     = "1.0.1",
                                            TickInclusion       = false,
                                            SpotInclusion       = new Version("1.0.1") > new Version(1,0,0),
                                            ClipFile            = _option.Path,
                                            SelectedChannel     = _selectedIndex
                                        };

            if( jsonRoot != null && indexRangeMap != null )
            {
                // Picks this camera's range from the map built in write.
                var indexRange      = new IndexRange(indexRangeMap.at(cam));

                //validate range..!
                if (false == indexRange.Valid || false == totalRange.contains(indexRange))
                {
                    e = (int)ERROR.INVALID_INDEX_RANGE;
                }
                else
                {
                    var indexRangeMapKey = indexRangeMap.Keys.ToList();
                    indexRangeMapKey.Sort();
                    // The channel number is the camera's position among the map's sorted keys:
                    // keys 9, 2 and 5 sort to 2, 5, 9, so camera 5 becomes channel 1.
                    var channel = indexRangeMapKey.IndexOf(cam);
                    jsonRoot.Masks = new JsonPrivacyChannelInfo[] 
                    {
                        new JsonPrivacyChannelInfo
                        {
                            totalFrames     = indexRange.count(),
                            channel         = channel,
                            reversed        = reversed,
                            camera          = cam,
                            channelMasks    = null,
                        }
                    };

                    // One single-slot array is reused for every object, so each serialized element
                    // carries exactly one object.
                    var jsonObjects = (objs.count() > 0) ? new JsonPrivacyObject[] { null } : null;

                    if(jsonObjects != null)
                    {
                        foreach (var obj in objs) 
                        {
                            if (respond()) { break; }
                            if (Failed) { break; }
                            // The cast turns a PrivacyObject into its JSON form; a null result
                            // skips the object without advancing doneCount.
                            var jsonObj = (JsonPrivacyObject)obj;
                            if (jsonObj != null)
                            {
                                jsonObjects[0] = jsonObj;
                                // Masks are generated for the requested range only, not the
                                // camera's whole range.
                                jsonObj.maskBoxes = obj.generateJsonMasks(context, indexRange);
                                jsonRoot.Masks[0].channelMasks = jsonObjects;
                                string str = JsonConvert.SerializeObject(jsonRoot, _setting);
                                // Any NUL inside the JSON becomes a space and one NUL is appended,
                                // so each element ends with its only NUL character.
                                str = str.Replace('\0', ' ') + '\0';

                                if (respond()) { break; }
                                if (Failed) { break; }

                                if (false == clip.writePrivacyMetaElement(str))
                                {
                                    // A failed write stops this camera's remaining objects and
                                    // returns the mapped code, FAILED_WRITING by default.
                                    e = (int) ((STORAGE_ERROR)clip.getLastError()).toMetaDataWriterError((int)ERROR.FAILED_WRITING);
                                    break;
                                }
                                else
                                {
                                    var progressP = ++doneCount;
                                    var step = ((int)PHASE.WRITING);

                                    // Share of elements done, floored and held between 1 and 99 so
                                    // that 100 is left for DONE: 1 of 300 gives 0.33, floored to 0
                                    // and raised to 1; 4 of 4 gives 100, lowered to 99.
                                    var percent = MinMax.clamp((((float)progressP) / ((float)_taskCount) * 100f).floor(), 1, 99);
                                    setProgress(step, percent);
                                }
                            }
                        }
                    }
                    else if (reversed && false == respond() && false == Failed)
                    {
                        string str = JsonConvert.SerializeObject(jsonRoot, _setting);
                        str = str.Replace('\0', ' ') + '\0';

                        if (false == respond() && false == Failed)
                        {
                            if (false == clip.writePrivacyMetaElement(str))
                            {
                                e = (int) ((STORAGE_ERROR)clip.getLastError()).toMetaDataWriterError((int)ERROR.FAILED_WRITING);
                            }
                            else
                            {
                                var progressP = ++doneCount;
                                var step = ((int)PHASE.WRITING);

                                var percent = MinMax.clamp((((float)progressP) / ((float)_taskCount) * 100f).floor(), 1, 99);
                                setProgress(step, percent);
                            }
                        }
                    }

                    // A cancel request overrides whatever code this camera produced.
                    if (CancelRequested) { e = (int)ERROR.CANCELED; }
                }
            }
            return e;
        }

        /// <summary>
        /// Each accessor has two overloads: the one taking locked passes the plain overload to
        /// _la.access, and the plain one reads or writes the field directly.
        /// </summary>
        public Clip             clip(bool locked = false)               => _la.access(() => clip(), locked);
        public Clip             clip()                                  => _clip;

        public void             setClip(Clip clip, bool locked = false) => _la.access(true, setClip, clip, locked);
        public void             setClip(Clip clip)                      => _clip = clip;

        protected int           setError(int ec, bool locked = false)   => _la.access(true, (int)ERROR.NONE, setError, ec, locked);
        protected int           setError(int ec)                        => _ec.exchange(ec, (int)ERROR.NONE);

        protected int           error(bool locked = false)              => _la.access(() => error(), locked);
        protected int           error()                                 => _ec;

        protected int           setStorageError(int sec, bool locked = false)   => _la.access(true, (int)STORAGE_ERROR.NO_ERROR, setStorageError, sec, locked);
        protected int           setStorageError(int sec)                        => _sec.exchange(sec, (int)STORAGE_ERROR.NO_ERROR);

        protected int setPhase(int value, bool locked = false) => _la.access(true, setPhase, value, locked);
        /// <summary>
        /// Swaps in the new phase, calls the phase callback only when the value differs from the
        /// old one, and returns the old phase.
        /// </summary>
        protected int setPhase(int value)
        {
            var old             = _phase.exchange(value);

            if (value != old) { _fnOnPhaseUpdate.invoke(value); }
            return old;
        }

        protected int           phase(bool locked = false)              => _la.access(() => phase(), locked);
        protected int           phase()                                 => _phase.read();

        protected int setMode(int value, bool locked = false) => _la.access(true, setMode, value, locked);
        protected int setMode(int value) => _mode.exchange(value);

        protected int           mode(bool locked = false)               => _la.access(() => mode(), locked);
        protected int           mode()                                  => _mode;

        protected void          setProgress(int step, int percent, bool locked = false) => _la.access(true, setProgress, step, percent, locked);
        /// <summary>
        /// Sets the phase first, then updates step and percent and calls the progress callback once
        /// if either changed; calling setProgress(WRITING, 25) twice fires it only once.
        /// </summary>
        protected void setProgress(int step, int percent)
        {
            var phase = step;
            setPhase(phase);
            if (_progress != null)
            {
                var stepChange = (_progress.Step != step) ? bool2.True : bool2.False;
                if (stepChange) { _progress.Step = step; }
                var percentChange = (_progress.Percent != percent) ? bool2.True : bool2.False;
                if (percentChange) { _progress.Percent = percent; }
                if (stepChange || percentChange ) { _fnOnProgressUpdate.invoke(phase, percent); }
            }
        }
        protected Progress      progress(bool locked = false)                                       => _la.access(true, progress, locked);
        protected Progress      progress()                                                          => _progress;

        protected void          setFnOnPhaseUpdate(Action<int> fn, bool locked = false)             => _la.access(true, setFnOnPhaseUpdate, fn, locked);
        protected void          setFnOnPhaseUpdate(Action<int> fn)                                  => _fnOnPhaseUpdate = fn;

        protected Action<int>   fnOnPhaseUpdate(bool locked = false)                                => _la.access(() => fnOnPhaseUpdate(), locked);
        protected Action<int>   fnOnPhaseUpdate()                                                   => _fnOnPhaseUpdate;

        protected void          setFnOnProgressUpdate(Action<int, int> fn, bool locked = false)     => _la.access(true, setFnOnProgressUpdate, fn, locked);
        protected void          setFnOnProgressUpdate(Action<int, int> fn)                          => _fnOnProgressUpdate = fn;

        protected Action<int, int> fnOnProgressUpdate(bool locked = false)                          => _la.access(() => fnOnProgressUpdate(), locked);
        protected Action<int, int> fnOnProgressUpdate()                                             => _fnOnProgressUpdate;

        /// <summary>
        /// The setter assigns the field directly rather than going through setClip's locked
        /// overload.
        /// </summary>
        public Clip             Clip
        {
            get => _clip;
            set => _clip = value;
        }
        public MetaDataWriterOption Option
        {
            get => _option;
            // Assigning stores a clone in both _option and _p1, as the constructor does.
            set => _option = _p1 = value.clone();
        }

        public int              Error
        {
            get => error();
            set => setError(value);
        }

        public int              Phase
        {
            get => phase();
            set => setPhase(value);
        }

        public int              Mode
        {
            get => mode();
            set => setMode(value);
        }

        public Action<int>      FnOnPhaseUpdate
        {
            get => fnOnPhaseUpdate();
            set => setFnOnPhaseUpdate(value);
        }

        public Action<int, int> FnOnProgressUpdate
        {
            get => fnOnProgressUpdate();
            set => setFnOnProgressUpdate(value);
        }

        /// <summary>
        /// True only after a write closed successfully, with step DONE and percent 100.
        /// </summary>
        public bool PhaseDone => (_progress != null) && (_progress.Step == (int)PHASE.DONE && _progress.Percent == 100) ? bool2.True : bool2.False;

        /// <summary>
        /// Any recorded code other than NONE counts as failure, CANCELED included.
        /// </summary>
        public bool             Failed => error() != (int) ERROR.NONE;

        /// <summary>
        /// Mode codes wrapped in a struct that converts to and from int implicitly, so they compare
        /// and store as plain ints.
        /// </summary>
        public struct MODE
        {
            public const int INVALID    = -1;
            public const int WRITE      = (int)0;
            public const int MEASURE    = (int)1;
            public const int COUNT      = (int)2;

            int _value;

            public MODE(int v) { _value = v; }

            public static MODE create(int v) { return new MODE(v); }

            public static implicit operator int(MODE e) { return e._value; }

            public static implicit operator MODE(int v) { return new MODE(v); }

            public static bool valid(int v) { return INDEX.valid(v, COUNT); }

            public bool Valid => valid(_value);
        }

        /// <summary>
        /// Phase codes reported through setPhase and setProgress; a successful write moves from
        /// WRITING to DONE.
        /// </summary>
        public struct PHASE
        {
            public const int IDLE = (int)0;
            public const int MEASURING = (int)1;
            public const int WRITING = (int)2;
            public const int DONE = (int)3;
            public const int COUNT = (int)4;

            int _value;

            public PHASE(int v) { _value = v; }

            public static PHASE create(int v) { return new PHASE(v); }

            public static implicit operator int(PHASE e) { return e._value; }

            public static implicit operator PHASE(int v) { return new PHASE(v); }
        }

        /// <summary>
        /// Error codes are zero for success and negative for every failure; IS_NOT_ERROR treats
        /// only NONE as success.
        /// </summary>
        public struct ERROR
        {
            public const int UNKNOWN = (int)-99;
            public const int INVALID_PARAM = (int)-13;
            public const int FILE_NOT_FOUND = (int)-12;
            public const int FILE_IO_FAILED = (int)-11;
            public const int FAILED_END = (int)-10;
            public const int FAILED_MEASURE = (int)-9;
            public const int FAILED_MEASURE_BEGIN = (int)-8;
            public const int INVALID_INDEX_RANGE = (int)-7;
            public const int FAILED_INDEX_CALC = (int)-6;
            public const int FAILED_FINALIZING = (int)-5;
            public const int FAILED_WRITING = (int)-4;
            public const int FAILED_GEN = (int)-3;
            public const int NO_ELEMENT = (int)-2;
            public const int CANCELED           = (int)-1;
            public const int NONE               = (int)0;

            int _value;

            public ERROR(int v) { _value = v; }

            public static ERROR create(int v) { return new ERROR(v); }

            public static implicit operator int(ERROR e) { return e._value; }

            public static implicit operator ERROR(int v) { return new ERROR(v); }

            public static bool IS_NOT_ERROR(int v) { return v == (int)ERROR.NONE; }
        }
    }
}
