namespace solnevo
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using sdk;

    /// <summary>
    /// A dialog with a title, an optional bold header, an optional message and buttons by usage:
    /// OK for an alert or a notification, Yes and No for an inquiry. Result is true when OK or Yes
    /// was pressed. Mode (MESSAGE_WINDOW_MODE) says how it is shown: MODAL_ON_CONSTRUCT shows it
    /// modally inside the constructor, MODAL leaves ShowDialog to the caller, MODALLESS leaves Show
    /// to the caller. A message label with OnClickHandler set can be clicked.
    /// </summary>
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// 메세지창의 형태, under the name its callers use: MESSAGE_WINDOW_USAGE's values.
        /// </summary>
        public struct DIALOG_USAGE
        {
            public const int INVALID = MESSAGE_WINDOW_USAGE.INVALID;
            public const int ALERT = MESSAGE_WINDOW_USAGE.ALERT;
            public const int NOTIFICATION = MESSAGE_WINDOW_USAGE.NOTIFICATION;
            public const int INQUIRY = MESSAGE_WINDOW_USAGE.INQUIRY;
        }

        private MESSAGE_WINDOW_MODE _mode;
        private bool _result;
        private bool _mouseDown;
        private bool _clickable;
        private MouseButtonEventHandler _clickHandler;
        private sdk.PointF _pt;
        private DispatcherTimer _timer;

        /// <summary>
        /// Texts from string-table ids; -1 leaves the header or message out and gives the usage's
        /// default title.
        /// </summary>
        public MessageWindow(Window owner, int strId, int hdrStrId = -1, int titleId = -1, int usage = DIALOG_USAGE.ALERT)
            : this(owner, text(hdrStrId), text(strId), text(titleId), usage)
        {
        }

        /// <summary>
        /// A message with a header string, e.g. the completion dialog whose message (a path) can be
        /// clicked through OnClickHandler.
        /// </summary>
        public MessageWindow(Window owner, string message, int usage, string header)
            : this(owner, header, message, null, usage)
        {
        }

        /// <param name="hideHeader">leaves the header out even when one is given</param>
        /// <param name="clickable">makes the message label report clicks to OnClickHandler</param>
        /// <param name="pt">screen point where the window's bottom-right corner lands; null centres it</param>
        /// <param name="timeOut">seconds after which the window closes by itself with a false Result; -1 never</param>
        public MessageWindow(Window owner, string header, string message, string title, int usage,
                             int mode = MESSAGE_WINDOW_MODE.MODAL, bool hideHeader = false, bool clickable = false,
                             sdk.PointF pt = null, int timeOut = -1)
        {
            InitializeComponent();

            _mode = mode;
            _result = false;
            _mouseDown = false;
            _pt = pt;

            if (owner != null && owner.IsVisible)
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            if (pt != null)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
            }

            Title = !string.IsNullOrEmpty(title) ? title : defaultTitle(usage);

            PART_HeaderText.Text = header ?? "";
            PART_HeaderText.Visibility = (hideHeader || string.IsNullOrEmpty(header)) ? Visibility.Collapsed : Visibility.Visible;
            PART_MessageText.Text = message ?? "";
            PART_MessageText.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;

            bool inquiry = (usage == DIALOG_USAGE.INQUIRY);
            PART_YesButton.Content = text(inquiry ? STR.YES : STR.OK);
            PART_NoButton.Content = text(STR.NO);
            PART_NoButton.Visibility = inquiry ? Visibility.Visible : Visibility.Collapsed;

            PART_YesButton.Click += (s, e) => answer(true);
            PART_NoButton.Click += (s, e) => answer(false);
            CloseButton.Click += (s, e) => answer(false);

            if (clickable)
            {
                makeClickable();
            }

            Loaded += onLoaded;

            if (timeOut > 0)
            {
                _timer = new DispatcherTimer(System.TimeSpan.FromSeconds(timeOut), DispatcherPriority.Normal, (s, e) => { _timer.Stop(); answer(false); }, Dispatcher);
            }

            if (_mode == MESSAGE_WINDOW_MODE.MODAL_ON_CONSTRUCT)
            {
                ShowDialog();
            }
        }

        /// <summary>
        /// A modeless Yes/No question owned by the alert box; the owner shows it when needed.
        /// </summary>
        public static MessageWindow CreateInquiryWindow(Window owner, int strId, int hdrStrId)
        {
            return new MessageWindow(owner, text(hdrStrId), text(strId), null, DIALOG_USAGE.INQUIRY, MESSAGE_WINDOW_MODE.MODALLESS);
        }

        private static string text(int id)
        {
            return INDEX.valid(id) ? Singleton<StringTable>.get()[id] : null;
        }

        private static string defaultTitle(int usage)
        {
            switch (usage)
            {
                case DIALOG_USAGE.NOTIFICATION: return text(STR.NOTIFICATION);
                case DIALOG_USAGE.INQUIRY: return text(STR.INQUIRY);
                default: return text(STR.ALERT);
            }
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            if (_pt != null)
            {
                // The window goes up and to the left of the point, e.g. pt (800,600) with a
                // 200x100 window gives Left 600 and Top 500.
                Left = _pt.X - ActualWidth;
                Top = _pt.Y - ActualHeight;
            }
            Keyboard.Focus(PART_YesButton);
            _timer?.Start();
        }

        /// <summary>
        /// Records the answer and closes: a modal window through DialogResult, a modeless one
        /// through Close (whose Closing handlers may still keep it open).
        /// </summary>
        private void answer(bool result)
        {
            _result = result;
            if (this.isModalWindow())
            {
                DialogResult = result;
            }
            else
            {
                Close();
            }
        }

        private void makeClickable()
        {
            if (_clickable)
            {
                return;
            }
            _clickable = true;
            PART_MessageText.Cursor = Cursors.Hand;
            PART_MessageText.PreviewMouseDown += (s, e) => _mouseDown = true;
            PART_MessageText.PreviewMouseUp += (s, e) =>
            {
                // A click needs a press and then a release on the label.
                if (_mouseDown)
                {
                    _mouseDown = false;
                    _clickHandler?.Invoke(s, e);
                }
            };
            PART_MessageText.MouseEnter += (s, e) => PART_MessageText.Foreground = (Brush)FindResource("CI_FG_Hover");
            PART_MessageText.MouseLeave += (s, e) => PART_MessageText.Foreground = SystemColors.ControlTextBrush;
            PART_MessageText.MouseLeave += (s, e) => _mouseDown = false;
        }

        /// <summary>
        /// Closes the window for another party (a modal one returns from ShowDialog); Result is kept.
        /// </summary>
        public void closeByOthers()
        {
            Dispatcher.Invoke(DispatcherPriority.Send, new Action(Close));
        }

        /// <summary>
        /// True once the window was hidden (Hide) rather than shown.
        /// </summary>
        public bool hidden()
        {
            return Visibility != Visibility.Visible;
        }

        protected override void OnClosed(EventArgs e)
        {
            _timer?.Stop();
            base.OnClosed(e);
        }

        public bool Result => _result;

        public MESSAGE_WINDOW_MODE Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        /// <summary>
        /// Setting a handler makes the message label clickable.
        /// </summary>
        public MouseButtonEventHandler OnClickHandler
        {
            get { return _clickHandler; }
            set
            {
                makeClickable();
                _clickHandler = value;
            }
        }

        public object MessageToolTipContent
        {
            set { PART_MessageText.ToolTip = value; }
        }
    }
}
