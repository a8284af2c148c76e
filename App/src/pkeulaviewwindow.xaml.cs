/*
 * Shows a license text, stored as an RTF file, in a read-only rich text box inside a WPF window.
 * The constructor picks the file path: either the one passed in, or one built from the current
 * path and the preferred language's entry in Language.MAP. When the window's Loaded event fires,
 * the handler reads the whole file as a string and re-encodes it as UTF-8 bytes. Those bytes are
 * loaded into the text box's selection as RTF, and the outcome is kept for ItemLoaded. Read and
 * parse exceptions are logged through Profile.printGeneral and turned into a false result.
 */
#region ---- Using ----

using System.Windows.Shell;
using sdk;

using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;

#endregion

namespace solnevo
{
    public partial class EULAViewWindow : Window
    {
        #region ---- Members ----

        private Window _parent;
        private string _path;
        /// <summary>
        /// False until onLoaded runs, then true only if the file was read, was non-empty and parsed
        /// as RTF.
        /// </summary>
        private bool _itemLoaded;

        #endregion


        #region ---- Constructors & Destructor ----

        public EULAViewWindow(Window parent = null, string path = null)
        {
            this.InitializeComponent();
            this.Loaded += this.onLoaded;

            char sc = Path.DirectorySeparatorChar;

            _parent = parent;
            _itemLoaded = false;
            // With separator '\', the default is CurrentPath\License\EULA\EULA_<code>.rtf, where
            // <code> is the MAP entry for the preference's Language value cast to Language.ID.
            _path = (path != null) ?
                path :
                (   Singleton<Environment_>.get().CurrentPath +
                    sc +
                    "License" +
                    sc +
                    "EULA" +
                    sc +
                    "EULA_" +
                    solnevo.Language.MAP[(solnevo.Language.ID)Singleton<Preference>.get().Language] +
                    ".rtf"
                )
                ;

            // Owner is set only when a parent is given; onLoaded reads Owner to choose between
            // centring on the owner and centring on the screen.
            if (_parent != null)
            {
                this.Owner = _parent;
            }
        }

        #endregion


        #region ---- Methods ----

        private void
        onLoaded(object sender, RoutedEventArgs e)
        {
            // Loading runs once the window has loaded; a missing, unreadable, empty or non-RTF
            // file leaves ItemLoaded false.
            _itemLoaded = this.loadFromLicenseFiles(_path);
            EULATextBox.IsReadOnly = true;
            this.WindowStartupLocation = (this.Owner != null) ?
                WindowStartupLocation.CenterOwner :
                WindowStartupLocation.CenterScreen;
        }

        protected override void
        OnClosed(EventArgs e)
        {
            base.OnClosed(e);
        }

        /// <summary>
        /// Parses the string as RTF into the current selection, replacing it; because the document
        /// was cleared first, this fills the whole box. Returns false for empty content or when
        /// parsing throws, and the exception is logged.
        /// </summary>
        private bool
        convertToRtf(string content)
        {
            bool bResult = false;

            FlowDocument topDoc = EULATextBox.Document;
            TextSelection curSel = EULATextBox.Selection;
            Byte[] buff = Encoding.UTF8.GetBytes(content);

            if (buff != null && buff.Length > 0)
            {
                using (MemoryStream ms = new MemoryStream(buff))
                {
                    ms.Position = 0;

                    try
                    {
                        curSel.Load(ms, DataFormats.Rtf);

                        bResult = true;
                    }
                    catch (Exception ex)
                    {
                        Profile.printGeneral(-1, ex.ToString());
                    }

                    if (bResult)
                    {
                        // On success, collapses the selection to the document end so none of the
                        // loaded text is left highlighted.
                        TextPointer place = topDoc.ContentEnd.GetPositionAtOffset(0);

                        curSel.Select(place, place);
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Clears the box, reads the whole file into a string and passes it to convertToRtf. A null
        /// or empty path returns false without clearing. An empty file returns false and leaves the
        /// box empty. Open or read exceptions are logged and also give false.
        /// </summary>
        private bool
        loadFromLicenseFiles(string path)
        {
            bool bResult = false;

            if (!string.IsNullOrEmpty(path))
            {
                FlowDocument doc = EULATextBox.Document;
                TextRange docRange = new TextRange(doc.ContentStart, doc.ContentEnd);

                docRange.Text = "";

                try
                {
                    using (FileStream fileReadStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        using (StreamReader sr = new StreamReader(fileReadStream))
                        {
                            string content = sr.ReadToEnd();

                            if (!string.IsNullOrEmpty(content))
                            {
                                bResult = this.convertToRtf(content);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Profile.printGeneral(-1, ex.ToString());
                }
            }

            return bResult;
        }

        #endregion


        #region ---- Properties ----

        public bool ItemLoaded => _itemLoaded;

        #endregion
    }
}
