/*
 * Watches a clip's expiration time and warns the user once it has passed. A timer bound to the
 * owner window's dispatcher ticks every 10 seconds. On each tick it asks the Core singleton for
 * the current time for the stored expiration info and compares it with ExpiringTime. startCheck
 * makes the same check once and starts the timer. When the check fails, the timer stops and a
 * lazily created AlertBox is shown. While the box is visible, the MainWindow's ForwardClose
 * follows its visibility. Closing the box stops the timer, drops the box and invokes the
 * close-clip callback; reset stops and drops the timer, then closes the box.
 */
using sdk;
using System;
using System.Windows;
using System.Windows.Threading;
using TimeSpan = System.TimeSpan;

namespace solnevo
{
    public class ClipExpirationChecker
    {
        /// <summary>
        /// Timer period in milliseconds: 10000 gives one expiration check every 10 seconds.
        /// </summary>
        public const UInt64 DEFAULT_CHECK_INTERVAL_MSEC = 10000;

        /// <summary>
        /// Exists only when an owner window was given; while it is null, no periodic check can run.
        /// </summary>
        private DispatcherTimer _timer;
        private ClipTimeExpirationInfoEx _info;
        private Window _owner;
        private AlertBox _timerBox;
        /// <summary>
        /// Set only by onTimerBoxClosed; closeTimerBox(true) hands YieldK.create a condition on it.
        /// </summary>
        private Boolean _timerBoxClosed ;
        private System.Action _fnCloseClip;
        
        /// <summary>
        /// Every argument is optional. init runs at once, so start=true with a valid info begins
        /// checking during construction.
        /// </summary>
        public ClipExpirationChecker(Window owner = null, ClipTimeExpirationInfoEx info = null, System.Action fnCloseClip = null, Boolean start = false) {
            _owner = owner;
            _info = info;
            _fnCloseClip = fnCloseClip;
            init(start);
        }

        public void init(Boolean start = false)
        {
            if(_owner != null)
            {
                // Binding to the owner's dispatcher makes onTimerTick run on that window's thread.
                // This constructor overload starts the timer, so the Stop below keeps it idle
                // until startCheck.
                _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(DEFAULT_CHECK_INTERVAL_MSEC), DispatcherPriority.Normal, onTimerTick, _owner.Dispatcher);
                _timer.Stop();
            }

            if (start)
            {
                startCheck(_info);
            }
        }
        /// <summary>
        /// Returns (active, code). Item1 is true only when info is valid, the core's current time
        /// is valid and earlier than ExpiringTime, and the timer is running afterwards (or there is
        /// no timer). Item2 is whatever checkCurrentTime wrote, or OVER_THE_EXPIRING_TIME once
        /// expired. A null or invalid info leaves _info unchanged and yields (false, 0).
        /// </summary>
        public Tuple<Boolean, Int32> startCheck(ClipTimeExpirationInfoEx info = null)
        {
            Boolean expireInfoExist = false;
            Int32 retCheck = 0;
            Time currentTime = null;

            if (info != null && info.valid())
            {
                _info = info;

                currentTime = SingletonSamplerBase<Core>.get().checkCurrentTime(_info, out retCheck);

                // The assignment inside the condition keeps the validity result. An invalid time
                // leaves the flag false and keeps the checkCurrentTime code.
                if( true == (expireInfoExist = currentTime.valid()))
                {
                    // The comparison is strict, so a current time equal to ExpiringTime already
                    // counts as expired.
                    expireInfoExist = currentTime < info.ExpiringTime;
                    if( !expireInfoExist)
                    {
                        retCheck = (Int32)CLIP_EXPIRATION_ERROR.OVER_THE_EXPIRING_TIME;
                    }
                }
            }

            if ( expireInfoExist && _timer != null)
            {
                if ( false == _timer.IsEnabled)
                {
                    _timer.Start();
                }

                expireInfoExist = _timer.IsEnabled;
            }

            return new Tuple<Boolean, Int32>(expireInfoExist, retCheck);
        }

        /// <summary>
        /// The timer is stopped and released before the box closes, so no later tick can show the
        /// box again.
        /// </summary>
        public void reset()
        {
            finalizeCheckTimer();

            closeTimerBox(true);
        }

        /// <summary>
        /// Asks the box to close. With sync, it also passes YieldK.create a condition on
        /// _timerBoxClosed, which onTimerBoxClosed sets.
        /// </summary>
        private void closeTimerBox(Boolean sync = false)
        {
            if (_timerBox != null)
            {
                _timerBox.close(true);

                if (sync)
                {
                    YieldK.create(() => _timerBoxClosed == true);
                }
            }
        }

        /// <summary>
        /// Hiding first resets the message and countdown, so the same box can be shown again later.
        /// Showing creates the box only once, with its handlers. TimeOut is applied and the
        /// countdown started only when the box is hidden; an already visible box keeps its timeout.
        /// </summary>
        public void showHideTimerBox(Boolean show = true, Int32 timeout = 10)
        {
            if ( false == show)
            {
                if( _timerBox != null &&  _timerBox.IsVisible)
                {
                    _timerBox.resetMessage();
                    _timerBox.resetTimer();

                    _timerBox.hide();
                }
            }
            else
            {
                if (_timerBox == null)
                {
                    _timerBox = new AlertBox(_owner, 336, (Int32)EXPIRE_MSG_COL.INFORM_OVER_TIMELIMIT, timeout, AlertBox.SHOW.EXPLICIT);
                    _timerBox.IsVisibleChanged += this.onTimerBoxVisibilityChanged;
                    _timerBox.Closed += this.onTimerBoxClosed;
                }

                if (_timerBox != null && !_timerBox.IsVisible)
                {
                    _timerBox.TimeOut = timeout;

                    _timerBox.show();
                    _timerBox.startTimer();
                }
            }
        }

        /// <summary>
        /// Only stops a running timer and keeps the object, so startCheck can start it again.
        /// </summary>
        protected void resetCheckTimer()
        {
            if (_timer?.IsEnabled ?? false)
            {
                _timer.Stop();
            }
        }
        /// <summary>
        /// After the timer is released, startCheck cannot start periodic checks until init runs
        /// again.
        /// </summary>
        protected void finalizeCheckTimer()
        {
            resetCheckTimer();

            Reference.nullify(ref _timer);
        }

        /// <summary>
        /// Repeats startCheck's comparison on the stored _info, without replacing it. Missing or
        /// invalid info, an invalid time, or a time at or after ExpiringTime stops the timer and
        /// shows the box. Otherwise a visible box is hidden.
        /// </summary>
        private void onTimerTick(Object s, EventArgs e)
        {
            Int32 retCheck = 0;
            Boolean expireInfoExist = false;

            if (_info?.valid() ?? false)
            {
                var info = _info;
                Time currentTime = SingletonSamplerBase<Core>.get().checkCurrentTime(_info, out retCheck);

                if (true == (expireInfoExist = currentTime.valid()))
                {
                    expireInfoExist = currentTime < info.ExpiringTime;
                    if (!expireInfoExist)
                    {
                        retCheck = (Int32)CLIP_EXPIRATION_ERROR.OVER_THE_EXPIRING_TIME;
                    }
                }

            }

            if( false == expireInfoExist)
            {
                resetCheckTimer();

            }
            showHideTimerBox(!expireInfoExist);
        }

        /// <summary>
        /// Clearing _timerBox makes the next show build a fresh AlertBox. The close-clip callback
        /// runs last, through Invoker.invoke.
        /// </summary>
        private void onTimerBoxClosed(object s, EventArgs e)
        {
            resetCheckTimer();

            _timerBox = null;
            _timerBoxClosed = true;
            Invoker.invoke(this.FnCloseClip);
        }

        /// <summary>
        /// Only a MainWindow owner is affected; ForwardClose stays true exactly while the box is
        /// visible.
        /// </summary>
        protected void onTimerBoxVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e) {
            Boolean visible = (Boolean)e.NewValue;
            var mainWindow = _owner as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.ForwardClose = visible;
            }
        }

        /// <summary>
        /// Timeout is 1 when instantly is set, otherwise 10. With real, the box is only created if
        /// missing and given the timeout, not shown. Without real, it is shown through
        /// showHideTimerBox, which applies the timeout only to a hidden box.
        /// </summary>
        public void invalidate(Boolean real = false, Boolean instantly = false)
        {
            Int32 timeout = instantly? 1 : 10;
            if(real)
            {
                if( _timerBox == null)
                {
                    _timerBox = new AlertBox(_owner, 336, (Int32)EXPIRE_MSG_COL.INFORM_OVER_TIMELIMIT, timeout, AlertBox.SHOW.EXPLICIT);
                    _timerBox.IsVisibleChanged += this.onTimerBoxVisibilityChanged;
                    _timerBox.Closed += this.onTimerBoxClosed;
                }
                _timerBox.TimeOut = timeout;
            }
            else
            {
                showHideTimerBox(true, timeout);
            }
        }

        /// <summary>
        /// Setting Info directly neither validates it nor starts the timer; startCheck does both.
        /// </summary>
        public ClipTimeExpirationInfoEx Info { get { return _info; } set { _info = value; } }
        public Action FnCloseClip { get { return _fnCloseClip; } set { _fnCloseClip = value; } }

    }
}
