/*
 * Provides a small confirm-only message window with optional click handling on the message label,
 * plus two int-backed mode and usage types. The constructor picks a placement of owner-centred,
 * screen-centred or manual at a point, and it can open the window as a modal dialog at once. The
 * manual position is applied on Loaded, once the window's size is known. The label mouse handlers
 * treat a press followed by a release over the label as a click and pass it to a handler set from
 * outside. Static helpers build and show the box on a parent's dispatcher thread.
 */
namespace solnevo
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;

    /// <summary>
    /// MessageBox.xaml에 대한 상호 작용 논리
    /// 메시지창을 항상 가운데에서 나타나게 하고 싶은경우에는 parent 파라미터를 주지않으면 된다.
    /// MessageLabelOnClickHandler를 이용하여 라벨의 클릭 이벤트를 지정할 경우에는 clickable파라미터를 true로 설정해주고 모달대화로 실행해야한다.
    /// </summary>
    public partial class MessageBox : Window
    {
        private float _baseX;
        private float _baseY;
        private bool _handleMouseEvent;
        private MouseButtonEventHandler _clickHandler;
        private bool _mouseDown;

        /// <summary>
        /// To use a click handler, pass clickable true and modalOnConstruct false, set
        /// MessageLabelOnClickHandler, and then call ShowDialog. With modalOnConstruct true the
        /// dialog is already closed before the setter can run.
        /// </summary>
        public MessageBox(Window parent = null, string msg = null, bool modalOnConstruct = true, sdk.PointF pt = null, bool clickable = false)
        {
            InitializeComponent();
            _baseX = 0;
            _baseY = 0;
            _handleMouseEvent = clickable;
            _clickHandler = null;
            _mouseDown = false;
            
            Loaded += onLoaded;
            KeyDown += onKeyDown;
            PART_ConfrimButton.Click += onConfirmButtonClick;
            CloseButton.Click += onConfirmButtonClick;

            // A null or empty msg keeps whatever content the label already has.
            if (!string.IsNullOrEmpty(msg))
            {
                PART_MessageLabel.Content = msg;
            }

            if (parent != null)
            {
                Owner = parent;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // A point overrides either centring mode, and the actual placement happens in
            // onLoaded.
            if (pt != null)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                _baseX = pt.X;
                _baseY = pt.Y;
            }

            if (modalOnConstruct)
            {
                ShowDialog();
            }
        }

        protected void onLoaded(object sender, RoutedEventArgs e)
        {
            ResizeMode = ResizeMode.NoResize;
            Keyboard.Focus(PART_ConfrimButton);

            switch (WindowStartupLocation)
            {
                case WindowStartupLocation.Manual:
                    {
                        // Puts the window's bottom-right corner at the given point. For example,
                        // point (800, 600) and a 300×150 window give Left 500 and Top 450.
                        // ActualWidth is valid only after layout, which is why this runs in
                        // Loaded.
                        Left = _baseX - ActualWidth;
                        Top = _baseY - ActualHeight;
                        break;
                    }
            }
        }

        private void onKeyDown(object sender, KeyEventArgs e)
        {
            // Reacts only when the key event starts on the window itself, not on a child control
            // such as the focused confirm button.
            if (e.OriginalSource == this && e.Key == Key.Return)
            {
                Close();
            }
        }

        private void onMessageLabelPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_handleMouseEvent)
            {
                _mouseDown = true;
            }
        }

        private void onMessageLabelPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // A click needs both a press and a release over the label. The flag is then cleared so
            // one press gives at most one invocation.
            if (_handleMouseEvent && _mouseDown)
            {
                _mouseDown = false;
                _clickHandler?.Invoke(sender, e);
            }
        }
        
        protected void onMessageLabelMouseEnter(object sender, MouseEventArgs e)
        {
            if (_handleMouseEvent)
            {
                // FindResource throws if the brush key cannot be resolved from this window's
                // resources.
                PART_MessageLabel.Foreground = (Brush)FindResource("CI_FG_Hover");
            }
        }

        protected void onMessageLabelMouseLeave(object sender, MouseEventArgs e)
        {
            if (_handleMouseEvent)
            {
                PART_MessageLabel.Foreground = (Brush)FindResource("CI_FG_Normal");
                // Leaving the label cancels a pending press, so pressing, dragging out and
                // releasing does not count as a click.
                _mouseDown = false;
            }
        }

        private void onConfirmButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        public MouseButtonEventHandler MessageLabelOnClickHandler
        {
            set { _clickHandler = value; }
        }

        public static MessageBox showDialog(Window parent, int strId)
        {
            // Creates the box on the parent's dispatcher and returns only after the modal dialog
            // closes. A null parent gives null, and no box is shown.
            return (MessageBox)parent?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Func<MessageBox>(() => new MessageBox(parent, sdk.Singleton<StringTable>.get()[strId], true)));
        }

        public static MessageBox showDialog(Window parent, string content)
        {
            return (MessageBox)parent?.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Func<MessageBox>(() => new MessageBox(parent, content, true)));
        }
    }

    /// <summary>
    /// 메세지창의 형태
    /// </summary>
    public struct MESSAGE_WINDOW_USAGE
    {
        public const int INVALID = -1;
        public const int ALERT = 0;
        public const int NOTIFICATION = 1;
        public const int INQUIRY = 2;

        /// <summary>
        /// Any int is accepted, and values outside the constants format as Invalid.
        /// </summary>
        private int _value;
        public MESSAGE_WINDOW_USAGE(int v) { _value = v; }
        public static implicit operator int(MESSAGE_WINDOW_USAGE p) { return p._value; }
        /// <summary>
        /// The implicit conversions let the int constants and this struct be used interchangeably,
        /// for example in switch statements and as default parameter values.
        /// </summary>
        public static implicit operator MESSAGE_WINDOW_USAGE(int v) { return new MESSAGE_WINDOW_USAGE(v); }

        public override string ToString()
        {
            string s = "Invalid";
            switch (_value)
            {
                case ALERT: s = "Alert"; break;
                case NOTIFICATION: s = "Notification"; break;
                case INQUIRY: s = "Inquiry"; break;
            }
            // base.ToString() gives the type's full name, e.g.
            // "solnevo.MESSAGE_WINDOW_USAGE_Alert". Values not listed give "..._Invalid".
            return $"{base.ToString()}_{s}";
        }
    }

    /// <summary>
    /// 메세지창의 실행모드
    /// </summary>
    public struct MESSAGE_WINDOW_MODE
    {
        public const int INVALID = -1;
        public const int MODAL_ON_CONSTRUCT = 0; // 창고출시 바로 Modal창을 실행하며 창을 닫을때만 성공되돌림값을 반환
        public const int MODAL = 1;    // 창고출시 Modal창을 실행
        public const int MODALLESS = 2;    // 창을 띄우고 도로 창고출시 넘어감

        private int _value;
        public MESSAGE_WINDOW_MODE(int v) { _value = v; }
        public static implicit operator int(MESSAGE_WINDOW_MODE p) { return p._value; }
        /// <summary>
        /// MeasuredInfoWindow takes its mode as an int and compares it against these constants.
        /// </summary>
        public static implicit operator MESSAGE_WINDOW_MODE(int v) { return new MESSAGE_WINDOW_MODE(v); }

        public override string ToString()
        {
            string s = "Invalid";
            switch (_value)
            {
                case MODAL_ON_CONSTRUCT: s = "modal on construct"; break;
                case MODAL: s = "modal"; break;
                case MODALLESS: s = "modalless"; break;
            }
            // Same pattern as MESSAGE_WINDOW_USAGE, e.g. "solnevo.MESSAGE_WINDOW_MODE_modal".
            return $"{base.ToString()}_{s}";
        }
    }
}
