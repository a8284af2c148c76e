/*
 * Runs one video export through a native save engine reached via Core, as a Worker whose work
 * function is save. save registers this instance's delegates with Core, detaches the clip's player
 * listener and installs itself as the clip's video-saver listener, starts the engine, and waits
 * until it responds, stops or reports an error. It then stops the engine, restores the clip's
 * listener and asks the player to roll back. While the engine runs, it drives the clip through the
 * requestScopes…notifyEnd functions and reports back through the on* callbacks. Clip playback
 * events are forwarded to Core by the listener methods. Phase, error, stop reason and progress are
 * shared between these threads, through Interlocked calls and _la accessors that take a locked
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using sdk;

namespace solnevo
{
    public class VideoSaver : Worker<VideoSaverOption, bool>, IVideoSaverListener
    {
        /// <summary>
        /// Int-backed phase value with implicit conversions both ways, so the int fields below can
        /// be logged or compared as PHASE without wrapping them.
        /// </summary>
        public struct PHASE
        {
            public const int IDLE = 0;
            public const int SAVING = 1;
            public const int DONE = 2;
            // the engine's steps, in order (the names PhaseMessage and ClipCopyWindow use)
            public const int INITIALIZE = 3;
            public const int START = 4;
            public const int VIDEO_SAVE_PHASE_HEADER = 5;
            public const int VIDEO_SAVE_PHASE_CONTENT = 6;
            public const int VIDEO_SAVE_PHASE_FOOTER = 7;
            public const int CLEANUP = 8;

            private int _value;

            public PHASE(int v)
            {
                _value = v;
            }

            public static PHASE create(int v)
            {
                return new PHASE(v);
            }

            public static implicit operator int(PHASE e)
            {
                return e._value;
            }

            public static implicit operator PHASE(int v)
            {
                return new PHASE(v);
            }

            /// <summary>
            /// Only IDLE, SAVING and DONE have text; every other value, including the engine steps
            /// 3 to 8, returns an empty string.
            /// </summary>
            public override string ToString()
            {
                var str = "";
                switch (_value)
                {
                    case IDLE:
                        str = "ready";
                        break;
                    case SAVING:
                        str = "saving";
                        break;
                    case DONE:
                        str = "done";
                        break;
                }
                return str;
            }
        }

        /// <summary>
        /// Int-backed error codes. The engine stop errors reuse values of the first group:
        /// UNDEFINED equals NONE, -1 to -8 equal CANCELED down to NO_FREE_SPACE, and ETC equals
        /// UNKNOWN. A stored code therefore cannot tell which group it came from.
        /// </summary>
        public struct ERROR
        {
            public const int UNKNOWN = -99;
            public const int FINALIZE_FAILED = -12;
            public const int NO_FRAME = -11;
            public const int NO_SCOPE = -10;
            public const int START_FAILED = -9;
            public const int NO_FREE_SPACE = -8;
            public const int UNSUPPORTED_CODEC = -7;
            public const int FAILED_CREATE_STREAM = -6;
            public const int FAILED_CREATE_FILE = -5;
            public const int FAILED_OPEN_FILE = -4;
            public const int NOT_ENOUGH_MEMORY = -3;
            public const int CANCELATION_FAILED = -2;
            public const int CANCELED = -1;
            public const int NONE = 0;
            // the engine's stop errors, as pkclipsavestoporigin.cs casts them (the names ErrorMessage uses)
            public const int VIDEO_SAVE_ERR_UNDEFINED = 0;
            public const int VIDEO_SAVE_ERR_SOURCE_RELEASED = -1;
            public const int VIDEO_SAVE_ERR_NO_SPACE = -2;
            public const int VIDEO_SAVE_ERR_HEADER = -3;
            public const int VIDEO_SAVE_ERR_VIDEO = -4;
            public const int VIDEO_SAVE_ERR_AUDIO = -5;
            public const int VIDEO_SAVE_ERR_BODY = -6;
            public const int VIDEO_SAVE_ERR_FOOTER = -7;
            public const int VIDEO_SAVE_ERR_SRC_FILE = -8;
            public const int VIDEO_SAVE_ERR_ETC = -99;

            private int _value;

            public ERROR(int v)
            {
                _value = v;
            }

            public static ERROR create(int v)
            {
                return new ERROR(v);
            }

            public static implicit operator int(ERROR e)
            {
                return e._value;
            }

            public static implicit operator ERROR(int v)
            {
                return new ERROR(v);
            }

            /// <summary>
            /// Only zero counts as no error, so any other value, positive or negative, is treated
            /// as an error by the callers below.
            /// </summary>
            public static bool IS_NOT_ERROR(int v)
            {
                return v == NONE;
            }

            /// <summary>
            /// The switch lists only the first group's names, so an engine code such as
            /// VIDEO_SAVE_ERR_SOURCE_RELEASED (-1) prints as "canceled". NONE and unlisted values
            /// give an empty string.
            /// </summary>
            public override string ToString()
            {
                var str = "";
                switch (_value)
                {
                    case UNKNOWN:
                        str = "unknown";
                        break;
                    case FINALIZE_FAILED:
                        str = "finalize failed";
                        break;
                    case NO_FRAME:
                        str = "no frame";
                        break;
                    case NO_SCOPE:
                        str = "no scope";
                        break;
                    case START_FAILED:
                        str = "start failed";
                        break;
                    case NO_FREE_SPACE:
                        str = "no free space";
                        break;
                    case UNSUPPORTED_CODEC:
                        str = "unsupported codec";
                        break;
                    case FAILED_CREATE_STREAM:
                        str = "failed creating stream";
                        break;
                    case FAILED_CREATE_FILE:
                        str = "failed creating file";
                        break;
                    case FAILED_OPEN_FILE:
                        str = "failed opening file";
                        break;
                    case NOT_ENOUGH_MEMORY:
                        str = "not enough memory";
                        break;
                    case CANCELATION_FAILED:
                        str = "cancellation failed";
                        break;
                    case CANCELED:
                        str = "canceled";
                        break;
                }
                return str;
            }
        }

        /// <summary>
        /// The option is cloned, so later changes to the caller's object do not reach the running
        /// save; _option and _p1 hold the same clone. With manualStart false, start() runs at the
        /// end of the constructor, after _clip, _option and _doFunc are set, because the work
        /// started there reads them.
        /// </summary>
        public VideoSaver(Clip clip, PrivacyContext context, VideoSaverOption opt, bool manualStart = true) : base(null, null, null, true)
        {
            _clip = clip;
            _context = context;
            _p1 = _option = opt.clone();
            _doFunc = save;

            if (!manualStart)
            {
                start();
            }
        }

        /// <summary>
        /// The native cancel is tried first. If it fails, CANCELATION_FAILED is recorded and the
        /// base worker state is left unchanged, so the worker keeps running.
        /// </summary>
        public override void cancel(bool force = false)
        {
            if (!Core.cancelSaveVideo())
            {
                setError(VideoSaver.ERROR.CANCELATION_FAILED);
                return;
            }

            base.cancel(force);
        }

        /// <summary>
        /// Acts only on a pending pause request. The condition handed to YieldK turns true once the
        /// engine reports it is paused, or once shouldBreakPause allows giving up. Only then is the
        /// base pause applied.
        /// </summary>
        protected override void doPause()
        {
            if (status(STATUS.PAUSE_REQUESTED))
            {
                YieldK.create
                (
                    () => Core.saveVideoPaused() || shouldBreakPause()
                );

                base.doPause();
            }
        }

        /// <summary>
        /// A pause is only requested while the worker is running and the engine is not already paused.
        /// The base state changes only if the native pause call succeeds.
        /// </summary>
        public override void pause()
        {
            if (status(STATUS.RUNNING))
            {
                if (!Core.saveVideoPaused())
                {
                    if (Core.pauseSaveVideo())
                    {
                        base.pause();
                    }
                }
            }
        }

        /// <summary>
        /// Same wait as doPause, but with the locked flag passed through. Afterwards the status
        /// moves from PAUSE_REQUESTED to PAUSED.
        /// </summary>
        protected override void pauseSync(bool locked = false)
        {
            if (status(STATUS.PAUSE_REQUESTED))
            {
                YieldK.create
                (
                    () => Core.saveVideoPaused() || shouldBreakPause(locked)
                );

                setStatus(PAUSED, STATUS.PAUSE_REQUESTED, locked);
            }
        }

        /// <summary>
        /// Mirrors pause: acts only when the worker is PAUSED and the engine also reports paused.
        /// The base state changes only if the native resume call succeeds.
        /// </summary>
        public override void resume()
        {
            if (status(PAUSED))
            {
                if (Core.saveVideoPaused())
                {
                    if (Core.resumeSaveVideo())
                    {
                        base.resume();
                    }
                }
            }
        }

        /// <summary>
        /// Blocks until the engine leaves the paused state, then returns to RUNNING.
        /// </summary>
        protected override void resumeSync(bool locked = false)
        {
            if (status(RESUME_REQUESTED, locked))
            {
                YieldK.create
                (
                    () => Core.saveVideoPaused() == false
                );

                setStatus(STATUS.RUNNING, RESUME_REQUESTED, locked);
            }
        }

        /// <summary>
        /// The base state is reset first. The saver's own fields are cleared only when the engine
        /// reset succeeds. Otherwise the previous run's phase, error, stop reason and progress stay
        /// readable, and Stopped or ErrorOccurred may still be true.
        /// </summary>
        protected override void resetImpl()
        {
            base.resetImpl();

            if (Core.resetSaveVideo())
            {
                Interlocked.Exchange(ref _phase, PHASE.IDLE);
                Interlocked.Exchange(ref _ec, ERROR.NONE);
                Interlocked.Exchange(ref _sec, ERROR.NONE);
                Interlocked.Exchange(ref _requested, SAVE_VIDEO_STOP_REQ.NONE);

                Interlocked.Exchange(ref _reason, SAVE_VIDEO_STOP_REASON.NONE);
                Interlocked.Exchange(ref _stopError, SAVE_VIDEO_STOP_ERROR.NO_ERROR);

                _progress.reset();

                _duration = 0;
                _byteLength = 0;
                _partial.set(false);
            }
        }

        /// <summary>
        /// Lock-aware entry point; _la.access runs the single-argument save with the locked flag.
        /// </summary>
        public bool save(VideoSaverOption opt, bool locked = false)
        {
            return _la.access(true, save, opt, locked);
        }

        /// <summary>
        /// Delegates are registered before startSaveVideo so the engine's calls into requestScopes,
        /// onStatusUpdate and the other callbacks already reach this instance while starting.
        /// </summary>
        public bool save(VideoSaverOption opt)
        {
            setDelegates();

            var clip = _clip;
            // Only a listener that is a ClipPlayer is remembered. It is detached so the clip's
            // playback events go to this saver, and it is put back after the engine stops.
            var restore = clip?.playerListener() as ClipPlayer;

            clip?.setPlayerListener(null);
            clip?.setVideoSaverListener(this);

            var rollbacked = 0;

            var option = opt;

            var ec = VideoSaver.ERROR.NONE;
            if (VideoSaver.ERROR.IS_NOT_ERROR(ec))
            { 
                // The begin spot comes from the clip; a default Spot is sent when there is no
                // clip.
                if (!Core.startSaveVideo(option.Spec, option.Path, option.SelectedCamera, option.LastSpot, option.Cameras, option.Scope, _clip?.OriginalBeginSpot ?? new Spot(), option.PrivacyZones, option.Watermark, option.ServiceWatermark))
                {
                    Profile.printGeneral(-1, "startSaveVideo Failed");

                    ec = VideoSaver.ERROR.START_FAILED;
                }
                else
                {
                    // The condition ends on a base-worker response, on an engine stop (onStop sets
                    // a valid reason), or on any recorded error, whether from onStop,
                    // onStopRequested or a failed cancel.
                    YieldK.create
                    (
                        () => respond() || Stopped || ErrorOccurred
                    );

                    // The flag passed to stopSaveVideo is true only when an error is recorded. A
                    // cancellation with Partial set passes false instead; for example, Partial
                    // true and a stored error of CANCELED give stopSaveVideo(false).
                    var finalize = false;
                    if (ErrorOccurred)
                    {
                        finalize = true;

                        ec = error(true);
                        if (ec == VideoSaver.ERROR.CANCELED && Partial)
                        {
                            finalize = false;
                        }
                    }

                    if (!Core.stopSaveVideo(finalize))
                    {
                        // FINALIZE_FAILED is recorded only when no earlier error is set, so the
                        // first cause is kept. If ec was NONE, it becomes FINALIZE_FAILED and the
                        // log line also records the failure.
                        if (VideoSaver.ERROR.IS_NOT_ERROR(ec))
                        {
                            ec = VideoSaver.ERROR.FINALIZE_FAILED;
                        }

                        Profile.printGeneral(-1, "video saver save - finalize failed");
                    }
                    else
                    {
                        // After a successful stop, the condition needs PHASE.DONE, which arrives
                        // through onStatusUpdate, and the engine no longer reporting itself
                        // active.
                        YieldK.create
                        (
                            () => PhaseDone && !Core.isSaveVideoActive()
                        );
                    }
                }
            }

            // Listeners are restored only after the engine is stopped, so the player gets playback
            // events back only once the saver no longer drives the clip.
            clip?.setVideoSaverListener(null);
            clip?.setPlayerListener(restore);

            // Unregisters the engine functions and callbacks and clears most delegate fields.
            resetDelegates();

            // Rollback runs only when a ClipPlayer listener was restored. It targets the selected
            // camera at the option's last spot, and the callback sets rollbacked, which ends the
            // wait. If rollback returns false, ec becomes FINALIZE_FAILED even when an earlier
            // error was in ec.
            if (restore != null)
            {
                if(restore.rollback
                (
                    new CameraSpot(option.SelectedCamera, option.LastSpot), 
                    () => rollbacked.set(true)
                ))
                {
                    YieldK.create
                    (
                        () => rollbacked.toBool()
                    );
                }
                else
                {
                    ec = VideoSaver.ERROR.FINALIZE_FAILED;
                }
            }

            // Only a real error is stored; NONE is never written through setError here.
            if (!VideoSaver.ERROR.IS_NOT_ERROR(ec))
            {
                setError(ec);
            }

            // The result reads the stored error, not the local ec. An error recorded earlier by a
            // callback or a failed cancel also makes save return false.
            return VideoSaver.ERROR.IS_NOT_ERROR(error());
        }

        /// <summary>
        /// The SCOPE_LIST is passed to Core inside the using block, so the object returned by
        /// scoped() is disposed right after the call.
        /// </summary>
        public void onScopeListLoaded(List<Scope> scopes)
        {
            var list = new SCOPE_LIST(scopes);

            using (list.scoped())
            {
                Core.videoSaverCallbackClipCopyScopesLoaded(ref list);
            }
        }

        /// <summary>
        /// A null frame is dropped without telling the engine; otherwise it is converted to the
        /// native frame struct first.
        /// </summary>
        public void onSerializedFrameLoaded(BinaryFrame bf)
        {
            if (bf != null)
            {
                var frame = (PARAM_BINARY_FRAME)bf;

                Core.videoSaverCallbackFrameLoaded(ref frame);
            }
        }

        /// <summary>
        /// The playback command enum is passed to the engine as its int value; onCommandEnd does
        /// the same.
        /// </summary>
        public void onCommandBegin(STORAGE_PLAYBACK_CMD cmd)
        {
            Core.videoSaverCallbackCommandBegin((int)cmd);
        }

        public void onCommandEnd(STORAGE_PLAYBACK_CMD cmd)
        {
            Core.videoSaverCallbackCommandEnd((int)cmd);
        }

        public void onSpeedChanged(int speed)
        {
            Core.videoSaverCallbackPlaySpeedChanged(speed);
        }

        public void onNoFrameLoaded()
        {
            Core.videoSaverCallbackNoFrameLoaded();
        }

        public void onEndOfPlay()
        {
            Core.videoSaverCallbackEndOfPlay();
        }

        /// <summary>
        /// Every delegate is stored in a field before it is handed to Core, so this instance holds
        /// a reference to each one for as long as it is registered.
        /// </summary>
        public void setDelegates()
        {
            _fnRequestScope = requestScopes;
            _fnSetScope = setScope;
            _fnLoadFrames = loadFrames;
            _fnPause = pauseLoad;
            _fnMoveToSpot = moveToSpot;
            _fnFirst = first;
            _fnSetLoadSerializedFrame = setLoadSerializedFrame;
            _fnSetCameraList = setCameraList;
            _fnNotifyEnd = notifyEnd;

            _fnCallbackOnStatusUpdate = onStatusUpdate;
            _fnCallbackOnStopRequested = onStopRequested;
            _fnCallbackOnProgress = onProgress;
            _fnCallbackOnProgressExtra = onProgressDetail;
            _fnCallbackOnStop = onStop;
            _fnCallbackOnSelectScope = onSelectScope;

            Core.videoSaverSetFnRequestScope(_fnRequestScope);
            Core.videoSaverSetFnSetScope(_fnSetScope);
            Core.videoSaverSetFnLoadFrames(_fnLoadFrames);
            Core.videoSaverSetFnPause(_fnPause);
            Core.videoSaverSetFnMoveToSpot(_fnMoveToSpot);
            Core.videoSaverSetFnFirst(_fnFirst);
            Core.videoSaverSetFnSetLoadSerializedFrame(_fnSetLoadSerializedFrame);
            Core.videoSaverSetFnSetCameraList(_fnSetCameraList);
            Core.videoSaverSetFnNotifyEnd(_fnNotifyEnd);

            Core.videoSaverSetCallbackOnStatusUpdate(_fnCallbackOnStatusUpdate);
            Core.videoSaverSetCallbackOnStopRequested(_fnCallbackOnStopRequested);
            Core.videoSaverSetCallbackOnProgress(_fnCallbackOnProgress);
            Core.videoSaverSetCallbackOnProgressExtra(_fnCallbackOnProgressExtra);
            Core.videoSaverSetCallbackOnStop(_fnCallbackOnStop);
            Core.videoSaverSetCallbackOnSelectScope(_fnCallbackOnSelectScope);
        }

        /// <summary>
        /// Clears the engine's registrations so it stops calling into this instance between saves.
        /// </summary>
        public void resetDelegates()
        {
            _fnRequestScope = null;
            _fnSetScope = null;
            _fnLoadFrames = null;
            _fnPause = null;
            _fnMoveToSpot = null;
            _fnFirst = null;
            _fnSetLoadSerializedFrame = null;
            _fnSetCameraList = null;
            _fnNotifyEnd = null;

            _fnCallbackOnStatusUpdate = null;
            _fnCallbackOnProgress = null;
            _fnCallbackOnProgressExtra = null;
            _fnCallbackOnStop = null;

            Core.videoSaverSetFnRequestScope(null);
            Core.videoSaverSetFnSetScope(null);
            Core.videoSaverSetFnLoadFrames(null);
            Core.videoSaverSetFnPause(null);
            Core.videoSaverSetFnMoveToSpot(null);
            Core.videoSaverSetFnFirst(null);
            Core.videoSaverSetFnSetLoadSerializedFrame(null);
            Core.videoSaverSetFnSetCameraList(null);
            Core.videoSaverSetFnNotifyEnd(null);

            Core.videoSaverSetCallbackOnStatusUpdate(null);
            Core.videoSaverSetCallbackOnStopRequested(null);
            Core.videoSaverSetCallbackOnProgress(null);
            Core.videoSaverSetCallbackOnProgressExtra(null);
            Core.videoSaverSetCallbackOnStop(null);
            Core.videoSaverSetCallbackOnSelectScope(null);
        }

        /// <summary>
        /// The engine-driven functions here, down to notifyEnd, log the request, convert the native
        /// structs to managed types and forward to _clip. Each returns false when there is no clip;
        /// otherwise it returns the clip's own result.
        /// </summary>
        private bool requestScopes(ulong begin, ulong end, ref PARAM_CHANNEL_SET cameras)
        {
            Profile.printGeneral(-1, "VideoSaver.requestScopes begin:{0}, end:{1}, cameras:{2}", (Time)begin, (Time)end, (ChannelSet)cameras);
            return _clip?.requestClipCopyScopeList((Time)begin, (Time)end, (ChannelSet)cameras) ?? false;
        }

        private bool setScope(ref SCOPE scope)
        {
            Profile.printGeneral(-1, "VideoSaver.setScope {0}", (Scope)scope);
            return _clip?.setPlayScope((Scope)scope) ?? false;
        }

        private bool loadFrames()
        {
            Profile.printGeneral(-1, "VideoSaver.loadFrames");
            return _clip?.play(false) ?? false;
        }

        private bool pauseLoad()
        {
            Profile.printGeneral(-1, "VideoSaver.pauseLoad");
            return _clip?.pause() ?? false;
        }

        private bool moveToSpot(ref SPOT spot)
        {
            Profile.printGeneral(-1, "VideoSaver.moveToSpot {0}", (Spot)spot);
            return _clip?.move((Spot)spot, false) ?? false;
        }

        private bool first()
        {
            Profile.printGeneral(-1, "VideoSaver.first");
            return _clip?.first(false) ?? false;
        }

        private bool setLoadSerializedFrame(bool enable)
        {
            Profile.printGeneral(-1, "VideoSaver.setLoadSerializedFrame {0}", enable);
            return _clip?.setPlayerLoadSerializedFrame(enable) ?? false;
        }

        private bool setCameraList(ref PARAM_CHANNEL_SET cameras, ref ROLLBACK_INFO rbi)
        {
            Profile.printGeneral(-1, "VideoSaver.setCameraList cameras:{0}, rollback:{1}", (ChannelSet)cameras, (RollbackInfo)rbi);
            return _clip?.setCameraListExV2((ChannelSet)cameras, (RollbackInfo)rbi, false) ?? false;
        }

        private bool notifyEnd()
        {
            Profile.printGeneral(-1, "VideoSaver.notifyEnd");
            return _clip?.notifyEndOfPlay() ?? false;
        }

        /// <summary>
        /// Each engine status becomes the phase; setPhase notifies FnOnPhaseUpdate only when the
        /// value changes.
        /// </summary>
        public void onStatusUpdate(int status)
        {
            Profile.printGeneral(-1, "VideoSaver.onStatusUpdate {0}", (PHASE)status);
            setPhase(status);
        }

        /// <summary>
        /// Every request is recorded. Only AGENT_QUERY, STOP_FROM_SERVER and BY_SERVER are mapped
        /// to an error, and only a mapping other than NONE is stored, which ends the wait in save.
        /// </summary>
        public void onStopRequested(int stopRequest)
        {
            Profile.printGeneral(-1, "VideoSaver.onStopRequeseted {0}", (SAVE_VIDEO_STOP_REQ)stopRequest);

            setRequested(stopRequest);

            switch (stopRequest)
            {
                case SAVE_VIDEO_STOP_REQ.AGENT_QUERY:
                case SAVE_VIDEO_STOP_REQ.STOP_FROM_SERVER:
                case SAVE_VIDEO_STOP_REQ.BY_SERVER:
                    var ec = ((SAVE_VIDEO_STOP_REQ)stopRequest).toError();
                    if (!VideoSaver.ERROR.IS_NOT_ERROR(ec))
                    {
                        setError(ec);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The engine sends only a percent, so it is paired with the current phase as the step.
        /// </summary>
        public void onProgress(int percent)
        {
            Profile.printGeneral(1, "VideoSaver.onProgress {0}", percent);
            setProgress(_phase, percent);
        }

        /// <summary>
        /// Passed straight to the delegate and not stored in _duration or _byteLength. The engine
        /// gives bytes first, but the delegate takes duration first.
        /// </summary>
        public void onProgressDetail(ulong bytes, ulong duration)
        {
            Profile.printGeneral(1, "onProgressDetail bytes:{0}, duration:{1}", bytes, duration);
            FnOnDurationUpdate.invoke(duration, bytes);
        }

        /// <summary>
        /// The stop reason and error are recorded first, so Stopped turns true. Then the reason and
        /// error are mapped to an ERROR code; only a non-NONE result is stored.
        /// </summary>
        public void onStop(int reason, int error)
        {
            Profile.printGeneral(-1, "VideoSaver.onStop {0}, {1}", (SAVE_VIDEO_STOP_REASON)reason, (SAVE_VIDEO_STOP_ERROR)error);

            setReasonAndStopError(reason, error);

            var ec = ((SAVE_VIDEO_STOP_REASON)reason).toError(error);
            if (!VideoSaver.ERROR.IS_NOT_ERROR(ec))
            {
                setError(ec);
            }
        }

        /// <summary>
        /// Chooses one scope from the engine's native array and writes it to selected; it returns
        /// false when the array is empty or no scope is chosen.
        /// </summary>
        public bool onSelectScope(IntPtr scopes, int scopesCount, ref SCOPE selected)
        {
            var result = false;

            var l = new List<SCOPE>();
            scopes.toList(scopesCount, l);
            if (!l.empty())
            {
                var slist = l.transform(s => new Scope((Scope)s));
                if (!slist.empty())
                {
                    var origin = _clip?.OriginalBeginSpot;
                    var s = slist[0];
                    // The first scope never starts before the clip's original begin spot, when
                    // that spot is valid.
                    if (origin.valid() && s.Begin < origin)
                    {
                        s.Begin = origin;
                    }

                    if (slist.count() > 1)
                    {
                        // With no begin or end time in the option, the scopes are merged into one
                        // span from the earliest begin to the latest end. For example, 10-20,
                        // 15-30 and 5-12 become 5-30. Otherwise FnSelectScope picks one, and a
                        // null pick makes the method return false.
                        if (!_option.Scope.Begin.Time.Valid && !_option.Scope.End.Time.Valid)
                        {
                            var begin = s.Begin;
                            var end = s.End;

                            foreach (var scope in slist)
                            {
                                var b = scope.Begin;
                                var e = scope.End;
                                if (begin > b)
                                {
                                    begin = b;
                                }
                                if (end < e)
                                {
                                    end = e;
                                }
                            }

                            s = new Scope(begin, end);
                        }
                        else
                        {
                            s = FnSelectScope.invoke(slist);
                        }
                    }

                    result = s != null;
                    if (result)
                    {
                        selected = (SCOPE)s;

                        // The option keeps its own clone of the chosen scope. FnOnScopeUpdated
                        // fires only when the choice differs from the current option scope.
                        if (_option.Scope != s)
                        {
                            _option.Scope = s.clone();

                            FnOnScopeUpdated.invoke(_option.Scope);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Each pair below follows one pattern: the overload with a locked flag routes through
        /// _la.access, and the plain overload reads or writes the field.
        /// </summary>
        public Clip clip(bool locked = false)
        {
            return _la.access(() => clip(), locked);
        }

        public Clip clip()
        {
            return _clip;
        }

        public void setClip(Clip clip, bool locked = false)
        {
            _la.access(true, setClip, clip, locked);
        }

        public void setClip(Clip clip)
        {
            _clip = clip;
        }

        protected int setError(int ec, bool locked = false)
        {
            return _la.access(true, ERROR.NONE, setError, ec, locked);
        }

        protected int setError(int ec)
        {
            return InterlockedExtension.exchange(ref _ec, ec, ERROR.NONE);
        }

        protected int error(bool locked = false)
        {
            return _la.access(() => error(), locked);
        }

        protected int error()
        {
            return _ec;
        }

        protected int setStorageError(int sec, bool locked = false)
        {
            return _la.access(true, ERROR.NONE, setStorageError, sec, locked);
        }

        protected int setStorageError(int sec)
        {
            return InterlockedExtension.exchange(ref _sec, sec, ERROR.NONE);
        }

        protected int setPhase(int value, bool locked = false)
        {
            return _la.access(true, setPhase, value, locked);
        }

        /// <summary>
        /// Interlocked.Exchange returns the previous phase, so repeated statuses notify only once.
        /// For example, statuses 1, 1, 2 give two callbacks.
        /// </summary>
        protected int setPhase(int value)
        {
            var old = Interlocked.Exchange(ref _phase, value);
            if (value != old)
            {
                FnOnPhaseUpdate.invoke(value);
            }

            return old;
        }

        protected int phase(bool locked = false)
        {
            return _la.access(() => phase(), locked);
        }

        protected int phase()
        {
            return InterlockedExtension.read(ref _phase);
        }

        protected int reason(bool locked = false)
        {
            return _la.access(() => reason(), locked);
        }

        protected int reason()
        {
            return InterlockedExtension.read(ref _reason);
        }

        protected int setReason(int value, bool locked = false)
        {
            return _la.access(true, setReason, value, locked);
        }

        protected int setReason(int value)
        {
            return InterlockedExtension.exchange(ref _reason, value, SAVE_VIDEO_STOP_REASON.NONE);
        }

        protected int requested(bool locked = false)
        {
            return _la.access(() => requested(), locked);
        }

        protected int requested()
        {
            return InterlockedExtension.read(ref _requested);
        }

        protected int setRequested(int value, bool locked = false)
        {
            return _la.access(true, setRequested, value, locked);
        }

        protected int setRequested(int value)
        {
            return InterlockedExtension.exchange(ref _requested, value, SAVE_VIDEO_STOP_REQ.NONE);
        }

        protected int stopError(bool locked = false)
        {
            return _la.access(() => stopError(), locked);
        }

        protected int stopError()
        {
            return InterlockedExtension.read(ref _stopError);
        }

        protected int setStopError(int value, bool locked = false)
        {
            return _la.access(true, setStopError, value, locked);
        }

        protected int setStopError(int value)
        {
            return InterlockedExtension.exchange(ref _stopError, value, SAVE_VIDEO_STOP_ERROR.NO_ERROR);
        }

        protected void setReasonAndStopError(int reason, int stopError, bool locked = false)
        {
            _la.access(true, setReasonAndStopError, reason, stopError, locked);
        }

        protected void setReasonAndStopError(int reason, int stopError)
        {
            setReason(reason);
            setStopError(stopError);
        }

        protected void setProgress(int step, int percent, bool locked = false)
        {
            _la.access(true, setProgress, step, percent, locked);
        }

        /// <summary>
        /// The step is also written as the phase. When step or percent differs from the stored
        /// progress, both are updated and reported. With multiple segments, the percent is stored
        /// and reported as 0; for example, step 6 at 40 percent reports (6, 0).
        /// </summary>
        protected void setProgress(int step, int percent)
        {
            setPhase(step);

            var progress = _progress;
            if (progress != null)
            {
                int update =
                    (progress.Step != step ? 1 : 0) |
                    (progress.Percent != percent ? 1 : 0);

                if (update != 0)
                {
                    progress.Step = step;
                }

                if (update != 0)
                {
                    progress.Percent = _option.HasMultipleSegments ? 0 : percent;
                }

                if (update != 0)
                {
                    FnOnProgressUpdate.invoke(progress.Step, progress.Percent);
                }
            }
        }

        protected void setDuration(ulong duration, ulong byteLength, bool locked = false)
        {
            _la.access(true, setDuration, duration, byteLength, locked);
        }

        /// <summary>
        /// Notifies when the duration grew. When the duration did not grow, the byte count is
        /// exchanged and checked instead. For example, (100, 5000) followed by (100, 6000) notifies
        /// because 5000 &lt; 6000.
        /// </summary>
        protected void setDuration(ulong duration, ulong byteLength)
        {
            var prevDuration = InterlockedExtension.exchange(ref _duration, duration);

            if (prevDuration < duration || InterlockedExtension.exchange(ref _byteLength, byteLength) < byteLength)
            {
                FnOnDurationUpdate.invoke(duration, byteLength);
            }
        }

        /// <summary>
        /// Stored as an int in _partial; save reads it to choose the stop flag after a
        /// cancellation.
        /// </summary>
        public bool Partial
        {
            get
            {
                return _partial.toBool();
            }
            set
            {
                _partial.set(value);
            }
        }

        protected Progress progress(bool locked = false)
        {
            return _la.access(true, () => progress(), locked);
        }

        protected Progress progress()
        {
            return _progress;
        }

        protected void setFnOnPhaseUpdate(Action<int> fn, bool locked = false)
        {
            _la.access(true, setFnOnPhaseUpdate, fn, locked);
        }

        protected void setFnOnPhaseUpdate(Action<int> fn)
        {
            _fnOnPhaseUpdate = fn;
        }

        protected Action<int> fnOnPhaseUpdate(bool locked = false)
        {
            return _la.access(() => fnOnPhaseUpdate(), locked);
        }

        protected Action<int> fnOnPhaseUpdate()
        {
            return _fnOnPhaseUpdate;
        }

        protected void setFnOnProgressUpdate(Action<int, int> fn, bool locked = false)
        {
            _la.access(true, setFnOnProgressUpdate, fn, locked);
        }

        protected void setFnOnProgressUpdate(Action<int, int> fn)
        {
            _fnOnProgressUpdate = fn;
        }

        protected Action<int, int> fnOnProgressUpdate(bool locked = false)
        {
            return _la.access(() => fnOnProgressUpdate(), locked);
        }

        protected Action<int, int> fnOnProgressUpdate()
        {
            return _fnOnProgressUpdate;
        }

        protected void setFnOnDurationUpdate(Action<ulong, ulong> fn, bool locked = false)
        {
            _la.access(true, setFnOnDurationUpdate, fn, locked);
        }

        protected void setFnOnDurationUpdate(Action<ulong, ulong> fn)
        {
            _fnOnDurationUpdate = fn;
        }

        protected Action<ulong, ulong> fnOnDurationUpdate(bool locked = false)
        {
            return _la.access(() => fnOnDurationUpdate(), locked);
        }

        protected Action<ulong, ulong> fnOnDurationUpdate()
        {
            return _fnOnDurationUpdate;
        }

        protected void setFnOnScopeUpdated(Action<Scope> fn, bool locked = false)
        {
            _la.access(true, setFnOnScopeUpdated, fn, locked);
        }

        protected void setFnOnScopeUpdated(Action<Scope> fn)
        {
            _fnOnScopeUpdated = fn;
        }

        protected Action<Scope> fnOnScopeUpdated(bool locked = false)
        {
            return _la.access(() => fnOnScopeUpdated(), locked);
        }

        protected Action<Scope> fnOnScopeUpdated()
        {
            return _fnOnScopeUpdated;
        }

        protected void setFnSelectScope(Func<List<Scope>, Scope> fn, bool locked = false)
        {
            _la.access(true, setFnSelectScope, fn, locked);
        }

        protected void setFnSelectScope(Func<List<Scope>, Scope> fn)
        {
            _fnSelectScope = fn;
        }

        protected Func<List<Scope>, Scope> fnSelectScope(bool locked = false)
        {
            return _la.access(() => fnSelectScope(), locked);
        }

        protected Func<List<Scope>, Scope> fnSelectScope()
        {
            return _fnSelectScope;
        }

        public Clip Clip
        {
            get
            {
                return clip();
            }
            set
            {
                setClip(value);
            }
        }

        /// <summary>
        /// Setting the option replaces both _option and _p1 with a fresh clone, as the constructor
        /// does.
        /// </summary>
        public VideoSaverOption Option
        {
            get
            {
                return _option;
            }
            set
            {
                _p1 = _option = value.clone();
            }
        }

        public int Error
        {
            get
            {
                return error();
            }
            set
            {
                setError(value);
            }
        }

        public int Phase
        {
            get
            {
                return phase();
            }
            set
            {
                setPhase(value);
            }
        }

        public Action<int> FnOnPhaseUpdate
        {
            get
            {
                return fnOnPhaseUpdate();
            }
            set
            {
                setFnOnPhaseUpdate(value);
            }
        }

        public Action<int, int> FnOnProgressUpdate
        {
            get
            {
                return fnOnProgressUpdate();
            }
            set
            {
                setFnOnProgressUpdate(value);
            }
        }

        public Action<ulong, ulong> FnOnDurationUpdate
        {
            get
            {
                return fnOnDurationUpdate();
            }
            set
            {
                setFnOnDurationUpdate(value);
            }
        }

        public Action<Scope> FnOnScopeUpdated
        {
            get
            {
                return fnOnScopeUpdated();
            }
            set
            {
                setFnOnScopeUpdated(value);
            }
        }

        public Func<List<Scope>, Scope> FnSelectScope
        {
            get 
            { 
                return fnSelectScope(); 
            }
            set
            {
                setFnSelectScope(value);
            }
        }

        /// <summary>
        /// Reads _phase directly, without _la, so save's wait condition can poll it while callbacks
        /// update it.
        /// </summary>
        public bool PhaseDone
        {
            get
            {
                return InterlockedExtension.read(ref _phase) == PHASE.DONE;
            }
        }

        public bool ErrorOccurred
        {
            get
            {
                return !VideoSaver.ERROR.IS_NOT_ERROR(error());
            }
        }

        public int Reason
        {
            get
            {
                return reason();
            }
        }

        /// <summary>
        /// True once onStop has recorded a valid reason, and until resetImpl sets it back to NONE.
        /// </summary>
        public bool Stopped
        {
            get
            {
                return SAVE_VIDEO_STOP_REASON.valid(reason());
            }
        }

        /// <summary>
        /// Interlocked.Exchange has no overload for the PHASE or ERROR structs, so phase, errors,
        /// stop reason and request are kept as plain ints and wrapped only for logging.
        /// </summary>
        private int _stopError = SAVE_VIDEO_STOP_ERROR.NO_ERROR;
        private int _reason = SAVE_VIDEO_STOP_REASON.NONE;

        private Progress _progress = new Progress(0);

        private Clip _clip;
        private PrivacyContext _context;

        private VideoSaverOption _option;

        private int _phase = PHASE.IDLE;
        private int _ec = ERROR.NONE;
        private int _sec = ERROR.NONE;

        private int _requested = SAVE_VIDEO_STOP_REQ.NONE;

        private ulong _duration = 0;
        private ulong _byteLength = 0;

        private int _partial = 0;

        private Action<int> _fnOnPhaseUpdate;
        private Action<int, int> _fnOnProgressUpdate;
        private Action<ulong, ulong> _fnOnDurationUpdate;
        private Action<Scope> _fnOnScopeUpdated;

        private Func<List<Scope>, Scope> _fnSelectScope;

        /// <summary>
        /// These fields keep a reference to each delegate handed to Core while it is registered.
        /// </summary>
        private PK_FN_REQUEST_SCOPE _fnRequestScope;
        private PK_FN_SET_SCOPE _fnSetScope;
        private PK_FN_LOAD_FRAMES _fnLoadFrames;
        private PK_FN_PAUSE _fnPause;
        private PK_FN_MOVE_TO_SPOT _fnMoveToSpot;
        private PK_FN_FIRST _fnFirst;
        private PK_FN_SET_LOAD_SERIALIZED_FRAME _fnSetLoadSerializedFrame;
        private PK_FN_SET_CAMERA_LIST _fnSetCameraList;
        private PK_FN_NOTIFY_END _fnNotifyEnd;

        private PK_CALLBACK_FN_ON_STATUS_UPDATE _fnCallbackOnStatusUpdate;
        private PK_CALLBACK_FN_ON_STOP_REQUESTED _fnCallbackOnStopRequested;
        private PK_CALLBACK_FN_ON_PROGRESS _fnCallbackOnProgress;
        private PK_CALLBACK_FN_ON_PROGRESS_EXTRA _fnCallbackOnProgressExtra;
        private PK_CALLBACK_FN_ON_STOP _fnCallbackOnStop;
        private PK_CALLBACK_FN_ON_SELECT_SCOPE _fnCallbackOnSelectScope;
    }
}
