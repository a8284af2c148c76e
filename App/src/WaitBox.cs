/*
 * Shows a wait dialog that the user can optionally cancel through a confirmation inquiry.
 * Cancelability follows the cancel callback: setting it toggles SupportsCancelation and the close
 * button's visibility. A user close on a cancelable box is turned into a modal inquiry that runs
 * the pause callback, then either cancels the operation or runs the resume callback. Flags live in
 * int fields behind helper calls, and callbacks are read and swapped with Interlocked. The public
 * show, hide, close and setContent methods marshal to the UI thread through the Dispatcher so
 * worker threads can drive the box.
 */
using FontAwesome.WPF;
using sdk;
using Point = System.Windows.Point;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace solnevo
{
    /// <summary>
    /// PKWaitBox.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WaitBox : Window
    {
        /// <summary>
        /// The window the box centers on and forwards key presses to.
        /// </summary>
        Window _parent;

        /// <summary>
        /// When set, OnClosing cancels every close request, including the user's.
        /// </summary>
        private int _ignoreUserClose;

        /// <summary>
        /// When set, a close runs cancelOperation instead of asking through the inquiry, and
        /// close() queues the close without waiting.
        /// </summary>
        private int _forceClose;

        private Action _onCancelFn;

        /// <summary>
        /// 사용자 일시 정지 처리 함수입니다.
        /// </summary>
        private Action _onPauseFn;

        /// <summary>
        /// 재개 처리 함수입니다.
        /// </summary>
        private Action _onResumeFn;

        /// <summary>
        /// 취소 가능여부 변수
        /// </summary>
        private int _supportsCancelation;

        /// <summary>
        /// Created lazily by showInquiry and set back to null by its Closed handler, which is the
        /// condition closeInquiry(wait) waits for.
        /// </summary>
        MessageWindow _inquiry; // 문의창 핸들


        /// <summary>
        /// Set in OnClosed; showDialog checks it because a closed WPF window cannot be shown again.
        /// </summary>
        private int _isClosed;

        public WaitBox(
            Window parent = null,
            string content = null,
            Action onCancelFn = null,
            Action onPauseFn = null,
            Action onResumeFn = null
            )
        {
            InitializeComponent();

            // reset touches CloseButton and the content label, so it must follow
            // InitializeComponent; init then reads the SupportsCancelation value that
            // setOnCancelFn has just set.
            this.reset();

            this._parent        = parent;

            this.setOnCancelFn(onCancelFn);

            this._onPauseFn     = onPauseFn;
            this._onResumeFn    = onResumeFn;

            this.init(content);
        }

        private void init(string content = null)
        {
            // Owner and the owner's move and resize handlers are set up only for a visible parent;
            // otherwise the box keeps the default startup location.
            if ((null != this._parent) && (this._parent.IsVisible))
            {
                this.Owner = this._parent;

                this.Owner.SizeChanged                  += this.onOwnerSizeChanged;
                this.Owner.LocationChanged              += this.onOwnerLocationChanged;

                this.WindowStartupLocation              = WindowStartupLocation.CenterOwner;
            }

            if (false == string.IsNullOrEmpty(content))
            {
                this.PART_CONTENT_MESSAGE.Content = content;
            }

            // 취소가능한 Waitbox만 닫기버튼 노출되도록 한다.
            this.CloseButton.Visibility = this.SupportsCancelation ? Visibility.Visible : Visibility.Hidden;

            this.MouseEnter                         += this.onMouseEnter;
            this.MouseLeave                         += this.onMouseLeave;

            this.Loaded                             += this.onLoaded;
            this.SizeChanged                        += this.onSizeChanged;
            this.KeyDown                            += this.onKeyDown;

            // The close button asks to close, which a cancelable box turns into the cancel
            // inquiry (OnClosing); the cancel panel's button cancels at once.
            this.CloseButton.Click                  += (s, e) => this.Close();
            this.PART_CONTENT_CANCEL_BUTTON.Click   += this.onCancelButtonClicked;
        }

        /// <summary>
        /// Returns flags and callbacks to a non-cancelable state and shows the string table entry
        /// for id -1.
        /// </summary>
        private void reset()
        {
            this.setOnCancelFn  (null);
            this._onPauseFn     = null;
            this._onResumeFn    = null;

            this.IgnoreUserClose    = false;
            this.SupportsCancelation= false;

            this.setContent(-1);

            this.CloseButton.IsEnabled = true;
        }

        private void positionToCenterOwner()
        {
            if ((null != this._parent) && (this._parent.IsVisible))
            {
                // PointToScreen gives the top-left corner of the parent's client area; with the
                // parent at (100, 50), ActualWidth 800 and Width 300, Left becomes 100 + 250 =
                // 350.
                var ofs = this._parent.PointToScreen(new Point(0, 0));

                using (this.guardDispatcher())
                { 
                    this.Left   = ofs.X + (this._parent.ActualWidth  - this.Width ) / 2;
                    this.Top    = ofs.Y + (this._parent.ActualHeight - this.Height) / 2;
                }
            }
        }

        /// <summary>
        /// 취소 버튼 표시 여부에 따라 취소 할 수 없음 메세지와 취소 설명을 변경한다. 
        /// </summary>
        private void contentFlip(bool showCancel = false)
        {
            // onCancelFn 이 지정되지 않은 Waitbox는 노출되지 않는다.
            if (null != this.OnCancelFn)
            {
                // The panels use Collapsed rather than Hidden, so the hidden one takes no layout
                // space.
                using (this.guardDispatcher())
                {
                    if (showCancel)
                    {
                        this.PART_CONTENT_MESSAGE.Visibility    = Visibility.Collapsed;
                        this.PART_CONTENT_CANCEL.Visibility     = Visibility.Visible;
                    }
                    else
                    {
                        this.PART_CONTENT_MESSAGE.Visibility    = Visibility.Visible;
                        this.PART_CONTENT_CANCEL.Visibility     = Visibility.Collapsed;
                    }
                }
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The checks run in order: IgnoreUserClose blocks every close, a forced close goes
            // through and still cancels, and a cancelable box asks first; a non-cancelable box
            // closes normally.
            if (this.IgnoreUserClose)
            {
                // GLBClose 메시지를 받은 프로그램이 종료되는걸 방지한다.
                e.Cancel = true;
            }
            else if ((bool)(BOOL)this._forceClose.exchange(0, 1))
            {
                // 닫기 버튼을 누르지 않아도 강제로 취소선언 되는 문제
                // 무조건 닫히도록 처리한다.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(cancelOperation));
            }
            else if (SupportsCancelation)
            {
                // If the inquiry is already showing, this request is not canceled here.
                if (!this.InquiryWindowIsOpened)
                {
                    e.Cancel = true;
                    // Queued so the modal inquiry opens after OnClosing returns rather than inside
                    // the closing handler.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(showInquiry));
                }
            }

            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this.IsClosed = true;
        }

        /// <summary>
        /// Reuses a live inquiry or builds a new one, pauses, shows it modally, and then either
        /// cancels or resumes depending on the answer.
        /// </summary>
        private void showInquiry()
        {
            if (!this.InquiryWindowIsOpened)
            {
                if (null == this._inquiry)
                {
                    // Uses this box as the owner and string table entries 252 and 253 as its
                    // texts.
                    this._inquiry = new MessageWindow(this, sdk.Singleton<StringTable>.get()[252], sdk.Singleton<StringTable>.get()[253], null, MessageWindow.DIALOG_USAGE.INQUIRY, MESSAGE_WINDOW_MODE.MODAL, false, false, null, -1);
                    this._inquiry.Closed += (s, e) =>
                    {
                        this._inquiry = null;
                    };
                }

                if (null != this._inquiry)
                {
                    // 문의창이 열려 있는 동안 카운터를 일시 정지시킨다.
                    this._onPauseFn.invoke();

                    // Confirming runs the full cancel path, while declining resumes whatever the
                    // pause callback stopped.
                    if (this._inquiry.ShowDialog().value())
                    {
                        this.cancelOperation();
                    }
                    else
                    {
                        // 문의창을 취소하면 정지된 카운터를 다시 동작시킨다.
                        this._onResumeFn.invoke();
                    }
                }

            }
        }

        /// <summary>
        /// After the cancel callback runs, the close button is disabled and hidden so it cannot
        /// start a second cancel, and the text switches to string 254.
        /// </summary>
        private void cancelOperation()
        {
            this._onCancelFn.invoke();

            this.CloseButton.IsEnabled = false;
            this.CloseButton.setVisible(Visibility.Hidden);

            this.setContent(254);
        }

        private void onLoaded(object s, RoutedEventArgs e)
        {
            this.ResizeMode = ResizeMode.NoResize;
        }

        private void onOwnerSizeChanged(object s, SizeChangedEventArgs e)
        {
            if (e.WidthChanged || e.HeightChanged)
            {
                this.positionToCenterOwner();
            }
        }

        private void onOwnerLocationChanged(object s, EventArgs e)
        {
            this.positionToCenterOwner();
        }

        /// <summary>
        /// The cancel panel's button calls the callback directly, with no inquiry and without
        /// disabling the close button.
        /// </summary>
        private void onCancelButtonClicked(object s, EventArgs e)
        {
            this._onCancelFn.invoke();
        }

        private void onMouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void onMouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void onSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (WindowStartupLocation == WindowStartupLocation.CenterOwner)
            {
                this.relocateCenterOwner();
            }
        }

        private void onKeyDown(object sender, KeyEventArgs e)
        {
            // The same event args are raised on the parent, so a handler there that sets Handled
            // also marks this event handled.
            this._parent?.RaiseEvent(e);
        }

        public void setContent(int strId)
        {
            // Invoke at Send priority makes the caller wait until the label has changed.
            this.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Send,
                new Action(() =>
                {
                    this.PART_CONTENT_MESSAGE.Content = sdk.Singleton<StringTable>.get()[strId];
                }));
        }

        public void setContent(string content)
        {
            this.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Send,
                new Action(() =>
                {
                    this.PART_CONTENT_MESSAGE.Content = content;
                }));
        }

        /// <summary>
        /// Visibility is read on the UI thread first; the second Invoke stays blocked inside
        /// ShowDialog, so the caller waits until the box closes.
        /// </summary>
        public void showDialog()
        {
            if (false == this.Dispatcher.Invoke(() => this.IsVisible))
            {
                this.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Send,
                    new Action(() =>
                    {
                        this.positionToCenterOwner();

                        if (false == this.IsClosed)
                        {
                            this.ShowDialog();
                        }
                    }));
            }
        }

        /// <summary>
        /// The modeless counterpart of showDialog: Show returns at once, so the caller does not
        /// wait for the box to close.
        /// </summary>
        public void show()
        {
            if (false == this.Dispatcher.Invoke(() => this.IsVisible))
            {
                this.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Send,
                    new Action(() =>
                    {
                        this.Show();
                    }));
            }
        }

        public void hide()
        {
            this.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Send,
                new Action(() =>
                {
                    this.Hide();
                }));
        }

        /// <summary>
        /// IgnoreUserClose and the cancel callback are cleared first, so OnClosing lets the window
        /// close without an inquiry.
        /// </summary>
        public void close()
        {
            this.IgnoreUserClose = false;

            this.OnCancelFn = null;

            // A forced close only queues Close and returns, while a normal close waits until Close
            // has run on the UI thread.
            if (this.ForceClose)
            {
                this.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Send,
                    new Action( () =>
                    { 
                        this.Close();
                    }));
            }
            else
            { 
                this.Dispatcher.Invoke(
                    System.Windows.Threading.DispatcherPriority.Send,
                    new Action(() =>
                    {
                        this.Close();
                    }));
            }
        }

        /// <summary>
        /// With wait set, the call yields until the inquiry's Closed handler has cleared _inquiry.
        /// </summary>
        public void closeInquiry(bool wait = false)
        {
            if (null != this._inquiry)
            {
                this._inquiry.closeByOthers();

                if (wait)
                {
                    YieldK.create(() => (null == this._inquiry), true);
                }
            }
        }

        public void setOnCancelFn(Action onCancelFn)
        {
            // The callback is swapped atomically, and SupportsCancelation and the close button
            // follow whether it is null.
            Interlocked.Exchange(ref this._onCancelFn, onCancelFn);

            this.SupportsCancelation = null != onCancelFn;

            // 취소가능한 Waitbox만 닫기버튼 노출되도록 한다.
            this.Dispatcher.Invoke(
                System.Windows.Threading.DispatcherPriority.Send,
                new Action(() =>
                {
                    this.CloseButton.Visibility = this.SupportsCancelation ? Visibility.Visible : Visibility.Hidden;
                }));
        }

        /// <summary>
        /// Returns this so calls can be chained on a new box.
        /// </summary>
        public WaitBox setForceClose(bool value)
        {
            this.ForceClose = value;
            return this;
        }

        #region 

        public bool IgnoreUserClose
        {
            get => this._ignoreUserClose.toBool();
            set => this._ignoreUserClose.set(value);
        }

        public bool ForceClose
        {
            get => this._forceClose.toBool();
            set => this._forceClose.set(value);
        }

        public Action OnCancelFn
        {
            get => this.onCancelFn();
            set => this.setOnCancelFn(value);
        }
        /// <summary>
        /// CompareExchange with null for both values never changes the field and returns its
        /// current value as an atomic read.
        /// </summary>
        public Action onCancelFn() => Interlocked.CompareExchange(ref this._onCancelFn, null, null);

        public Action OnPauseFn
        {
            // Plain field access, unlike the Interlocked read in onPauseFn().
            get => this._onPauseFn;
            set => this._onPauseFn = value;
        }
        public Action onPauseFn() => Interlocked.CompareExchange(ref this._onPauseFn, null, null);

        public Action OnResumeFn
        {
            get => this._onResumeFn;
            set => this._onResumeFn = value;
        }
        public Action onResumeFn() => Interlocked.CompareExchange(ref this._onResumeFn, null, null);

        /// <summary>
        /// 취소버튼 클릭 지원 여부
        /// </summary>
        public bool SupportsCancelation
        {
            get => this._supportsCancelation.toBool();
            set => this._supportsCancelation.set(value);
        }

        /// <summary>
        /// Inquiry창이 열렸는지 체크
        /// </summary>
        public bool InquiryWindowIsOpened
        {
            // False while no inquiry object exists.
            get => this._inquiry?.isModalWindow() ?? false;
        }

        public bool IsClosed
        {
            get => this._isClosed.toBool();
            set => this._isClosed.set(value);
        }

        #endregion
        #region 

        public override string ToString() => string.Format("WaitBox {0}", this.PART_CONTENT_MESSAGE.Content);

        #endregion
    }
}
