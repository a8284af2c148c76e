using System;
using System.Collections.Generic;
using System.Threading;
using sdk;

namespace solnevo
{
    /// <summary>
    /// Copies the open clip to a new protected clip file through the clip's copy requests: scope
    /// list and scope choice, size measure (split by Option.MaxFileSize), size, the privacy
    /// metadata for the copy's path (MetaDataWriter), the copy's target with the new password and
    /// its start, then FnOnSectionFinished per finished section file. Pause, resume and cancel go
    /// to the storage's copy too. Storage events come in through IClipCopierListener (Clip forwards
    /// them) on any thread; they only set fields, and the worker thread acts on them. Phase changes
    /// go to FnOnPhaseUpdate, progress to FnOnProgressUpdate, and OnDone runs once the worker ends.
    /// </summary>
    public class ClipCopier : Worker<ClipCopyOption, bool>, IClipCopierListener
    {
        /// <summary>
        /// Steps of a copy. IDLE (-1) when none runs; the CLIP_COPY_* values 1, 3, 5-9 are the ones
        /// the storage's copy status maps to (CLIP_COPY_STATUS_EXTENSION.toPhase).
        /// </summary>
        public struct PHASE
        {
            public const int IDLE = -1;
            public const int INITIALIZE = 0;            // checking the option, asking the scope list
            public const int CLIP_COPY_FINALIZE = 1;    // COMPLETED
            public const int START = 2;                 // scope chosen, copy under way
            public const int CLIP_COPY_META_STORE = 3;  // POST_PROCESSING; the metadata writer runs
            public const int CLIP_COPY_META_LOAD = 4;
            public const int CLIP_COPY_INTIALIZE = 5;   // READY
            public const int CLIP_COPY_VIDEO_STORE = 6; // RUNNING
            public const int CANCELING = 7;             // STOPPING
            public const int CLIP_COPY_UNDEFINED = 8;   // TERMINATED
            public const int CANCELED = 9;              // CANCELED
            public const int CLIP_COPY_VIDEO_LOAD = 10; // measuring the size
            public const int CLIP_COPY_VIDEO_MERGE = 11;

            private int _value;
            public PHASE(int v) { _value = v; }
            public static implicit operator int(PHASE p) { return p._value; }
            public static implicit operator PHASE(int v) { return new PHASE(v); }
            public override string ToString() { return _value.ToString(); }
        }

        /// <summary>
        /// Copy errors. CANCELED (-1) is the one ClipCopyWindow answers with "copy canceled" and the
        /// removal of the current section file; META_DATA_WRITER (-101) sends it to the writer's
        /// own error. The others take -2 to -54 in the order ErrorMessage lists them; the storage's
        /// errors reach them through STORAGE_ERROR_EXTENSION and CLIP_COPY_ERROR_EXTENSION.
        /// </summary>
        public struct ERROR
        {
            public const int META_DATA_WRITER = -101;
            public const int UNKNOWN = -100;
            public const int NONE = 0;

            public const int CLIP_COPY_ERR_CANCELED = -1;
            public const int CLIP_COPY_ERR_EVENT_PARSE = -2;
            public const int CLIP_COPY_ERR_EVENT_LEN_MISMATCH = -3;
            public const int CLIP_COPY_ERR_EVENT_HEADER = -4;
            public const int CLIP_COPY_ERR_EVENT_DATA = -5;
            public const int CLIP_COPY_ERR_EVENT_FORMAT = -6;
            public const int CLIP_COPY_ERR_EVENT_VERSION = -7;
            public const int CLIP_COPY_ERR_EVENT_FRAG_SIZE = -8;
            public const int CLIP_COPY_ERR_INVALID_STATE = -9;
            public const int CLIP_COPY_ERR_SAVE_ERROR = -10;
            public const int CLIP_COPY_ERR_META_MISSING = -11;
            public const int CLIP_COPY_ERR_META_PARSE = -12;
            public const int CLIP_COPY_ERR_TIMEOUT = -13;
            public const int CLIP_COPY_ERR_META_SIZE = -14;
            public const int CLIP_COPY_ERR_EVENT_MISSING = -15;
            public const int CLIP_COPY_ERR_DST_FILE = -16;
            public const int CLIP_COPY_ERR_SRC_FILE = -17;
            public const int CLIP_COPY_ERR_NO_SPACE = -18;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_META_DISABLED = -19;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_EVENT_UNSUPPORT = -20;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_EVENT_EMPTY = -21;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_EVENT_SIZE = -22;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_EVENT_PARSE = -23;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_CAMERA_DISABLED = -24;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_META_MISSING = -25;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_META_HEADER = -26;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_META_FORMAT = -27;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_META_VERSION = -28;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_META_DATA = -29;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_EVENT_SMALL_SIZE = -30;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_GW_EVENT_MISSING = -31;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_CAM_EVENT_MISSING = -32;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_EMPTY_SEGMENT = -33;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_SMALL_SEGMENT = -34;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_FRAG_CAMEVENT = -35;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_FRAG_GWEVENT = -36;
            public const int CLIP_COPY_ERR_NODEJS_ERROR_ETC = -37;
            public const int CLIP_COPY_ERR_FACEMETA_HEADER_INVALID = -38;
            public const int CLIP_COPY_ERR_FACEMETA_HEADER_MISSING = -39;
            public const int CLIP_COPY_ERR_FACEMETA_START_INVALID = -40;
            public const int CLIP_COPY_ERR_FACEMETA_UNDEFINED = -41;
            public const int CLIP_COPY_ERR_FACE_META_PARSE = -42;
            public const int CLIP_COPY_ERR_FACE_META_VERSION = -43;
            public const int CLIP_COPY_ERR_FACE_META_SIZE = -44;
            public const int CLIP_COPY_ERR_EVENT_ETC = -45;
            public const int CLIP_COPY_ERR_CHANNEL_NO_META = -46;
            public const int CLIP_COPY_ERR_CHANNEL_META_PARSE = -47;
            public const int CLIP_COPY_ERR_CHANNEL_NO_META_FRAGMENT = -48;
            public const int CLIP_COPY_ERR_CHANNEL_EVENT_BUFFER_ALLOC = -49;
            public const int CLIP_COPY_ERR_CHANNEL_EVENT_PARSE = -50;
            public const int CLIP_COPY_ERR_CHANNEL_NO_EVENT = -51;
            public const int CLIP_COPY_ERR_CHANNEL_NO_EVENT_FRAGMENT = -52;
            public const int CLIP_COPY_ERR_KEYFRAME_INVALID = -53;
            public const int CLIP_COPY_ERR_UNDEFINED = -54;

            private int _value;
            public ERROR(int v) { _value = v; }
            public static implicit operator int(ERROR e) { return e._value; }
            public static implicit operator ERROR(int v) { return new ERROR(v); }
            public override string ToString() { return _value.ToString(); }
        }

        private const int MAX_SECTIONS = 1000;

        private Clip _clip;
        private PrivacyContext _context;
        private ClipCopyOption _option;
        private MetaDataWriter _metaDataWriter;

        private int _ec = ERROR.NONE;
        private int _phase = PHASE.IDLE;
        private string _currentSectionPath = "";
        private int _copying;

        // set by the storage events, read by the worker thread
        private List<Scope> _scopes;
        private int _measured;
        private int _sized;
        private int _completed;
        private int _canceledByStorage;
        private int _failure = ERROR.NONE;
        private int _sectionTotal;
        private int _finishedCount;
        private readonly Queue<int> _finishedSections = new Queue<int>();

        private Dictionary<int, ClipCopyMeasuredResult> _measuredResults = new Dictionary<int, ClipCopyMeasuredResult>();

        public Action<int> FnOnPhaseUpdate { get; set; }
        public Action<int, int> FnOnProgressUpdate { get; set; }
        public Action<Scope> FnOnScopeUpdated { get; set; }
        public Func<List<Scope>, Scope> FnSelectScope { get; set; }
        public Func<string, Dictionary<int, ClipCopyMeasuredResult>, bool> FnOnMeasuringCompleted { get; set; }
        public Func<string, ClipCopyMeasuredResult, bool> FnOnSectionFinished { get; set; }

        public ClipCopier(Clip clip, PrivacyContext context, ClipCopyOption option) : base(null, null, null, true)
        {
            _name = "ClipCopier";
            _clip = clip;
            _context = context;
            _option = _p1 = option;
            _doFunc = copy;
        }

        public ClipCopyOption Option { get => _option; set => _option = _p1 = value; }
        public MetaDataWriter MetaDataWriter { get => _metaDataWriter; set => _metaDataWriter = value; }
        public int Error => Volatile.Read(ref _ec);
        public int Phase => Volatile.Read(ref _phase);
        public string CurrentSectionPath => Volatile.Read(ref _currentSectionPath);

        /// <summary>
        /// Paused (while copying, the storage's copy stands still then too: doPause), or asked to
        /// pause while the storage's copy already stands still (the worker thread may be inside
        /// the copy request and reach its pause point only later). The request is read before the
        /// state it turns into, so that a change between the two reads is not missed.
        /// </summary>
        public bool checkPaused() => (PauseRequested && Volatile.Read(ref _copying) != 0 && _clip.clipCopyPaused()) || Paused;
        public bool checkRunning() => (ResumeRequested && !_clip.clipCopyPaused()) || Running;

        /// <summary>
        /// The file of a section, as the storage names it: the path itself for a single section,
        /// else "&lt;path without extension&gt;_&lt;section + 1&gt;&lt;extension&gt;" (a_1.clp, a_2.clp, ...).
        /// </summary>
        public static string sectionPath(string path, int section, int total)
        {
            if (total <= 1 || string.IsNullOrEmpty(path))
                return path;
            string ext = System.IO.Path.GetExtension(path);
            return path.Substring(0, path.Length - ext.Length) + "_" + (section + 1) + ext;
        }

        #region worker
        /// <summary>
        /// The worker body. Returns true when the metadata was written and every section copied.
        /// </summary>
        protected bool copy(ClipCopyOption option)
        {
            setPhase(PHASE.INITIALIZE);
            if (_clip == null || option == null || !option.Valid || option.Scope == null)
                return fail(ERROR.CLIP_COPY_ERR_INVALID_STATE);

            _clip.setClipCopierListener(this, true);
            try
            {
                // scope list and choice
                if (!_clip.requestClipCopyScopeList(option.Scope.Begin.Time, option.Scope.End.Time, option.Cameras, true))
                    return fail(storageError());
                if (!waitFor(() => Volatile.Read(ref _scopes) != null))
                    return stopped();
                var scopes = Volatile.Read(ref _scopes);
                Scope scope = scopes.Count == 1 ? scopes[0] : scopes.Count > 1 ? FnSelectScope?.Invoke(scopes) : null;
                if (scopes.Count == 0)
                    return fail(ERROR.CLIP_COPY_ERR_SRC_FILE);
                if (scope == null || !scope.valid())
                    return fail(ERROR.CLIP_COPY_ERR_CANCELED);
                option.Scope = scope;
                FnOnScopeUpdated?.Invoke(scope.clone() as Scope);

                // size measure and size; the split size goes as the free size, in KiB (0: one file)
                setPhase(PHASE.START);
                setPhase(PHASE.CLIP_COPY_VIDEO_LOAD);
                uint splitKiB = option.Slice ? (uint)Math.Min(uint.MaxValue, Math.Max(1UL, option.MaxFileSize / 1024)) : 0;
                if (!_clip.requestMeasureClipCopySize(scope, splitKiB, option.Password, true))
                    return fail(storageError());
                if (!waitFor(() => Volatile.Read(ref _measured) != 0))
                    return stopped();
                if (!_clip.requestClipCopySize(true))
                    return fail(storageError());
                if (!waitFor(() => Volatile.Read(ref _sized) != 0))
                    return stopped();
                _measuredResults = new Dictionary<int, ClipCopyMeasuredResult>();
                for (int i = 0; i < MAX_SECTIONS; i++)
                {
                    var r = _clip.getClipCopyMeasuredInfo(i, true);
                    if (r == null || !r.Scope.valid())
                        break;
                    _measuredResults[i] = r;
                }
                if (_measuredResults.Count == 0)
                    return fail(ERROR.CLIP_COPY_ERR_SRC_FILE);
                if (FnOnMeasuringCompleted != null && !FnOnMeasuringCompleted(System.IO.Path.GetFileName(option.Path), _measuredResults))
                    return fail(ERROR.CLIP_COPY_ERR_CANCELED);

                // the privacy metadata, for the copy's path: the copy takes it into every section
                if (!writeMetaData(option, scope))
                    return CancelRequested ? stopped() : false;

                // the copy: its target (password, path, cameras, scope), then the start
                setPhase(PHASE.CLIP_COPY_INTIALIZE);
                _currentSectionPath = sectionPath(option.Path, 0, _measuredResults.Count);
                if (!_clip.encryptClipCopy(option, true))
                    return fail(storageError());
                Volatile.Write(ref _copying, 1);
                if (!_clip.requestClipCopy(true, true))
                    return fail(storageError());
                // until the storage reports the copy complete and every section it announced
                // finished; FnOnSectionFinished runs for each as it finishes
                while (waitFor(() => hasFinishedSection() || copyEnded()) && finishSections() && !copyEnded())
                {
                }
                if (CancelRequested || Volatile.Read(ref _failure) != ERROR.NONE || Volatile.Read(ref _canceledByStorage) != 0)
                    return stopped();
                Volatile.Write(ref _copying, 0);
                if (!finishSections())
                    return stopped();
                setPhase(PHASE.CLIP_COPY_FINALIZE);
                FnOnProgressUpdate?.Invoke(PHASE.CLIP_COPY_FINALIZE, 100);
                return true;
            }
            finally
            {
                Volatile.Write(ref _copying, 0);
                _clip.setClipCopierListener(null, true);
                Volatile.Write(ref _phase, PHASE.IDLE);
            }
        }

        /// <summary>
        /// Waits for the condition, pausing while paused. False when a cancel was asked for or the
        /// storage reported a failure or a cancel first.
        /// </summary>
        private bool waitFor(Func<bool> condition)
        {
            bool stop = false;
            YieldK.create(() => condition() || (stop = respond() || Volatile.Read(ref _failure) != ERROR.NONE || Volatile.Read(ref _canceledByStorage) != 0), true);
            return !stop || condition();
        }

        /// <summary>
        /// Ends a copy that was canceled or failed in the storage: the storage's copy is canceled
        /// (and waited for) on a cancel request, and the error says which.
        /// </summary>
        private bool stopped()
        {
            var failure = Volatile.Read(ref _failure);
            if (failure != ERROR.NONE && !CancelRequested)
                return fail(failure);
            setPhase(PHASE.CANCELING);
            if (CancelRequested && Volatile.Read(ref _copying) != 0)
            {
                _clip.requestCancelClipCopy(true);
            }
            return fail(ERROR.CLIP_COPY_ERR_CANCELED);
        }

        private bool fail(int ec)
        {
            setError(ec);
            return false;
        }

        private int storageError()
        {
            int ec = ((STORAGE_ERROR)_clip.getLastError(true)).toClipCopierError();
            return ec != ERROR.NONE ? ec : ERROR.CLIP_COPY_ERR_UNDEFINED;
        }

        private bool copyEnded()
        {
            int total = Volatile.Read(ref _sectionTotal);
            return Volatile.Read(ref _completed) != 0 && (total == 0 || Volatile.Read(ref _finishedCount) >= total);
        }

        private bool hasFinishedSection()
        {
            lock (_finishedSections) return _finishedSections.Count > 0;
        }

        /// <summary>
        /// FnOnSectionFinished for each finished section, with its file and measured result. False
        /// when a cancel was asked for.
        /// </summary>
        private bool finishSections()
        {
            while (true)
            {
                int section;
                lock (_finishedSections)
                {
                    if (_finishedSections.Count == 0) return !CancelRequested;
                    section = _finishedSections.Dequeue();
                }
                _measuredResults.TryGetValue(section, out var measured);
                FnOnSectionFinished?.Invoke(sectionPath(_option.Path, section, Volatile.Read(ref _sectionTotal)), measured);
                if (CancelRequested)
                    return false;
            }
        }

        /// <summary>
        /// Runs MetaDataWriter for the copy's path, scope and cameras (keeping the original begin
        /// spot and size limit of its own option), when the option asks for metadata and the
        /// cameras have privacy info. False when the writer failed (META_DATA_WRITER) or a cancel
        /// was asked for.
        /// </summary>
        private bool writeMetaData(ClipCopyOption option, Scope scope)
        {
            var writer = _metaDataWriter;
            if (writer == null || !option.MetaData || !(_context?.containsPrivacyInfo(option.Cameras, true) ?? false))
                return true;
            setPhase(PHASE.CLIP_COPY_META_STORE);
            var opt = writer.Option;
            writer.reset();
            writer.Option = new MetaDataWriterOption(option.Path, scope, opt?.OriginalBeginSpot, option.Cameras, opt?.MaxFileSize ?? 0);
            writer.start();
            YieldK.create(() => writer.Done || (respond() && cancelWriter(writer)), true);
            YieldK.create(() => writer.Done, true);
            if (CancelRequested)
                return false;
            return writer.Result || fail(ERROR.META_DATA_WRITER);
        }

        /// <summary>
        /// Cancels the writer inside a YieldK condition and answers false, so the wait goes on
        /// until the writer has ended.
        /// </summary>
        private static bool cancelWriter(MetaDataWriter writer)
        {
            writer.cancel(false, false);
            return false;
        }

        protected void setError(int ec) => Interlocked.CompareExchange(ref _ec, ec, ERROR.NONE);

        protected void setPhase(int phase)
        {
            if (Interlocked.Exchange(ref _phase, phase) != phase)
                FnOnPhaseUpdate?.Invoke(phase);
        }

        protected override void resetImpl()
        {
            base.resetImpl();
            _ec = ERROR.NONE;
            _phase = PHASE.IDLE;
            _currentSectionPath = "";
            _copying = 0;
            _scopes = null;
            _measured = _sized = _completed = _canceledByStorage = 0;
            _failure = ERROR.NONE;
            _sectionTotal = _finishedCount = 0;
            lock (_finishedSections) _finishedSections.Clear();
            _measuredResults = new Dictionary<int, ClipCopyMeasuredResult>();
        }
        #endregion

        #region pause, resume, cancel
        /// <summary>
        /// Besides the worker's own pause, a running storage copy is paused.
        /// </summary>
        public override void pause()
        {
            base.pause();
            if (status(STATUS.PAUSE_REQUESTED) && Volatile.Read(ref _copying) != 0)
                _clip.pauseClipCopy(false);
        }

        public override void resume()
        {
            base.resume();
            if (Volatile.Read(ref _copying) != 0)
                _clip.resumeClipCopy();
        }

        /// <summary>
        /// The worker's own pause point (Worker.doPause), except that while the storage copies,
        /// PAUSE_REQUESTED turns PAUSED only once the storage's copy stands still; until then
        /// respond() comes here again. (pause() sets PAUSE_REQUESTED before it asks the storage.)
        /// </summary>
        protected override void doPause()
        {
            if (PauseRequested && (Volatile.Read(ref _copying) == 0 || _clip.clipCopyPaused()))
                setStatus(STATUS.PAUSED, STATUS.PAUSE_REQUESTED, true);
            YieldK.create(() => !Paused, true);
            setStatus(STATUS.RUNNING, STATUS.RESUME_REQUESTED, true);
        }

        protected override void pauseSync(bool locked = false)
        {
            YieldK.create(() => checkPaused() || !(PauseRequested || Paused), true);
        }

        /// <summary>
        /// Besides the worker's own cancel, the metadata writer and the storage's copy (paused or
        /// not) are canceled. The worker thread reports CANCELING once it sees the request. (This
        /// may run under the worker's lock: only unlocked reads here.)
        /// </summary>
        public override void cancel(bool force = false)
        {
            bool active = allowCancelation();
            base.cancel(force);
            if (active)
            {
                _metaDataWriter?.cancel(false, false);
                if (Volatile.Read(ref _copying) != 0)
                    _clip.requestCancelClipCopy(false);
            }
        }
        #endregion

        #region IClipCopierListener
        public void onReceivedScopeList(List<Scope> scopes) => Volatile.Write(ref _scopes, scopes ?? new List<Scope>());
        public void onMeasuredSize() => Volatile.Write(ref _measured, 1);
        public void onReceivedSize(ClipCopySize size) => Volatile.Write(ref _sized, 1);
        public void onReceivedSize(ClipCopySizeEx size) => Volatile.Write(ref _sized, 1);

        public void onReceivedData(ClipCopyData data)
        {
            FnOnProgressUpdate?.Invoke(Phase, data?.Progress ?? 0);
            if (data?.Completed == true)
                Volatile.Write(ref _completed, 1);
        }

        public void onReceivedData(ClipCopyDataEx data)
        {
            if (data == null) return;
            setPhase(data.Status.toPhase());
            FnOnProgressUpdate?.Invoke(Phase, data.Progress);
            if (data.Completed)
                Volatile.Write(ref _completed, 1);
        }

        public void onReceivedProgress(Progress progress) => FnOnProgressUpdate?.Invoke(Phase, progress?.Percent ?? 0);

        public void onSectionStarted(ClipCopySection section)
        {
            Volatile.Write(ref _sectionTotal, section.Total);
            Volatile.Write(ref _currentSectionPath, sectionPath(_option?.Path, section.Current, section.Total));
            setPhase(PHASE.CLIP_COPY_VIDEO_STORE);
        }

        public void onSectionFinished(ClipCopySection section)
        {
            Volatile.Write(ref _sectionTotal, section.Total);
            lock (_finishedSections) _finishedSections.Enqueue(section.Current);
            Interlocked.Increment(ref _finishedCount);
            if (section.IsLastSection)
                Volatile.Write(ref _completed, 1);
        }

        public void onFailed(ClipCopyErrorInfo cei)
        {
            int ec = cei.toClipCopierError();
            Volatile.Write(ref _failure, ec != ERROR.NONE ? ec : ERROR.CLIP_COPY_ERR_UNDEFINED);
        }

        public void onCanceled() => Volatile.Write(ref _canceledByStorage, 1);
        #endregion
    }

}
