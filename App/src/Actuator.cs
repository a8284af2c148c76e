/*
 * Plays back queued video frames on a worker thread. Producers call pushFrame to fill a
 * per-channel FrameQueueMap, and loopFunc pops each frame, feeds it to the Decoder, matches the
 * decoder's DTS output to a tracked display frame, and holds that frame as a pending draw. The
 * pending frame is scaled, or dewarped and scaled, into its CameraPane under the screen and pane
 * write locks, delayed by sync according to the tick gap from the last drawn frame, then rendered
 * and recorded as the last frame drawn. Pause, exit and quit-sync requests are int flags read by
 * the loop's break predicates; reservePause and proceed set them from other threads, and pause()
 * turns a reservation into a blocking wait at the top of each loop pass. Near the end of play,
 * cloned dummy frames with Display cleared are queued behind the real frames so the decoder gives
 * back the frames it still holds.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Runtime.InteropServices;
using sdk;
using Rect = System.Windows.Rect;

namespace solnevo
{
    /// <summary>
    /// Owns one worker thread plus the frame queues, the decoder and the pending-draw state that
    /// only the loop advances. The pause, exit and quit-sync flags are shared between that thread
    /// and callers.
    /// </summary>
    public class Actuator : DisposableBase
    {
        /// <summary>
        /// Int-backed mode value with implicit conversions both ways, so MODE constants compare
        /// directly against the int held in _mode.
        /// </summary>
        public struct MODE {
            public const int INVALID = -1;
            public const int LIVE = 0;
            public const int PLAY = 1;
            public const int COUNT = 2;
            //
            private int _value;
            public MODE(int value) { _value = value; }
            /// <summary>
            /// Range check is delegated to INDEX.valid with COUNT as the bound, so COUNT itself is
            /// not a valid mode.
            /// </summary>
            public static bool valid(int value)
            {
                return INDEX.valid(value, MODE.COUNT);
            }
            /// <summary>
            /// A default-created MODE is LIVE.
            /// </summary>
            public static MODE create() { return new MODE(MODE.LIVE); }
            public static implicit operator int(MODE p) { return p._value; }
            public static implicit operator MODE(int v) { return new MODE(v); }
            //
            public bool Valid { get { return valid(_value); } }
            //
            public override string ToString() {
                // Any value other than LIVE or PLAY, including INVALID and COUNT, keeps this
                // label.
                string sLabel = "Invalid";
                switch(_value)
                {
                case MODE.LIVE: sLabel = "Live"; break;
                case MODE.PLAY: sLabel = "Play"; break;
                }
                return string.Format(base.ToString(), sLabel);
            }
        }

        /// <summary>
        /// Thread entry point. The start argument is the Actuator passed by initializeThread; if
        /// the cast fails, no loop runs and the thread ends right after the two log lines.
        /// </summary>
        protected static void threadFunc(object obj)
        {
            Profile.printScreen(3, "Actuator.threadFunc begin");
            (obj as Actuator)?.loopFunc();
            Profile.printScreen(3, "Actuator.threadFunc end");
        }

        //
        // public members
        //
        public Actuator(ScreenPane screen) { init(screen, true); }
        /// <summary>
        /// Builds fresh queues, the decoder and the timers, clears every control flag, and then
        /// starts the worker. The pause reservation is made before the thread starts, so the loop's
        /// first pause() call stops it before any frame is popped.
        /// </summary>
        public void init(ScreenPane screen, bool startPaused = true)
        {
            // screen
            _screen = screen;
            //
            _frameBuffer = new FrameQueueMap();
            // Holds cloned frames per channel that pushDummyFrames replays to drain the decoder;
            // it is kept apart from the real queue.
            _dummyFrameBuffer = new FrameQueueMap();
            _decodingFrames = new ChannelFrameMap();
            _decoder = new Decoder();
            _sw = new Stopwatch();
            _sw2 = new Stopwatch();
            // A null last frame makes sync skip its wait for the first frame drawn.
            _lastFrameDrawn = default(FrameElement);
            //
            _chronoBuffer = new FrameQueue();
            //
            this.ExitReserved = false;
            //
            this.PauseReserved = false;
            // Cleared before any optional pause reservation, so a pause requested by init starts
            // from an unpaused state.
            this.Paused = false;
            _actionOnPaused = null;
            _actionOnResume = null;
            _actionOnEndOfPlay = null;
            //
            if(startPaused)
            {
                // wait is false here because the worker has not started yet, and waiting for
                // Paused would never finish.
                reservePause(false);
            }
            //
            initializeThread();
        }
        /// <summary>
        /// Asks the worker to pause at its next pause() call. When not yet paused, onPause is
        /// stored for the worker thread to run; when already paused, onPause runs at once on the
        /// caller's thread.
        /// </summary>
        public void reservePause(bool wait, Action onPause = null)
        {
            if (!this.Paused)
            {
                // Exchanged atomically because the worker takes and clears this field in pause()
                // on another thread.
                Interlocked.Exchange(ref _actionOnPaused, onPause);
                if (!_pauseReserved.@set(true))
                {
                    // The branch depends on the value @set returns. Waiting is skipped on the
                    // worker thread itself, because only that thread can reach pause() and set
                    // Paused.
                    if (wait && Thread.CurrentThread != _thread) { YieldK.create(() => this.checkPaused(), true); }
                }
            }
            else
            {
                onPause.invoke();
            }
        }
        public void proceed() { proceed(null); }
        /// <summary>
        /// Resumes a paused or pause-reserved worker. onResume is stored first, so the worker's
        /// pause() finds it when its wait ends.
        /// </summary>
        public void proceed(Action onResume)
        {
            Interlocked.Exchange(ref _actionOnResume, onResume);
            //
            using (new ScopedSRWLock(_pauseLock, true, null))
            {
                // Both flags are cleared under the same lock pause() uses, so pause() cannot take
                // the reservation and set Paused in between the two writes.
                _pauseReserved.@set(false);
                _paused.@set(false);
            }
        }
        /// <summary>
        /// Runs once when the loop pops an END frame, because the loop nullifies the field as it
        /// invokes it.
        /// </summary>
        public void setActionOnEndOfPlay(Action action) { _actionOnEndOfPlay = action; }
        /// <summary>
        /// One-shot, like the end-of-play action: taken and cleared after a successful render or at
        /// END.
        /// </summary>
        public void setActionOnFrameDrawn(Action action) { _fnOnFrameDrawn = action; }
        //
        public void pushFrame(FrameElement fe)
        {
            // Null frames are ignored, and so is everything after dispose has released the buffer.
            if (fe == null || _frameBuffer == null) { return; }
            //
            if (CAMERA.valid(fe.HostCamera) && fe.IsVideo)
            {
                // Receive statistics count only valid video frames whose host camera has a pane;
                // they are updated under that pane's write lock.
                CameraPane _cam = _screen.paneByHostCamera(fe.HostCamera);
                if (_cam != null)
                {
                    using (_cam.Lock.guard(writeLock: true))
                    {
                        ++_cam.PerfReceivedCount;
                        _cam.PerfReceivedBytes += fe.RawFrameDataLength;
                    }
                }
            }
            //
            using (_frameBuffer.Lock.guard(true))
            {
                // An empty queue means a new run of frames, so any earlier quit-sync request is
                // dropped here.
                if (_frameBuffer.count() == 0)
                {
                    this.QuitSync = false;
                }
                //
                while (!_frameBuffer.push(fe))
                {
                    // The push is retried until it succeeds. Discard, invalid and exit leave the
                    // frame unqueued. END, a pause or a pause reservation stop the retries so the
                    // caller is not blocked while the worker stops popping.
                    if (fe.Discard) { return; }
                    //
                    if (fe.IsEnd) { break; }
                    //
                    if (fe.IsInvalid) { return; }
                    //
                    if (this.PauseReserved || this.Paused) { break; }
                    //
                    if (this.ExitReserved) { return; }
                    //
                    if (!_frameBuffer.available(fe.HostCamera))
                    {
                        // When the channel has no room, its buffered group of pictures is dropped
                        // so the next retry can fit this frame.
                        _frameBuffer.discardGoP((int)fe.HostCamera, true);
                        Profile.printScreen(-1, "GoP Discarded for Ch.{0:D02} Buffer", fe.HostCamera);
                    }
                }
            }
        }
        //
        public FrameElement popFrame(Func<bool> breakFn)
        {
            // Spins on pop until a frame arrives or breakFn reports true. It returns null on a
            // break or when the buffer is gone, so callers must check the result.
            FrameElement fr = null;
            while (_frameBuffer != null && 
                (fr = _frameBuffer.pop()) == null)
            {
                // The loop passes shouldBreakOnPopFrame here, so a pause or exit request ends the
                // wait without a frame.
                if(breakFn())
                {
                    break;
                }
                Profile.printScreen(2, "waiting for frame to pop");
            }
            return fr;
        }
        //
        public void clearBuffer() { clearBuffer(null); }
        public void clearBuffer(ChannelSet chs) { clearBuffer(chs, resetLastFrame:true); }
        /// <summary>
        /// Empties queued and tracked frames for chs, where null stands for every channel in the
        /// pending-frame check below. With resetLastFrame it also restarts sync and decode tracking
        /// through an Invalid marker.
        /// </summary>
        public void clearBuffer(ChannelSet chs, bool resetLastFrame)
        {
            // The chronological buffer is cleared for all channels, whatever chs holds.
            _chronoBuffer?.clear(false);
            //
            _frameBuffer?.clear(chs);
            _decodingFrames?.reset(chs);
            //
            if (resetLastFrame && _lastFrameDrawn != null)
            {
                // QuitSync makes a sync wait under way break and forget the last frame. The
                // Invalid frame queued next makes the loop reset its decode tracking and clear
                // QuitSync once it pops it.
                _lastFrameDrawn = null;
                this.QuitSync = true;
                _frameBuffer?.push(FrameElement.Invalid);
            }
            //
            FrameElement pendingFrame = _drawPendingFrame;
            // The frame is copied into a local first, so the checks below read one consistent
            // reference while the worker may be writing the field.
            if (pendingFrame.valid())
            {
                int hostCamera = (int)pendingFrame.HostCamera;
                // A pending draw is dropped only when its camera is in the cleared set; frames of
                // other channels stay pending.
                if (chs == null || hostCamera.in_(chs))
                {
                    Profile.printScreen(-1, "DrawPending Exists while clearing buffer");
                    Reference.nullify(ref _drawPendingFrame);
                    Reference.nullify(ref _drawPendingDecodedResult);
                    // A pending frame decoded from a dummy still owes a decode-buffer exchange.
                    // Doing it here keeps the pane's buffers in the arrangement the draw path
                    // would have left.
                    if (_drawPendingRequiresBufferSwap.toBool())
                    {
                        _screen.paneByHostCamera(hostCamera)?.exchangeDecodeBuffer();
                        _drawPendingRequiresBufferSwap.@set(false);
                    }
                }
            }
        }
        /// <summary>
        /// Drops queued frames for the given channel streams and forgets their in-flight decode
        /// entries, so no stale DTS match is found later.
        /// </summary>
        public void discard(ChannelStreamSet css)
        {
            _frameBuffer?.discard(css, true);
            //
            _decodingFrames.reset(css);
        }

        /// <summary>
        /// Same as discard, but drops by group of pictures through discardGoP on the queue map.
        /// </summary>
        public void discardGoP(ChannelStreamSet css)
        {
            _frameBuffer?.discardGoP(css, true);

            _decodingFrames?.reset(css);
        }

        public void printBuffer(int channel)
        {
            if (_frameBuffer != null)
            {
                _frameBuffer.print(channel);
            }
        }
        //
        public void initializeThread()
        {
            // Creates the thread only when none is held. The Actuator is passed as the start
            // argument for threadFunc.
            if (_thread == null)
            {
                _thread = new Thread(new ParameterizedThreadStart(threadFunc));
                _thread.Name = "Actuator Thread";
                _thread.Priority = ThreadPriority.Normal;
            }
            _thread.Start(this);
        }
        //
        public void finalizeThread()
        {
            // Blocks until the loop returns, so the caller must first set ExitReserved, as
            // onDisposingManaged does, or the join does not end. The field is cleared only when
            // the thread was still alive.
            if (_thread != null)
            {
                if (_thread.IsAlive)
                {
                    _thread.Join();
                    _thread = null;
                }
            }
        }
        /// <summary>
        /// Worker loop. Each pass honours a pause, then either decodes the next queued frame into a
        /// pending draw or keeps the existing one, and then tries to draw, sync and render the
        /// pending frame. A frame that fails to render stays pending and is retried on the next
        /// pass, with no new pop.
        /// </summary>
        public void loopFunc()
        {
            Elapse elapse = new Elapse();
            Elapse perf = new Elapse();
            //
            Func<bool> fnBreakOnPopFrame = () => this.shouldBreakOnPopFrame();
            //
            Func<bool> fnBreakFromLoop = () => this.checkExitReserved();
            //
            while (!this.ExitReserved)
            {
                // A non-zero step means the thread actually waited in pause, so the timing profile
                // is restarted and paused time is not counted.
                if(pause() > 0) { elapse.reset(); }
                //
                FrameElement fe = null;
                // No frame is popped while a decoded frame still waits to be drawn, so the decoder
                // never runs ahead by more than one displayed frame.
                if (!this.DrawPendingExists)
                {
                    fe = popFrame(fnBreakOnPopFrame);
                    if (fe != null)
                    {
                        // A non-display frame is a dummy queued by pushDummyFrames to drain the
                        // decoder.
                        if (!fe.Display)
                        {
                            // A match with the last collected dummy for this camera means the
                            // drain round has reached its final clone.
                            FrameElement fr = _dummyFrameBuffer.last(fe.HostCamera);
                            if (fr != null && fr.CameraSpot == fe.CameraSpot)
                            {
                                // If display frames are still tracked as in flight for this camera
                                // and END is next in the queue, END is pulled out, another round
                                // of dummies is queued, and END is put back behind them, so
                                // draining repeats until the tracked set is empty.
                                sdk.FrameMap fqmDecodingFrameMap = _decodingFrames.findFrameMap(fe.HostCamera);
                                if (fqmDecodingFrameMap?.count() > 0)
                                {
                                    FrameElement fs = _frameBuffer.peek();
                                    if (fs?.FrameType == FRAME_TYPE.END)
                                    {
                                        popFrame(fnBreakOnPopFrame);
                                        pushDummyFrames(); // if the play-spot is almost at the tail, draining should occur.
                                        _frameBuffer.push(FrameElement.End);
                                    }
                                }
                                else
                                {
                                    Profile.printScreen(1, "decoder successfully drained!");
                                }
                            }
                            Profile.printScreen(1, "NOT DISP {0}", fe);
                        }
                        // 
                        if (fe.FrameType == FRAME_TYPE.INVALID)
                        {
                            // The Invalid marker queued by clearBuffer: sync restarts without a
                            // reference frame and all in-flight decode tracking is dropped.
                            Profile.printScreen(-1, "FRAME_TYPE.INVALID - reset _lastFrameDrawn");
                            this._lastFrameDrawn = null;
                            _decodingFrames.reset();
                            this.QuitSync = false;
                        }
                        else
                        if (fe.FrameType == FRAME_TYPE.END)
                        {
                            // The loop goes on instead of pausing itself; the callbacks are
                            // invoked and their fields cleared, and the draw stage is skipped for
                            // this pass.
                            Profile.printScreen(-1, "FRAME_TYPE.END - notify end of play and then pause screen");
                            Reference.nullify(ref _actionOnEndOfPlay)?.invoke();
                            Reference.nullify(ref _fnOnFrameDrawn)?.invoke();
                            continue;
                        }
                        else
                        {
                            Profile.printScreen(1, "Decoder Pushed Frame {0}", fe);
                            DecodedResult dr;
                            // A decoder output can belong to an earlier pushed frame, so the frame
                            // to draw is found by the returned DTS, not taken as fe.
                            if (pushFrameIntoDecoder(fe, out dr, elapse))
                            {
                                long dts = dr.DTS;
                                // A DTS at or below INVALID_DTS means no picture came out of this
                                // call.
                                if (dts > PARAMD_DECODERS_RESULT.INVALID_DTS)
                                {
                                    FrameElement df = _decodingFrames.popFrame(fe.HostCamera, dts);
                                    if (df != null)
                                    {
                                        if (df.Display)
                                        {
                                            _drawPendingFrame = df;
                                            _drawPendingDecodedResult = dr;
                                            // The exchange is owed when the decoded input was a
                                            // dummy, and it is done under the pane lock before the
                                            // decoded result is handed to the pane.
                                            _drawPendingRequiresBufferSwap.@set(fe.Dummy);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The pending frame from an earlier pass is retried here, and no new frame is
                    // popped.
                    Profile.printScreen(1, "DrawPendingFrameExists : {0}", _drawPendingFrame);
                }
                //
                if (!fnBreakOnPopFrame())
                {
                    // The draw stage is skipped while pause or exit is requested; the pending
                    // frame survives until the loop resumes.
                    if (this.DrawPendingExists)
                    {
                        FrameElement df = _drawPendingFrame;
                        DecodedResult dr = _drawPendingDecodedResult;
                        // clearBuffer can nullify the pending pair between the DrawPendingExists
                        // check and these reads.
                        if (df == null || dr == null) { continue; }
                        //
                        bool bDrawNewFrame = true;
                        RenderInfo ri = new RenderInfo();
                        bool bRendered = false;
                        CameraPane cam = null;
                        // The lock wait is cut short when exit is requested, so IsWriteLockHeld
                        // must be checked before any work is done under it.
                        using (ScopedSRWLock lsWr = _screen.Lock.guard(true, fnBreakFromLoop))
                        {
                            if (lsWr.Lock.IsWriteLockHeld)
                            {
                                // The pane is looked up again on each draw, because the screen
                                // layout can change between decoding and drawing.
                                int paneIndex = _screen.paneIndex(df.HostCamera);
                                cam = _screen.pane(paneIndex);
                                if(cam == null)
                                {
                                    Profile.printScreen(-1, "screen layout changed - no pane for current frame camera");
                                    // No pane shows this camera now, so its queued frames and
                                    // pending draw are dropped through clearBuffer, with the
                                    // camera converted to a channel set.
                                    this.clearBuffer(df.HostCamera);
                                }
                                else
                                {
                                    using (cam.Lock.guard(writeLock: true))
                                    {
                                        // The pending buffer exchange is done before DecodedResult
                                        // is set, so the pane reads the buffer the decoder wrote
                                        // into.
                                        if (_drawPendingRequiresBufferSwap.toBool())
                                        {
                                            cam.exchangeDecodeBuffer();
                                            _drawPendingRequiresBufferSwap.@set(false);
                                        }
                                        cam.DecodedResult = dr;
                                        //
                                        int frameWidth = df.Width;
                                        int frameHeight = df.Height;
                                        // A false result leaves bDrawNewFrame true with ri still
                                        // blank; the second scale after sync then runs because
                                        // ri.ImageRect differs from the pane's.
                                        if (!cam.updateImageRect(frameWidth, frameHeight, cam.ForceImageRectUpdate))
                                        {
                                            Profile.printScreen(-1, "frame valid but not drawn");
                                        }
                                        else
                                        {
                                            // The first scale happens before the sync wait, so the
                                            // picture is ready when the wait ends.
                                            bDrawNewFrame = scale(cam, df, ri, elapse);
                                        }
                                    }
                                }
                            }
                        }
                        //
                        if (bDrawNewFrame && cam != null)
                        {
                            // The sync wait below sleeps with no lock held, so the UI can relayout
                            // during it.
                            _fnOnBeforeSync.invoke(df.CameraStreamSpot, elapse);
                            //
                            Func<bool> fnBreakFromSync = () => this.shouldBreakFromSync();
                            //
                            int syncAmount = sync(df, elapse, fnBreakFromSync);
                            //
                            if (!this.PauseReserved)
                            {
                                // When a pause was reserved during sync, the render is skipped and
                                // the frame stays pending for after resume.
                                using (ScopedSRWLock lsWr = _screen.Lock.guard(true, fnBreakFromLoop))
                                {
                                    if (lsWr.Lock.IsWriteLockHeld)
                                    {
                                        using (cam.Lock.guard(writeLock: true))
                                        using (cam.TextureLock.guard(writeLock: true))
                                        {
                                            // Unhealthy or no-signal panes render a status instead
                                            // of the image, unless the screen is in covert
                                            // display.
                                            if (!_screen.DisplayCovert)
                                            {
                                                if (cam.Status == CAMERASTATUS.UNHEALTHY)
                                                {
                                                    ri.Status = RENDER_INFO_STATUS.UNHEALTHY;
                                                    ri.Action = RenderInfo.ACTION.STATUS;
                                                }
                                                else
                                                if (cam.Status == CAMERASTATUS.NOSIGNAL)
                                                {
                                                    ri.Status = RENDER_INFO_STATUS.NOSIGNAL;
                                                    ri.Action = RenderInfo.ACTION.STATUS;
                                                }
                                            }
                                            //
                                            if (ri.ImageRect != cam.ImageRect)
                                            {
                                                // The pane rect may have changed while sync slept,
                                                // so the frame is scaled again. The first pass's
                                                // dewarp and scale times are added onto whatever the
                                                // second pass leaves.
                                                long lsDewarp = elapse.dewarp;
                                                long lsScale = elapse.scale;
                                                //
                                                bDrawNewFrame = scale(cam, df, ri, elapse);
                                                //
                                                elapse.dewarp += lsDewarp;
                                                elapse.scale += lsScale;
                                            }
                                            //
                                            if (bDrawNewFrame)
                                            {
                                                // Time already accounted for in this pass, leaving
                                                // out the previous thread figure, which gets
                                                // recomputed below.
                                                long ls01 = elapse.sum - elapse.thread;
                                                ri.PerformanceProfile = elapse.ToString();
                                                //
                                                ri.DebugInfo = new RENDER_DEBUG_INFO()
                                                {
                                                    FrameInfo = (PARAMWS_FRAMEINFO)df,
                                                    DecodeResult = (PARAMD_DECODERS_RESULT)dr,
                                                    ImageRect = ri.ImageRect,
                                                    ScaleRect = ri.ScaleRect,
                                                    PaneTextureSize = cam.paneTextureSize(),
                                                    QuitSync = this.QuitSync,
                                                    SyncAmount = syncAmount,
                                                    BufferFrameCount = _frameBuffer.count(df.HostCamera),
                                                    FPS = cam.FPS,
                                                    IPS = cam.IPS,
                                                    BPS = cam.BPS,
                                                };
                                                //
                                                ri.updatePrivacyMasks(df, Singleton<PrivacyContext>.@get(), _screen.DisplayMosaic);
                                                ri.updatePrivacyZones(df, _screen.FnPrivacyZoneLookUp);
                                                // Detected-object masks, on-screen watermarks and
                                                // service watermarks are each added only when the
                                                // matching preference is on.
                                                if(Singleton<Preference>.@get().Screen.UseDetectionOnPlaying)
                                                {
                                                    ri.updateDetectedMasks(_screen.FnDetectedMasksLookUp);
                                                }
                                                if(Singleton<Preference>.@get().Screen.DisplayWatermark)
                                                {
                                                    ri.Watermark = _screen.FnOSDWatermarkLookUp?.invoke() ?? null;
                                                    ri.ServiceWatermark = _screen.FnServiceOSDWatermarkLookUp?.invoke() ?? null;
                                                }
                                                //
                                                long ls02 = perf.stop();
                                                // perf spans one render to the next, so ls02 is the
                                                // whole loop period including decode, scale and
                                                // sync.
                                                perf.restart();
                                                // Removing the sync sleep and the accounted time
                                                // leaves the unaccounted overhead. For example, perf
                                                // 40, sync 25, sum 12 and previous thread 2 give 40
                                                // − 25 − (12 − 2) = 5. A negative result is clamped
                                                // to 0.
                                                long ls03 = ls02 - syncAmount;
                                                //
                                                long ls = ls03 - ls01;
                                                elapse.thread = ls > 0 ? ls : 0; 
                                                //
                                                cam.FnBreakBackBufferUpdateWait = () => this.ShouldBreakAllWaiting;
                                                // The pane's back-buffer wait gives up on quit-sync,
                                                // pause or exit, so render cannot block a stop
                                                // request.
                                                bRendered = cam.render(ri, elapse);
                                                //
                                                Profile.printScreen(1, "Actuator drawn - [{0}] {1:D04}x{2:D04} <Ch.{3:D02}> {4}", df.FrameType, df.Width, df.Height, df.HostCamera, df.Spot);
                                                //
                                                if (bRendered)
                                                {
                                                    // The frame-drawn callback fires once on the first
                                                    // successful render after it is set.
                                                    Reference.nullify(ref _fnOnFrameDrawn)?.invoke();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            //
                            if (bRendered)
                            {    
                                // Clearing the pending pair is what lets the next pass pop a new
                                // frame; the pane keeps the frame and its result as its last shown
                                // picture.
                                using (cam.Lock.guard(writeLock: true))
                                {
                                    // The pending result and frame are moved into the pane and
                                    // both pending fields are cleared in the same step.
                                    cam.DecodedResult = Reference.nullify(ref _drawPendingDecodedResult);
                                    cam.LastFrame = Reference.nullify(ref _drawPendingFrame);
                                }
                                //
                                _fnOnFrameDrawnProgress.invoke(df.CameraStreamSpot);
                                //
                                if (_lastFrameDrawn != null)
                                {
                                    // When the recorded spot is Invalid, the last frame drawn is
                                    // not replaced by later renders.
                                    if (_lastFrameDrawn.Spot != Spot.Invalid) {
                                        if (_lastFrameDrawn.Spot <= df.Spot)
                                        {
                                            _lastFrameDrawn = df;
                                        }
                                        else if (df.Time < _lastFrameDrawn.Time && TICK.diff(_lastFrameDrawn.Tick, df.Tick) >= 0)
                                        {
                                            // A frame at an earlier spot is still accepted when
                                            // its Time is earlier and TICK.diff from the last tick
                                            // to its tick is not negative.
                                            _lastFrameDrawn = df;
                                        }
                                    }
                                }
                                else
                                {
                                    // The first frame rendered after a reset becomes the sync
                                    // reference.
                                    _lastFrameDrawn = df;
                                }
                            }
                            //
                            if (Object.ReferenceEquals(_lastFrameDrawn, df))
                            {
                                // Check-out to the clip buffer happens only for a frame that
                                // became the last frame drawn; earlier-spot frames that were
                                // rejected are skipped.
                                _screen.ClipBufferController?.checkOut(df);
                            }
                        }
                    }
                }
            }
            //
            _exitReserved.@set(false);
        }
        //
        protected bool scale(CameraPane cam, FrameElement df, RenderInfo ri, Elapse elapse)
        {
            // Fills ri for an image render only on success. Any dewarp or scale failure returns
            // false and leaves ri as it was. Rotation is fixed at 0.
            bool bScale = false;
            Rect rcRender = cam.ImageRect;
            const int iPaneRotation = RenderInfo.ROTATION._0;
            using (cam.Dewarp.Lock.guard(writeLock: true))
            {
                // Dewarping needs the pane to support it and have it switched on; the dewarped
                // picture is then scaled to the render rect rounded to whole pixels.
                if (cam.Dewarp.Has && cam.Dewarp.On)
                {
                    Picture pJob;
                    // dewarp can adjust rcRender, and the scale below uses that adjusted size.
                    if (!cam.dewarp(out pJob, df, cam.DecodedResult, ref rcRender, true, elapse)) { return bScale; }
                    // The dewarped picture's rect is the scale input, and it is passed by ref so
                    // scale can adjust it before ri records it.
                    Rect rcInput = cam.Dewarp.ImageRect.toRect();
                    //
                    bScale = cam.scale(out Picture picRendering, pJob, rcRender.Width.round().toInt32(), rcRender.Height.round().toInt32(), ref rcInput, iPaneRotation, cam.DecodedResult.ColorSpace, cam.DecodedResult.ColorRange, elapse);
                    if (!bScale) { return bScale; }
                    //
                    string sTitle = String.IsNullOrEmpty(df.Title) ? cam.Title : df.Title;
                    //
                    ri.reset(cam.Index, df.HostCamera, sTitle, df.Spot, RENDER_INFO_STATUS.NORMAL, RenderInfo.ACTION.IMAGE, cam.PaneRect, cam.Dewarp.ImageRect.toRect(), rcInput, iPaneRotation, picRendering, RenderOption.Default, cam.Selected);
                }
                else
                {
                    // The dewarp time is zeroed so the profile of a non-dewarped frame shows no
                    // dewarp cost from an earlier frame.
                    elapse.dewarp = 0;
                    bScale = cam.scale(out Picture picRendering, cam.DecodedResult, ref rcRender, iPaneRotation, elapse);
                    if (bScale)
                    {
                        // The frame's own title wins; the pane title is used when the frame has
                        // none.
                        string sTitle = String.IsNullOrEmpty(df.Title) ? cam.Title : df.Title;
                        ri.reset(cam.Index, df.HostCamera, sTitle, df.Spot, RENDER_INFO_STATUS.NORMAL, RenderInfo.ACTION.IMAGE, cam.PaneRect, cam.ImageRect, rcRender, iPaneRotation, picRendering, RenderOption.Default, cam.Selected);
                    }
                    else
                    {
                        Profile.printScreen(-1, "scale failed for {0}", df);
                    }
                }
            }
            return bScale;
        }
        /// <summary>
        /// Sleeps so frames keep their recorded tick spacing, minus time already spent this pass,
        /// and returns the planned sleep. breakFn cuts the wait short, and the planned amount is
        /// still returned. It returns 0 when there is no last frame or the tick gap is zero.
        /// </summary>
        protected int sync(FrameElement df, Elapse el, Func<bool> breakFn)
        {
            int hostCamera = df.HostCamera;
            long lTick = df.Tick;
            int lInterval = 0;

            long lDiff = 0;
            long lSleep = 0;
            FrameElement lastDrawn = _lastFrameDrawn;
            if (lastDrawn != null)
            {
                // Ticks wrap at 32 bits. For example, last 4294967280 and current 16 give 16 +
                // 4294967295 − 4294967280 = 31.
                if (lTick >= lastDrawn.Tick) { lDiff = lTick - lastDrawn.Tick; }
                else { lDiff = (lTick) + (0xffffffff) - lastDrawn.Tick; }
                //
                if (lDiff > 0)
                {
                    FrameElement f = _lastFrameDrawn;
                    // These gap adjustments apply only in a single-pane layout.
                    if (_screen.Layout.IsSingle && f != null)
                    {
                        if (f.FrameType.isIFrame() || f.FrameType.isX2Frame())
                        {
                            if (df.FrameType.isIFrame() || df.FrameType.isX2Frame())
                            {
                                // Between two key frames, a gap of 900 or more is divided by 30:
                                // 1800 becomes 60, while 899 stays as it is.
                                lDiff = (lDiff >= 30 * 30) ? (long)Math.Round((float)lDiff / 30 * 1) : lDiff;
                            }
                        }
                        else
                        if (f.FrameType.isPFrame() || f.FrameType.isX2Frame())
                        {
                            if (df.FrameType.isIFrame())
                            {
                                // A P- or X2-frame followed by an I-frame has a gap of 900 or more
                                // clamped to 30.
                                lDiff = (lDiff >= 30 * 30) ? 30 : lDiff; 
                            }
                        }
                    }
                    //
                    lInterval = (int)(lDiff - el.sum);
                    //
                    if (lInterval > 0)
                    {
                        // The remaining interval is shortened when this channel has more than one
                        // frame buffered; the count is read under the queue's read lock.
                        using (_frameBuffer.Lock.guard()) // read lock
                        {
                            _frameBuffer.used(hostCamera);
                            double countBuffer = _frameBuffer.count(hostCamera);
                            //
                            if (countBuffer > 1)
                            {
                                // With more than 4 active panes and an owner, the wait is scaled
                                // by 1/(panes × 0.5): 8 panes give 0.25, so 40 becomes 10. In LIVE
                                // mode the rate is 0, so there is no wait.
                                int countActivePane = _screen.activePaneCount();
                                if (countActivePane > 4)
                                {
                                    if(_screen.Owner != null)
                                    {
                                        float syncRate = 1f / (countActivePane * (float)0.5);
                                        if (this.Mode == MODE.LIVE)
                                        {
                                            syncRate = 0f;
                                        }
                                        lInterval = (int)Math.Round(lInterval * syncRate);
                                    }
                                }
                                else
                                {
                                    if (this.Mode == MODE.LIVE)
                                    {
                                        countBuffer *= 10; // risk control needed with a large sync-wait
                                        double maxEulerRate = el.dewarp > 0 ? 0.4 : 0.2;
                                        // (1 + 1/n)^n rises toward e as n grows, so this rate goes
                                        // from 0 toward 1 as the scaled buffer count grows. For 2
                                        // frames, n = 20 gives about 0.962, times 0.2 (no dewarp)
                                        // gives about 0.192.
                                        double inverseEulerRate = 1 - (Math.E - Math.Pow(1 + 1 / countBuffer, countBuffer)) / (Math.E - 1);
                                        inverseEulerRate *= maxEulerRate;
                                        // Continuing the example with interval 40: eulerSleep =
                                        // floor(0.808 × 40) = 32. One active pane gives a load of
                                        // 8 and an interval of 32; four panes give a load of 32
                                        // and an interval of 8. The interval can fall to zero or
                                        // below, which means no sleep.
                                        int eulerSleep = (int)Math.Floor((1 - inverseEulerRate) * lInterval);
                                        int otherPaneCount = (int)Math.Round(countActivePane * (float)1);
                                        int updatedLoad = (lInterval - eulerSleep) * otherPaneCount;
                                        lInterval -= updatedLoad;
                                    }
                                }
                            }
                        }
                    }
                    //
                    if (lInterval > 0)
                    {
                        // The interval is slept in slices of 10 ms at most, and breakFn is checked
                        // after each slice, so a stop request is seen within about 10 ms.
                        lSleep = lInterval;
                        while (lInterval > 0)
                        {
                            if (lInterval > 10)
                            {
                                Thread.Sleep(10);
                                lInterval -= 10;
                            }
                            else
                            {
                                Thread.Sleep(lInterval);
                                lInterval = 0;
                            }
                            //
                            if (breakFn())
                            {
                                // When the wait was broken by QuitSync, the reference frame is
                                // forgotten, so the next frame drawn is not delayed against stale
                                // ticks.
                                if(this.QuitSync)
                                {
                                    _lastFrameDrawn = default(FrameElement);
                                }
                                Profile.printScreen(-1, "sync breaking : {0}", _lastFrameDrawn == null ? new FrameElement() : _lastFrameDrawn);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // too late drawing
                        lSleep = 0;
                    }
                }
            }
            //
            return (int)lSleep;
        }
        ////
        //// decoding
        ////
        //
        public bool pushFrameIntoDecoder(FrameElement fe, out DecodedResult dr, Elapse elapse)
        {
            // Decodes one frame and always returns a DecodedResult, built from the default result
            // when nothing was decoded. The return value tells whether the decoder accepted the
            // frame. elapse, when given, times only this call.
            bool bPushed = false;
            //
            if (elapse != null)
            {
                // Restarting here makes elapse.sum cover decode and the later scale, which sync
                // then subtracts from the tick gap.
                elapse.restart();
            }
            //
            PARAMD_DECODERS_RESULT parD = PARAMD_DECODERS_RESULT.create();
            if (fe.Valid)
            {
                // Display frames must first be registered in the decoding map, so their DTS can be
                // matched later; a failed registration skips the decode. Non-display drain frames
                // skip registration.
                if ((fe.Display && _decodingFrames.pushFrame(fe))
                    ||
                    !fe.Display)
                {
                    byte hostCamera = fe.HostCamera;
                    // The frame converts to the decoder's frame-info struct, and the decoder
                    // parameters are copied from it field by field.
                    PARAMWS_FRAMEINFO frameInfo = fe;
                    //
                    CameraPane pane = _screen.paneByHostCamera(hostCamera);
                    //
                    PARAMD_DECODERS_V2 parV2 = PARAMD_DECODERS_V2.create();
                    //  
                    bool dummy_decoding = fe.Dummy;
                    //
                    parV2._dwSize = (uint)Marshal.SizeOf(typeof(PARAMD_DECODERS_V2));
                    parV2._byFrameType = frameInfo._frameType;
                    parV2._byVolHeader = frameInfo._fvolHeader;
                    parV2._byField = frameInfo._byField;
                    parV2._camId = frameInfo._hostcamera;
                    parV2._decoderType = frameInfo._decoder;
                    parV2._imgWidth = frameInfo._cxImage;
                    parV2._imgHeight = frameInfo._cyImage;
                    parV2._lpCompData = frameInfo._lpBuffer;
                    parV2._lpCompSize = frameInfo._szBuffer;
                    // Without a pane, decoding falls back to a single thread.
                    parV2._threadsCount = (byte)(pane?.DecodingThreadCount ?? 1);
                    // The frame tick is passed as PTS; the loop matches the DTS that comes back
                    // against the decoding map.
                    parV2._pts = frameInfo._tmTick;
                    //
                    if (pane != null && parV2._lpCompData != IntPtr.Zero)
                    {
                        // The pane supplies the output buffer, and the dummy flag is passed on;
                        // with no pane or no compressed data, no buffer is set and the decoder is
                        // not called.
                        parV2._lpDecompData = pane.prepareDecodeBuffer(fe, dummy_decoding);
                    }
                    else
                    {
                        Profile.printScreen(0, "Null Ptr Frame Data");
                    }
                    //
                    if (parV2._lpDecompData != IntPtr.Zero)
                    {
                        // decompress is called here!!
                        bPushed = _decoder.decompress_v2(ref parV2, ref parD);
                        //
                        if (parD._result == PARAMD_DECODERS_RESULT.RESULT.MULTI_THREADING)
                        {
                            // A multi-threaded decoder can accept a frame and not produce its
                            // picture yet; that case is only logged.
                            Profile.printScreen(1, "Decoding Frame in Multi-threaded Way, Not Prepared Yet.");
                        }
                        else
                        if (!bPushed)
                        {
                            Profile.printScreen(1, "Decoding Frame Failed - Host Camera {0}, Thread Count {1} FrameType {2} PTS {3}", 
                                (int)parV2._camId, parV2._threadsCount, (FRAME_TYPE)parV2._byFrameType, parV2._pts);
                        }
                        else
                        if (parV2._byFrameType == FRAME_TYPE.I)
                        {
                            Profile.printScreen(1, "Last Successful I-Frame Decode - Host Camera {0}, Thread Count {1} FrameType {2} PTS {3}",
                                (int)parV2._camId, parV2._threadsCount, (FRAME_TYPE)parV2._byFrameType, parV2._pts);
                        }
                        //
                        if (bPushed &&
                            parD._dts == PARAMD_DECODERS_RESULT.INVALID_DTS &&
                            parD._threads == 1)
                        {
                            // A single-threaded decoder that reports no DTS produced the frame
                            // just pushed, so its PTS stands in as the DTS for matching.
                            parD._dts = parV2._pts;
                        }
                    }
                }
            }
            //
            dr = new DecodedResult(ref parD);
            //
            if (elapse != null)
            {
                // Stopped even when nothing was decoded, so the profile never keeps an open
                // interval.
                elapse.stop();
            }
            //
            return bPushed;
        }
        //
        public uint pause()
        {
            // Called at the top of each loop pass. It turns a pause reservation into a blocking
            // wait and returns the step count from YieldK, which is 0 when no pause happened.
            uint step = 0;
            bool bPaused = false;
            using(new ScopedSRWLock(_pauseLock, true, null))
            {
                // Under the pause lock, the wait starts only when clearing the reservation reports
                // true and setting Paused reports false. This keeps it in step with proceed, which
                // clears both flags under the same lock.
                bPaused = _pauseReserved.@set(false) ? !_paused.@set(true) : false;
            }
            //
            if (bPaused)
            {
                // The pause callback runs on the worker thread after Paused is set, so code in it
                // sees the paused state.
                Reference.nullify(ref _actionOnPaused)?.invoke();
                // The wait ends on proceed clearing Paused, or on an exit request, so dispose can
                // stop a paused worker.
                YieldK y = YieldK.create(() => !this.Paused || this.ExitReserved, true);
                Profile.printScreen(-1, "Actuator.pause - Paused : {0}", this.Paused);
                step = y.Step;
                Reference.nullify(ref _actionOnResume)?.invoke();
            }
            //
            return step;
        }
        /// <summary>
        /// Replaces a live decoder with a new one. The decoding map is reset because no DTS from
        /// the old decoder can arrive any more.
        /// </summary>
        public void resetDecoder()
        {
            if (_decoder != null && !_decoder.IsDisposed)
            {
                _decoder.Dispose();
                _decoder = new Decoder();
                _decodingFrames.reset();
            }
        }
        //
        // dummy frames
        //
        public void setBufferChannelStreamSet(ChannelStreamSet css)
        {
            // Passes the channel-stream set to the frame queue map; the meaning of the true
            // argument lies with setChannelStreamSet.
            _frameBuffer?.setChannelStreamSet(css, true);
        }
        /// <summary>
        /// Same as setBufferChannelStreamSet, but for the dummy buffer.
        /// </summary>
        public void setDummyBufferChannelStreamSet(ChannelStreamSet css)
        {
            _dummyFrameBuffer?.setChannelStreamSet(css, true);
        }
        /// <summary>
        /// Keeps up to a threshold of dummy clones per camera, twice the single-pane decoding
        /// thread count. reset empties that camera's dummies first.
        /// </summary>
        public bool collectDummyFrame(FrameElement frame, bool reset = false)
        {
            if (reset)
            {
                _dummyFrameBuffer.clear((ChannelSet)(int)frame.HostCamera);
            }
            //
            int threshold = Singleton<Preference>.@get().Screen.SinglePaneDecodingThreadCount * 2;
            // True means the camera already held enough dummies, and this frame is not added. With
            // threshold 4, the first four calls add a clone and return false.
            bool bCollected = _dummyFrameBuffer.count(frame.HostCamera) >= threshold;
            if (!bCollected)
            {
                // The clone is marked Dummy so a later decode of it requests a decode-buffer
                // exchange.
                FrameElement dummy = frame.clone<FrameElement>(null);
                if (dummy != null)
                {
                    dummy.Dummy = true;
                    _dummyFrameBuffer.push(dummy);
                }
            }
            return bCollected;
        }
        /// <summary>
        /// Tops up each channel's dummies to the threshold by cycling through the clones already
        /// held. The result reflects the last channel processed and is false when any push of the
        /// new clones fails.
        /// </summary>
        public bool makeRequiredSetOfDummyFrames(ChannelSet chs)
        {
            bool res = false;
            if (chs.count() > 0)
            {
                int threshold = Singleton<Preference>.@get().Screen.SinglePaneDecodingThreadCount * 2;
                foreach (int channel in chs)
                {
                    // A missing dummy buffer counts as zero frames.
                    int count = _dummyFrameBuffer?.count(channel) ?? 0;
                    bool bEnough;
                    res = bEnough = count >= threshold;
                    if (!bEnough)
                    {
                        // A channel with no dummies cannot be topped up, so processing stops with
                        // false.
                        if (count <= 0)
                        {
                            break;
                        }
                        //
                        int lack = threshold - count;
                        if (lack > 0)
                        {
                            List<FrameElement> clones = new List<FrameElement>();
                            while (lack > 0)
                            {
                                // Existing entries are cloned in order and then wrapped around.
                                // With threshold 8 and 3 held, indices 0, 1, 2, 0 and 1 are
                                // cloned, making 5 new frames.
                                for (int index = 0; index < count; index++)
                                {
                                    FrameElement fr = _dummyFrameBuffer.at(channel, index);
                                    if (fr != null)
                                    {
                                        clones.add(fr.clone<FrameElement>(null), null);
                                        if (--lack == 0)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                            //
                            res = true;
                            // Every clone is pushed; res becomes false if any push reports
                            // failure.
                            clones.foreach_(f => _dummyFrameBuffer?.push(f) ?? false, f => { res = false; });
                        }
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Uses the same threshold as collectDummyFrame, so a fully collected channel can supply a
        /// full round.
        /// </summary>
        public void pushDummyFrames()
        {
            pushDummyFrames(Singleton<Preference>.@get().Screen.SinglePaneDecodingThreadCount * 2);
        }
        /// <summary>
        /// Queues non-display clones of the collected dummies behind the real frames, going round
        /// the queue's channels. Processing stops once every channel is marked completed or when
        /// any channel holds fewer dummies than the threshold.
        /// </summary>
        public void pushDummyFrames(int threshold)
        {
            if (threshold > 0)
            {
                // Channels come from the real frame queue, so only channels that are being played
                // get drain frames.
                ChannelSet channels = _frameBuffer.Channels;
                int index = 0;
                ChannelSet completed = new ChannelSet();
                bool bContinue = true;
                do
                {
                    foreach (int channel in channels)
                    {
                        // A channel short of the threshold stops the whole round; a partial drain
                        // set is not queued for it.
                        if (threshold <= _dummyFrameBuffer.count(channel))
                        {
                            if (index < threshold)
                            {
                                FrameElement fr = _dummyFrameBuffer.at(channel, index++);
                                if (fr != null)
                                {
                                    FrameElement dummy = (FrameElement)fr.Clone();
                                    // Display is cleared so the loop decodes these clones but
                                    // never draws them, and recognises them in its drain check.
                                    dummy.Display = false;
                                    _frameBuffer.push(dummy);
                                }
                            }
                            else
                            {
                                completed.add(channel, null);
                            }
                            // A channel counts as completed once the shared index reaches the
                            // threshold, and the loop ends when the completed set equals the
                            // channel set.
                            bContinue = !completed.Equals(channels);
                        }
                        else
                        {
                            Profile.printScreen(-1, "Dummy Buffer Not Sufficient");
                            bContinue = false;
                        }
                        //
                        if (!bContinue)
                        {
                            break;
                        }
                    }
                } while (bContinue);
            }
        }
        //
        public Decoder Decoder { get { return _decoder; } }
        public FrameQueueMap FrameBuffer { get { return _frameBuffer; } }
        public FrameQueueMap DummyFrameBuffer { get { return _dummyFrameBuffer; } }
        public FrameElement LastFrameDrawn { get { return _lastFrameDrawn; } }
        /// <summary>
        /// Starts as PLAY; the LIVE-only branches in sync depend on this value.
        /// </summary>
        public int Mode {get {return _mode;}}
        public Action FnOnFrameDrawn { get { return _fnOnFrameDrawn; } set { _fnOnFrameDrawn = value; } }
        public Action<CameraStreamSpot, Elapse> FnOnBeforeSync { get { return _fnOnBeforeSync; } set { _fnOnBeforeSync = value; } }
        public Action<CameraStreamSpot> FnOnFrameDrawnProgress { get { return _fnOnFrameDrawnProgress; } set { _fnOnFrameDrawnProgress = value; } }
        //
        public bool DrawPendingExists { get { return _drawPendingFrame.valid() && _drawPendingDecodedResult != null; } }
        /// <summary>
        /// Same condition as shouldBreakFromSync, exposed for the pane's render wait.
        /// </summary>
        public bool ShouldBreakAllWaiting { get { return this.QuitSync || this.PauseReserved || this.Paused || this.ExitReserved; } }
        //
        public bool ExitReserved { get { return _exitReserved.toBool(); } set { _exitReserved.@set(value); } }
        public bool PauseReserved { get { return _pauseReserved.toBool(); } set { _pauseReserved.@set(value); } }
        public bool Paused { get { return _paused.toBool(); } set { _paused.@set(value); } }
        public bool QuitSync { get { return _quitSync.toBool(); } set { _quitSync.@set(value); } }
        //
        //
        //
        private bool checkPaused() { return this.Paused; }
        /// <summary>
        /// Used both while waiting for a frame and to skip the draw stage; QuitSync does not stop
        /// popping.
        /// </summary>
        private bool shouldBreakOnPopFrame() { return this.PauseReserved || this.Paused || this.ExitReserved; }
        private bool checkExitReserved() { return this.ExitReserved; }
        /// <summary>
        /// Also breaks on QuitSync, so clearBuffer can cut a sync wait short.
        /// </summary>
        private bool shouldBreakFromSync() { return this.QuitSync || this.PauseReserved || this.Paused || this.ExitReserved; }
        private bool shouldBreakFromWaiting() { return this.ShouldBreakAllWaiting; }
        private bool shouldEndPauseWait() { return !this.Paused || this.ExitReserved; } 
        //
        protected override void onDisposingManaged(bool disposing)
        {
            // A live worker is asked to exit and waited for before the queues and the decoder it
            // uses are disposed.
            if (_thread.IsAlive)
            {
                this.ExitReserved = true;
                // Setting ExitReserved also ends a pause wait and a frame wait, so the thread can
                // return from loopFunc.
                YieldK.create(() => !_thread.IsAlive);
            }
            finalizeThread();
            //
            _screen = null;
            _chronoBuffer = null;
            // Only the frame queue, the decoding map and the decoder are disposed here.
            _frameBuffer.Dispose();
            _decodingFrames.Dispose();
            _decoder.Dispose();
        }
        //
        private FrameElement _drawPendingFrame;
        /// <summary>
        /// Decoded output matched to _drawPendingFrame; DrawPendingExists needs both, and both are
        /// cleared together once the frame is drawn or dropped.
        /// </summary>
        private DecodedResult _drawPendingDecodedResult;
        /// <summary>
        /// Non-zero when the pending frame came from a dummy decode and the pane's decode buffers
        /// must be exchanged before it is shown.
        /// </summary>
        private int _drawPendingRequiresBufferSwap;
        /// <summary>
        /// Reference for sync tick gaps and for clip check-out; null means the next frame is drawn
        /// with no delay.
        /// </summary>
        private FrameElement _lastFrameDrawn;
        //
        private Thread _thread;
        /// <summary>
        /// Real frames per channel, filled by pushFrame and drained by the loop; its lock guards
        /// pushes and the count read in sync.
        /// </summary>
        private FrameQueueMap _frameBuffer;
        private FrameQueueMap _dummyFrameBuffer;
        /// <summary>
        /// Only cleared in the shown code, by clearBuffer.
        /// </summary>
        private FrameQueue _chronoBuffer;
        /// <summary>
        /// Display frames handed to the decoder and not yet drawn, keyed by channel and looked up
        /// by DTS.
        /// </summary>
        private ChannelFrameMap _decodingFrames;
        private ScreenPane _screen;
        private Stopwatch _sw;
        private Stopwatch _sw2;
        private Decoder _decoder;
        /// <summary>
        /// Guards the two pause flags together in pause() and proceed(); recursion is not allowed.
        /// </summary>
        private ReaderWriterLockSlim _pauseLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        //
        private int _mode = MODE.PLAY;
        /// <summary>
        /// Written to true by dispose and back to false when loopFunc ends.
        /// </summary>
        private int _exitReserved;
        private int _pauseReserved;
        /// <summary>
        /// Set only by the worker in pause(); proceed clears it to end the wait.
        /// </summary>
        private int _paused;
        /// <summary>
        /// Makes sync waits and render waits break, and is cleared when the queue refills or the
        /// Invalid marker is popped.
        /// </summary>
        private int _quitSync;
        /// <summary>
        /// Pause and resume callbacks are stored atomically by callers and taken once by the worker
        /// in pause().
        /// </summary>
        private Action _actionOnPaused;
        private Action _actionOnResume;
        private Action _actionOnEndOfPlay;
        private Action _fnOnFrameDrawn;
        private Action<CameraStreamSpot, Elapse> _fnOnBeforeSync;
        private Action<CameraStreamSpot> _fnOnFrameDrawnProgress;
    }
}
