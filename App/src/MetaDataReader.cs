/*
 * Reads a clip's privacy mask metadata as JSON strings and writes the masks into its privacy
 * context. The main worker's load queues each raw element as a TaskItem, while parser workers, and
 * sometimes the loader, pop and deserialize them in parse. Version 0 elements go straight into the
 * context through parseClip; versions 1 to 3 become TaskResults grouped per camera, and once every
 * pushed item has one, reflect lets workers claim whole channels and register objects in task
 * order. Shared state goes through locked-flag accessors, and compare-and-swap makes phase, status
 * and error changes happen once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FontAwesome.WPF;
using Newtonsoft.Json;
using solnevo;
using sdk;
using static sdk.STORAGE_ERROR;
namespace solnevo
{
    /// <summary>
    /// Every long loop here polls worker?.respond() and Failed, so a respond request or an error
    /// recorded by any one worker stops the others at their next check.
    /// </summary>
    public class MetaDataReader : ParallelWorker<Worker, bool>
    {
        /// <summary>
        /// Byte budget for queued JSON text in a 32-bit process. 0x20000000 is 536,870,912, and
        /// checkMemorySafeThreshold counts two bytes per UTF-16 char, so the limit is reached at
        /// about 268,435,456 queued chars.
        /// </summary>
        public const ulong MEMORY_SAFE_THRESHOLD_32BIT = 0x20000000;
        /// <summary>
        /// Privacy context of the clip; parsed objects, masks and clip-wide settings are all
        /// written into it.
        /// </summary>
        private PrivacyContext _context;
        private Clip _clip;
        /// <summary>
        /// Total worker count with the main loader included; the constructor creates one fewer
        /// parser worker.
        /// </summary>
        private int _workerCount;
        /// <summary>
        /// Storage error code; setStorageError only writes it while it still holds 0, so the first
        /// nonzero code recorded stays.
        /// </summary>
        private int _sec;
        /// <summary>
        /// Reader error code from ERROR; like _sec, only the first nonzero value is kept until
        /// resetImpl clears it.
        /// </summary>
        private int _ec;
        /// <summary>
        /// Raw JSON elements waiting to be parsed, filled by load through push and drained by parse
        /// through pop.
        /// </summary>
        private Queue<TaskItem> _queue;
        /// <summary>
        /// Holds the 32-bit process flag as an int, written with set and read with toBool; when
        /// set, load checks the queued-text limit before each push.
        /// </summary>
        private int _isRunningOn32Bit;
        /// <summary>
        /// Sum of the lengths of the queued strings, raised in push and lowered in pop;
        /// checkMemorySafeThreshold compares it with the limit.
        /// </summary>
        private ulong _queueCharCount;
        /// <summary>
        /// Set once load has read every element; parse keeps waiting for more items until this is
        /// true and the queue is empty.
        /// </summary>
        private bool _finishedLoading;
        /// <summary>
        /// Stays 0 until the first channel reflection sets it; that caller copies the clip-wide
        /// settings into the context and later channels skip them.
        /// </summary>
        private int _clipWidePropSet;
        /// <summary>
        /// Called with the new phase each time a phase transition succeeds.
        /// </summary>
        private Action<int> _onUpdate;
        private int _mode;
        /// <summary>
        /// Index given to the last pushed item, -1 before any push, so TaskIndex + 1 is the number
        /// of items pushed: after three pushes it is 2.
        /// </summary>
        private int _taskIndex;
        /// <summary>
        /// Per-camera results keyed by camera id, filled by addResult and claimed channel by
        /// channel in reflect.
        /// </summary>
        private Dictionary<int, ChannelResults> _results;
        /// <summary>
        /// Current PHASE value; setPhase only moves it one step forward.
        /// </summary>
        private int _phase;
        /// <summary>
        /// Phase values advance INVALID, LOADING, PARSING, REFLECTING in that order; the struct
        /// wraps an int with implicit conversions so fields and compare-and-swap can use plain
        /// ints.
        /// </summary>
        public struct PHASE
        {
            public const int INVALID = -1;
            public const int LOADING = 0;
            public const int PARSING = 1;
            public const int REFLECTING = 2;
            private int _value;
            public PHASE(int v)
            {
                _value = v;
            }
            public static PHASE create() { return new PHASE(INVALID); }
            public static implicit operator int (PHASE p) { return p._value; }
            public static implicit operator PHASE(int v) { return new PHASE(v); }
        }
        /// <summary>
        /// Reader error codes: NONE is 0 and every listed failure is negative, so any nonzero _ec
        /// means the read failed.
        /// </summary>
        public struct ERROR
        {
            public const int UNKNOWN = -100;
            public const int INVALID_META_DATA = -10;
            public const int FILE_NOT_EXIST = -9;
            public const int DATA_CONTEXT_UPDATE_FAILED = -8;
            public const int INVALID_JSON_VERSION = -7;
            public const int INVALID_JSON_MAGIC = -6;
            public const int FAILED_END = -5;
            public const int FAILED_READ_ELEMENT = -4;
            public const int FAILED_BEGIN = -3;
            public const int NO_ELEMENT = -2;
            public const int CANCELED = -1;
            public const int NONE = 0;
            private int _value;
            public static bool IS_NOT_ERROR(int v) { return NONE == v; }
            public ERROR(int value) { _value = value; }
            public static ERROR create() { return new ERROR(NONE); }
            public static implicit operator int (ERROR p) { return p._value; }
            public static implicit operator ERROR(int v) { return new ERROR(v); }
        }
        /// <summary>
        /// In serial mode the main worker parses the whole queue itself once loading ends; in
        /// parallel mode parser workers take the items as they arrive.
        /// </summary>
        public struct MODE
        {
            public const int SERIAL = 0;
            public const int PARALLEL = 1;
            private int _value;
            public MODE(int value) { _value = value; }
            public static MODE create() { return new MODE(SERIAL); }
            public static implicit operator int (MODE p) { return p._value; }
            public static implicit operator MODE(int v) { return new MODE(v); }
            /// <summary>
            /// Gives an empty string for any value other than SERIAL and PARALLEL.
            /// </summary>
            public override string ToString()
            {
                string label = "";
                switch (_value)
                {
                    case SERIAL: label = "Serial"; break;
                    case PARALLEL: label = "Parallel"; break;
                }
                return label;
            }
        }
        /// <summary>
        /// One raw JSON element with the index push gave it; that index later keys the element's
        /// TaskResult inside its channel.
        /// </summary>
        public class TaskItem
        {
            public const int INVALID_INDEX = -1;
            string _raw = "";
            int _index = INVALID_INDEX;
            public TaskItem() { }
            public TaskItem(int idx, string raw)
            {
                _index = idx;
                _raw = raw;
            }
            public string Raw => _raw;
            public int Index => _index;
        }
        /// <summary>
        /// What parseObject extracts from one element: clip-wide settings, the channel it belongs
        /// to and the PrivacyObject already added to the context, waiting for reflect to register
        /// its index.
        /// </summary>
        public class TaskResult
        {
            public struct STATUS
            {
                public const int READY = 0;
                public const int IN_PROGRESS = 1;
                public const int DONE = 2;
                public const int COUNT = 3;
                private int _value;
                public STATUS(int v) { _value = v; }
                public static STATUS create() { return new STATUS(READY); }
                public static bool valid(int v) { return INDEX.valid(v, COUNT); }
                public bool Valid => valid(_value);
                public static implicit operator int (STATUS p) { return p._value; }
                public static implicit operator STATUS(int v) { return new STATUS(v); }
            }
            int _index = INDEX.INVALID;
            System.Version _metaDataVersion = new System.Version(0, 0, 0, 0);
            bool _tickInclusion;
            bool _spotInclusion;
            bool _channelReversed;
            PrivacyObject _object;
            int _camera = CAMERA.INVALID;
            int _selectedCamera = CAMERA.INVALID;
            /// <summary>
            /// Status alone goes through InterlockedExtension for reads and writes; the other
            /// fields are plain.
            /// </summary>
            int _status = STATUS.READY;
            string _magic = "";
            public TaskResult() { Index = INDEX.INVALID; }
            public TaskResult(int index = INDEX.INVALID) { Index = index; }
            public int Index { get { return _index; } set { _index = value; } }
            public System.Version MetaDataVersion { get { return _metaDataVersion; } set { _metaDataVersion = value; } }
            public bool TickInclusion { get { return _tickInclusion; } set { _tickInclusion = value; } }
            public bool SpotInclusion { get { return _spotInclusion; } set { _spotInclusion = value; } }
            public bool ChannelReversed { get { return _channelReversed; } set { _channelReversed = value; } }
            public PrivacyObject Object { get { return _object; } set { _object = value; } }
            public int Camera { get { return _camera; } set { _camera = value; } }
            public int SelectedCamera { get { return _selectedCamera; } set { _selectedCamera = value; } }
            public string Magic { get { return _magic; } set { _magic = value; } }
            public int Status { get { return status(); } set { setStatus(value); } }
            public void setStatus(int v)
            {
                InterlockedExtension.exchange(ref _status, v);
            }
            public int status()
            {
                return InterlockedExtension.read(ref _status);
            }
        };
        /// <summary>
        /// Results for one camera keyed by task index, plus a status that decides which worker
        /// reflects them. Overloads taking a locked flag forward to _la.access, while the plain
        /// overloads do the work.
        /// </summary>
        public class ChannelResults : SRWLockable
        {
            public struct STATUS
            {
                public const int CANCELED = -2;
                public const int INVALID = -1;
                public const int READY = 0;
                public const int IN_PROGRESS = 1;
                public const int DONE = 2;
            }
            Dictionary<int, TaskResult> _indexResultMap;//object index to task result map
            int _camera = CAMERA.INVALID;
            /// <summary>
            /// Starts INVALID; batchSetChannelResultsStatus makes it READY, the claiming worker
            /// makes it IN_PROGRESS, and reflect ends it at DONE.
            /// </summary>
            int _status = STATUS.INVALID;
            public ChannelResults(int camera = CAMERA.INVALID) { _camera = camera; _indexResultMap = new Dictionary<int, TaskResult>(); }
            public ChannelResults add(TaskResult result, bool locked = false) { return _la.access(true, this, add, result, locked); }
            /// <summary>
            /// Dictionary.Add throws on a repeated task index; indices come from the push counter,
            /// which gives each pushed item a new one.
            /// </summary>
            public ChannelResults add(TaskResult result) { _indexResultMap.Add(result.Index, result); return this; }
            public void setCamera(int camera, bool locked = false) { _la.access(true, setCamera, camera, locked); }
            public void setCamera(int camera) { _camera = camera; }
            public int camera(bool locked = false) { return _la.access(CAMERA.INVALID, camera, locked); }
            public int camera() { return _camera; }
            public int setStatus(int status, bool locked = false) { return _la.access(true, STATUS.INVALID, setStatus, status, locked); }
            /// <summary>
            /// Returns the status held before the call, so a caller made the change only when that
            /// equals the expected predecessor: asking for IN_PROGRESS on a READY channel returns
            /// READY and switches it, and a second asker then gets IN_PROGRESS with nothing
            /// changed.
            /// </summary>
            public int setStatus(int status)
            {
                int err = STATUS.INVALID;
                // allow request to set status to in progress after ready
                if (STATUS.READY == status) { err = Interlocked.CompareExchange(ref _status, status, STATUS.INVALID); }
                // READY needs INVALID as predecessor and is tested by its own if; since READY
                // matches neither check below, the value from that first compare is what gets
                // returned.
                if (STATUS.IN_PROGRESS == status) { err = Interlocked.CompareExchange(ref _status, status, STATUS.READY); }
                else if (STATUS.DONE == status || STATUS.CANCELED == status) { err = Interlocked.CompareExchange(ref _status, status, STATUS.IN_PROGRESS); }
                return err;
            }
            public int status(bool locked = false) { return _la.access(STATUS.INVALID, status, locked); }
            public int status() { return _status; }
            public Dictionary<int, TaskResult> indexResultMap(bool locked = false) { return _la.access(indexResultMap, locked); }
            public Dictionary<int, TaskResult> indexResultMap() { return _indexResultMap; }
            public void setIndexResultMap(Dictionary<int, TaskResult> rmap, bool locked = false) { _la.access(true, setIndexResultMap, rmap, locked); }
            public void setIndexResultMap(Dictionary<int, TaskResult> rmap) { _indexResultMap = rmap; }
            /// <summary>
            /// The properties pass locked: true, unlike the plain camera() and status() calls that
            /// the reader uses on a channel it has already claimed.
            /// </summary>
            public int Camera { get { return camera(true); } set { setCamera(value, true); } }
            public int Status { get { return status(true); } set { setStatus(value, true); } }
            public Dictionary<int, TaskResult> IndexResultMap { get { return indexResultMap(true); } set { setIndexResultMap(value, true); } }
        }
        /// <summary>
        /// Sets up the loader and its parser workers; with manualStart false, start is called on
        /// every worker before the constructor returns.
        /// </summary>
        public MetaDataReader(Clip clip, Action onDone = null, Action<int> onUpdate = null, bool manualStart = false)
            : base(null, null, onDone, true)
        {
            _mode = MODE.PARALLEL;
            _taskIndex = -1;
            _results = new Dictionary<int, ChannelResults>();
            _phase = PHASE.INVALID;
            // Records whether the process is 32-bit, which turns on the queued-text limit in load.
            _isRunningOn32Bit.set(!Environment.Is64BitProcess);
            _clip = clip;
            _context = clip?.PrivacyContext;
            // Half the processor count but never below 2: 8 processors give 4 workers, and 2
            // processors give max(2, 1) = 2.
            _workerCount = Math.Max(2, Environment.ProcessorCount / 2);
            _queue = new Queue<TaskItem>();
            _mode = 1 < _workerCount ? MODE.PARALLEL : MODE.SERIAL;
            // The reader's own worker runs load, with _p1 set to this reader.
            _doFunc = load;
            _p1 = this;
            _onUpdate = onUpdate;
            _manualStart = manualStart;
            _finishedLoading = false;
            _clipWidePropSet = 0;
            _workers = new List<Worker>();
            if (1 < _workerCount)
            {
                // One parser per remaining slot: 4 workers give 3 parsers besides the loader.
                int count = _workerCount - 1;
                // Each parser runs parse with Param1 set to the parser itself, and is only started
                // here when manualStart is false.
                _workers.Add(count, () => { Worker<Worker, bool> parserWorker = new Worker<Worker, bool>(parse, null, null, true) { Name = "MetaDataReader_Parser" }; parserWorker.Param1 = parserWorker; if (!_manualStart) parserWorker.start(); return parserWorker; });
            }
            // With manualStart true the caller must start the reader and its parsers.
            if (!_manualStart)
                start();
        }
        /// <summary>
        /// Main worker body: reads every metadata element from the clip into the queue, may join
        /// the parsing, waits for the parser workers, then folds cancel and failure into one
        /// result. On failure the clip is closed and cleared.
        /// </summary>
        public bool load(Worker worker = null)
        {
            ScopedElapsed se = null;
            // Timing is only measured with the Logging preference on; the callback prints the
            // elapsed milliseconds, and se is disposed just before returning.
            if (Singleton<Preference>.get().Logging)
            {
                se = new Elapse().scoped(ms => { Profile.printGeneral(-1, "MetaDataReader.load - Took {0}", ms); });
            }
            // setPhase returns the old phase, so only the call that moved INVALID to LOADING
            // notifies _onUpdate.
            if (PHASE.INVALID == setPhase(PHASE.LOADING, locked: true))
            {
                Invoker.invoke(_onUpdate, Phase);
            }
            bool bSuccess = false;
            // storageError keeps the clip's code and errorCode the reader's; both are recorded
            // only if bSuccess ends false.
            int storageError = STORAGE_NO_ERROR, errorCode = ERROR.NONE;
            if (null != _clip)
            {
                // An unknown header version falls to default with INVALID_META_DATA, and a null
                // clip skips the switch with bSuccess still false.
                switch (_clip.MetaHeaderVersion)
                {
                    case (int)FileFormat.DATA_MASK_STRING_TABLE_VERSION_0:
                        {
                            // The version 0 begin call returns success, element count and storage
                            // error, in that order.
                            Tuple<bool, uint, int> beginResult = _clip.beginReadPrivacyMetaData(locked: true);
                            bSuccess = beginResult.Item1;
                            if (false == bSuccess)
                            {
                                storageError = beginResult.Item3;
                                errorCode = ERROR.FAILED_BEGIN;
                                break;
                            }
                            uint count = beginResult.Item2;
                            // Reads elements by position from 0 to count - 1; a count of 0 pushes
                            // nothing and goes straight to the end call.
                            for (int i = 0; i < count; ++i)
                            {
                                // Stops on a respond request or a recorded failure; bSuccess is
                                // still true from the last read, so the end call still runs.
                                if (worker?.respond() == true || Failed)
                                    break;
                                Tuple<string, int> result = _clip.readPrivacyMetaData(i);
                                storageError = result.Item2;
                                bSuccess = IS_NO_ERROR(storageError);
                                if (false == bSuccess)
                                {
                                    errorCode = ERROR.FAILED_READ_ELEMENT;
                                    break;
                                }
                                // Each pushed string gets the next task index from push.
                                push(result.Item1, locked: true);
                            }
                            // The end call runs only after every read succeeded, and its failure
                            // code comes from getLastError.
                            if (bSuccess)
                            {
                                bSuccess = _clip.endReadPrivacyMetaData(locked: true);
                                if (false == bSuccess)
                                {
                                    storageError = _clip.getLastError(locked: true);
                                    errorCode = ERROR.FAILED_END;
                                }
                            }
                            break;
                        }
                    case (int)FileFormat.DATA_MASK_STRING_TABLE_VERSION_1:
                    case (int)FileFormat.DATA_MASK_STRING_TABLE_VERSION_2:
                    case (int)FileFormat.DATA_MASK_STRING_TABLE_VERSION_3:
                        {
                            // Versions 1 to 3 stream elements until a zero length or a failed read
                            // ends the loop, reusing one char buffer across elements.
                            Tuple<bool, int> beginResult = _clip.beginReadPrivacyMetaElements(locked: true);
                            bSuccess = beginResult.Item1;
                            if (false == bSuccess)
                            {
                                storageError = beginResult.Item2;
                                errorCode = ERROR.FAILED_BEGIN;
                                break;
                            }
                            bool bContinue = true;
                            char[] strBufferElement = null;// cast in advance and reuse the buffer.
                            do
                            {
                                if (worker?.respond() == true || Failed)
                                    break;
                                // A length of 0 means no further element, which ends the loop in
                                // the else branch below.
                                ulong length = _clip.getPrivacyMetaElementLength(locked: true);
                                if (0 < length)
                                {
                                    if (worker?.respond() == true || Failed)
                                        break;
                                    length += 1;
                                    int len = (int)length;
                                    // The buffer only grows: with a 100-char buffer, a later
                                    // length of 50 gives len 51 and the same buffer is reused.
                                    if (null == strBufferElement || strBufferElement.Length < len)
                                        strBufferElement = new char[length];
                                    bool bSuccessRead = _clip.readPrivacyMetaElement(strBufferElement);
                                    if (bSuccessRead)
                                    {
                                        if (worker?.respond() == true || Failed)
                                            break;
                                        // In a 32-bit process the threshold check is handed to
                                        // YieldK.create before each push, tying the push to the
                                        // queued text staying under MEMORY_SAFE_THRESHOLD_32BIT
                                        // while parsers drain the queue.
                                        if (_isRunningOn32Bit.toBool())
                                        {
                                            YieldK.create(() => checkMemorySafeThreshold(locked: true), true);
                                        }
                                        // A new string is built from the first len chars, so the
                                        // next read can overwrite the shared buffer.
                                        push(new string(strBufferElement, 0, len), locked: true);
                                        bContinue = true;
                                    }
                                    else
                                    {
                                        bContinue = false;
                                        storageError = _clip.getLastError(locked: true);
                                    }
                                }
                                else
                                {
                                    // A zero length ends the stream; the clip's last error decides
                                    // whether that end counts as success.
                                    bContinue = false;
                                    storageError = _clip.getLastError(locked: true);
                                    // Code 103 is treated as no error, so a stream ending with it
                                    // goes on to the end call.
                                    if (103 == storageError)
                                        storageError = STORAGE_NO_ERROR;
                                }
                            } while (bContinue);
                            // A failed read, or a final code other than no error, gives
                            // FAILED_READ_ELEMENT and skips the end call.
                            bSuccess = IS_NO_ERROR(storageError);
                            if (false == bSuccess)
                            {
                                errorCode = ERROR.FAILED_READ_ELEMENT;
                                break;
                            }
                            // The end call runs only after a clean stream; its failure gives
                            // FAILED_END with the storage code it returned.
                            Tuple<bool, int> endResult = _clip.endReadPrivacyMetaElements(locked: true);
                            bSuccess = endResult.Item1;
                            if (false == bSuccess)
                            {
                                storageError = endResult.Item2;
                                errorCode = ERROR.FAILED_END;
                                break;
                            }
                            break;
                        }
                        default: errorCode = ERROR.INVALID_META_DATA; break;
                }
            }
            // Both codes are stored only if nothing was stored before, so an error a parser
            // recorded earlier wins.
            if (!bSuccess)
            {
                setStorageError(storageError, locked: true);
                // A missing file is reported as the reader's FILE_NOT_EXIST instead of the step
                // that hit it.
                if (STORAGE_ERROR.FILE_NOT_EXIST == storageError)
                    errorCode = ERROR.FILE_NOT_EXIST;
                setError(errorCode, locked: true);
            }
            else
            {
                // Loading is marked finished before any parsing here so waiting parsers can exit
                // once the queue empties. In the condition below, && binds tighter than ||, so the
                // loader parses in serial mode, or when parsers are still running and items
                // remain.
                FinishedLoading = true;
                // mode serial then let the main worker take care of the parsing
                if (MODE.SERIAL == Mode || workersRunning(locked: true) && 0 < TaskItemsCount)
                    bSuccess = parse((Worker)this);
            }
            // In parallel mode workersDone is handed to YieldK.create before workersCanceled is
            // checked; a cancel reported by the workers becomes CANCELED unless an error was
            // recorded first.
            if (MODE.PARALLEL == Mode)
            {
                YieldK.create(() => workersDone(locked: true), true);
                if (!Failed && workersCanceled(locked: true))
                    setError(ERROR.CANCELED, locked: true);
            }
            // A cancel request that arrived with no error is recorded as CANCELED, so the result
            // is true only when no reader error code was ever set.
            bSuccess = !Failed;
            if (bSuccess && CancelRequested)
                setError(ERROR.CANCELED, locked: true);
            bSuccess = ERROR.IS_NOT_ERROR(error(locked: true));
            // On any error the clip is closed under its shared lock and cleared only if close
            // succeeded.
            if (false == bSuccess)
                if (null != _clip)
                {
                    using (_clip.Lock.guard(shared: true))
                    {
                        if (_clip.close())
                            _clip.clear();
                    }
                }
            se?.Dispose();
            return bSuccess;
        }
        /// <summary>
        /// Parser worker body, also run by the loader: pops and parses items until loading has
        /// finished and the queue is empty. For versions 1 to 3 it then waits for every item's
        /// result and takes part in reflection.
        /// </summary>
        public bool parse(Worker worker = null)
        {
            bool success = true;
            int error = ERROR.NONE;
            TaskItem item = null;
            do
            {
                // Stops on a respond request or once any worker has recorded a failure.
                if (worker?.respond() == true || Failed)
                    break;
                // pop returns null on an empty queue, which leads to the wait below instead of a
                // parse.
                item = pop(locked: true);
                if (null != item)
                {
                    error = parse(item, worker);
                }
                else
                {
                    // Wait predicate: true once items are queued, loading has finished or the
                    // worker must respond; otherwise it returns Failed, so an error recorded by
                    // another worker also ends the wait.
                    YieldK.create(() =>
                    {
                        if (0 >= taskItemsCount(locked: true) && finishedLoading(locked: true) == false)
                            if (false == (worker?.respond() ?? false))
                                return Failed;
                        return true;
                    }, true);
                }
                // error keeps the last parsed item's value across empty polls; it can only be NONE
                // there, since any failure ends the loop.
                success = ERROR.IS_NOT_ERROR(error);
            } while (success && (0 < taskItemsCount(locked: true) || false == finishedLoading(locked: true)));
            // A failed item's code is recorded unless another error came first.
            if (!success)
            {
                setError(error, locked: true);
            }
            else if (success)
            {
                // post-process the masks if necessary
                // wait until all the tasks are complete to post-process the results
                if ((int)FileFormat.DATA_MASK_STRING_TABLE_VERSION_1 == _clip.MetaHeaderVersion ||
                    (int)FileFormat.DATA_MASK_STRING_TABLE_VERSION_2 == _clip.MetaHeaderVersion ||
                    (int)FileFormat.DATA_MASK_STRING_TABLE_VERSION_3 == _clip.MetaHeaderVersion)
                {
                    // Waits until the result count equals the pushed item count, the worker must
                    // respond, or a failure is recorded; a failed item never adds a result, so
                    // Failed is what ends the wait then.
                    YieldK.create(() =>
                    {
                        if (false == TaskItemsComplete)
                            if (false == (worker?.respond() ?? false))
                                return Failed;
                        return true;
                    }, true);
                    if (false == Failed && false == CancelRequested)
                    {
                        // Every worker that gets here calls this, but READY is only accepted from
                        // INVALID, so repeat calls do not reset channels another worker has
                        // already claimed.
                        batchSetChannelResultsStatus(ChannelResults.STATUS.READY, locked: true);
                        // Each worker then claims whichever channels are still READY.
                        error = reflect(worker);
                        success = ERROR.IS_NOT_ERROR(error);
                        if (false == success)
                            setError(error, locked: true);
                    }
                }
            }
            return success;
        }
        /// <summary>
        /// Parses one queued element: checks it is nonempty JSON of a supported version, applies
        /// version 0 elements directly, and otherwise requires the expected magic, builds a
        /// TaskResult and files it under its camera. Returns an ERROR code, NONE on success.
        /// </summary>
        public int parse(TaskItem item, Worker worker = null)
        {
            // log the json element section
            int error = ERROR.NONE;
            string content = item?.Raw ?? "";
            if (Singleton<Preference>.get().Debug && !string.IsNullOrEmpty(_clip.FilePath))
            {
                // With the Debug preference each element is also logged under a name such as
                // Index_0003_ followed by the clip's file name, for item index 3.
                string filename = string.Format("Index_{0:D04}_{1}", item?.Index ?? -1, System.IO.Path.GetFileName(_clip.FilePath));
                log(filename, content);
            }
            // de-serialize the json element string content
            if (string.IsNullOrEmpty(content))
            {
                // A null item or empty raw string is NO_ELEMENT, which ends the calling parse loop
                // and becomes the reader's error.
                error = ERROR.NO_ELEMENT;
                return error;
            }
            JsonPrivacyClipInfo json = null;
            string msg = "";
            bool deserializationSucceeded = true;
            try
            {
                // Any exception from deserialization, JSON or otherwise, becomes INVALID_META_DATA
                // after its text is logged.
                json = JsonConvert.DeserializeObject<JsonPrivacyClipInfo>(content);
            }
            catch (JsonException e) { deserializationSucceeded = false; msg = e.ToString(); }
            catch (Exception e) { deserializationSucceeded = false; msg = e.ToString(); }
            // After this, a JSON Version newer than the app's VersionInfo.Ver is rejected as
            // INVALID_JSON_VERSION, with a missing Version read as 0.0.0.0.
            if (false == deserializationSucceeded) { error = ERROR.INVALID_META_DATA; Profile.printGeneral(-1, "MetaDataReader : Parsing Json Failed {0}", msg); return error; }
            // check packaging software version and meta data version assiocated with this json
            Version metaDataVersion = new Version(json.Version ?? "0.0.0.0");
            // check if the meta file can be processed by the app support for the associated meta data version
            if (Singleton<VersionInfo>.get().Ver < metaDataVersion) { error = ERROR.INVALID_JSON_VERSION; return error; }
            // post process
            if ((int)FileFormat.DATA_MASK_STRING_TABLE_VERSION_0 == _clip.MetaHeaderVersion)
            {
                // Version 0 skips the magic check and the TaskResult path; parseClip writes
                // straight into the context and its code is returned.
                error = parseClip(json, worker);
                return error;
            }
            // check if the json is privacy mask information type.
            if ("PrivacyMaskInfoForClip" != json.Magic) { error = ERROR.INVALID_JSON_MAGIC; return error; }
            // check if the meta file can be processed by the app support for the associated meta data version, redundant, but.
            if (Singleton<VersionInfo>.get().Ver < metaDataVersion) { error = ERROR.INVALID_JSON_VERSION; return error; }
            // The result is filed only when its error is NONE; a result addResult refuses, such as
            // one without a valid camera, turns into INVALID_META_DATA.
            Tuple<TaskResult, int> parsingResult = parseObject(item.Index, json, worker);
            // check parsing tasks result against error
            if (null == parsingResult) { error = ERROR.INVALID_META_DATA; Profile.printGeneral(-1, "MetaDataReader : Parsing Item Index {0:D}", item.Index); return error; }
            TaskResult result = parsingResult.Item1;
            error = parsingResult.Item2;
            if (ERROR.IS_NOT_ERROR(error))
            {
                // Success
                if (!addResult(result, locked: true)) error = ERROR.INVALID_META_DATA;
            }
            else
            {
                // Failures are logged with their message and returned, which makes the calling
                // parse loop stop.
                Profile.printGeneral(-1, "MetaDataReader : Parsing Item Failed {0}", ErrorMessage.toString((ERROR)error));
            }
            return error;
        }
        public bool addResult(TaskResult result, bool locked = false) { return _la.access(true, addResult, result, locked); }
        /// <summary>
        /// Files a result under its camera, creating that camera's ChannelResults on first use;
        /// returns false for a null result or a camera that fails CAMERA.valid or is missing from
        /// the context's channel set.
        /// </summary>
        public bool addResult(TaskResult result)
        {
            bool success = false;
            if (result == null)
                return success;
            int ch = result.Camera;
            ChannelSet chAll = _context.ChannelSet;
            if (CAMERA.valid(ch) && chAll.Contains(ch))
            {
                if (null == _results)
                    _results = new Dictionary<int, ChannelResults>();
                ChannelResults results = null;
                if (false == _results.TryGetValue(ch, out results))
                {
                    results = new ChannelResults(ch);
                    _results.Add(result.Camera, results);
                }
                // The add goes through the ChannelResults' own locked overload.
                results.add(result, locked: true);
                success = true;
            }
            return success;
        }
        public ChannelResults results(int ch, bool locked = false) { return _la.access(results, ch, locked); }
        /// <summary>
        /// Claims a channel: returns its results only if this call moved them from READY to
        /// IN_PROGRESS, otherwise null, so at most one worker reflects each channel.
        /// </summary>
        public ChannelResults results(int ch)
        {
            ChannelResults results = null;
            if (0 < _results?.Count)
                if (!_results.TryGetValue(ch, out results)) results = null;
                else if (ChannelResults.STATUS.READY != results.setStatus(ChannelResults.STATUS.IN_PROGRESS)) results = null;
            return results;
        }
        public void batchSetChannelResultsStatus(int status, bool locked = false) { _la.access(batchSetChannelResultsStatus, status, locked); }
        /// <summary>
        /// Skips entries whose Camera fails CAMERA.valid; setStatus itself only moves channels
        /// still at INVALID when READY is requested.
        /// </summary>
        public void batchSetChannelResultsStatus(int status)
        {
            if (null != _results)
                if (0 < _results.Values?.Count)
                    foreach (ChannelResults cr in _results.Values)
                        if (CAMERA.valid(cr.Camera))
                            cr.setStatus(status, locked: true);
        }
        /// <summary>
        /// Version 0 path: copies clip-wide settings into the context, then for each channel sets
        /// its reversal, clears its object indices and adds every object with its masks directly.
        /// Returns NONE for a null input, otherwise the first error, which stops every loop.
        /// </summary>
        public int parseClip(JsonPrivacyClipInfo ci, Worker worker = null)
        {
            // Only the caller that moves LOADING to PARSING notifies _onUpdate.
            if (PHASE.LOADING == setPhase(PHASE.PARSING, locked: true))
            {
                Invoker.invoke(_onUpdate, Phase);
            }
            // error check.
            int error = ERROR.NONE;
            if (null == ci)
                return error;
            //traverse all the masks
            ChannelSet chAll = _context.ChannelSet;
            // reset Privacy contexts's persistant meta data
            using (_context.Lock.guard(shared: true))
            {
                _context.setMetaDataVersion(new System.Version(ci.MetaDataVersion ?? "1.0.0.0"));
                _context.setSpotInclusion(ci?.SpotInclusion == true);
                _context.setTickInclusion(ci?.TickInclusion == true);
                // SelectedChannel is a position in the channel set, converted through chAll.at to
                // the id stored there.
                _context.setSelected(chAll?.at(ci?.SelectedChannel ?? 0) ?? 0);
                _context.setMagic(ci?.Magic);
            }
            if (0 < ci.Masks?.Length)
            {
                foreach (JsonPrivacyChannelInfo ch in ci.Masks)
                {
                    if (worker?.respond() == true)
                        break;
                    if (Failed)
                        break;
                    if (null == ch)
                        continue;
                    int ciCh = ch.channel;
                    // A channel position that INDEX.valid rejects against the channel count is
                    // INVALID_META_DATA.
                    if (false == INDEX.valid(ciCh, chAll.Count))
                    {
                        error = ERROR.INVALID_META_DATA;
                        break;
                    }
                    // From here the context is addressed by the id at that position, not by the
                    // JSON position.
                    int ch_ = chAll.at(ciCh);
                    bool reversed = ch.reversed;
                    if (false == _context.setReversed(ch_, reversed, locked: true))
                    {
                        error = ERROR.DATA_CONTEXT_UPDATE_FAILED;
                        break;
                    }
                    // Channels with no frames only get their reversal flag.
                    if (0 < ch.totalFrames)
                    {
                        using (ScopedDataContextChannel cache = new ScopedDataContextChannel(ch_))
                        {
                            nint pCh = cache.PCh;
                            // A zero channel pointer or a failed clear stops parsing with
                            // DATA_CONTEXT_UPDATE_FAILED.
                            if (IntPtr.Zero == pCh ||
                                false == _context.clearObjectIndicesOp(ch_, pCh, locked: true))
                            {
                                error = ERROR.DATA_CONTEXT_UPDATE_FAILED;
                                break;
                            }
                            foreach (JsonPrivacyObject obj in ch.channelMasks)
                            {
                                if (worker?.respond() == true)
                                    break;
                                if (Failed)
                                    break;
                                if (null == obj)
                                    continue;
                                // Each object is converted, bound to the channel id and added to
                                // the context, which hands back the pointer its masks are set on;
                                // a zero pointer fails.
                                PrivacyObject _privacyObject = (PrivacyObject)obj;
                                _privacyObject.Channel = ch_;
                                nint pObj = _context.addObjectOp(_privacyObject, locked: true);
                                if (IntPtr.Zero == pObj)
                                {
                                    error = ERROR.DATA_CONTEXT_UPDATE_FAILED;
                                    break;
                                }
                                foreach (JsonPrivacyMask mask in obj.maskBoxes)
                                {
                                    if (worker?.respond() == true)
                                        break;
                                    if (Failed)
                                        break;
                                    if (null == mask)
                                        continue;
                                    int index = mask.index;
                                    PrivacyMask mask_ = (PrivacyMask)mask;
                                    // Masks whose rectangle is not Valid are skipped; valid ones
                                    // are set at mask.index, and a refused set fails.
                                    if (((Rect_<float>)mask_).Valid && false == _context.setMaskOp(pObj, index, mask_))
                                    {
                                        error = ERROR.DATA_CONTEXT_UPDATE_FAILED;
                                        break;
                                    }
                                }
                                // Inner loops only break themselves; these checks carry an error
                                // out through the object and channel loops.
                                if (false == ERROR.IS_NOT_ERROR(error))
                                    break;
                            }
                        }
                    }
                    if (false == ERROR.IS_NOT_ERROR(error))
                        break;
                }
            }
            return error;
        }
        /// <summary>
        /// Versions 1 to 3 path: builds a TaskResult from one element holding one channel's first
        /// object, adds that object to the context and sets its masks, leaving index registration
        /// to reflect. Returns the result, null for null input or a task index INDEX.valid rejects,
        /// with an ERROR code.
        /// </summary>
        public Tuple<TaskResult, int> parseObject(int taskIndex, JsonPrivacyClipInfo ci, Worker worker = null)
        {
            // update the UI elements.
            if (PHASE.LOADING == setPhase(PHASE.PARSING, locked: true))
            {
                Invoker.invoke(_onUpdate, Phase);
            }
            // error check.
            int error = ERROR.NONE;
            TaskResult result = null;
            if (null != ci && INDEX.valid(taskIndex))
            {
                ChannelSet chAll = _context.ChannelSet;
                result = new TaskResult(taskIndex);
                result.MetaDataVersion = new System.Version(ci.MetaDataVersion ?? "0.0.0.0");
                result.TickInclusion = ci.TickInclusion;
                result.SpotInclusion = ci.SpotInclusion;
                // Same position-to-id conversion as in parseClip, defaulting to position 0.
                result.SelectedCamera = chAll?.at(ci?.SelectedChannel ?? 0) ?? 0;
                result.Magic = ci.Magic;
                JsonPrivacyChannelInfo ch = ci.Masks?[0];//mask vector does not have gaps between channel indices as there will always be one mask associated to a channel at minimum even if the channel has no mask.
                // With no Masks the Camera stays CAMERA.INVALID, so addResult later refuses the
                // result.
                if (null != ch)
                {
                    int ciCh = ch.channel;
                    if (false == INDEX.valid(ciCh, chAll.Count))
                    {
                        error = ERROR.INVALID_META_DATA;
                    }
                    else
                    {
                        int ch_ = chAll.at(ciCh);
                        bool reversed = ch.reversed;
                        result.Camera = ch_;
                        result.ChannelReversed = reversed;
                        // With no frames the result carries only channel and reversal, and no
                        // Object.
                        if (0 < ch.totalFrames)
                        {
                            JsonPrivacyObject obj = ch.channelMasks?[0];// channel masks vector does not have gaps, first card index is 0 for every channel.
                            if (null != obj)
                            {
                                PrivacyObject _privacyObject = (PrivacyObject)obj;
                                _privacyObject.Channel = ch_;
                                // The object is added to the context now; reflect later registers
                                // its index among the channel's other objects.
                                nint pObj = _context.addObjectOp(_privacyObject, locked: true);
                                if (IntPtr.Zero == pObj)
                                {
                                    error = ERROR.DATA_CONTEXT_UPDATE_FAILED;
                                }
                                else
                                {
                                    result.Object = _privacyObject;
                                    // Masks are walked by position, and frameCount bounds the
                                    // target index.
                                    int count = obj.maskBoxes.Length;
                                    int frameCount = _context.frameCount(ch_);
                                    for (int i = 0; i < count; ++i)
                                    {
                                        if (worker?.respond() == true)
                                            break;
                                        if (Failed)
                                            break;
                                        JsonPrivacyMask jsonMask = obj.maskBoxes[i];
                                        PrivacyMask mask = null;
                                        // A null mask entry falls back to position i, the
                                        // channel's reversal, and an empty rectangle at the
                                        // context's spot for position i.
                                        int index = jsonMask?.index ?? i;
                                        bool m_reversed = jsonMask?.reversed ?? reversed;
                                        Spot contextSpot = _context.spotByIndex(ch_, i);
                                        // When the mask's spot is valid but differs from the
                                        // context's spot at position i, the index is recomputed
                                        // from that spot: a mask at position 3 whose spot the
                                        // context places at frame 7 is written at index 7.
                                        mask = jsonMask != null ? (PrivacyMask)jsonMask : new PrivacyMask(new RectF(), contextSpot, m_reversed);
                                        //Assert that spot has to match even if the value in json differs.
                                        if (mask != null && mask.Spot.valid() && mask.Spot != contextSpot)
                                            index = _context.frameIndex(ch_, mask.Spot);
                                        // A mask is written only with a Valid rectangle and an
                                        // index inside frameCount; others are skipped, and only a
                                        // refused setMaskOp is an error.
                                        if (((Rect_<float>)mask).Valid && INDEX.valid(index, frameCount) && false == _context.setMaskOp(pObj, index, mask))
                                        {
                                            error = ERROR.DATA_CONTEXT_UPDATE_FAILED;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // error is NONE unless the channel position was rejected or a context update failed.
            return new Tuple<TaskResult, int>(result, error);
        }
        public bool reflectionReady(bool locked = false) { return _la.access(reflectionReady, locked); }
        /// <summary>
        /// True with an empty queue and every channel at READY, and also with an empty queue and no
        /// results at all.
        /// </summary>
        public bool reflectionReady()
        {
            bool b = false;
            if (0 == _queue.Count)
            {
                b = true;
                if (0 < _results.Count)
                    foreach (KeyValuePair<int, ChannelResults> pair in _results)
                    {
                        b = ChannelResults.STATUS.READY == pair.Value.Status;
                        if (false == b) break;
                    }
            }
            return b;
        }
        public bool reflectionInProgress(bool locked = false) { return _la.access(reflectionInProgress, locked); }
        /// <summary>
        /// True with an empty queue once any channel is IN_PROGRESS.
        /// </summary>
        public bool reflectionInProgress()
        {
            bool b = false;
            if (0 == _queue.Count && 0 < _results.Count)
                foreach (KeyValuePair<int, ChannelResults> pair in _results)
                    if (b = ChannelResults.STATUS.IN_PROGRESS == pair.Value.Status)
                        break;
            return b;
        }
        public bool reflectionDone(bool locked = false) { return _la.access(reflectionDone, locked); }
        /// <summary>
        /// True only with at least one channel and every channel DONE.
        /// </summary>
        public bool reflectionDone()
        {
            bool b = false;
            if (b = (0 < _results.Count))
                foreach (KeyValuePair<int, ChannelResults> pair in _results)
                    if (ChannelResults.STATUS.DONE != pair.Value.Status)
                    {
                        b = false;
                        break;
                    }
            return b;
        }
        /// <summary>
        /// Makes repeated passes over the channel set, claiming and reflecting each READY channel,
        /// until ReflectionDone, an error, a respond request or a recorded failure. A worker with
        /// nothing left to claim keeps passing until the claimers mark their channels DONE.
        /// </summary>
        public int reflect(Worker worker = null)
        {
            int error = ERROR.NONE;
            if (false == CancelRequested && false == Failed)
            {
                ChannelSet chAll = _context.ChannelSet;
                // With no results at all ReflectionDone stays false, so the loop only runs once
                // at least one item was pushed.
                while (false == ReflectionDone && 0 <= TaskIndex)
                {
                    // Channels are visited in channel set order; results gives null for channels
                    // already claimed or without results.
                    foreach (int ch in chAll)
                    {
                        if (worker?.respond() == true)
                            break;
                        if (Failed)
                            break;
                        if (CAMERA.valid(ch))
                        {
                            ChannelResults cr = results(ch, locked: true);
                            if (null != cr)
                                error = reflect(cr, worker);
                        }
                        if (false == ERROR.IS_NOT_ERROR(error))
                            break;
                    }
                    if (false == ERROR.IS_NOT_ERROR(error))
                        break;
                    if (worker?.respond() == true)
                        break;
                    if (Failed)
                        break;
                }
            }
            return error;
        }
        // Traverse meta array sequentially
        public int reflect(ChannelResults results, Worker worker = null)
        {
            // Registers one claimed channel's objects in the context in ascending task index order
            // after clearing its old indices, and marks the channel DONE when no error occurred.
            int error = ERROR.NONE;
            // The first channel reflection notifies _onUpdate of REFLECTING.
            if (PHASE.PARSING == setPhase(PHASE.REFLECTING, locked: true))
            {
                Invoker.invoke(_onUpdate, Phase);
            }
            // Acts only on a claimed channel at IN_PROGRESS; for any other, the DONE request below
            // is refused by setStatus.
            if (null != results && CAMERA.valid(results.Camera) && results.status() == ChannelResults.STATUS.IN_PROGRESS)
            {
                int ch = results.Camera;
                Dictionary<int, TaskResult> indexToResultMap = results.IndexResultMap;
                if (0 < indexToResultMap?.Count())
                {
                    Profile.printGeneral(-1, "Reflection Start for Ch.{0:D3} Items Count {1:D3} ", ch, indexToResultMap.count());
                    using (ScopedDataContextChannel cache = new ScopedDataContextChannel(ch))
                    {
                        nint pCh = cache.PCh;
                        if (IntPtr.Zero != pCh && _context.clearObjectIndicesOp(ch, pCh))
                        {
                            bool bFirst = false;
                            // Keys are task indices, so ascending order follows read order:
                            // objects from items 2, 5 and 9 are registered in that order.
                            foreach (int key in indexToResultMap.Keys.OrderBy((int i) => i))
                            {
                                if (worker?.respond() == true)
                                    break;
                                if (Failed)
                                    break;
                                // The PretendHeavyWorkload preference adds a five-second sleep per
                                // result.
                                if (Singleton<Preference>.get().PretendHeavyWorkload)
                                    System.Threading.Thread.Sleep(System.TimeSpan.FromSeconds(5));
                                TaskResult result = indexToResultMap[key];
                                if (null == result)
                                {
                                    error = ERROR.INVALID_META_DATA;
                                }
                                else
                                {
                                    // bFirst is false only for the first result, so the channel's
                                    // reversal comes from its lowest task index.
                                    if (false == bFirst)
                                        using (_context.Lock.guard(shared: true))
                                        {
                                            if (false == _context.setReversed(ch, result.ChannelReversed))
                                            {
                                                error = ERROR.DATA_CONTEXT_UPDATE_FAILED;
                                                break;
                                            }
                                            // setClipWidePropSet returns the old flag, false only
                                            // for the first call since reset, so the clip-wide
                                            // settings come from whichever channel gets here first
                                            // and are written once.
                                            if (false == setClipWidePropSet(true))
                                            {
                                                _context.setSpotInclusion(result.SpotInclusion);
                                                _context.setTickInclusion(result.TickInclusion);
                                                _context.setMetaDataVersion(result.MetaDataVersion);
                                                _context.setMagic(result.Magic);
                                                _context.setSelected(result.SelectedCamera);
                                            }
                                        }
                                    bFirst = true;
                                    if (ERROR.IS_NOT_ERROR(error))
                                    {
                                        PrivacyObject obj = result.Object;
                                        if (null != obj)
                                        {
                                            // The key's position among the sorted keys must pass
                                            // INDEX.valid against the key count, otherwise the
                                            // result is INVALID_META_DATA.
                                            if (INDEX.valid(indexToResultMap.Keys.OrderBy((int i) => i).FirstIndexOf((int item) => item == key),
                                                            indexToResultMap.Keys.OrderBy((int i) => i).Count()))
                                            {
                                                // Results without an Object, from channels with no
                                                // frames, register no index.
                                                if (false == _context.addObjectIndex(pCh, obj, locked: true))
                                                    error = ERROR.DATA_CONTEXT_UPDATE_FAILED;
                                            }
                                            else error = ERROR.INVALID_META_DATA;
                                        }
                                    }
                                }
                                if (false == ERROR.IS_NOT_ERROR(error))
                                    break;
                            }
                        }
                    }
                }
            }
            // Even an early stop on respond or Failed marks the channel DONE when no error code
            // was set here.
            if (ERROR.IS_NOT_ERROR(error))
                results?.setStatus(ChannelResults.STATUS.DONE, locked: true);
            return error;
        }
        int taskItemsCount(bool locked = false) { return _la.access(-1, taskItemsCount, locked); }
        int taskItemsCount() { return _queue.Count; }
        void push(string data, bool locked = false) { _la.access(true, push, data, locked); }
        /// <summary>
        /// Pre-increments the counter, so the first item gets index 0, and adds the string's length
        /// to the queued total; a null string counts as 0.
        /// </summary>
        void push(string data) { _queue.Enqueue(new TaskItem(_taskIndex += 1, data)); _queueCharCount += (data?.Length ?? 0).toUInt64(); }
        TaskItem pop(bool locked = false) { return _la.access(true, pop, locked); }
        TaskItem pop()
        {
            // Dequeues only when items exist, giving null on an empty queue, and takes the item's
            // length off the queued total.
            TaskItem item = 0 < _queue?.Count ? _queue?.Dequeue() : null;
            if (null != item)
                _queueCharCount -= (item.Raw?.Length ?? 0).toUInt64();
            return item;
        }
        bool checkMemorySafeThreshold(bool locked = false) { return _la.access(checkMemorySafeThreshold, locked); }
        /// <summary>
        /// Counts two bytes per char: 100,000,000 queued chars give 200,000,000, under the
        /// 536,870,912 limit.
        /// </summary>
        bool checkMemorySafeThreshold() { return 2 * _queueCharCount < MEMORY_SAFE_THRESHOLD_32BIT; }
        /// <summary>
        /// Returns the reader to its pre-load state: no items, no results, no errors, phase INVALID
        /// and clip-wide settings unset, then resets the base worker.
        /// </summary>
        protected override void resetImpl()
        {
            _taskIndex = -1;
            _sec = 0;
            _ec = 0;
            _phase = PHASE.INVALID;
            _queue?.Clear();
            _finishedLoading = false;
            _clipWidePropSet = 0;
            _results?.Clear();
            base.resetImpl();
        }
        Clip clip(bool locked = false) { return _la.access(clip, locked); }
        Clip clip() { return _clip; }
        void setClip(Clip clip, bool locked = false) { _la.access(true, setClip, clip, locked); }
        void setClip(Clip clip) { _clip = clip; }
        public Clip Clip { get { return clip(locked: true); } set { setClip(value, locked: true); } }
        int mode(bool locked = false) { return _la.access(-1, mode, locked); }
        int mode() { return _mode; }
        public int Mode { get { return mode(locked: true); } }
        int taskIndex(bool locked = false) { return _la.access(INDEX.INVALID, taskIndex, locked); }
        int taskIndex() { return _taskIndex; }
        public int TaskIndex { get { return taskIndex(locked: true); } }
        public int TaskItemsCount { get { return taskItemsCount(locked: true); } }
        int storageError(bool locked = false) { return _la.access(STORAGE_NO_ERROR, storageError, locked); }
        int storageError() { return _sec; }
        int error(bool locked = false) { return _la.access(ERROR.NONE, error, locked); }
        int error() { return _ec; }
        void setStorageError(int value, bool locked = false) { _la.access(true, setStorageError, value, locked); }
        /// <summary>
        /// Only replaces 0, so later storage errors never overwrite the first one.
        /// </summary>
        void setStorageError(int value) { Interlocked.CompareExchange(ref _sec, value, 0); }
        void setError(int value, bool locked = false) { _la.access(true, setError, value, locked); }
        /// <summary>
        /// Same first-wins rule for the reader code; setting NONE changes nothing.
        /// </summary>
        void setError(int value) { Interlocked.CompareExchange(ref _ec, value, 0); }
        public MetaDataReader.ERROR Error { get { return (ERROR)error(locked: true); } }
        public int StorageError { get { return storageError(locked: true); } }
        bool finishedLoading(bool locked = false) { return _la.access(finishedLoading, locked); }
        bool finishedLoading() { return _finishedLoading; }
        bool setClipWidePropSet(bool value = false, bool locked = false) { return _la.access(true, setClipWidePropSet, value, locked); }
        /// <summary>
        /// Stores value only while the flag is 0 and returns the previous flag as bool, so
        /// setClipWidePropSet(true) returns false just once after each reset.
        /// </summary>
        bool setClipWidePropSet(bool value = false) { return (bool)(BOOL)Interlocked.CompareExchange(ref _clipWidePropSet, (int)(BOOL)value, 0); }
        bool clipWidePropSet(bool locked = false) { return _la.access(clipWidePropSet, locked); }
        bool clipWidePropSet() { return BOOL.IsTrue(_clipWidePropSet); }
        void setFinishedLoading(bool value, bool locked = false) { _la.access(true, setFinishedLoading, value, locked); }
        void setFinishedLoading(bool value) { _finishedLoading = value; }
        public bool FinishedLoading { get { return finishedLoading(locked: true); } set { setFinishedLoading(value, locked: true); } }
        /// <summary>
        /// True once either a reader error or a storage error has been recorded, by any worker.
        /// </summary>
        public bool Failed { get { return ERROR.IS_NOT_ERROR(error(locked: true)) == false || STORAGE_ERROR.IS_NO_ERROR(storageError(locked: true)) == false; } }
        public bool ReflectionReady { get { return reflectionReady(locked: true); } }
        public bool ReflectionInProgress { get { return reflectionInProgress(locked: true); } }
        public bool ReflectionDone { get { return reflectionDone(locked: true); } }
        public PHASE Phase { get { return (PHASE)phase(locked: true); } set { setPhase(value, locked: true); } }
        public int setPhase(int phase, bool locked = false) { return _la.access(true, PHASE.INVALID, setPhase, phase, locked); }
        /// <summary>
        /// Moves the phase one step at a time: LOADING only from INVALID, PARSING from LOADING,
        /// REFLECTING from PARSING; other values compare against INVALID.
        /// </summary>
        public int setPhase(int phase)
        {
            int cmpVal = PHASE.INVALID;
            switch (phase)
            {
                case PHASE.INVALID: cmpVal = PHASE.INVALID; break;
                case PHASE.LOADING: cmpVal = PHASE.INVALID; break;
                case PHASE.PARSING: cmpVal = PHASE.LOADING; break;
                case PHASE.REFLECTING: cmpVal = PHASE.PARSING; break;
            }
            // Returns the phase held before the call; the caller compares it with the expected
            // predecessor to learn whether it made the move.
            return Interlocked.CompareExchange(ref _phase, phase, cmpVal);
        }
        public int phase(bool locked = false) { return _la.access(PHASE.INVALID, phase, locked); }
        public int phase() { return _phase; }
        public bool taskItemsComplete(bool locked = false) { return _la.access(taskItemsComplete, locked); }
        /// <summary>
        /// Complete when results across all channels equal the items pushed: with _taskIndex 4
        /// there are 5 items, and 3 results on one camera plus 2 on another complete it.
        /// </summary>
        public bool taskItemsComplete()
        {
            int numberOfTasks = InterlockedExtension.read(ref _taskIndex) + 1;
            int done = 0;
            _results.Values.foreach_((ChannelResults cr) => { done += cr?.IndexResultMap?.count() ?? 0; });
            return numberOfTasks == done;
        }
        public bool TaskItemsComplete { get { return taskItemsComplete(locked: true); } }
        /// <summary>
        /// Writes an element's raw text only with the Debug preference: without Logging it goes to
        /// the general profile output, and with Logging to its own file named filename in the
        /// profile directory.
        /// </summary>
        void log(string filename, string content)
        {
            if (false == Singleton<Preference>.get().Debug)
                return;
            if (false == Singleton<Preference>.get().Logging)
            {
                Profile.printGeneral(-1, content);
                return;
            }
            // An empty name or empty content is not written to a file.
            if (string.IsNullOrEmpty(filename) || string.IsNullOrEmpty(content))
                return;
            using (Profile profile = new Profile(1, filename))
            {
                profile.TimeStamp = false;
                Profile.Category category = profile.category(0);
                if (null != category)
                {
                    category.FilePath = System.IO.Path.Combine(profile.Directory, filename);
                    category.write(-1, content);
                }
            }
        }
    }
}
