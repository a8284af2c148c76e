using System;
using System.Collections.Generic;
using sdk;
namespace solnevo
{
    public static class STORAGE_ERROR_EXTENSION
    {
        /// <summary>
        /// Maps storage failures to copier error codes; any value not listed, including one with no
        /// failure, falls through to 0.
        /// </summary>
        public static ClipCopier.ERROR toClipCopierError(this STORAGE_ERROR value)
        {
            // Starts at 0, so the result is 0 unless a case below matches.
            int rst = 0;
            switch (value)
            {
                case STORAGE_ERROR.DST_CREATE_FAILED: rst = -8; break;
                case STORAGE_ERROR.DST_INITIALIZE_FAILED: rst = -9; break;
                case STORAGE_ERROR.DST_STORE_FAILED: rst = -13; break;
                case STORAGE_ERROR.READ_FAILED: rst = -4; break;
                case STORAGE_ERROR.DST_FLUSH_FAILED: rst = -12; break;
                case STORAGE_ERROR.CANCELED: rst = -15; break;
                case STORAGE_ERROR.META_DATA_SEND_FAILED: rst = -18; break;
            }
            return rst;
        }
        /// <summary>
        /// Unlike the copier mapping, an unlisted value yields def, which is -99 unless the caller
        /// passes its own fallback.
        /// </summary>
        public static MetaDataWriter.ERROR toMetaDataWriterError(this STORAGE_ERROR value, int def = -99)
        {
            int rst = def;
            switch (value)
            {
                // Both handle and space failures share -12, and write failures share -11 with a
                // forced cancel, so a caller can't tell these pairs apart from the result.
                case STORAGE_ERROR.DST_HANDLE_IS_INVALID:
                case STORAGE_ERROR.NOT_ENOUGH_SPACE: rst = -12; break;
                case STORAGE_ERROR.WRITE_FAILED:
                case STORAGE_ERROR.DST_FORCE_CANCEL: rst = -11; break;
                // NONE is listed so that it returns 0 instead of def.
                case STORAGE_ERROR.NONE: rst = 0; break;
            }
            return rst;
        }
    }
    public static class CLIP_COPY_ERROR_EXTENSION
    {
        /// <summary>
        /// Translates a copy error report into a copier error code, choosing the table by the
        /// report's storage generation; a null report or any other generation gives 0.
        /// </summary>
        public static ClipCopier.ERROR toClipCopierError(this ClipCopyErrorInfo ccei)
        {
            int err = 0;
            if (ccei != null)
            {
                switch (ccei.Generation)
                {
                    case STORAGE_GENERATION.V2:
                        // Codes 2 to 7 count down from -54 to -49, and 9 to 14 from -48 to -43; 15
                        // is -55, and 8 is -20, the same code V3 gives for 23; unknown codes give
                        // 0.
                        err = (int)ccei.Error switch
                        {
                            0 => 0,
                            1 => -1,
                            2 => -54,
                            3 => -53,
                            4 => -52,
                            5 => -51,
                            6 => -50,
                            7 => -49,
                            8 => -20,
                            9 => -48,
                            10 => -47,
                            11 => -46,
                            12 => -45,
                            13 => -44,
                            14 => -43,
                            15 => -55,
                            _ => 0,
                        };
                        break;
                    case STORAGE_GENERATION.V3:
                        // For codes 1 to 23 the result is code minus 43, e.g. 5 gives -38 and 23
                        // gives -20; code 0 gives -100 rather than 0, and anything else gives 0.
                        err = (int)ccei.Error switch
                        {
                            0 => -100,
                            1 => -42,
                            2 => -41,
                            3 => -40,
                            4 => -39,
                            5 => -38,
                            6 => -37,
                            7 => -36,
                            8 => -35,
                            9 => -34,
                            10 => -33,
                            11 => -32,
                            12 => -31,
                            13 => -30,
                            14 => -29,
                            15 => -28,
                            16 => -27,
                            17 => -26,
                            18 => -25,
                            19 => -24,
                            20 => -23,
                            21 => -22,
                            22 => -21,
                            23 => -20,
                            _ => 0,
                        };
                        break;
                }
            }
            return (ClipCopier.ERROR)err;
        }
    }
    public static class CLIP_COPY_STATUS_EXTENSION
    {
        /// <summary>
        /// Statuses not listed leave the phase at 0.
        /// </summary>
        public static ClipCopier.PHASE toPhase(this CLIP_COPY_STATUS status)
        {
            int rst = 0;
            switch (status)
            {
                case CLIP_COPY_STATUS.COMPLETED: rst = 1; break;
                case CLIP_COPY_STATUS.POST_PROCESSING: rst = 3; break;
                case CLIP_COPY_STATUS.READY: rst = 5; break;
                case CLIP_COPY_STATUS.RUNNING: rst = 6; break;
                case CLIP_COPY_STATUS.STOPPING: rst = 7; break;
                case CLIP_COPY_STATUS.TERMINATED: rst = 8; break;
                case CLIP_COPY_STATUS.CANCELED: rst = 9; break;
            }
            return rst;
        }
    }
    public static class ClipCopierExtension
    {
        /// <summary>
        /// A null copier counts as done but as not successful, so callers can poll both without a
        /// null check.
        /// </summary>
        public static bool done(this ClipCopier copier) { return copier?.Done ?? true; }
        public static bool result(this ClipCopier copier) { return copier?.Result ?? false; }
    }
    /// <summary>
    /// Loads a clip's frames on a worker, indexes them per channel, then runs a second pass that
    /// collects one dummy frame per channel; the clip reports progress back through the listener
    /// methods, which switch on the current phase.
    /// </summary>
    public class ClipFrameLoader : Worker<sdk.ChannelSet, sdk.Scope, bool>, IClipFrameLoaderListener
    {
        private Clip _clip;
        /// <summary>
        /// Error code read by Error and error(); set to values from ERROR.
        /// </summary>
        private int _ec;
        /// <summary>
        /// Storage error code, written only through setStorageError.
        /// </summary>
        private int _sec;
        /// <summary>
        /// Current PHASE value; it decides how each frame callback is handled.
        /// </summary>
        private int _phase;
        private Action<int> _onUpdate;
        /// <summary>
        /// Stored as an int and read through toBool; IncData is passed to the first loadFrames
        /// call.
        /// </summary>
        private int _incData;
        /// <summary>
        /// Last pushed video frame per host camera during IN_PROGRESS; used to reject out-of-order
        /// frames and to derive the clip's end spot.
        /// </summary>
        private Dictionary<int, FrameElement> _lastFrames;
        /// <summary>
        /// Per-channel flag set once that channel's dummy frame has been collected.
        /// </summary>
        private Dictionary<int, bool> _collected;
        /// <summary>
        /// Per-channel range in which a dummy frame is accepted during COLLECT_DUMMY_FRAMES.
        /// </summary>
        private Dictionary<int, Scope> _dummyScopes;
        private Func<FrameElement, bool, bool> _fnCollectFrame;
        private Func<ChannelSet, bool> _fnMakeRequiredSetOfDummyFrames;
        public Clip Clip { get { return clip(true); } set { setClip(value, true); } }
        public ERROR Error { get { return (ERROR)error(true); } set { setError(value, true); } }
        public PHASE Phase { get { return (PHASE)phase(true); } set { setPhase(value, true); } }
        public bool IncData { get => _incData.toBool(); set => _incData.set(value); }
        public Func<FrameElement, bool, bool> FnCollectFrame { get => _fnCollectFrame; set => _fnCollectFrame = value; }
        public Func<ChannelSet, bool> FnMakeRequiredSetOfDummyFrames { get => _fnMakeRequiredSetOfDummyFrames; set => _fnMakeRequiredSetOfDummyFrames = value; }
        /// <summary>
        /// Passes explicit nulls so that cameras and scope are taken from the clip in the main
        /// constructor.
        /// </summary>
        public ClipFrameLoader(Clip clip, Action onDone = null, Action<int> onUpdate = null, bool manualStart = false) : this(clip, null as ChannelSet, null as Scope, onDone, onUpdate, manualStart) { }
        public ClipFrameLoader(Clip clip, ChannelSet cameras, Scope scope, Action onDone = null, Action<int> onUpdate = null, bool manualStart = false)
            : base(null as Func<ChannelSet, Scope, bool>, cameras, scope, onDone, true)
        {
            _clip = clip;
            _doFunc = load;
            _onUpdate = onUpdate;
            // Falls back first to the clip's own cameras and scope, then to empty ones, so _p1 and
            // _p2 are never null.
            _p1 = cameras ?? clip?.cameras(true) ?? new ChannelSet();
            _p2 = scope ?? clip?.scope(true) ?? new Scope();
            _manualStart = manualStart;
            // Keys for both per-channel maps come from the chosen channel set; load rebuilds them
            // if this set was empty.
            _collected = _p1.transform(k => false);
            _dummyScopes = _p1.transform(k => new Scope());
            _lastFrames = new Dictionary<int, FrameElement>();
            // With manualStart the caller must call start itself; otherwise work begins during
            // construction.
            if (!_manualStart)
            {
                start(true);
            }
        }

        /// <summary>
        /// Cancels the worker first, then tells the clip to stop loading frames.
        /// </summary>
        public override void cancel(bool force = false)
        {
            base.cancel(force);
            _clip.stopLoadingFrames(false, true);
        }
        public override void pause()
        {
            base.pause();
            // The clip's loading is paused only if the worker is still active and the clip isn't
            // paused already, so repeated calls do nothing more.
            if (status(Status.ACTIVE) && !_clip.frameLoadingPaused())
            {
                _clip.pauseLoadingFrames();
            }
        }
        public override void resume()
        {
            base.resume();
            // Mirrors pause: the clip resumes only when the worker is paused and the clip's
            // loading is paused.
            if (status(Status.PAUSED) && _clip.frameLoadingPaused())
            {
                _clip.resumeLoadingFrames();
            }
        }
        /// <summary>
        /// Locked entry point; _la.access runs the two-argument load below.
        /// </summary>
        public bool load(ChannelSet cameras, Scope scope, bool locked = false)
        { return _la.access(true, load, cameras, scope, locked); }
        /// <summary>
        /// Runs the whole load and returns true on success; on failure it records an error code and
        /// closes the clip.
        /// </summary>
        public bool load(ChannelSet cameras, Scope scope)
        {
            var PT = Singleton<Preference>.get().Logging ? new Elapse().scoped(ms => {
                Profile.printGeneral(-1, "ClipFrameLoader.load - Took {0}", ms);
            }) : null;
            bool ret = false;
            var ec = 0;
            if (_clip != null)
            {
                _clip.setFrameLoaderListener(this, true);
                // Explicit cameras win only when non-empty; otherwise the clip's own cameras are
                // used.
                ChannelSet ch_set = ((cameras?.Count ?? 0) > 0 ? cameras : _clip?.cameras(true));
                if (ch_set?.Count > 0)
                {
                    // Rebuilds the per-channel maps when they were created from an empty set, so
                    // every channel loaded has an entry.
                    if (_collected?.Count == 0)
                    {
                        _collected = ch_set.transform(k => false);
                        _dummyScopes = ch_set.transform(k => new Scope());
                    }
                }
                ret = _clip.loadFrames(ch_set, scope, IncData, false, true);
                if (!ret)
                {
                    var err = _clip.getLastError(true);
                    // Clip error 11 becomes CLIP_NOT_OPENED and 200 becomes CANCELED; any other
                    // value is only logged and leaves ec at 0.
                    if (err == 11)
                    {
                        ec = -2;
                    }
                    else if (err == 200)
                    {
                        ec = -1;
                    }
                    else
                    {
                        Profile.printProtocol(-1, "ClipFrameLoader : error {0}", err.ToString());
                    }
                }
                else
                {
                    foreach (var ch in ch_set)
                    {
                        // Every channel must build its channel info; the first failure stops the
                        // loop with FRAME_INDEXING_FAILED and the FAILED phase.
                        if (!(ret = _clip?.PrivacyContext?.buildChannelInfoElement(ch) == true))
                        {
                            ec = -3;
                            setPhase(PHASE.FAILED, true);
                            break;
                        }
                    }

                    if (ret)
                    {
                        // Set before the second loadFrames pass so that frame callbacks go to the
                        // dummy-collection branch and OnClipFrameLoaderBegun doesn't switch back
                        // to IN_PROGRESS.
                        setPhase(PHASE.COLLECT_DUMMY_FRAMES);
                        foreach (var ch in ch_set)
                        {
                            var lfi = _clip.PrivacyContext.lastFrameIndex(ch);

                            if (INDEX.valid(lfi))
                            {
                                // The dummy range starts at the key frame spot for the channel's
                                // last frame index and spans up to the decoding thread count of
                                // frames, capped at the last index.
                                var ks = _clip.PrivacyContext.keyFrameSpot(ch, lfi);
                                var fi_b = _clip.PrivacyContext.frameIndex(ch, ks);
                                var p_c = Singleton<Preference>.get().Screen.SinglePaneDecodingThreadCount;
                                // For example, fi_b 100, p_c 4 and lfi 102 give fi_e = min(103,
                                // 102) = 102.
                                var fi_e = Math.Min(fi_b + p_c - 1, lfi);
                                if (INDEX.valid(fi_b) && INDEX.valid(fi_e))
                                {
                                    var sp_e = _clip.PrivacyContext.spotByIndex(ch, fi_e);
                                    var scope_ = new Scope(ks, sp_e);
                                    if (scope_.valid())
                                    {
                                        // Only a valid range replaces the scope created earlier
                                        // for the channel.
                                        _dummyScopes.setAt(ch, scope_);
                                    }
                                }
                            }
                        }
                        // If even one channel has no valid dummy range, the whole dummy pass is
                        // skipped and the load fails.
                        if (_dummyScopes.anyValue(scope_ => scope_.valid() == false))
                        {
                            ret = false;
                        }
                        if (!ret)
                        {
                            ec = -3;
                        }
                        else
                        {
                            foreach (var ch in ch_set)
                            {
                                Scope lscope = _dummyScopes.at(ch);
                                // Loads each channel's dummy range on its own with include-data
                                // on; the first failure stops the loop.
                                ret = _clip.loadFrames((ChannelSet)ch, lscope, true, false, true);
                                if (!ret)
                                {
                                    break;
                                }
                            }
                            if (!ret)
                            {
                                ec = -3;
                            }
                            else
                            {
                                // After the frames are loaded, the callback receives the clip's
                                // cameras; a false result records FRAME_INDEXING_FAILED without
                                // making ret false.
                                if (Invoker.invoke(FnMakeRequiredSetOfDummyFrames, _clip?.cameras(false)))
                                {
                                    Profile.printGeneral(1, "ClipFrameLoader.FnMakeRequiredSetOfDummyFiles : OK");
                                }
                                else
                                {
                                    setError(-3);
                                };
                                // A cancel request during this pass overrides the error with
                                // CANCELED.
                                if (status(Status.CANCEL_REQUESTED, true))
                                {
                                    setError(-1, true);
                                }
                            }
                        }
                        // FINISHED is set even when the dummy pass failed, since that failure is
                        // carried by ret and ec.
                        setPhase(ClipFrameLoader.PHASE.FINISHED, true);
                    }
                    YieldK.create(() => checkFinished(), true);
                    // On cancel, ec is CANCELED if the clip stopped loading and CLIP_NOT_OPENED if
                    // it didn't.
                    if (CancelRequested)
                    {
                        if (_clip.stopLoadingFrames(true, true))
                        {
                            ec = -1;
                        }
                        else
                        {
                            ec = -2;
                        }
                    }
                }
            }
            // On failure the error is stored, and the clip is closed under its lock and cleared
            // only if close succeeded.
            if (!ret)
            {
                setError(ec, true);
                if (_clip != null)
                {
                    using (_clip.Lock.guard(true))
                    {
                        if (_clip.close())
                        {
                            _clip.clear();
                        }
                    }
                }
            }
            else
            {
                //  마지막 로드돈 비디오 프레임을 end로 설정
                Spot max_s = null;
                // Finds the latest spot among the last pushed frame of each camera.
                foreach (var fe in _lastFrames.Values)
                {
                    if (max_s == null || max_s < (fe.Spot))
                    {
                        max_s = fe.Spot;
                    }
                }

                // The clip's end is moved only when its begin is valid and earlier than that spot.
                if (_clip.Scope.Begin.valid() && _clip.Scope.Begin < max_s)
                {
                    _clip.Scope.End = max_s;
                    Profile.printProtocol(-1, "ClipFrameLoader.load : end spot is {0}", max_s.ToString());
                }
            }
            PT?.Dispose();
            // Drops the per-camera last frames once the end spot has been derived, on success or
            // failure.
            _lastFrames = null;
            return ret;
        }
        /// <summary>
        /// True once the phase is FINISHED, CANCELED or FAILED; otherwise the answer comes from
        /// respond().
        /// </summary>
        public bool checkFinished()
        {
            var pr = phase(true);
            return pr == PHASE.FINISHED || pr == PHASE.CANCELED || pr == PHASE.FAILED || respond();
        }
        #region [IClipFrameLoaderListener.Implement]
        public void OnClipFrameLoaderBegun()
        {
            // During the dummy pass a new load start must not reset the phase, or frames would be
            // pushed to the privacy context instead of collected.
            if (_phase != PHASE.COLLECT_DUMMY_FRAMES)
            {
                setPhase(PHASE.IN_PROGRESS, true);
                Invoker.invoke(_onUpdate, PHASE.IN_PROGRESS);
            }
        }
        public void OnClipFrameLoaderFrameLoaded(FrameElement fe)
        {
            switch (_phase)
            {
                case PHASE.IN_PROGRESS:
                    {
                        // Only non-B video frames are indexed; audio and B frames are ignored.
                        if (fe?.IsVideo == true && !fe.FrameType.isBFrame())
                        {
                            bool pushable = true;
                            if (_lastFrames.contains(fe.HostCamera))
                            {
                                var lfe = _lastFrames.at(fe.HostCamera);
                                if (lfe != null)
                                {
                                    // A frame from a new segment is pushed only if its spot isn't
                                    // earlier than the camera's last pushed frame; within one
                                    // segment every frame is pushable.
                                    if (lfe.SegmentId != fe.SegmentId)
                                    {
                                        pushable = lfe.Spot <= fe.Spot;
                                    }
                                }
                            }

                            if (pushable)
                            {
                                if (_clip?.PrivacyContext?.push(fe) == true)
                                {
                                    // A frame becomes the camera's last frame only after a
                                    // successful push; skipped or rejected frames are logged.
                                    _lastFrames.setAt((int)fe.HostCamera, fe);
                                    break;
                                }
                            }
                            Profile.printProtocol(1, "ClipFrameLoader.push Failed : {0}", fe);
                        }
                    }
                    break;
                case PHASE.COLLECT_DUMMY_FRAMES:
                    {
                        byte HostCamera = fe.HostCamera;
                        // Takes the first frame inside the camera's dummy range that
                        // _fnCollectFrame accepts; later frames for that camera are ignored once
                        // it is collected.
                        if (_collected.contains(HostCamera) && !_collected.at(HostCamera) && _dummyScopes.contains(HostCamera) && _dummyScopes.at(HostCamera).contains(fe.Spot))  {
                            if (Invoker.invoke(_fnCollectFrame, fe, false)) {
                                _collected.setAt(HostCamera, true);
                            }
                        }
                        // When every camera has its frame, the clip stops including frame data for
                        // the rest of the load.
                        if (!_collected.anyValue(v => !v)) {
                            _clip.setFrameLoaderIncludeData(false);
                        }
                    }
                    break;
            }
        }
        public void OnClipFrameLoaderEnd()
        {
            switch (_phase)
            {
                case PHASE.IN_PROGRESS:
                    // Only an IN_PROGRESS load turns a pending cancel request into the CANCELED
                    // error.
                    if (status(Status.CANCEL_REQUESTED, true))
                    {
                        setError(-1, true);
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion
        /// <summary>
        /// Each member of a pair is paired with an unlocked overload; the locked one routes through
        /// _la.access, which calls the unlocked one, while the unlocked one touches the field
        /// directly.
        /// </summary>
        public Clip clip(bool locked =false) { return _la.access(clip, locked); }
        public Clip clip() { return _clip; }
        public void setClip(Clip clip, bool locked = false) { _la.access(true, setClip, clip, locked); }
        public void setClip(Clip clip) { _clip = clip; }
        public int error(bool locked = false) { return _la.access(0, error, locked); }
        public int error() { return _ec; }
        public int setError(int ec, bool locked = false) { return _la.access(true, 0, setError, ec, locked); }
        public int setError(int ec) { return _ec.exchange(ec); }
        /// <summary>
        /// Storage errors are kept apart from _ec and aren't exposed by Error.
        /// </summary>
        protected int setStorageError(int sec, bool locked = false) { return _la.access(true, 0, setStorageError, sec, locked); }
        protected int setStorageError(int sec) { return _sec.exchange(sec); }
        public int phase(bool locked = false) { return _la.access(0, phase, locked); }
        public int phase() { return _phase; }
        public void setPhase(int phase, bool locked = false) { _la.access(true, setPhase, phase, locked); }
        public void setPhase(int phase) { _phase.exchange(phase); }
        /// <summary>
        /// Phases are int constants; the implicit conversions let the int field and PHASE values be
        /// compared and passed in either form.
        /// </summary>
        public struct PHASE
        {
            public const int FAILED = -2;
            public const int CANCELED = -1;
            public const int IDLE = 0;
            public const int IN_PROGRESS = 1;
            public const int COLLECT_DUMMY_FRAMES = 2;
            public const int FINISHED = 3;
            private int _value;
            public PHASE(int v) { _value = v; }
            public static PHASE create(int v) { return new PHASE(v); }
            public static implicit operator int(PHASE p) { return p._value; }
            public static implicit operator PHASE(int v) { return new PHASE(v); }
        }
        /// <summary>
        /// Negative values are failures, 0 is success, and -100 is unknown.
        /// </summary>
        public struct ERROR
        {
            public const int UNKNOWN = -100;
            public const int FRAME_COLLECTING_FAILED = -4;
            public const int FRAME_INDEXING_FAILED = -3;
            public const int CLIP_NOT_OPENED = -2;
            public const int CANCELED = -1;
            public const int NONE = 0;
            private int _value;
            public ERROR(int v) { _value = v; }
            public static ERROR create(int v) { return new ERROR(v); }
            public static implicit operator int(ERROR e) { return e._value; }
            public static implicit operator ERROR(int v) { return new ERROR(v); }
            /// <summary>
            /// Only NONE counts as no error; any other value, including unknown positives, is an
            /// error.
            /// </summary>
            public static bool IS_NOT_ERROR(int v) { return v == NONE; }
            public override string ToString()
            {
                string err = "";
                switch (_value)
                {
                    case UNKNOWN: err = "Unknown"; break;
                    case FRAME_COLLECTING_FAILED: err = "Frame Collecting Failed"; break;
                    case FRAME_INDEXING_FAILED: err = "Frame Indexing Failed"; break;
                    case CLIP_NOT_OPENED: err = "Clip Not Opened"; break;
                    case CANCELED: err = "Canceled"; break;
                    case NONE: err = "None"; break;
                    // Values without a constant print as Invalid rather than as their number.
                    default: err = "Invalid"; break;
                }
                return err;
            }
        }
    }
}
