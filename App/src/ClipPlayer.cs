/*
 * Drives playback of a Clip onto a ScreenPane and turns the clip's player callbacks into listener
 * notifications. The public commands (play, pause, stepping, seeking and camera changes) share the
 * _waitingCommand flag: play and pause refuse to start while it is set, and stepping, seeking and
 * setCameras pass through pause. Most commands reach the clip only after pause has stopped both
 * the screen and the loader and, if asked, rolled back to the last drawn frame. The clip then
 * reports each command through onPlayerCommandBegin and onPlayerCommandEnd, whose handlers run
 * one-shot actions left in the _fnOn* fields, pause the screen and clear _waitingCommand. Frames
 * arrive through onPlayerFrameLoaded, which resumes a paused screen and feeds the clip buffer
 * controller.
 */
using System;
using sdk;

namespace solnevo
{
    public class ClipPlayer : DisposableBase, IClipPlayerListener
    {
        Clip _clip;
        ScreenPane _screen;

        /// <summary>
        /// _fnOnPlayBegin and _fnOnPlayEnd are taken and cleared by onPlayBegin and onPlayEnd when
        /// the clip reports PLAY begin and end.
        /// </summary>
        Action _fnOnPlayBegin;
        Action _fnOnPlayEnd;

        /// <summary>
        /// Set while a command is in flight; cleared by whichever completion or failure path ends
        /// that command.
        /// </summary>
        int _waitingCommand;
        /// <summary>
        /// Last speed reported by onPlayerSpeedChanged; zero means the loader is stopped.
        /// </summary>
        int _speed;
        int _allowRollback;

        /// <summary>
        /// _fnOnResume and _fnOnFirstEnd are cleared as they are taken; onMoveToEnd runs
        /// _fnOnMoveEnd without clearing it.
        /// </summary>
        Action _fnOnResume;
        Action _fnOnFirstEnd;
        Action _fnOnMoveEnd;

        /// <summary>
        /// Holds the STORAGE_PLAYBACK_CMD between its begin and end callbacks and -1 otherwise; at
        /// the end it moves into _previousCommand, which prev and next read to decide on a
        /// rollback.
        /// </summary>
        int _currentCommand = -1;
        int _previousCommand = -1;

        /// <summary>
        /// Set while pause stops the loader, so onPlayerFrameLoaded does not call proceed on the
        /// screen during that step.
        /// </summary>
        int _blockProceed;
        Func<Time, Spot> _fnSelectSpot;

        IClipPlayerCommandListener _listener;

        public Boolean AllowRollback { get => _allowRollback.toBool(); set => _allowRollback.set(value); }

        /// <summary>
        /// The screen's state takes precedence; without a screen, the loader's speed decides.
        /// </summary>
        public Boolean Paused => _screen?.Paused ?? LoaderPaused;
        public Boolean LoaderPaused { get => _speed == 0; } 

        public Action FnOnResume { set => _fnOnResume = value; get => _fnOnResume; }
        public Action FnOnPlayBegin { set => _fnOnPlayBegin = value; get => _fnOnPlayBegin; }
        public Action FnOnPlayEnd { set => _fnOnPlayEnd = value; get => _fnOnPlayEnd; }
        public Action FnOnFirstEnd { set => _fnOnFirstEnd = value; get => _fnOnFirstEnd; }
        public Action FnOnMoveEnd { set => _fnOnMoveEnd = value; get => _fnOnMoveEnd; }

        public int CurrentCommand { set => _currentCommand = value; get => _currentCommand; }
        public int PreviousCommand { set => _previousCommand = value; get => _previousCommand; }

        public bool WaitingCommand { get => _waitingCommand.toBool(); set => _waitingCommand.set(value); }
        public Func<Time, Spot> FnSelectSpot { set => _fnSelectSpot = value; get => _fnSelectSpot; }
        
        public ClipPlayer(Clip clip, ScreenPane screen, IClipPlayerCommandListener listener)
        {
            _clip = clip;
            // Registers this instance as the clip's player listener, so the clip calls the
            // IClipPlayerListener methods below.
            _clip.setPlayerListener(this);

            _screen = screen;
            _listener = listener;
        }

        public Boolean setCameras(ChannelSet cameras, Boolean locked = false) => _la.access(true, setCameras, cameras, locked);
        /// <summary>
        /// Runs inside pause with no rollback and no play command entailed, so the waiting flag is
        /// already cleared when this body runs. When the clip accepts the new selection, the buffer
        /// streams, pane map and layout follow it, and the clip moves to its first frame;
        /// onFirstEnd then runs _fnOnFirstEnd to tell the listener.
        /// </summary>
        public Boolean setCameras(ChannelSet cameras) => pause(() =>
        {
            var ret = false;
            if (_clip is not null && _screen is not null)
            {
                var c0 = _clip.selected(true) ?? new();
                var c1 = _clip.cameras(true) ?? new();

                if (_clip.scope().valid()) _clip.setPlayScope(_clip.scope());
                var same = c1.Contains((int)cameras);
                // Nothing changes unless same holds and the request differs from the current
                // selection; in every other case ret stays false.
                if (same && cameras != c0)
                {
                    _fnOnFirstEnd = () => _listener?.onClipPlayerSetCameras(); 
                    if (ret = _clip.setSelected(cameras))
                    {
                        _screen.Actuator.setBufferChannelStreamSet(cameras); 
                        _screen.setChannelPaneMap(cameras);

                        // The layout follows the pane count and is switched only when its id
                        // differs from the current one.
                        var lid = ScreenLayout.getNearestSquareLayoutFromPaneCount(cameras.Count);
                        if (_screen.LayoutId != lid) _screen.setLayout(lid);

                        ret = _clip.first();
                    }
                    else
                    {
                        // On rejection, the pane map and buffer stream set are cleared rather than
                        // left on the old cameras.
                        _screen.setChannelPaneMap(null);
                        _screen.Actuator.setBufferChannelStreamSet(null);
                    }

                    // Drops the pending first-end action, so a later FIRST does not report a
                    // camera change that failed.
                    if (!ret) Reference.nullify(ref _fnOnFirstEnd);
                }
            }

            // A failure ends the command here, since no command callback will come to clear the
            // flag.
            if (!ret) _waitingCommand.set(false);
            return ret;

        }, false, false, false);        
        public Boolean setCamerasImpl(ChannelSet cameras, RollbackInfo rbi, Boolean locked = false) => _la.access(setCamerasImpl, cameras, rbi, locked);
        /// <summary>
        /// Does not go through pause and does not check the waiting flag. Under the clip lock, it
        /// selects the cameras, passing the rollback info only when it is valid. If the loader is
        /// paused, it then moves to the first frame, so that onFirstEnd notifies the listener.
        /// </summary>
        public Boolean setCamerasImpl(ChannelSet cameras, RollbackInfo rbi)
        {
            var ret = false;

            Action fnOnMovedToFirstEnd = () => _listener?.onClipPlayerSetCameras();
            Action fnOnFailed = () => _waitingCommand.set(false);

            using (_clip.Lock.guard(true))
            {
                if (_clip is not null && _clip.opened())
                {
                    _fnOnFirstEnd = fnOnMovedToFirstEnd;

                    // && binds tighter than =, so ret is setSelected(...) && LoaderPaused; a
                    // running loader counts as failure even when the selection was applied.
                    if (ret = _clip.setSelected(cameras, rbi?.Valid == true ? rbi : null) && LoaderPaused)
                    {
                        if (!(ret = _clip.first()))
                        {
                            Reference.nullify(ref _fnOnFirstEnd);
                        }
                    }
                    else Reference.nullify(ref _fnOnFirstEnd);
                }
            }

            // Every failure clears the waiting flag; on success, onFirstEnd clears it.
            if (!ret) fnOnFailed.invoke();
            return ret;
        }

        public bool play(Action fnOnResume = null, Boolean locked = false) => _la.access(play, fnOnResume, locked);
        /// <summary>
        /// The for loop runs at most once and serves as a breakable block. Nothing happens unless
        /// the clip is open and paused and no other command holds the waiting flag.
        /// </summary>
        public bool play(Action fnOnResume = null)
        {
            var ret = false;
            
            for (;_clip.opened() && Paused;)
            {
                if (_waitingCommand.set(true)) break;

                // While playing, onPlayerRequireRollbackInfo hands out no rollback info.
                AllowRollback = false;

                Action fnOnBegin = () =>
                {
                    _listener?.onClipPlayerPlayBegin();

                    // Restores the decoding thread count that clearBuffer drops to one: layout 0
                    // uses the single-pane preference, and any other layout uses the multi-pane
                    // one.
                    var threadCount = _screen.LayoutId == 0 ? Singleton<Preference>.get().Screen.SinglePaneDecodingThreadCount : Singleton<Preference>.get().Screen.MultiPaneDecodingThreadCount;
                    _screen.setPanesDecodingThreadCount(threadCount);

                    // Stored for onPlayerFrameLoaded, which passes it once to the screen's proceed
                    // and clears it.
                    FnOnResume = fnOnResume;
                    _waitingCommand.set(false);
                };
                
                Action fnOnFailed = () =>
                {
                    _listener?.onClipPlayerPlayEnd();
                    _waitingCommand.set(false);
                };

                // When the loader is paused, the begin action moves into _fnOnPlayBegin and the
                // local is cleared, so it runs from onPlayBegin once the clip reports PLAY begin.
                // When the loader is already running, the local is kept and runs at once below.
                if (LoaderPaused)
                {
                    _fnOnPlayBegin = Reference.nullify(ref fnOnBegin);                    

                    if (!(ret = _clip.play()))
                    {
                        fnOnFailed.invoke();
                        break;
                    }
                }
                else
                {
                    ret = true;
                }

                if (ret) fnOnBegin.invoke();
                break;
            }

            return ret;
        }
        public bool pause(Func<bool> fnOnPaused, Boolean requiresRollback = false, Boolean playCommandEntailed = false, Boolean locked = false) => _la.access(pause, fnOnPaused, requiresRollback, playCommandEntailed, locked);
        /// <summary>
        /// When the screen is still playing, the screen's pause callback stops the loader and
        /// continues later, and true is returned at once. When the screen is already paused, the
        /// follow-up runs now and its result is returned.
        /// </summary>
        public bool pause(Func<bool> fnOnPaused, Boolean requiresRollback, Boolean playCommandEntailed) 
        {
            var ret = false;
            
            for (;_clip.opened();)
            {
                // With doRollback, moves the loader back to the last drawn frame and runs
                // fnOnPaused after that move. Without a callback, it only ends the command.
                // Otherwise it reports play end and calls fnOnPaused; when playCommandEntailed is
                // set, the waiting flag stays set, because the step or seek command's end handler
                // clears it.
                var fnAfterPaused = new Func<bool, bool>((bool doRollback) => {

                    var isEmbeded = playCommandEntailed;

                    var ret = false;
                    if (doRollback)
                    {
                        // fnOnPaused becomes the move-end action, so it runs from onMoveToEnd
                        // after rollback's MOVE_TO has ended.
                        if(!(ret = rollback(_screen.LastFrameDrawn?.CameraSpot, () => fnOnPaused?.Invoke())))
                        {
                            Profile.printGeneral(-1, "failed rollback by move");

                            _listener?.onClipPlayerPlayEnd();
                            _waitingCommand.set(false);
                        }                        
                    }
                    else if(ret = fnOnPaused == null)
                    {
                        _listener?.onClipPlayerPlayEnd();
                        _waitingCommand.set(false);
                    }
                    else
                    {
                        _listener?.onClipPlayerPlayEnd();

                        if (isEmbeded)
                        {                            
                             ret = fnOnPaused();
                        }
                        else
                        {
                            _waitingCommand.set(false);
                            
                            ret = fnOnPaused();
                        }
                    }

                    return ret;
                });

                // A command arriving while another is waiting is refused and returns false.
                if (_waitingCommand.set(true)) 
                {
                    Profile.printProtocol(-1, "[error] ClipPlayer.pause - waiting command"); 
                    break; 
                }

                if (Paused is false)
                {
                    Action fnPaused = () =>
                    {
                        if (LoaderPaused is false)
                        {
                            _blockProceed.set(true);

                            if(_clip.pause())
                            {
                                YieldK.create(() => LoaderPaused);
                            }
                            else Profile.printProtocol(-1, "clip is not paused but pause command failed");

                            _blockProceed.set(false);
                        }

                        // Runs once both the screen and the loader are stopped, or after the pause
                        // attempt failed and was logged.
                        fnAfterPaused(requiresRollback);
                    };
                    
                    _screen.pause(fnOnScreenPaused: fnPaused);

                    ret = true;
                }
                else ret = fnAfterPaused(requiresRollback);
                    
                break;
            }

            return ret;
        }

        /// <summary>
        /// Reseeds the clip buffer controller from the given camera spot under its lock, then moves
        /// the loader to that spot. fnOnMoveEnd waits in _fnOnMoveEnd for onMoveToEnd's
        /// RollbackByMoving branch. Returns false for a null or invalid spot, a missing controller
        /// or a failed move.
        /// </summary>
        public bool rollback(CameraSpot cs, Action fnOnMoveEnd = null)
        {
            var ret = false;

            if (cs?.Valid == true)
            {
                var cbc = _screen.ClipBufferController;
                if (cbc is not null)
                {
                    using (cbc.Lock.guard(true))
                    {
                        cbc.reset();
                        cbc.update(cs, true);

                        ret = true;
                    }
                }

                if (ret)
                {
                    _fnOnMoveEnd = fnOnMoveEnd;
                    if(!(ret = _clip.move(cs.Spot)))
                    {
                        Reference.nullify(ref _fnOnMoveEnd);
                        Profile.printGeneral(-1, "failed rollback by move");
                    }
                }
            }

            return ret;
        }

        public bool prev(Boolean locked = false) => _la.access(prev, locked);
        /// <summary>
        /// If the last finished command was neither a step nor a move, for example PLAY, the pause
        /// first rolls back to the last drawn frame. Unlike next, it leaves AllowRollback
        /// unchanged.
        /// </summary>
        public bool prev()
        {
            var fnOnPaused = new Func<bool>(() =>
            {
                // Paused is checked again, since the follow-up can run later from the screen's
                // pause callback.
                var ret = Paused && _clip.prev();
                if (!ret) _waitingCommand.set(false);
                return ret;
            });
            
            var cmd = PreviousCommand;
            var requiresRollback = cmd.IsStepCommand() is false && cmd.IsMoveCommand() is false;
            return pause(fnOnPaused, requiresRollback, true);
        }

        public bool next(Boolean locked = false) => _la.access(next, locked);
        /// <summary>
        /// Like prev in the forward direction, but it also enables AllowRollback, so the clip can
        /// ask for rollback info.
        /// </summary>
        public bool next() 
        {
            AllowRollback = true;

            var fnOnPaused = new Func<bool>(() =>
            {
                var ret = Paused && _clip.next();
                if (!ret) _waitingCommand.set(false);
                return ret;
            });
           
            var cmd = PreviousCommand;
            var requiresRollback = cmd.IsStepCommand() is false && cmd.IsMoveCommand() is false;
            return pause(fnOnPaused, requiresRollback, true);
        }

        public bool first(Boolean locked = false) => _la.access(first, locked);
        /// <summary>
        /// Unlike prev and next, it never rolls back first; it also enables AllowRollback.
        /// </summary>
        public bool first() 
        {
            AllowRollback = true;

            var fnOnPaused = new Func<bool>(() =>
            {
                var ret = Paused && _clip.first();
                if (!ret) _waitingCommand.set(false);
                return ret;
            });
            
            return pause(fnOnPaused, requiresRollback: false, playCommandEntailed: true);
        }
        
        public bool last(Boolean locked = false) => _la.access(last, locked);
        /// <summary>
        /// Seeks to the clip's last frame after pausing, with no rollback.
        /// </summary>
        public bool last() 
        {            
            var fnOnPaused = new Func<bool>(() =>
            {
                var ret = Paused && _clip.last();
                if (!ret) _waitingCommand.set(false);
                return ret;
            });
            
            return pause(fnOnPaused, requiresRollback: false, playCommandEntailed: true);
        }

        public bool move(Spot spot, Boolean locked = false) => _la.access(move, spot, locked);
        /// <summary>
        /// Moves the loader to the given spot after pausing; failure clears the waiting flag.
        /// </summary>
        public bool move(Spot spot)
        {
            var fnOnPaused = new Func<bool>(() =>
            {
                var ret = Paused && _clip.move(spot);
                if (!ret) _waitingCommand.set(false);
                return ret;
            });
            
            return pause(fnOnPaused, requiresRollback: false, playCommandEntailed: true);
        }
        
        public bool goTo(Boolean locked = false) => _la.access(goTo, locked);
        /// <summary>
        /// Re-seeks to the spot that FnSelectSpot picks for the time of the last drawn frame. It
        /// fails and clears the waiting flag when nothing was drawn or the picked spot is invalid.
        /// </summary>
        public bool goTo() 
        {
            var fnOnPaused = new Func<bool>(() =>
            {
                var ret = false;

                if(Paused)
                {
                    var cs = _screen.LastFrameDrawn?.CameraSpot;
                    if (cs != null && cs.Valid)
                    {
                        var time = cs.Spot.Time;
                        var spot = FnSelectSpot.invoke(time);
                        if (spot.valid())
                        {
                            ret = _clip.move(spot);
                        }
                    }
                }

                if (!ret) _waitingCommand.set(false);
                return ret;
            });
            
            return pause(fnOnPaused, requiresRollback: false, playCommandEntailed: true);
        }
        
        /// <summary>
        /// The frame buffer keeps receiving its current channels minus blockChs.
        /// </summary>
        public void blockFramesForChannels(ChannelSet blockChs)
        {
            var bufChs = new ChannelSet(_screen.Actuator.FrameBuffer.Channels);
            bufChs -= blockChs;
            _screen.Actuator.setBufferChannelStreamSet(bufChs);
        }

        protected override void onDisposingManaged(bool disposing)
        {
            // Clears _screen first, so later null checks on _screen skip it, then disables that
            // screen's buffer controller.
            Reference.nullify(ref _screen)?.ClipBufferController.enable(false);

            base.onDisposingManaged(disposing);
        }

        /// <summary>
        /// A paused screen is resumed with the pending resume action unless pause is stopping the
        /// loader. Non-B video frames from one of the clip's cameras then update that pane's
        /// fisheye state and are checked into the buffer controller.
        /// </summary>
        public void onPlayerFrameLoaded(FrameElement frame)
        {
            if (_screen is not null)
            {  
                if (_screen.Paused)
                {
                    Profile.printProtocol(-1, "ClipPlayer.onPlayerFrameLoaded {0}", (STORAGE_PLAYBACK_CMD)_currentCommand);

                    if(!_blockProceed.toBool())
                    _screen?.proceed(Reference.nullify(ref _fnOnResume));
                }

                if(frame?.IsVideo == true && !frame.FrameType.isBFrame())
                {
                    if(frame.Display) Profile.printProtocol(1, "onPlayerFrameLoaded - {0} / Disp.({1})", frame, frame.Display);
                    
                    using (Lock.guard(false))
                    {
                        var camera = frame.HostCamera;
                        var cameras = _clip.cameras(true);
                        if (cameras is not null && cameras.Contains(camera))
                        {
                            var p = _screen.paneByHostCamera(camera);
                            if(p is not null)
                            {
                                var has = p.Dewarp.Has;
                                p.Dewarp.Has = frame.FishEyeInfo.Has;
                                // The mount is copied only when fisheye first appears for the
                                // pane, so later frames do not overwrite it.
                                if (!has && p.Dewarp.Has) p.Dewarp.Mount = frame.FishEyeInfo.Mount;
                            }

                            var cbc = _screen.ClipBufferController;
                            if (cbc is not null)
                            {
                                // Installed once per controller: resume only plays a paused
                                // loader, and pause only pauses a running one, so a redundant call
                                // returns false.
                                if (cbc.FnResume == null) cbc.FnResume = (RollbackInfo rbi) => (LoaderPaused && _clip.play(true));
                                if (cbc.FnPause == null) cbc.FnPause = (RollbackInfo rbi) => (LoaderPaused == false && _clip.pause(rbi, true));
                            }

                            _screen.ClipBufferController?.checkIn(frame);
                        }
                        else
                        {
                            Profile.printProtocol(-1, "cameras != null && cameras.Contains(camera) is false : cameras : {0}, camera : {1}",
                                cameras, camera);
                        }
                    }   
                }
            }
        }
        public void onPlayerCommandBegin(STORAGE_PLAYBACK_CMD cmd)
        {
            Profile.printProtocol(-1, "Begin of {0}", cmd);
            switch (cmd)
            {
                case STORAGE_PLAYBACK_CMD.PAUSE: onPauseBegin(); break;
                case STORAGE_PLAYBACK_CMD.PLAY: onPlayBegin(); break;
                case STORAGE_PLAYBACK_CMD.PREV: onPrevBegin(); break;
                case STORAGE_PLAYBACK_CMD.NEXT: onNextBegin(); break;
                case STORAGE_PLAYBACK_CMD.FIRST: onFirstBegin(); break;
                case STORAGE_PLAYBACK_CMD.LAST: onLastBegin(); break;
                case STORAGE_PLAYBACK_CMD.MOVE_TO: onMoveToBegin(); break;
                case STORAGE_PLAYBACK_CMD.ROLLBACK: onRollbackBegin(); break;                
            }
            // Set after the begin handler; onPlayerEndOfPlay reads it to tell PLAY from step
            // commands.
            _currentCommand = (int)cmd;
        }
        public void onPlayerCommandEnd(STORAGE_PLAYBACK_CMD cmd)
        {
            Profile.printProtocol(-1, "  End of {0} ", cmd);
            switch (cmd)
            {
                case STORAGE_PLAYBACK_CMD.PAUSE: onPauseEnd(); break;
                case STORAGE_PLAYBACK_CMD.PLAY: onPlayEnd(); break;                
                case STORAGE_PLAYBACK_CMD.PREV: onPrevEnd(); break;
                case STORAGE_PLAYBACK_CMD.NEXT: onNextEnd(); break;
                case STORAGE_PLAYBACK_CMD.FIRST: onFirstEnd(); break;                
                case STORAGE_PLAYBACK_CMD.LAST: onLastEnd(); break;
                case STORAGE_PLAYBACK_CMD.MOVE_TO: onMoveToEnd(); break;
                case STORAGE_PLAYBACK_CMD.ROLLBACK: onRollbackEnd(); break;
            }
            // The current command becomes the previous one, and the current command goes back to
            // -1.
            _previousCommand = _currentCommand.exchange(-1);
        }
        public void onPlayerRequireRollbackInfo(RollbackInfo rb)
        {
            // Only while allowed (set by next and first, cleared by play) does rb receive the last
            // drawn frame's camera and spot; otherwise rb is left as it is.
            if(AllowRollback)
            {
                var cs = _screen.LastFrameDrawn?.CameraSpot;
                if (cs != null) rb.set(cs.Camera, cs.Spot);
            }
        }
        public void onPlayerNoFrameLoaded()
        {
        }
        public void onPlayerSpeedChanged(int speed)
        {
            _speed.exchange(speed);
        }

        /// <summary>
        /// During PLAY, drains the screen: dummy frames and an End marker are pushed, and at the
        /// marker the decoder is reset and the screen paused. _fnOnPlayEnd is then armed to report
        /// play end. If the clip does not take the end notice, that action runs at once when the
        /// loader is stopped; otherwise the clip is paused and the action waits for onPlayEnd.
        /// </summary>
        public void onPlayerEndOfPlay()
        {
            if (CurrentCommand == (int)STORAGE_PLAYBACK_CMD.PLAY)
            {
                if (_screen is not null && _clip is not null)
                {
                    Action fnOnScreenPaused = () =>
                    {
                        Action fnOnExhibitionFinished = () =>
                        {
                            _listener?.onClipPlayerPlayEnd();

                            _waitingCommand.set(false);
                        };

                        _fnOnPlayEnd = fnOnExhibitionFinished;                        

                        if (!_clip.notifyEndOfPlay())
                        {
                            if(LoaderPaused)
                            {
                                Reference.nullify(ref _fnOnPlayEnd).invoke();
                            }
                            else
                            {
                                _clip.pause();
                            }
                        }
                    };

                    _screen.Actuator.pushDummyFrames();
                    _screen.proceed(null).setActionOnEndOfPlay(() =>
                    {
                        _screen.Actuator.resetDecoder();
                        _screen.pause(fnOnScreenPaused: fnOnScreenPaused, blocked: true);
                    }).push(FrameElement.End);                                         
                }
            }
            else if (_waitingCommand.set(false))
            {
                // Outside PLAY, the end only clears the waiting flag; this logs when set(false)
                // reports true.
                Profile.printProtocol(-1, "reached end of play through step command");
            }
        }
        
        public void onPlayerError(PLAY_ERROR ec)
        {
            _listener?.onClipPlayerError((int)ec); 
        }

        protected void onPlayBegin()
        {
            // Taken and cleared before running, so a repeated PLAY begin does nothing.
            if (Reference.nullify(ref _fnOnPlayBegin) is Action fn) fn.invoke();
        }

        protected void onPlayEnd()
        {
            Reference.nullify(ref _fnOnPlayEnd).invoke();
        }

        protected void onPrevBegin()
        {
            // Backward steps discard buffered frames and reset the controller before the listener
            // is told.
            clearBuffer();
            _screen?.ClipBufferController.reset();

            _listener?.onClipPlayerPrevBegin();
        }
        protected void onPrevEnd()
        {
            Action fnOnOperationEnd = () =>
            {
                _listener?.onClipPlayerPrevEnd();
                _waitingCommand.set(false);
            };

            pauseScreenOnCommandEnd(fnOnOperationEnd);
        }
        protected void onNextBegin()
        {
            _listener?.onClipPlayerNextBegin();
        }
        protected void onNextEnd()
        {
            Action fnOnOperationEnd = () =>
            {
                _listener?.onClipPlayerNextEnd();
                _waitingCommand.set(false);
            };

            pauseScreenOnCommandEnd(fnOnOperationEnd);
        }
        protected void onFirstBegin()
        {
            clearBuffer();
            _screen.ClipBufferController.reset();

            _listener?.onClipPlayerFirstBegin();
        }
        /// <summary>
        /// After reporting and clearing the waiting flag, runs the one-shot action that setCameras
        /// or setCamerasImpl left for this FIRST.
        /// </summary>
        protected void onFirstEnd()
        {
            Action fnOnOperationEnd = () =>
            {
                _listener?.onClipPlayerFirstEnd();
                _waitingCommand.set(false);

                Reference.nullify(ref _fnOnFirstEnd).invoke();
            };

            pauseScreenOnCommandEnd(fnOnOperationEnd);
        }
        protected void onLastBegin()
        {
            clearBuffer();
            _screen.ClipBufferController.reset();

            _listener?.onClipPlayerLastBegin();
        }
        protected void onLastEnd()
        {
            Action fnOnOperationEnd = () => 
            {
                _listener?.onClipPlayerLastEnd();
                _waitingCommand.set(false);
            };

            pauseScreenOnCommandEnd(fnOnOperationEnd);
        }
        protected void onMoveToBegin()
        {
            clearBuffer();

            // A move made while the controller is in RollbackByMoving keeps the controller's state
            // and is not reported to the listener.
            if(!_screen.ClipBufferController.RollbackByMoving)
            {
                _screen.ClipBufferController.reset();
                _listener?.onClipPlayerMoveBegin();
            }            
        }
        /// <summary>
        /// A rollback move ends by clearing RollbackByMoving and running _fnOnMoveEnd, which leaves
        /// the waiting flag to that follow-up. A normal move resets the controller, notifies the
        /// listener and clears the flag.
        /// </summary>
        protected void onMoveToEnd() 
        {
            Action fnOnOperationEnd = () =>
            {
                if (_screen.ClipBufferController.RollbackByMoving)
                {
                    _screen.ClipBufferController.RollbackByMoving = false;                    
                    _fnOnMoveEnd.invoke();
                }
                else 
                {
                    _screen.ClipBufferController?.reset(true);

                    _listener?.onClipPlayerMoveEnd();
                    _waitingCommand.set(false);
                }
            };

            pauseScreenOnCommandEnd(fnOnOperationEnd);
        } 
        protected void onPauseBegin() { }
        protected void onPauseEnd() { }
        protected void onRollbackBegin() { }
        protected void onRollbackEnd() { }

        /// <summary>
        /// Besides clearing frames, drops each pane to one decoding thread; play's begin action
        /// raises the count again.
        /// </summary>
        protected void clearBuffer()
        {
            if (_screen is not null)
            {
                _screen.clearBuffer();
                _screen.setPanesDecodingThreadCount(1);
            }
        }

        protected void pauseScreenOnCommandEnd(Action fnOnOperationEnd = null)
        {
            // When the screen is already paused, fnOnOperationEnd is called at once, or the
            // waiting flag is cleared when there is none.
            if (!_screen.paused())
            {
                // When the screen is still playing, an End marker is pushed, and on reaching it
                // the screen pauses without resetting its last frame, then runs fnOnOperationEnd.
                Action fnOnScreenPaused = () =>
                {
                    if (fnOnOperationEnd == null)
                    {
                        fnOnOperationEnd = () =>
                        {
                            _waitingCommand.set(false);
                        };
                    }

                    _screen.pause(false, null, null, fnOnOperationEnd, resetLastFrame: false);
                };

                _screen.setActionOnEndOfPlay(fnEOP : fnOnScreenPaused).push(FrameElement.End);
            }
            else if (fnOnOperationEnd is not null) fnOnOperationEnd();
            else _waitingCommand.set(false);
        }
    }

    public static class ClipPlayerExtension
    {
        /// <summary>
        /// A null player counts as paused.
        /// </summary>
        public static Boolean paused(this ClipPlayer player) => player?.Paused ?? true;
    }
}
