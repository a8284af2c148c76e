/*
 * Watches WMI for USB controller devices being added or removed. When the license check through
 * Core fails, it hands startLicenseCheckTimer to the pause callback via sdk.Invoker. A one-second
 * dispatcher timer then re-checks the license on each tick. On success the timer stops and the
 * resume callback runs; every tick also reports the result to the enable-open callback and shows
 * or hides a timed yes/no AlertBox. Closing that box stops the timer and watcher and invokes the
 * close-owner callback.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Management;

namespace solnevo
{
    public class LicenseChecker
    {
        private Window _owner;
        private WqlEventQuery _querier;
        private DispatcherTimer _timer;
        private ManagementEventWatcher _watcher;
        private AlertBox _timerBox;
        /// <summary>
        /// Receives a Func&lt;bool&gt;; the watcher handler passes it startLicenseCheckTimer
        /// through sdk.Invoker.invoke.
        /// </summary>
        private Func<Func<bool>, bool> _pauseFn;
        private Func<bool> _resumeFn;
        private Action<bool> _enableOpenFn;
        private Action _closeOwnerFn;
        /// <summary>
        /// These three flags are set by event handlers and polled by the predicates given to
        /// sdk.YieldK.create when a teardown runs with sync.
        /// </summary>
        private bool _watcherStarted;
        private bool _watcherDisposed;
        private bool _timerBoxClosed;
        /// <summary>
        /// Leaves all callbacks null; they can be assigned later through the properties, which the
        /// handlers read at call time.
        /// </summary>
        public LicenseChecker(Window owner = null, bool start = false): this(owner, null, null, null, null, start) 
        {

        }
        public LicenseChecker(Window owner = null, Func<Func<bool>, bool> pauseFn = null, Func<bool> resumeFn = null, 
            Action<bool> enableOpenFn = null, Action closeOwnerFn = null, bool start = false)
        {
            _owner = owner;
            _pauseFn = pauseFn;
            _resumeFn = resumeFn;
            _enableOpenFn = enableOpenFn;
            _closeOwnerFn = closeOwnerFn;
            init(start);
        }
        private void init(bool start = false)
        {
            // Instance operation events cover creation, deletion and modification of any
            // Win32_USBControllerDevice; WMI polls for them every second.
            _querier = new WqlEventQuery("__InstanceOperationEvent", "TargetInstance ISA 'Win32_USBControllerDevice' ");
            _querier.WithinInterval = TimeSpan.FromSeconds(1);
            _watcher = new ManagementEventWatcher(_querier);
            _watcher.EventArrived += onWatcherEventArrived;
            _watcher.Stopped += onWatcherStopped;
            _watcher.Disposed += onWatcherDisposed;
            
            // Without an owner no timer exists, so startLicenseCheckTimer returns false and
            // license re-checks never run.
            if (_owner != null )
            {
                _timer = new DispatcherTimer(DispatcherPriority.Normal, _owner.Dispatcher);
                _timer.Tick += onTimerTick;
                _timer.Interval = TimeSpan.FromMilliseconds(1000);
                _timer.Stop();
            }
            if (start)
            {
                _watcher.Start();
                _watcherStarted = true;
                startLicenseCheckTimer();
            }
        }
        /// <summary>
        /// Stops the timer first so no tick can reshow the box. It then disposes the watcher and
        /// closes the box, waiting at each step for the matching handler to set its flag.
        /// </summary>
        public void reset()
        {
            finalizeCheckTimer();
            finalizeWatcher(true);
            closeTimerBox(true);
        }
        private void onWatcherDisposed(object s, EventArgs e)
        {
            _watcherDisposed = true;
        }
        private void onWatcherStopped(object s, StoppedEventArgs e)
        {
            _watcherStarted = false;
        }
        protected void resetWatcher(bool sync = false)
        {
            if (_watcher != null)
            {
                _watcher.Stop();
                if(sync)
                {
                    // Waits until onWatcherStopped clears _watcherStarted.
                    sdk.YieldK.create(() => !_watcherStarted, true); 
                }
            }
        }
        protected void finalizeWatcher(bool sync = false)
        {
            resetWatcher(sync);
            // The disposed flag keeps Dispose from being called twice on the same watcher.
            if (_watcher != null && !_watcherDisposed)
            {
                _watcher.Dispose();
                if(sync)
                {
                    sdk.YieldK.create(() => _watcherDisposed, true);
                    _watcher = null;
                }
                else
                {
                    // Without sync, the Disposed handler is detached before the reference is
                    // dropped.
                    _watcher.Disposed -= onWatcherDisposed;
                    _watcher = null;
                }
            }
        }
        protected void resetCheckTimer()
        {
            if(_timer != null && _timer.IsEnabled)
            {
                _timer.Stop();
            }
        }
        protected void finalizeCheckTimer()
        {
            resetCheckTimer();
            // Stops the timer before clearing the field through sdk.Reference.nullify.
            sdk.Reference.nullify(ref _timer);
        }
        /// <summary>
        /// Hiding acts only on a visible box and keeps the instance for reuse. Showing creates the
        /// box once and then restarts it with the given timeout only if it is not already visible.
        /// </summary>
        public void showHideTimerBox(bool show = true, int timeout = 10)
        {
            if(!show)
            {
                if(_timerBox != null && _timerBox.IsVisible)
                {
                        _timerBox.resetMessage();
                        _timerBox.resetTimer();
                        _timerBox.hide();
                }
            }
            else
            {
                if(_timerBox == null)
                {
                    _timerBox = new AlertBox(_owner, (int)WindowName.WN_DEVICE_LICENSE_TIMEOUT, (int)SayType.ST_YESNO, timeout, 1);
                    // The visibility handler is attached only when the box is created.
                    _timerBox.IsVisibleChanged += new DependencyPropertyChangedEventHandler(onTimerBoxVisibilityChanged);
                }
                if(_timerBox != null && !_timerBox.IsVisible)
                {
                    _timerBox.Closed += new EventHandler(onTimerBoxClosed);
                    _timerBox.TimeOut = timeout;
                    _timerBox.show();
                    _timerBox.startTimer();
                }
            }
        }
        /// <summary>
        /// Mirrors box visibility into ForwardClose; owners that are not a MainWindow are ignored.
        /// </summary>
        private void onTimerBoxVisibilityChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            bool vis = (bool)e.NewValue;
            var m = _owner as MainWindow;
            if(m != null)
            {
                m.ForwardClose = vis;
            }
        }
        private void closeTimerBox(bool sync = false)
        {
            if(_timerBox != null )
            {
                _timerBox.close(true);
                if(sync)
                {
                    // Waits until onTimerBoxClosed sets _timerBoxClosed.
                    sdk.YieldK.create(() => _timerBoxClosed, true);
                }
            }
        } 
        #region TimerIns
        private void onWatcherEventArrived(object s, EventArrivedEventArgs e)
        {
            string evName;
            // A null e or a missing class path yields an empty name, which matches neither event
            // class below.
            evName = e?.NewEvent?.ClassPath.ClassName ?? "";
            // Modification events are ignored; only a device being added or removed triggers a
            // license check.
            if (evName == "__InstanceCreationEvent" || evName == "__InstanceDeletionEvent")
            {
                var core = Core.get();
                if (!core.checkLicenseWibuKey(VersionInfo.get().WibuKeyType))
                {
                    sdk.Invoker.invoke(PauseFn, startLicenseCheckTimer);
                }
            }
        }
        private bool startLicenseCheckTimer()
        {
            bool ret = false;
            if (_timer != null)
            {
                if (!_timer.IsEnabled)
                {
                    _timer.Start();
                }
                // Reports whether the timer is running after the call, which is false when no
                // owner was given.
                ret = _timer.IsEnabled;
            }
            return ret;
        }
        private bool stopLicenseCheckTimer()
        {
            bool ret = false;
            if (_timer != null)
            {
                if (_timer.IsEnabled)
                {
                    _timer.Stop();
                }
                // The box is hidden only once the timer is confirmed stopped.
                ret = !_timer.IsEnabled;
                if (ret)
                {
                    showHideTimerBox(false, 10);
                }
            }
            return ret;
        }
        /// <summary>
        /// With a license present, the timer stops, resume runs, EnableOpenFn gets true and the box
        /// hides. Without one, the timer keeps ticking each second, EnableOpenFn gets false and the
        /// box is shown with a 10-second timeout; later ticks leave an already visible box alone.
        /// </summary>
        private void onTimerTick(object s, EventArgs e)
        {
            var core = Core.get();
            var hasLic = core.checkLicenseWibuKey(VersionInfo.get().WibuKeyType);
            if (hasLic)
            {
                resetCheckTimer();
                var resume = ResumeFn;
                if (resume != null)
                {
                    sdk.Invoker.invoke(resume);
                }
            }
            sdk.Invoker.invoke(EnableOpenFn, hasLic);
            showHideTimerBox(!hasLic, 10);
        }
        /// <summary>
        /// Clearing _timerBox makes the next show build a new box. The watcher is stopped without
        /// waiting.
        /// </summary>
        private void onTimerBoxClosed(object s, EventArgs e)
        {
            resetCheckTimer();
            resetWatcher();
            _timerBox = null;
            _timerBoxClosed = true;
            sdk.Invoker.invoke(CloseOwnerFn);
        }
        /// <summary>
        /// With instantly the timeout is 1 instead of 10. With real, a box is prepared without
        /// being shown and the watcher handler is called directly; otherwise the box is shown at
        /// once.
        /// </summary>
        public void invalidate(bool real = false, bool instantly = false)
        {
            int timeout = instantly ? 1 : 10;
            if(real)
            {
                if(_timerBox == null)
                {
                    _timerBox = new AlertBox(_owner, (int)WindowName.WN_DEVICE_LICENSE_TIMEOUT, (int)SayType.ST_YESNO, timeout, 1);
                }
                _timerBox.TimeOut = timeout;
                onWatcherEventArrived(this, null);
            }
            else
            {
                showHideTimerBox(true, timeout);
            }
        }

        #endregion
        #region Props
        public Func<Func<bool>, bool> PauseFn
        {
            get => _pauseFn;
            set => _pauseFn = value;
        }
        public Func<bool> ResumeFn
        {
            get => _resumeFn;
            set => _resumeFn = value;
        }
        public Action<bool> EnableOpenFn
        {
            get => _enableOpenFn;
            set => _enableOpenFn = value;
        }
        public Action CloseOwnerFn
        {
            get => _closeOwnerFn;
            set => _closeOwnerFn = value;
        }
        /// <summary>
        /// Null until the first show or a real invalidate, and again after the box closes.
        /// </summary>
        public AlertBox TimerBox
        {
            get => _timerBox;
        }
        #endregion
    }
}
