/*
 * Shows a summary of clip-copy measurements and asks the user to confirm with Yes or No. The
 * constructor combines the per-file results into one scope, a total size and a total duration,
 * then places the window relative to the parent. The labels are filled only when the window's
 * Loaded event fires. The mode decides whether the window shows itself as a dialog during
 * construction, and whether the buttons close it or only hide it.
 */
namespace solnevo
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using sdk;

    /// <summary>
    /// pkMeasuredInfoWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MeasuredInfoWindow : Window
    {
        private Window _parent;
        private int _mode = MESSAGE_WINDOW_MODE.MODAL;
        private string _fileName = "";
        /// <summary>
        /// Per-file results keyed by an int. The key order decides which entries count as first and
        /// last.
        /// </summary>
        private Dictionary<int, sdk.ClipCopyMeasuredResult> _measured;
        private sdk.Scope _scope = new sdk.Scope();
        private ulong _size;
        private ulong _duration;
        private int _fileCount;
        private bool _result;
        public MeasuredInfoWindow(Window parent = null, string fileName = "", Dictionary<int, sdk.ClipCopyMeasuredResult> measured = null, int mode = MESSAGE_WINDOW_MODE.MODAL)
        {
            InitializeComponent();

            _parent = parent;
            _fileName = fileName;
            _mode = mode;

            _measured = measured;
            _fileCount = measured.count();
            if (_fileCount > 0)
            {
                // Keys are sorted so that first and last mean the lowest and highest key. For
                // example, keys 3, 1, 2 become 1, 2, 3, and the scope runs from item 1's Begin to
                // item 3's End.
                var keyList = new List<int>(measured.Keys);
                keyList.Sort();
                sdk.ClipCopyMeasuredResult first = measured.at(keyList.first());
                sdk.ClipCopyMeasuredResult last = measured.at(keyList.last());

                ulong size = 0;
                ulong duration = 0;

                // A single result keeps its own scope as a clone. With several results the scope
                // spans from the first begin to the last end, and gaps between them are not
                // checked.
                _scope = (_fileCount == 1) ? first.Scope.clone() : new sdk.Scope(first.Scope.Begin, last.Scope.End);
                // Sums size and duration over every entry. With zero entries this block is
                // skipped, so the fields keep an empty Scope and zeros.
                keyList.foreach_((int key) =>
                {
                    sdk.ClipCopyMeasuredResult item = this._measured.at(key);
                    size += item.Size;
                    duration += item.Duration;
                });
                _size = size;
                _duration = duration;
            }

            _result = false;

            // Labels are built on Loaded, so setting Scope, Size or Duration before the window is
            // shown changes what it displays. In MODAL_ON_CONSTRUCT mode the window is shown
            // inside this constructor, so such setters come too late.
            Loaded += onLoaded;

            if (_parent != null)
            {
                switch (mode)
                {
                    case MESSAGE_WINDOW_MODE.MODAL_ON_CONSTRUCT:
                        // Places the top-left corner a quarter of the parent's width and height
                        // inside the parent.
                        Left = _parent.Left + _parent.ActualWidth / 4;
                        Top = _parent.Top + _parent.ActualHeight / 4;

                        break;

                    default:
                        // The owner is set only when the parent is visible. Otherwise the default
                        // startup location is kept.
                        Owner = _parent.IsVisible ? _parent : null;
                        if (Owner != null)
                        {
                            WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        }
                        break;
                }
            }

            if (mode == MESSAGE_WINDOW_MODE.MODAL_ON_CONSTRUCT)
            {
                // Blocks until the window closes, so the constructor returns only after the user
                // answers.
                ShowDialog();
            }
        }

        private void initializeControl()
        {
            // no resize
            ResizeMode = ResizeMode.NoResize;

            // event binding
            YesBtn.Click += onYesButtonClicked;
            NoBtn.Click += onNoButtonClicked;

            Title = sdk.Singleton<StringTable>.get()[207];

            // measured info
            string format = "yyyy.MM.dd-HH:mm:ss";
            ScopeValLbl.Content = string.Format("{0} ~ {1}", _scope.Begin.Time.ToString(format), _scope.End.Time.ToString(format));
            // Converts bytes to megabytes with two decimals. For example, 5,242,880 bytes shows as
            // "5.00 MB".
            SizeValLbl.Content = string.Format("{0:F2} {1}", System.Math.Round((double)_size / (1024 * 1024), 2), "MB");
            FileCountValLbl.Content = _fileCount.ToString("D");
            sdk.TimeSpan timeSpan = new sdk.TimeSpan((int)_duration);
            // Days are folded into hours so that long spans do not wrap. For example, 1 day, 2 h,
            // 3 min and 4 s shows as "26:03:04".
            DurationValLbl.Content = string.Format("{0:D02}:{1:D02}:{2:D02}", timeSpan.Hours + (timeSpan.Days * 24), timeSpan.Minutes, timeSpan.Seconds);

            string fileName = _fileName ?? "";
            // A WPF Label treats a single underscore as an access-key marker, so underscores are
            // doubled to show them literally. For example, "a_b" becomes "a__b", while a name that
            // already contains "__" is left unchanged.
            if (!fileName.isNullOrEmpty() &&
                !fileName.Contains("__") &&
                fileName.Contains("_"))
            {
                fileName = fileName.Replace("_", "__");
            }
            FileNameValLbl.Content = fileName ?? "";

            // focus
            Keyboard.Focus(YesBtn);
        }

        private void onLoaded(object sender, RoutedEventArgs e)
        {
            initializeControl();
        }

        /// <summary>
        /// WPF accepts a DialogResult only on a window opened with ShowDialog, so a non-modal
        /// window is hidden instead and can be shown again.
        /// </summary>
        private void onYesButtonClicked(object sender, RoutedEventArgs e)
        {
            _result = true;
            if (this.isModalWindow())
            {
                DialogResult = _result;
                Close();
                return;
            }
            Hide();
        }

        private void onNoButtonClicked(object sender, RoutedEventArgs e)
        {
            _result = false;
            // Only MODAL_ON_CONSTRUCT closes the window on No. Every other mode just hides it.
            if (_mode == MESSAGE_WINDOW_MODE.MODAL_ON_CONSTRUCT)
            {
                DialogResult = _result;
                Close();
                return;
            }
            Hide();
        }

        public void makeClose()
        {
            Close();
        }

        public void makeHide()
        {
            Hide();
        }

        public void closeByOthers()
        {
            // Runs the close on the window's UI thread at Send priority and waits for it, so it
            // can be called from other threads.
            Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Action(makeClose));
        }

        public void hideByOthers()
        {
            Dispatcher?.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Action(makeHide));
        }

        #region property
        public sdk.Scope Scope
        {
            get { return _scope; }
            set { _scope = value; }
        }
        public ulong Size
        {
            get { return _size; }
            set { _size = value; }
        }
        public ulong Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }
        #endregion
    }
}
