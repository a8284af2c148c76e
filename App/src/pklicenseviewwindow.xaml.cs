/*
 * Lists bundled open-source license texts by name and shows the selected one in a read-only text
 * box. The constructor resolves the license folder and creates a manually started Worker whose job
 * is loadItem. It then calls prepareLicenses, which checks that each name in OPEN_SOURCE_ITEMS has
 * a readable "<name>.dat" file there. Only when all do does onLoaded sort the items, build one
 * clickable TextBlock per item and start loading the first. Selecting another item cancels any
 * running load through _cancelReserved, clears the box and restarts the worker with that item.
 * loadItem appends text in chunks on the UI thread and caches the full text on the item for later
 * selections.
 */
#region ---- Using ----

using System.Windows.Shell;
using sdk;
using sdk.helper;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

#endregion

namespace solnevo
{
    public partial class LicenseViewWindow : Window
    {
        #region ---- Members ----

        /// <summary>
        /// A chunk is appended when the line counter passes this value or at end of file, then the
        /// counter resets to 0. So chunks hold 13 lines: a 30-line file is appended as 13, 13 and 4
        /// lines.
        /// </summary>
        private const int PER_UPDATE_LINE_COUNT = 12;

        private Window _parent;
        private string _path;
        /// <summary>
        /// Runs loadItem on the object placed in Param1; startWorker sets Param1 before each
        /// restart.
        /// </summary>
        private Worker<OpenSourceItemDataObject, bool> _worker;
        /// <summary>
        /// These three int fields act as booleans through BOOLExtension and Interlocked.
        /// _cancelReserved is set to 1 by reserveCancelLoading and reset to 0 by loadItem when it
        /// sees the request.
        /// </summary>
        private int _prepared;
        private int _mouseDown;
        private int _cancelReserved;
        private List<OpenSourceItemDataObject> _items;

        /// <summary>
        /// Builds a new list on every access. Each name is both the text shown in the list and the
        /// file stem looked up as "&lt;name&gt;.dat".
        /// </summary>
        private static List<string> OPEN_SOURCE_ITEMS
        {
            get
            {
                return new List<string>()
                {
                    "Boost"
                    ,   "BouncyCastle"
                    ,   "DLib"
                    ,   "Newtonsoft.Json"
                    ,   "zlib"
                    ,   "OpenSSL"
                    ,   "chacha"
                    ,   "FFmpeg"
                };
            }
        }

        #endregion


        #region ---- Constructors & Destructor ----

        public LicenseViewWindow(Window parent = null, string path = null)
        {
            this.InitializeComponent();

            _parent = parent;
            _path = path;

            if (_parent != null)
            {
                this.Owner = _parent;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            // The default path ends with a separator because insertOpenSourceItem appends the file
            // name directly to _path.
            if (string.IsNullOrEmpty(_path))
            {
                char dc = Path.DirectorySeparatorChar;

                _path = Singleton<Environment_>.get().CurrentPath + dc + "License" + dc;
            }

            // With manualStart, nothing runs until startWorker sets Param1 and calls restart.
            _worker = new (
                (param) => loadItem(param),
                onDone: null,
                manualStart: true
                );

            // False if any license file is missing or unreadable; onLoaded then builds no list at
            // all.
            this.Prepared = this.prepareLicenses();

            this.Loaded += this.onLoaded;
        }

        #endregion


        #region ---- Methods ----

        protected void
        buildTextBoxesForOpenSourceItem()
        {
            if (_items != null && _items.Count > 0)
            {
                // Sorting uses the item type's own ordering. The first item after sorting is
                // loaded and marked selected before the blocks are created, so its block starts in
                // the active colour.
                _items.Sort();

                OpenSourceItemDataObject? firstItem = _items[0];

                firstItem.Selected = loadAsync(firstItem);

                foreach (OpenSourceItemDataObject item in _items)
                {
                    TextBlock tb = new ();

                    tb.Background = this.LicenseItemsView.Background;
                    tb.Margin = new Thickness(40, 0.5, 40, 0.5);
                    tb.Height = 20;
                    // Dots are replaced because WPF element names cannot contain them; for
                    // example, Newtonsoft.Json becomes Label_Newtonsoft_Json.
                    tb.Name = "Label_" + item.Name.Replace('.', '_');
                    tb.Text = item.Name;
                    tb.Foreground = (Brush)this.FindResource(item.Selected ? "CI_FG_Active" : "CI_FG_Normal");
                    // A click is detected as a preview press followed by a preview release on a
                    // block, tracked through IsMouseDown.
                    tb.PreviewMouseDown+= this.onTextBlockPreviewMouseDown;
                    tb.PreviewMouseUp+= this.onTextBlockPreviewMouseUp;
                    tb.MouseEnter += this.onTextBlockMouseEnter;
                    tb.MouseLeave += this.onTextBlockMouseLeave;

                    this.LicenseItemsView.Children.Add(tb);
                }
            }
        }

        #endregion


        #region ---- Events ----

        private void
        onLoaded(object sender, RoutedEventArgs e)
        {
            this.LicenseTextBox.IsReadOnly = true;

            this.SizeToContent = SizeToContent.WidthAndHeight;

            if (this.Prepared)
            {
                buildTextBoxesForOpenSourceItem();
            }
        }

        protected override void
        OnClosed(EventArgs e)
        {
            // If a load is still running, requests cancellation, then hands YieldK a check of
            // _worker.Done with waitUntilYield set, as stopWorker does, before the base close
            // runs.
            if (_worker?.Running == true)
            {
                this.reserveCancelLoading();

                _ = YieldK.create(() =>
                    {
                        return _worker.Done;
                    },
                    waitUntilYield: true
                    );
            }

            base.OnClosed(e);
        }

        private void
        onTextBlockMouseEnter(object sender, MouseEventArgs e)
        {
            if (sender is TextBlock tb)
            {
                tb.Foreground = (Brush)this.FindResource("CI_FG_Hover");
            }
        }

        private void
        onTextBlockMouseLeave(object sender, MouseEventArgs e)
        {
            if (sender is TextBlock tb)
            {
                // Blocks carry only text, so the selected item is matched by name to decide
                // between the active and the normal colour.
                OpenSourceItemDataObject? prevItem = _items.Find(item => (item.Selected == true));
                bool bPrev = (prevItem != null && tb.Text == prevItem.Name);

                tb.Foreground = (Brush)this.FindResource(bPrev ? "CI_FG_Active" : "CI_FG_Normal");
            }
        }

        private void
        onTextBlockPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any block's press sets the flag, and only a release on a block clears it; a press on
            // one block and a release on another count as a click on the second.
            this.IsMouseDown = true;
        }

        private void
        onTextBlockPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMouseDown)
            {
                this.onLicenseTextBlockClicked(sender, e);
                this.IsMouseDown = false;
            }
        }

        private void
        onLicenseTextBlockClicked(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBlock tb)
            {
                // The previous item is found by its Selected flag and the clicked one by matching
                // its name to the block text. Clicking the already selected item does nothing.
                OpenSourceItemDataObject? prevItem = _items?.Find(
                    item => (item.Selected == true)
                    );
                OpenSourceItemDataObject? curItem = _items?.Find(
                    item => (item.Name == tb.Text)
                    );

                if (curItem != null && prevItem != curItem)
                {
                    // loadAsync returns true for any non-null item, so the clicked item becomes
                    // selected, the previous one is deselected and the two colours are swapped.
                    if (curItem.Selected = loadAsync(curItem))
                    {
                        if (prevItem != null)
                        {
                            prevItem.Selected = false;
                        }

                        changeForeground(prevItem?.Name, curItem.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Not awaited: it waits for a running load to stop, clears the box and restarts the worker
        /// with the item. It returns true for any non-null item, whether or not the later read
        /// succeeds.
        /// </summary>
        private bool
        loadAsync(OpenSourceItemDataObject item)
        {
            bool bResult = false;

            if (item != null)
            {
                this.stopWorker();

                this.clearLicenseTextBox();

                this.startWorker(item);

                bResult = true;
            }

            return bResult;
        }

        private void
        clearLicenseTextBox()
        {
            FlowDocument doc = this.LicenseTextBox.Document;
            TextRange docRange = new TextRange(doc.ContentStart, doc.ContentEnd);

            docRange.Text = "";
        }

        /// <summary>
        /// Makes a single pass over the list, setting prev to the normal colour and current to the
        /// active colour, and stops once both are found. An empty prev counts as already found. The
        /// continue keeps a block just matched as prev from also being tested as current.
        /// </summary>
        private void
        changeForeground(string prev, string current)
        {
            if (!string.IsNullOrEmpty(current))
            {
                bool bDone1 = string.IsNullOrEmpty(prev);
                bool bDone2 = false;

                foreach (object? obj in this.LicenseItemsView.Children)
                {
                    if (obj is TextBlock tb)
                    {
                        if (!bDone1)
                        {
                            if (bDone1 = tb.Text == prev)
                            {
                                tb.Foreground = (Brush)this.FindResource("CI_FG_Normal");
                                continue;
                            }
                        }

                        if (!bDone2)
                        {
                            if (bDone2 = tb.Text == current)
                            {
                                tb.Foreground = (Brush)this.FindResource("CI_FG_Active");
                            }
                        }

                        if ((bDone1 && bDone2) == true)
                        {
                            break;
                        }
                    }
                }
            }
        }

        #endregion


        #region ---- Inner Methods ----

        /// <summary>
        /// Stops at the first missing or unreadable file and returns false; items added before it
        /// stay in _items.
        /// </summary>
        private bool
        prepareLicenses()
        {
            bool bResult = true;

            if (_items == null)
            {
                _items = new ();
            }

            foreach (string item in OPEN_SOURCE_ITEMS)
            {
                if (!this.insertOpenSourceItem(item, item + ".dat"))
                {
                    bResult = false;
                    break;
                }
            }

            return bResult;
        }

        /// <summary>
        /// Opens the file only to prove that it exists and can be read, then closes it. The item
        /// stores the name and the full path, not the text.
        /// </summary>
        private bool
        insertOpenSourceItem(string name, string fileName)
        {
            bool bResult = false;
            string sPath = _path + fileName;

            if (!string.IsNullOrEmpty(name)
                && !string.IsNullOrEmpty(fileName)
                )
            {
                try
                {
                    using (FileStream fileReadStream = new FileStream(sPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        _items.Add(new (name, sPath));
                        bResult = true;
                    }
                }
                catch (FileNotFoundException fe)
                {
                    Profile.printGeneral(-1, "{0}_{1}", this.ToString(), fe.ToString());
                }
                catch (Exception e)
                {
                    Profile.printGeneral(-1, "{0}_{1}", this.ToString(), e.ToString());
                }
            }

            return bResult;
        }

        /// <summary>
        /// Runs on the worker thread. A cached item is appended in one call. Otherwise the file is
        /// read line by line with "\r\n" appended, and the result is true once at least one line
        /// has been read without cancellation. An empty file yields false and caches nothing.
        /// </summary>
        private bool
        loadItem(OpenSourceItemDataObject item)
        {
            bool bResult = false;

            string sPath = item.Path;

            if (item.Opened && !string.IsNullOrEmpty(item.Content))
            {
                string content = item.Content;

                // AppendText must run on the UI thread. Dispatcher.Invoke at Send priority blocks
                // the worker until the chunk is appended; when already on the UI thread, the text
                // is appended directly.
                if (Thread.CurrentThread.ManagedThreadId != this.Dispatcher.Thread.ManagedThreadId)
                {
                    _ = this.Dispatcher.Invoke(
                        System.Windows.Threading.DispatcherPriority.Send,
                        new Action(() =>
                        {
                            this.LicenseTextBox.AppendText(content);
                        })
                        );
                }
                else
                {
                    this.LicenseTextBox.AppendText(content);
                }
            }
            else if (!string.IsNullOrEmpty(sPath))
            {
                using (FileStream fileReadStream = new FileStream(sPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (StreamReader sr = new StreamReader(fileReadStream))
                    {
                        int DELTA = PER_UPDATE_LINE_COUNT;
                        int deltaCount = 0;
                        string content = "";
                        StringBuilder sb = new ();

                        while (!sr.EndOfStream)
                        {
                            string currentLine = sr.ReadLine() + "\r\n";

                            content += currentLine;

                            if (++deltaCount > DELTA || sr.EndOfStream)
                            {
                                if (Thread.CurrentThread.ManagedThreadId != this.Dispatcher.Thread.ManagedThreadId)
                                {
                                    _ = this.Dispatcher.Invoke(
                                        System.Windows.Threading.DispatcherPriority.Send,
                                        new Action(() =>
                                        {
                                            this.LicenseTextBox.AppendText(content);
                                        })
                                        );
                                }
                                else
                                {
                                    this.LicenseTextBox.AppendText(content);
                                }

                                deltaCount = 0;
                                _ = sb.Append(content);
                                content = "";
                            }

                            // Checked after each line: this resets the flag from 1 to 0 and
                            // returns the old value. A cancelled load keeps the chunks already
                            // shown but does not cache, so the next selection rereads the file.
                            if (BOOL.IsTrue(Interlocked.CompareExchange(ref _cancelReserved, 0, 1)))
                            {
                                bResult = false;
                                break;
                            }

                            if (!bResult)
                            {
                                bResult = true;
                            }
                        }

                        if (bResult)
                        {
                            item.Opened = true;
                            // Caches the accumulated chunks, so selecting the item again takes the
                            // one-step append branch.
                            item.Content = Reference.nullify(ref sb)?.ToString();
                        }
                    }
                }
            }

            return bResult;
        }

        private bool
        reserveCancelLoading()
        {
            // Sets the flag only if it is clear, and returns true when this call is the one that
            // set it.
            return BOOL.IsFalse(Interlocked.CompareExchange(ref _cancelReserved, 1, 0));
        }

        private void
        startWorker(OpenSourceItemDataObject obj, bool wait = false)
        {
            // With wait, a running load is stopped first; loadAsync passes the default because it
            // has already called stopWorker.
            if (wait)
            {
                this.stopWorker();
            }

            if (_worker != null)
            {
                _worker.Param1 = obj;
                _worker.restart();
            }
        }

        private void
        stopWorker()
        {
            if (_worker != null)
            {
                if (_worker.Running)
                {
                    this.reserveCancelLoading();

                    _ = YieldK.create(() =>
                        {
                            return _worker.Done;
                        },
                        waitUntilYield: true
                        );
                }
            }
        }

        public override string ToString()
        {
            // Used as the prefix of the log lines in insertOpenSourceItem.
            return "LicenseViewWindow";
        }

        #endregion


        #region ---- Properties ----

        /// <summary>
        /// These boolean properties are stored in int fields through BOOLExtension, matching the
        /// Interlocked use of _cancelReserved.
        /// </summary>
        public bool Prepared
        {
            get
            {
                return BOOLExtension.toBool(ref _prepared);
            }
            set
            {
                _ = BOOLExtension.set(ref _prepared, value);
            }
        }

        public bool IsMouseDown
        {
            get
            {
                return BOOLExtension.toBool(ref _mouseDown);
            }
            set
            {
                _ = BOOLExtension.set(ref _mouseDown, value);
            }
        }

        public bool CancelReserved
        {
            get
            {
                return BOOLExtension.toBool(ref _cancelReserved);
            }
            set
            {
                _ = BOOLExtension.set(ref _cancelReserved, value);
            }
        }

        #endregion
    }
}
