/*
 * Builds and holds integer-keyed tables of brushes, colors, image URIs and loaded bitmaps, plus
 * two delegate slots for looking up and merging WPF resources. The constructor creates empty
 * tables, and buildResources fills them in a fixed order. Images must come after URIs because
 * buildImages loads one bitmap for each URI entry already present. Callers read the tables through
 * getter-only properties and assign the delegates from outside.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using sdk;
using Color = System.Windows.Media.Color;

namespace solnevo
{
    public class ResourceMap : SharedSection<ResourceMap>
    {
        private Dictionary<int, Brush> _brushes;
        private Dictionary<int, System.Uri> _uris;
        private Dictionary<int, BitmapImage> _images;
        private Dictionary<int, Color> _colors;
        private SafeBrushMap _colorBrushes;

        #region Fn
        private System.Func<string, object> _fnLookUpResource;
        private System.Action<ResourceDictionary> _fnMergeResource;
        #endregion

        /// <summary>
        /// Every table is created here so the null guards in the build methods let the fills run;
        /// _colorBrushes is created but never filled in this class.
        /// </summary>
        public ResourceMap()
        {
            _brushes = new Dictionary<int, Brush>();
            _colorBrushes = new SafeBrushMap();
            _uris = new Dictionary<int, System.Uri>();
            _images = new Dictionary<int, BitmapImage>();
            _colors = new Dictionary<int, Color>();
        }

        /// <summary>
        /// Order matters: buildImages walks _uris, so running it before buildUris would leave
        /// _images empty. A second call throws ArgumentException, because Dictionary.Add rejects
        /// the keys added by the first call.
        /// </summary>
        public void buildResources()
        {
            buildBrushes();
            buildColors();
            buildUris();
            buildImages();
        }

        protected void buildBrushes()
        {
            if (_brushes != null)
            {
                // Both brushes are vertical gradients at a 90 degree angle: key 0 runs from light
                // grey to mid grey, and key 1 runs from near-black to mid grey.
                _brushes.Add(0, new LinearGradientBrush(Color.FromArgb(255, 220, 223, 223), Color.FromArgb(255, 122, 123, 123), 90.0));
                _brushes.Add(1, new LinearGradientBrush(Color.FromArgb(255, 35, 32, 32), Color.FromArgb(255, 123, 122, 122), 90.0));
            }
        }

        protected void buildColors()
        {
            if (_colors != null)
            {
                // Keys are sparse and key 2 is absent, so Colors[2] throws KeyNotFoundException.
                // Key 1 is white at alpha 80 of 255, roughly 31 percent opaque, and key 0 is fully
                // transparent.
                _colors.Add(-1, Color.FromArgb(255, 0, 0, 0));
                _colors.Add(1, Color.FromArgb(80, 255, 255, 255));
                _colors.Add(0, Color.FromArgb(0, 0, 0, 0));
                _colors.Add(3, Color.FromArgb(255, 0, 255, 108));
                _colors.Add(4, Color.FromArgb(255, 255, 255, 255));
            }
        }

        protected void buildUris()
        {
            if (_uris != null)
            {
                // Each entry is keyed by the enum member's integer value, so two RES_URI members
                // sharing a value would make Add throw.
                addUri(RES_URI.ROBOT);
                addUri(RES_URI.BODY);
                addUri(RES_URI.RIGHT_HAND);
                addUri(RES_URI.LEFT_HAND);
                addUri(RES_URI.CLOSE_BLK);
                addUri(RES_URI.MINIMIZE_BLK);
                addUri(RES_URI.SYSLOG_HEADER_CLOSE);
                addUri(RES_URI.SYSLOG_HEADER_MINIMIZE);
                addUri(RES_URI.SYSLOG_ICON);
                addUri(RES_URI.LOGO);
                addUri(RES_URI.ONCLOSE);
                addUri(RES_URI.ONSELECT);
                addUri(RES_URI.NETWORK);
                addUri(RES_URI.NETWORK_LIGHTGREY);
                addUri(RES_URI.CARRIER);
                addUri(RES_URI.CARRIER_LIGHTGREY);
                addUri(RES_URI.DHMB_2);
                addUri(RES_URI.DHMB_2_LIGHTGREY);
                addUri(RES_URI.DHMB_3);
                addUri(RES_URI.DHMB_3_LIGHTGREY);
                addUri(RES_URI.WIFI_OFF);
                addUri(RES_URI.WIFI_OFF_LIGHTGREY);
                addUri(RES_URI.WIFI_5);
                addUri(RES_URI.WIFI_5_LIGHTGREY);
                addUri(RES_URI.WIFI_6);
                addUri(RES_URI.WIFI_6_LIGHTGREY);
                addUri(RES_URI.USB3_1);
                addUri(RES_URI.USB3_1_LIGHTGREY);
                addUri(RES_URI.USB3_2);
                addUri(RES_URI.USB3_2_LIGHTGREY);
                addUri(RES_URI.USB3_2_2x2);
                // Images the code looks up besides the list above: ScreenPane's no-signal texture
                // and ClipCopyWindow's password-rule button.
                addUri(RES_URI.NO_SIGNAL);
                addUri(RES_URI.QUESTION_PNG);
            }
        }

        public void addUri(RES_URI ruri)
        {
            // The member's name, not its number, is what buildImageUri receives, so renaming an
            // enum member changes which image is addressed while its key stays the same.
            _uris?.Add((int)ruri, ResourceHelper.buildImageUri(ruri.ToString()));
        }

        protected void buildImages()
        {
            if (_images != null && _uris != null && _uris.Count > 0)
            {
                // Images reuse the URI keys, so Images[(int)RES_URI.LOGO] pairs with
                // Uris[(int)RES_URI.LOGO]. A URI added through addUri after buildResources gets no
                // bitmap.
                foreach (KeyValuePair<int, System.Uri> uric in _uris)
                {
                    _images.Add(uric.Key, ResourceHelper.buildBitmapImageResource(uric.Value));
                }
            }
        }

        #region Props

        public Dictionary<int, Brush> Brushes { get { return _brushes; } }
        public Dictionary<int, System.Uri> Uris { get { return _uris; } }
        public Dictionary<int, BitmapImage> Images { get { return _images; } }
        public Dictionary<int, Color> Colors { get { return _colors; } }
        public SafeBrushMap ColorBrushes { get { return _colorBrushes; } }

        /// <summary>
        /// Both delegates stay null until a caller assigns them, and nothing in this class invokes
        /// either one.
        /// </summary>
        public System.Func<string, object> FnLookUpResource
        {
            get { return _fnLookUpResource; }
            set { _fnLookUpResource = value; }
        }

        public System.Action<ResourceDictionary> FnMergeResource
        {
            get { return _fnMergeResource; }
            set { _fnMergeResource = value; }
        }

        #endregion //____ Props
    }
}
