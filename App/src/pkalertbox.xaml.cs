/*
 * Shows a message in a small window that either waits for the user or counts down and closes
 * itself. In time-out mode, init creates a one-second DispatcherTimer and a modeless inquiry
 * window. Each tick rewrites the label with the remaining seconds, and while seconds remain and
 * IgnoreUserClose is set, OnClosing cancels any close and shows the inquiry instead. A positive
 * answer in the inquiry clears the guard and closes the alert, and the countdown reaching zero
 * does the same. With SHOW.MODAL_ON_CONSTRUCT, the constructor itself blocks in ShowDialog.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using sdk;
using TimeSpan = System.TimeSpan;
using solnevo;

namespace solnevo
{
    public partial class AlertBox : Window
    {
		/// <summary>
		/// Does nothing for empty content, a null parent, or a parent that is not visible.
		/// Dispatcher.Invoke runs the work synchronously on the parent's thread. EXPLICIT keeps the
		/// constructor from showing the window, so the ShowDialog call here is the only one.
		/// </summary>
		public static void showDialog(Window parent, string content)
        {
			if(!string.IsNullOrEmpty(content) && null != parent)
			{
				parent.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(() => {
					if(!parent.IsVisible)
					{
						return;
					}
					AlertBox    subWindow = new AlertBox(parent, content, AlertBox.MODE.NORMAL, -1, AlertBox.SHOW.EXPLICIT);
					subWindow.ShowDialog();
				}));
			}
        }

        private Window              _parent                                                                 = null;
        private string              _message                                                                = null;
        private int                 _mode                                                                   = MODE.NORMAL;
        /// <summary>
        /// _timeOut is the starting count in seconds and _timeRemain is the live count that ticks
        /// down; INVALID (-1) means no countdown.
        /// </summary>
        private int                 _timeOut                                                                = TIME_OUT.INVALID;
        private int                 _timeRemain                                                             = TIME_OUT.INVALID;
        private int                 _show                                                                   = SHOW.MODAL_ON_CONSTRUCT;

        /// <summary>
        /// Created only in TIME_OUT mode, as the window shown when the user tries to close during
        /// the countdown.
        /// </summary>
        private MessageWindow       _inquiry                                                                = null;

        private DispatcherTimer     _timer                                                                  = null;
        /// <summary>
        /// Held as an int so the IgnoreUserClose setter can update it through Interlocked; it
        /// starts as the int form of false.
        /// </summary>
        private int                 _ignoreUserClose                                                        = (int)(BOOL)false;

        public struct MODE
        {
            public const int NORMAL                                                 = 0;
            public const int TIME_OUT                                               = 1;
        }

        public struct SHOW
        {
            public const int MODAL_ON_CONSTRUCT                                     = 0;
            public const int EXPLICIT                                               = 1;
        }

        public struct TIME_OUT
        {
            public const int INVALID                                                = -1;
            public const int DEFAULT                                                = 10;
        }

        /// <summary>
        /// Resolves msgCode through the string table and forwards to the string constructor.
        /// </summary>
        public AlertBox(Window parent = null, int msgCode = -1, int mode = MODE.NORMAL, int timeOut = TIME_OUT.INVALID, int show = SHOW.MODAL_ON_CONSTRUCT) : this(parent, Singleton<StringTable>.get()[msgCode], mode, timeOut, show)
        {
        }

        /// <summary>
        /// InitializeComponent comes first so CloseButton and PART_Label exist. reset runs before
        /// the fields are assigned, which also clears IgnoreUserClose. init comes last because with
        /// MODAL_ON_CONSTRUCT it blocks in ShowDialog until the window closes.
        /// </summary>
        public AlertBox(Window parent = null, string msg = null, int mode = MODE.NORMAL, int timeOut = TIME_OUT.INVALID, int show = SHOW.MODAL_ON_CONSTRUCT)
        {
            InitializeComponent();
            reset();
            _parent             = parent;
            _message            = msg;
            _mode               = mode;
            _timeOut            = timeOut;
            _timeRemain         = timeOut;
            _show               = show;
            init();
        }

        private void init()
        {
            this.Title          = Singleton<StringTable>.get()[94];
            SizeToContent       = SizeToContent.WidthAndHeight;

            // Owner and owner-centred placement are used only for a visible parent; otherwise the
            // window keeps its default start location.
            if (null != _parent && this._parent.IsVisible)
            {
                this.Owner              = _parent;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            Loaded              += onLoaded;
            KeyDown             += onKeyDown;
            CloseButton.Click   += onConfirmButtonClicked;

            if (MODE.TIME_OUT == _mode)
            {
                _inquiry                = MessageWindow.CreateInquiryWindow(this, 231, 9);
                _inquiry.Name           = "PART_TIMER_BOX_INQUIRY_WINDOW";
                _inquiry.Mode           = MESSAGE_WINDOW_MODE.MODALLESS;
                _inquiry.IsVisibleChanged   += onInquiryVisibilityChanged;
                _inquiry.Closing        += onInquiryBoxClosing;
                // Set here so close attempts are diverted to the inquiry window until the
                // countdown ends or the user confirms.
                IgnoreUserClose         = true;
                // The timer runs on the owner's dispatcher when there is an owner, otherwise on
                // this window's. The Stop below keeps it idle until onLoaded or startTimer starts
                // it.
                _timer                  = new DispatcherTimer(DispatcherPriority.Normal, (null != this.Owner ? this.Owner.Dispatcher : this.Dispatcher));
                _timer.Tick             += onTimerTick;
                _timer.Interval         = TimeSpan.FromSeconds(1.0);
                _timer.Stop();
            }
            
            if(SHOW.MODAL_ON_CONSTRUCT == _show)
            {
                ShowDialog();
            }
        }

        private void reset()
        {
            _parent                     = null;
            _message                    = null;
            _mode                       = MODE.NORMAL;
            _timeOut                    = TIME_OUT.INVALID;
            _timeRemain                 = TIME_OUT.INVALID;

            if (null != _inquiry)
            {
                if ((_inquiry).IsVisible)
                {
                    _inquiry.closeByOthers();
                }
                _inquiry                = null;
            }
            // Tick is unhooked only if the timer was still running; either way the reference is
            // dropped.
            if (null != _timer)
            {
                if (_timer.IsEnabled)
                {
                    _timer.Stop();
                    _timer.Tick         -= onTimerTick;
                }
                _timer                  = null;
            }
            // reset has just set _mode to NORMAL, so this branch always runs and clears the close
            // guard.
            if (MODE.NORMAL == _mode)
            {
                IgnoreUserClose         = false;
            }
        }

        /// <summary>
        /// Stops the countdown and restores _timeRemain to _timeOut without restarting it; call
        /// startTimer afterwards to resume.
        /// </summary>
        public void resetTimer()
        {
            if (null != _timer)
            {
                if (_timer.IsEnabled)
                {
                    _timer.Stop();
                }
                Interlocked.Exchange(ref _timeRemain, _timeOut);
            }
        }

        public void resetMessage()
        {
            PART_Label.Content  = _message;
        }

        /// <summary>
        /// Resumes from the current _timeRemain; with nothing left (0 or INVALID) the timer stays
        /// stopped.
        /// </summary>
        public void startTimer()
        {
            if (null != _timer)
            {
                if (_timer.IsEnabled)
                {
                    _timer.Stop();
                }
                if (_timeRemain > 0)
                {
                    _timer.Start();
                }
            }
        }

        /// <summary>
        /// Appends the count padded to two digits, so a message Wait with 7 seconds left reads
        /// Wait(07). With INVALID (-1) or an empty message, the label keeps the plain text set by
        /// resetMessage.
        /// </summary>
        protected void updateContent()
        {
            if(!string.IsNullOrEmpty(_message) && _timeRemain >= 0)
            {
                PART_Label.Content  = string.Format("{0}({1:D02})", _message, _timeRemain);
            }
        }

        /// <summary>
        /// Calls the recentring helper that matches WindowStartupLocation; Manual placement is left
        /// alone.
        /// </summary>
        protected void relocate()
        {
            if (this.WindowStartupLocation == WindowStartupLocation.CenterOwner)
            {
                this.relocateCenterOwner();
            }
            else if (this.WindowStartupLocation == WindowStartupLocation.CenterScreen)
            {
                this.relocateCenterScreen();
            }
        }

        /// <summary>
        /// _timeRemain is reloaded from _timeOut so a TimeOut set after construction takes effect.
        /// With TimeOut 10 the label shows 10 on load. Each tick shows the count and then lowers
        /// it, so 10 appears twice and the window closes on the eleventh tick, after 0 has been
        /// shown.
        /// </summary>
        private void onLoaded(object s, RoutedEventArgs e)
        {
            resetMessage();
            updateContent();
            ResizeMode          = ResizeMode.NoResize;
            if(_mode == MODE.TIME_OUT)
            {
                if(_timeOut > 0)
                {
                    _timeRemain = _timeOut;
                }
                if(_timeRemain > 0)
                {
                    // _timer exists here because init creates it in TIME_OUT mode.
                    _timer.Start();
                }
            }
        }

        /// <summary>
        /// A hide with a positive Result closes the inquiry for good, which reaches
        /// onInquiryBoxClosing and closes the alert as well.
        /// </summary>
        private void onInquiryVisibilityChanged(Object s, DependencyPropertyChangedEventArgs e)
        {
            MessageWindow   window  = s as MessageWindow;
            if(window.hidden() && window.Result)
            {
                _inquiry.closeByOthers();
            }
        }

        /// <summary>
        /// On a positive Result, the guard is cleared and _inquiry is dropped before Close, so
        /// OnClosing takes its normal path and neither it nor reset tries to close the inquiry
        /// again. Otherwise the inquiry's close is cancelled and it is only hidden, so the same
        /// window can reappear on the next close attempt.
        /// </summary>
        protected void onInquiryBoxClosing(object s, System.ComponentModel.CancelEventArgs e)
        {
            MessageWindow   msgBox  = s as MessageWindow;
            if(null != msgBox)
            {
                if(msgBox.Result)
                {
                    IgnoreUserClose     = false;
                    _inquiry            = null;
                    Close();
                }
                else
                {
                    e.Cancel            = true;
                    msgBox.Hide();
                }
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (MODE.TIME_OUT == _mode && IsVisible)
            {
                // While seconds remain and the guard is set, the close is cancelled and the
                // inquiry is shown instead.
                if(_timeRemain > 0 && IgnoreUserClose)
                {
                    e.Cancel = true;
                    Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(()=>{
                        _inquiry?.Show();
                    }));
                }
                else
                {
                    if (_timer.IsEnabled)
                    {
                        _timer.Stop();
                    }
                    e.Cancel = false;
                    if(null != _inquiry)
                    {
                        // The handler is removed first so that closing the inquiry does not run
                        // onInquiryBoxClosing, which could call Close on this window again.
                        _inquiry.Closing        -= onInquiryBoxClosing;
                        Dispatcher.Invoke(DispatcherPriority.Send, (Action)(()=>{
                            _inquiry.Close();
                        }));
                    }
                }
            }
            // reset runs only once the close will go ahead, so a cancelled close keeps the
            // countdown state intact.
            if(!e.Cancel)
            {
                reset();
            }
        }

        private void onKeyDown(object s, System.Windows.Input.KeyEventArgs e)
        {
            // Return closes the window the same way the button does, so in time-out mode it is
            // also subject to the OnClosing guard.
            if(s == this && e.Key == Key.Return)
            {
                Close();
            }
        }

        /// <summary>
        /// Shows the count before lowering it. When the count is already 0, the timer stops and the
        /// guard is cleared so the following Close is not diverted to the inquiry.
        /// </summary>
        private void onTimerTick(object s, EventArgs e)
        {
            updateContent();
            relocate();
            if (_timeRemain > 0)
            {
                _timeRemain--;
            }
            else
            {
                if (null != _timer)
                {
                    _timer.Stop();
                }
                IgnoreUserClose = false;
                this.Close();
            }
        }

        private void onConfirmButtonClicked(object s, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        public void hide()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(()=>{
                Hide();
            }));
        }

        /// <summary>
        /// force clears the guard first so OnClosing will not cancel and show the inquiry. Like
        /// hide and show, this runs synchronously on the window's dispatcher, so callers on other
        /// threads block until it finishes.
        /// </summary>
        public void close(bool force = false)
        {
            if(force)
            {
                IgnoreUserClose     = false;
            }

            this.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(()=>{
                Close();
            }));
        }

        public void show()
        {
            this.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(()=>{
                Show();
            }));
        }

        #region Properties

        public              int             Mode            { get { return (_mode); } }
        /// <summary>
        /// Changing TimeOut alone does not alter a running count; the new value takes effect at
        /// onLoaded or resetTimer.
        /// </summary>
        public              int             TimeOut         { get { return (_timeOut); } set { _timeOut = value; } }
        public              int             TimeRemain      { get { return (_timeRemain); } }

        public              MessageWindow   InquiryBox      { get { return (_inquiry); } }

        /// <summary>
        /// CompareExchange writes the int form of value only when the field holds the int form of
        /// !value, so setting the current value again leaves it unchanged.
        /// </summary>
        public              bool            IgnoreUserClose { get { return (BOOL.IsTrue(_ignoreUserClose)); } set { Interlocked.CompareExchange(ref _ignoreUserClose, (int)(BOOL)value, (int)(BOOL)!value); } }

        #endregion Properties
    }
}
