/*
 * Dialog that lists clip scopes, one row per scope showing begin and end segment id and time, and
 * lets the user pick one. Yes or Return confirms the selected row; No or the close button cancels.
 * The chosen Scope is read from the same list position as the selected row. After the window
 * closes, callers read Result and SelectedScope. Other code can close or hide it synchronously
 * through the dispatcher, or bring it and its owners to the front.
 */
using System.Windows.Shell;
using sdk;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace solnevo
{
    public partial class ScopeSelectionWindow : Window, IComponentConnector
    {
        private Window _parent;
        private Boolean _result;
        private Boolean _mouseDown;
        private List<Scope> _scopes;
        private Scope _selected;
        private MouseButtonEventHandler _onClickHandler;
        /// <summary>
        /// initListViewer runs here, before Loaded, and fills the rows from the given list. The
        /// owner is set only when the parent is visible; otherwise the window opens centred on the
        /// screen.
        /// </summary>
        public ScopeSelectionWindow( Window parent, List<Scope> scopes) {
            InitializeComponent();

            _parent = parent;
            _result = false;
            _mouseDown = false;
            _onClickHandler = null;
            _scopes = scopes;

            initListViewer();

            Loaded += onLoaded;
            KeyDown += onKeyDown;
            YesBtn.Click += onYesButtonClicked;
            NoBtn.Click += onNoButtonClicked;
            CloseButton.Click += onNoButtonClicked;
            Owner = _parent?.IsVisible ?? false ? _parent : null;
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        }

        protected void confirm()
        {
            _result = true;
            // Rows were added one per scope in list order, so the selected index addresses the
            // matching Scope. DialogResult may only be set on a window shown as a dialog, hence
            // the modal check.
            _selected = _scopes.at(ScopesListView.SelectedIndex);
            if (this.isModalWindow()) {
                this.DialogResult = true;
            }
            Close();
        }

        protected void deny()
        {
            // SelectedScope is left as it was; callers check Result first.
            _result = false;
            Close();
        }

        protected void initListViewer() {
            var phString = Singleton<StringTable>.get()[StringTable.PH_CLIP_HOUR];
            var strBuilder = new StringBuilder();
            ScopesListView.BeginInit();
            ScopesListView.SelectionMode = SelectionMode.Single;
            Profile.printGeneral(-1, "{0}", ScopesListView.MaxHeight.ToString());
            // Padding width comes from the last scope's end segment id. Example: if that id is
            // 1200 the width is 4, so id 7 prints as "   7", keeping the columns aligned when the
            // last id is the longest.
            var maxSegmentIdLength = _scopes.last().End.SegmentId.ToString().Length;
            foreach (var scope in _scopes) {
                strBuilder.AppendFormat("{0}({1}) {2} ~ {3}({4}) {5}", phString, scope.Begin.SegmentId.ToString().PadLeft(maxSegmentIdLength, ' '), scope.Begin.Time.ToString(), phString, scope.End.SegmentId.ToString().PadLeft(maxSegmentIdLength, ' '), scope.End.Time.ToString());
                ScopesListView.Items.Add(strBuilder.ToString());
                // One builder is reused for every row, so it must be cleared after each one.
                strBuilder.Clear();
            }
            ScopesListView.HorizontalContentAlignment = HorizontalAlignment.Center;
            // The first row is preselected, so Yes or Return without a click picks the first
            // scope.
            ScopesListView.SelectedIndex = 0;
            ScopesListView.EndInit();
        }

        private void onLoaded(Object sender, RoutedEventArgs e) {
            Title = Singleton<StringTable>.get()[StringTable.CLIP_SCOPE_SELECTION_WINDOW_TITLE];
            ResizeMode = ResizeMode.NoResize;

            // Width is fixed only when the last item is a TextBlock: its measured text width plus
            // 32 becomes the minimum, maximum and actual width.
            if (ScopesListView.Items[ScopesListView.Items.Count - 1] is TextBlock textBlock) {
                var width = textBlock.measureString(textBlock.Text).Width + 32;
                ScopesListView.MaxWidth = width;
                ScopesListView.Width = width;
                ScopesListView.MinWidth = width;
            }
            ScopesListView.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);


            Keyboard.Focus(YesBtn);
        }

        private void onKeyDown(Object sender, KeyEventArgs e) {
            // Only when the window itself is the source, so Return pressed on a focused button
            // does not confirm a second time.
            if (e.OriginalSource == this) {
                if (e.Key == Key.Return) {
                    confirm();
                }
            }
        }

        /// <summary>
        /// Records a press only while a click handler is set; the matching release below fires it.
        /// </summary>
        private void onMessageContentTextBlockPreviewMouseDown(Object sender, MouseButtonEventArgs e) {
            if (_onClickHandler != null) {
                if (_mouseDown == false) {
                    _mouseDown = true;
                }
            }
        }

        /// <summary>
        /// The handler fires on release only if a press was seen first, and the flag is cleared so
        /// one press gives one call.
        /// </summary>
        private void onMessageContentTextBlockPreviewMouseUp(Object sender, MouseButtonEventArgs e) {
            if (_onClickHandler != null) {
                if (_mouseDown) {
                    _mouseDown = false;
                    _onClickHandler(sender, e);
                }
            }
        }

        private void onConfirmButtonClicked(Object sender, RoutedEventArgs e) {
            confirm();
        }
        private void onYesButtonClicked(Object sender, RoutedEventArgs e) {
            confirm();
        }

        private void onNoButtonClicked(Object sender, RoutedEventArgs e) {
            deny();
        }
        protected void makeClose() {
            Close();
        }
        protected void makeHide() {
            Hide();
        }

        public MouseButtonEventHandler OnClickHandler { set { _onClickHandler = value; } }
        public Boolean Result { get { return _result; } set { _result = value; } }

        public void closeByOthers()
        {
            // Invoke with Send priority runs makeClose on the window's thread and returns after it
            // finishes, so other threads may call this.
            Dispatcher.Invoke(DispatcherPriority.Send, new Action(makeClose));
        }
        public void hideByOthers()
        {
            Dispatcher.Invoke(DispatcherPriority.Send, new Action(makeHide));
        }
        /// <summary>
        /// Toggling Topmost on and off raises the window without leaving it always on top. The
        /// owner chain is then activated.
        /// </summary>
        public void forceActivation() {
            ShowInTaskbar = false;
            Topmost = true;
            Topmost = false;
            recurseActivateOwner(this);
        }
        /// <summary>
        /// Recursing into the owner before activating means the outermost owner is activated first
        /// and this window last, ending up in front.
        /// </summary>
        protected static void recurseActivateOwner(Window w) {
            if (w != null) {
                recurseActivateOwner(w.Owner);
                if (!w.IsActive) {
                    w.Activate();
                }
            }
        }


        public Scope SelectedScope { get { return _selected; } }
    }
}
