/*
 * Throttles frame loading for a clip screen by pausing the frame source when any active channel's
 * buffer runs nearly full, and resuming it once overall usage drops low enough. Frames enter
 * through checkIn, which either pushes them to the ScreenPane or drops those not newer than their
 * camera's stored resume spot, and may then trigger a pause; checkOut decides whether a camera may
 * resume. The per-camera resume-spot dictionary is the shared state: pause fills it from each
 * channel's last buffered frame, update fills one camera, and checkIn removes a camera's entry
 * once a newer frame arrives. reset, which also runs whenever the enabled flag changes, drops the
 * callbacks along with all other pause state. Each public operation has an overload with a locked
 * flag that passes the plain overload to _la.access.
 */
using sdk;
using System;
using System.Collections.Generic;
using System.Threading;

namespace solnevo
{
    public static class ClipExtension
    {
        /// <summary>
        /// True when the clip is null or opened(true) reports false, so a missing clip counts as
        /// closed.
        /// </summary>
        public static bool closed(this solnevo.Clip clip) => !(clip?.opened(true) ?? false);
    }

    public class ClipBufferController : DisposableBase, IBufferController
    {
        public struct DEFAULT
        {
            public struct THRESHOLD
            {
                public const float RESUME = 0.25f; //when buffer usage falls below this value, resume frame buffering
                public const float PAUSE = 0.95f; //when buffer usage rises above this value, pause frame buffering
            }
        }

        /// <summary>
        /// Receives every kept frame and supplies both the active channel set and the frame buffer
        /// whose usage drives pause and resume.
        /// </summary>
        private ScreenPane _screen = null;

        /// <summary>
        /// Usage fractions: pausing compares one channel's buffer against the pause value, while
        /// resuming compares all channels combined against the resume value. The gap between 0.95
        /// and 0.25 keeps loading from toggling on every frame.
        /// </summary>
        private float _pauseThreshold = DEFAULT.THRESHOLD.PAUSE;
        private float _resumeThreshold = DEFAULT.THRESHOLD.RESUME;

        /// <summary>
        /// Callbacks that pause and resume the frame source, each returning whether it succeeded; a
        /// false from FnPause counts as a failed pause.
        /// </summary>
        private Func<RollbackInfo/*rbi*/, bool> _fnResume = null;
        private Func<RollbackInfo/*rbi*/, bool> _fnPause = null;

        private int _fnResumeCalled = 0;
        private int _fnPauseCalled = 0;
        private int _rollbackByMoving = 0;

        private int _enabled = 0;
        /// <summary>
        /// Set while resume spots are pending or frames are being skipped; while clear, every
        /// incoming frame is tested against the pause threshold.
        /// </summary>
        private int _active = 0;
        private int _recoverDisplayStatus = 0;

        /// <summary>
        /// The spot each camera's frames must pass before they are shown again; an entry holding a
        /// null or invalid spot counts as absent.
        /// </summary>
        private Dictionary<int/*camera_id*/, Spot/*spot*/> _loadResumeSpots = new Dictionary<int, Spot>();

        public ClipBufferController() : this(null)
        {  
        }

        public ClipBufferController(ScreenPane screen)
        {
            _screen = screen;
        }

        public void reset(bool locked = false)
        {
            _la.access(true, reset, locked);
        }

        /// <summary>
        /// Clears callbacks, flags and resume spots, then deactivates; Enabled,
        /// RecoverDisplayStatus and both thresholds keep their values.
        /// </summary>
        public void reset()
        {
            RollbackByMoving = false;
            FnResumeCalled = false;
            FnPauseCalled = false;

            FnResume = null;
            FnPause = null;

            clearLoadResumeSpots();

            Active = false;
        }

        public bool update(CameraSpot cs, bool isRollback = false, bool locked = false)
        {
            return _la.access(true, update, cs, isRollback, locked);
        }

        /// <summary>
        /// Records the camera's resume spot and activates only when the controller is enabled and
        /// the spot is valid. isRollback makes the following skipped frames decode hidden instead
        /// of being dropped.
        /// </summary>
        public bool update(CameraSpot cs, bool isRollback)
        {
            bool b = Enabled && cs?.Valid == true;

            if (b)
            {
                updateResumeInfo(cs);

                Active = true;
                RollbackByMoving = isRollback;
            }

            return b;
        }

        public bool checkIn(FrameElement frame, bool locked = false)
        {
            return _la.access(true, checkIn, frame, locked);
        }

        /// <summary>
        /// Routes each decoded frame: straight to the screen when disabled; otherwise filtered
        /// against its camera's resume spot, made visible again after a rollback, and finally used
        /// to test whether loading must pause.
        /// </summary>
        public bool checkIn(FrameElement frame)
        {
            bool b = false;

            if (!Enabled)
            {
                _screen.push(frame);
                return b;
            }

            if (Active)
            {
                // Active stays set while frames are still being discarded or other cameras still
                // wait to resume; the first frame newer than the resume spot clears that camera's spot.
                Active = frame.Discard = discard(frame);

                // During a rollback by moving, frames up to the resume spot are still pushed so
                // the decoder receives them, but they stay hidden.
                if (Active && RollbackByMoving)
                {
                    frame.Display = false; //it's important to restore status at 'resume
                    frame.Discard = false;
                }

                // The frame passed its camera's spot, so that entry is forgotten; the controller
                // stays active while another camera still waits.
                if (!Active)
                {
                    setLoadResumeSpot(frame.HostCamera, null);

                    Active = loadResumeSpotsSet();

                    RecoverDisplayStatus = true;
                }
            }

            // Frames forced visible here follow a resume; the first frame that already arrives
            // visible ends the recovery.
            if (RecoverDisplayStatus)
            {
                if (!frame.Display)
                {
                    frame.Display = true; //for decode only.
                }
                else
                {
                    RecoverDisplayStatus = false;
                }
            }

            if (!frame.Discard)
            {
                _screen.push(frame);
            }

            // Only an inactive controller tests for pausing, so no new pause is requested while
            // spots are pending; a successful pause makes it active again.
            if (!Active)
            {
                Active = pause(frame);
            }

            return b;
        }

        public bool checkOut(FrameElement frame, bool locked = false)
        {
            return _la.access(true, checkOut, frame, locked);
        }

        public bool checkOut(FrameElement frame)
        {
            // Resuming is considered only while enabled and active. For example, with
            // ResumeThreshold 0.25, overall usage of 0.20 lets this camera resume at its stored
            // spot, while 0.30 keeps it paused.
            return Enabled && Active && resume(frame);
        }

        public void updateResumeInfo(CameraSpot cs, bool locked)
        {
            _la.access(true, updateResumeInfo, cs, locked);
        }

        public void updateResumeInfo(CameraSpot cs)
        {
            // A null cs stores a null spot under camera -1; a null spot is treated as not set by
            // loadResumeSpotsSet.
            setLoadResumeSpot(cs?.Camera ?? -1, cs?.Spot);
        }

        public void enable(bool value, bool locked)
        {
            _la.access(true, enable, value, locked);
        }

        public void enable(bool value)
        {
            // reset runs when the result of storing the flag differs from value, so any change
            // drops all pending pause state.
            if (BOOLExtension.@set(ref _enabled, value) != value)
            {
                reset();
            }
        }

        /// <summary>
        /// Discards when the frame's camera has a valid resume spot not earlier than the frame's
        /// spot. A frame exactly at the resume spot is still dropped, only a later one passes, and
        /// without a stored spot nothing is discarded.
        /// </summary>
        protected bool discard(FrameElement frame)
        {
            bool b = false;

            if (frame != null)
            {
                byte n1 = frame.HostCamera;
                Spot s_load_resume = loadResumeSpot(n1);

                if (s_load_resume?.Valid == true)
                {
                    Profile.printProtocol(1, "frame loading resume spot set - {0}", s_load_resume);

                    if (b = s_load_resume >= frame.Spot)
                    {
                        Profile.printProtocol(1, "discarding frame due to loading resume spot set - {0}", s_load_resume);
                    }


                }
            }

            return b;
        }

        /// <summary>
        /// Pauses when any active channel's usage exceeds PauseThreshold (for example 0.97 on one
        /// channel against 0.95). Before calling FnPause it records every channel's last buffered
        /// spot as that channel's resume spot.
        /// </summary>
        protected bool pause(FrameElement frame)
        {
            bool b = false;

            ChannelSet channels = _screen.activeChannels(true);
            bool parallel_all_channels = channels?.Count > 0;

            if (parallel_all_channels)
            {
                // Holding the frame buffer's lock guard keeps the usage check and the last-frame
                // reads consistent with each other.
                using (_screen.Actuator.FrameBuffer.Lock.guard(false, null))
                {
                    // Pending spots mean a pause is already in effect, so none is requested again.
                    if (!loadResumeSpotsSet())
                    {
                        FrameQueueMap fqm_buffer = _screen.Actuator.FrameBuffer;

                        foreach (int n2 in channels)
                        {
                            // Stops at the first channel over the threshold, leaving b true.
                            if (b = fqm_buffer.used(n2) > PauseThreshold)
                            {
                                break;
                            }
                        }

                        if (b)
                        {
                            //the used map may have changed
                            foreach (int n2 in channels)
                            {
                                FrameElement fme = fqm_buffer.last(n2);

                                if (fme != null)
                                { 
                                    setLoadResumeSpot(n2, fme.Spot);
                                }
                            }

                            // The rollback point is the spot of the frame that triggered the
                            // pause.
                            RollbackInfo rbi = new RollbackInfo(frame.CameraSpot);

                            if (b = Invoker.invoke(FnPause, rbi))
                            {
                                Profile.printProtocol(1, "frame loading paused on frame spot <Ch.{0:D02}>[{1}]{2}", frame.HostCamera, frame.FrameType, frame.Spot);
                            }
                            else
                            {
                                Profile.printProtocol(-1, "frame loading pause failed for frame spot <Ch.{0:D02}>[{1}]{2}", frame.HostCamera, frame.FrameType, frame.Spot);

                                // A failed pause leaves no spots behind, so later frames are not
                                // discarded and a later pause can be attempted.
                                clearLoadResumeSpots();
                            }
                        }
                    }
                }
            }

            return b;
        }

        /// <summary>
        /// Compares the combined usage of all active channels but resumes only the frame's own
        /// camera; that camera's spot stays stored until checkIn sees a newer frame.
        /// </summary>
        protected bool resume(FrameElement frame)
        {
            bool b = false; 
            
            if (frame != null)
            {
                ChannelSet channels = _screen.activeChannels(true);
                bool parallel_all_channels = channels?.Count > 0;

                if (parallel_all_channels && loadResumeSpotsSet())
                {
                    float n_buffer_over_all = _screen.Actuator.FrameBuffer.used(channels, true);
                    float n_buffer_resume_threshold = ResumeThreshold;

                    Profile.printScreen(1, "current over all buffer usage {0} threshold {1}", n_buffer_over_all, n_buffer_resume_threshold);

                    if (n_buffer_over_all < n_buffer_resume_threshold)
                    {
                        byte n2 = frame.HostCamera;
                        Spot s_load_resume = loadResumeSpot(n2);//each cam can resume independently

                        if (s_load_resume?.Valid == true)
                        {
                            RollbackInfo rbi = new RollbackInfo((int)n2, s_load_resume);

                            b = Invoker.invoke(FnResume, rbi);
                        }
                    }
                }
            }

            return b;
        }

        protected void setLoadResumeSpot(int camera, Spot s)
        {
            _loadResumeSpots?.setAt(camera, s);
        }

        protected bool loadResumeSpotsSet()
        {
            // True if at least one camera still holds a valid spot; an empty dictionary gives
            // false.
            return _loadResumeSpots?.anyValue(spot => spot?.Valid == true) ?? false;
        }

        protected Spot loadResumeSpot(int camera)
        {
            return _loadResumeSpots?.at(camera);
        }

        protected void clearLoadResumeSpots()
        {
            _loadResumeSpots?.Clear();
        }

        public Func<RollbackInfo, bool> FnResume
        {
            get => _fnResume;

            set => _fnResume = value;
        }

        public Func<RollbackInfo, bool> FnPause
        {
            get => _fnPause;

            set => _fnPause = value;
        }

        public bool FnResumeCalled
        {
            get => BOOLExtension.toBool(ref _fnResumeCalled);

            set => BOOLExtension.@set(ref _fnResumeCalled, value);
        }

        public bool FnPauseCalled
        {
            get => BOOLExtension.toBool(ref _fnPauseCalled);

            set => BOOLExtension.@set(ref _fnPauseCalled, value);
        }

        public bool RollbackByMoving
        {
            get => BOOLExtension.toBool(ref _rollbackByMoving);

            set => BOOLExtension.@set(ref _rollbackByMoving, value);
        }

        /// <summary>
        /// Read and replaced through InterlockedExtension; pause and resume read the current value
        /// on every call.
        /// </summary>
        public float ResumeThreshold
        {
            get
            {
                return InterlockedExtension.read(ref _resumeThreshold);
            }
            set
            {
                InterlockedExtension.exchange(ref _resumeThreshold, value);
            }
        }

        public float PauseThreshold
        {
            get
            {
                return InterlockedExtension.read(ref _pauseThreshold);
            }
            set
            {
                InterlockedExtension.exchange(ref _pauseThreshold, value);
            }
        }

        public bool Enabled
        {
            get => BOOLExtension.toBool(ref _enabled);

            set => BOOLExtension.@set(ref _enabled, value);
        }

        /// <summary>
        /// Set by update, by discard results in checkIn and by a successful pause; checkOut refuses
        /// to resume while it is false.
        /// </summary>
        public bool Active
        {
            get => BOOLExtension.toBool(ref _active);

            set => BOOLExtension.@set(ref _active, value);
        }

        public bool RecoverDisplayStatus
        {
            get => BOOLExtension.toBool(ref _recoverDisplayStatus);

            set => BOOLExtension.@set(ref _recoverDisplayStatus, value);
        }
    }

    public static class ClipBufferControllerExtension
    {
        /// <summary>
        /// A missing controller counts as inactive.
        /// </summary>
        public static bool active(this ClipBufferController bufcon) => bufcon?.Active ?? false;
    }
}
