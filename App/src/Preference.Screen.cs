/*
 * Every setting gets its starting value from reset(), which the constructor calls, and the
 * properties then read or replace those values. reset() works in a fixed order: flags and thread
 * counts first, then font names and the FontFamily objects built from them, then colours, then
 * brushes made from those colours, then pens that wrap those brushes, and finally margins and the
 * capture path. The order matters because each later group reads fields that an earlier group
 * assigned. Boolean settings are stored in int fields and passed by ref to sdk.BOOLExtension. Font
 * sizes are read through sdk.InterlockedExtension.
 */
using System;
using System.Linq;
using System.Windows;

namespace solnevo
{
    using sdk;

    public partial class Preference
    {
        /// <summary>
        /// Holds pane drawing settings: flags, on-screen text fonts, colours, and the brushes and
        /// pens built from them. It derives from DisposableBase, and the finalizer routes through
        /// Dispose(false).
        /// </summary>
        public class ScreenCategory : sdk.DisposableBase
        {
            #region member

            /// <summary>
            /// These display flags are ints rather than bools so they can be passed by ref to
            /// sdk.BOOLExtension, which converts them to and from bool. reset() fills them with
            /// ConstBOOL values cast to int.
            /// </summary>
            protected int _displayPaneCI;
            protected int _displayPaneBorder;
            protected int _displaySelectedPaneBorder;
            protected int _displayMouseOverStatus;
            protected int _displayPaneOSD;
            /// <summary>
            /// This initialiser is overwritten by reset(), which the constructor calls, so the
            /// values in reset() are the real defaults.
            /// </summary>
            protected int _displayWatermark = 1;

            /// <summary>
            /// reset() sets the mouse action flag. It never assigns the camera pane context menu
            /// flag, so that flag keeps the int default of 0 until UseCameraPaneContextMenu is set.
            /// </summary>
            protected int _doMouseActionHandling;
            protected int _useCameraPaneContextMenu;

            /// <summary>
            /// The selection flag is set to true in reset() and can be toggled through
            /// UseSelection.
            /// </summary>
            protected int _useSelection;

            /// <summary>
            /// The profile interval is a plain int. The other three are flags. reset() assigns all
            /// of them except _useDetection, which stays at the int default until
            /// UseDetectionOnPlaying is set.
            /// </summary>
            protected int _developerMode;
            protected int _profileInterval;
            protected int _useDewarpMenu;
            protected int _useDetection;

            /// <summary>
            /// The decoding thread counts are computed in reset(). Only the single-pane count has a
            /// setter.
            /// </summary>
            protected int _singlePaneDecodingThreadCount;
            protected int _multiPaneDecodingThreadCount;

            /// <summary>
            /// These thicknesses are passed to the border pens in reset(). _selectBorderThickness
            /// has no property, so its value is only visible through SelectBorderPen.
            /// </summary>
            protected float _paneBorderThickness;
            protected float _selectBorderThickness;
            protected float _subPaneBorderThickness;

            /// <summary>
            /// Each FontFamily is built in reset() from the matching name field below. None of them
            /// has a setter, so they change only when reset() runs again.
            /// </summary>
            protected System.Windows.Media.FontFamily _osdTitleFont;
            protected System.Windows.Media.FontFamily _osdTimeFont;
            protected System.Windows.Media.FontFamily _osdStatusFont;
            protected System.Windows.Media.FontFamily _osdProfileFont;
            protected System.Windows.Media.FontFamily _osdFrameNumberFont;
            protected System.Windows.Media.FontFamily _osdWatermarkFont;

            /// <summary>
            /// The font names are read-only from outside and exist mainly so reset() can build the
            /// FontFamily fields from them.
            /// </summary>
            protected string _osdTitleFontName;
            protected string _osdTimeFontName;
            protected string _osdStatusFontName;
            protected string _osdProfileFontName;
            protected string _osdFrameNumberFontName;
            protected string _osdWatermarkFontName;

            /// <summary>
            /// These sizes have no setters. Their getters read them through
            /// sdk.InterlockedExtension.read.
            /// </summary>
            protected int _osdTitleFontSize;
            protected int _osdTimeFontSize;
            protected int _osdStatusFontSize;
            protected int _osdProfileFontSize;
            protected int _osdFrameNumberFontSize;
            protected int _osdWatermarkFontSize;

            /// <summary>
            /// The watermark layout is scaled from the pane size. For example, on a 1920-pixel-wide
            /// pane a ratio of 0.0125 gives a 24-pixel horizontal margin.
            /// </summary>
            protected double _osdWatermarkHorizontalMarginRatio = 0.0125;
            /// <summary>
            /// This ratio is stored with its property and nothing in this class applies it. As a
            /// worked number, 0.0838 times 1080 is about 90.5.
            /// </summary>
            protected double _osdWatermarkVerticalMarginRatio = 0.0838;
            /// <summary>
            /// As a worked number, 0.0421 times 1080 is about 45.5, and 0.0421 times 1920 is about
            /// 80.8.
            /// </summary>
            protected double _osdWatermarkFontSizeRatio = 0.0421;
            /// <summary>
            /// Per-pixel-area factor. A 1920x1080 pane has 2,073,600 pixels, and multiplying by
            /// this factor gives about 36, which is the same as the threshold below.
            /// </summary>
            protected double _osdWatermarkFontSizeRatioWxH = 0.000017361;
            /// <summary>
            /// Default font size threshold for the watermark. It can be adjusted through
            /// OSDWatermarkFontSizeThreshold.
            /// </summary>
            protected int _osdWatermarkFontSizeThreshold = 36;

            /// <summary>
            /// Color here is the type from the imported sdk namespace, not the WPF Color. It is
            /// turned into a WPF colour with toColor() when reset() builds the brushes. Status
            /// text, privacy, overlay and frame-number colours get no brush in this class.
            /// </summary>
            protected Color _titleColor;
            protected Color _statusTextColor;
            protected Color _selectedBorderColor;
            protected Color _borderColor;
            protected Color _timeColor;
            protected Color _shadowColor;
            protected Color _developerInfoColor;
            protected Color _developerHighLightColor;
            protected Color _subPaneSelectedBorderColor;
            protected Color _paneBackgroundColor;
            protected Color _paneHeadingColor1;
            protected Color _paneHeadingColor2;
            protected Color _privacyZoneColor;
            protected Color _privacyMaskSelectionColor;
            protected Color _overlayBackgroundColor;
            protected Color _frameNumberColor;
            protected Color _frameNumberShadowColor;

            /// <summary>
            /// Each solid brush is created in reset() from the colour of the same name. The title,
            /// time, border, select and shadow brushes have no setters, so they can be replaced
            /// only by calling reset().
            /// </summary>
            protected System.Windows.Media.SolidColorBrush _titleBrush;
            protected System.Windows.Media.SolidColorBrush _timeBrush;
            protected System.Windows.Media.SolidColorBrush _borderBrush;
            protected System.Windows.Media.SolidColorBrush _selectBrush;
            protected System.Windows.Media.SolidColorBrush _subPaneSelectedBorderBrush;

            protected System.Windows.Media.SolidColorBrush _shadowBrush;

            protected System.Windows.Media.SolidColorBrush _paneBackgroundBrush;
            /// <summary>
            /// This brush is the only gradient. It is built from the two pane heading colours.
            /// </summary>
            protected System.Windows.Media.LinearGradientBrush _paneHeadingBrush;
            
            protected System.Windows.Media.SolidColorBrush _developerInfoBrush;
            protected System.Windows.Media.SolidColorBrush _developerHighLightBrush;

            /// <summary>
            /// The pens are built in reset() from the border, select and sub-pane brushes and the
            /// three thicknesses. They have no setters.
            /// </summary>
            protected System.Windows.Media.Pen _borderPen;
            protected System.Windows.Media.Pen _selectBorderPen;
            protected System.Windows.Media.Pen _subPaneSelectedBorderPen;

            /// <summary>
            /// These images are exposed through read-only properties. reset() leaves them as they
            /// are.
            /// </summary>
            protected System.Windows.Media.Imaging.BitmapImage _ci;
            protected System.Windows.Media.Imaging.BitmapImage _dewarpOnImage;
            protected System.Windows.Media.Imaging.BitmapImage _dewarpOffImage;

            protected System.Windows.Media.Imaging.BitmapImage _ptzFocusNearImage;
            protected System.Windows.Media.Imaging.BitmapImage _ptzFocusNearImageNormal;
            protected System.Windows.Media.Imaging.BitmapImage _ptzFocusNearImagePressed;
            protected System.Windows.Media.Imaging.BitmapImage _ptzFocusNearImageOver;

            protected System.Windows.Media.Imaging.BitmapImage _ptzFocusFarImage;
            protected System.Windows.Media.Imaging.BitmapImage _ptzFocusFarImageNormal;
            protected System.Windows.Media.Imaging.BitmapImage _ptzFocusFarImagePressed;
            protected System.Windows.Media.Imaging.BitmapImage _ptzFocusFarImageOver;

            protected System.Windows.Media.Imaging.BitmapImage _ptzOnePushImage;
            protected System.Windows.Media.Imaging.BitmapImage _ptzOnePushImageNormal;
            protected System.Windows.Media.Imaging.BitmapImage _ptzOnePushImageOver;
            protected System.Windows.Media.Imaging.BitmapImage _ptzOnePushImagePressed;

            protected System.Windows.Media.Imaging.BitmapImage _dewarpMenuImage;
            protected System.Windows.Media.Imaging.BitmapImage _dewarpMenuImageDisabled;
            protected System.Windows.Media.Imaging.BitmapImage _dewarpMenuImageNormal;
            protected System.Windows.Media.Imaging.BitmapImage _dewarpMenuImagePressed;
            protected System.Windows.Media.Imaging.BitmapImage _dewarpMenuImageOver;

            /// <summary>
            /// These sizes are exposed read-only and are not assigned in reset().
            /// </summary>
            protected System.Windows.Size _harborItemSize;
            protected System.Windows.Size _dewarpMenuSize;

            /// <summary>
            /// These fixed text margins are set in reset() and can only be read from outside.
            /// </summary>
            protected int _titleHorizontalMargin;
            protected int _titleVerticalMargin;
            protected int _profileHorizontalMargin;
            protected int _profileVerticalMargin;
            protected int _debugHorizontalMargin;
            protected int _debugVerticalMargin;
            protected int _timeVerticalMargin;

            /// <summary>
            /// The general margins are fixed at 5 by reset(). The two watermark margins start at 0
            /// and, unlike the others, have setters.
            /// </summary>
            protected int _osdHorizontalMargin;
            protected int _osdVerticalMargin;
            protected int _osdWatermarkHorizontalMargin;
            protected int _osdWatermarkVerticalMargin;
            /// <summary>
            /// reset() builds this path with a trailing directory separator, but the CapturePath
            /// setter stores whatever string it is given.
            /// </summary>
            protected string _capturePath;

            /// <summary>
            /// reset() does not assign the profiling flag, so it keeps the int default until
            /// ProfileCameraPaneDraw is set.
            /// </summary>
            protected int _profileCameraPaneDraw;

            #region switch

            /// <summary>
            /// The draw-text-as-image switch is also not assigned in reset(). It changes only
            /// through UseDrawTextAsImage.
            /// </summary>
            protected int _useDrawTextAsImage;

            #endregion switch

            #endregion member
            #region constructor

            /// <summary>
            /// Construction does nothing beyond reset(), so a new instance and a reset instance
            /// hold the same values for every field that reset() assigns.
            /// </summary>
            public ScreenCategory()
            {
                reset();
            }

            /// <summary>
            /// Puts every screen setting back to its default. It creates new FontFamily, brush and
            /// pen objects, so anything still holding the old objects keeps drawing with the old
            /// values. Bitmap images, the harbor and dewarp menu sizes, and the camera pane context
            /// menu and detection flags are not touched here.
            /// </summary>
            public void reset()
            {
                // The pane display flags default to borders, selected borders, on-screen text and
                // the watermark on, and to the CI image and mouse-over status off.
                _displayPaneCI = (int)ConstBOOL.False;
                _displayPaneBorder = (int)ConstBOOL.True;
                _displaySelectedPaneBorder = (int)ConstBOOL.True;
                _displayMouseOverStatus = (int)ConstBOOL.False;
                _displayPaneOSD = (int)ConstBOOL.True;
                _displayWatermark = (int)ConstBOOL.True;

                // Mouse action handling starts off and selection starts on.
                _doMouseActionHandling = (int)ConstBOOL.False;
                _useSelection = (int)ConstBOOL.True;

                _developerMode = (int)ConstBOOL.False;
                // The profile interval is 1000 by default, and only reset() can change it because
                // the property is read-only.
                _profileInterval = 1000;//default 1000
                _useDewarpMenu = (int)ConstBOOL.True;
                // The single-pane decoding thread count is half the logical processor count, with
                // a minimum of 1. For example, 8 processors give 4 threads and 1 processor gives
                // 1. Multi-pane decoding always uses one thread per pane here.
                _singlePaneDecodingThreadCount = Math.Max(1, System.Environment.ProcessorCount / 2);
                // The thread counts are computed here on every reset, so a value set earlier
                // through SinglePaneDecodingThreadCount is lost when reset() runs.
                _multiPaneDecodingThreadCount = 1;

                // These thicknesses are used to build the pens below. The float values are widened
                // to double for System.Windows.Media.Pen.
                _paneBorderThickness = 0.5f;
                // With these values, the selected border pen is twice as thick as the normal
                // border pen, and the sub-pane pen is four times as thick.
                _selectBorderThickness = 1f;
                _subPaneBorderThickness = 2f;

                // These names are passed unchanged to the FontFamily constructor further down.
                _osdTitleFontName = "Consolas Bold";
                _osdTimeFontName = "Consolas Bold";
                _osdStatusFontName = "Consolas";
                _osdProfileFontName = "Consolas";
                _osdFrameNumberFontName = "Consolas Bold";
                _osdWatermarkFontName = "Consolas Bold";

                // The sizes are plain defaults, with status text the largest at 24 and the
                // watermark the smallest at 10.
                _osdTitleFontSize = 16;
                _osdTimeFontSize = 16;
                _osdStatusFontSize = 24;
                _osdProfileFontSize = 14;
                _osdFrameNumberFontSize = 16;
                _osdWatermarkFontSize = 10;

                // Each font family is created from the name set just above, so a name must be
                // assigned before the FontFamily that uses it is built.
                _osdTitleFont = new System.Windows.Media.FontFamily(_osdTitleFontName);
                _osdTimeFont = new System.Windows.Media.FontFamily(_osdTimeFontName);
                _osdStatusFont = new System.Windows.Media.FontFamily(_osdStatusFontName);
                _osdProfileFont = new System.Windows.Media.FontFamily(_osdProfileFontName);
                _osdFrameNumberFont = new System.Windows.Media.FontFamily(_osdFrameNumberFontName);
                _osdWatermarkFont = new System.Windows.Media.FontFamily(_osdWatermarkFontName);
                
                // The three-argument Color constructor takes red, green and blue. For example, the
                // default border is (64, 64, 64), a dark grey, and the background further down is
                // (29, 29, 29), which is darker still.
                _titleColor = new Color(sdk.Colors.White);
                _statusTextColor = new Color(sdk.Colors.White);
                _selectedBorderColor = new Color(5, 159, 175);
                _borderColor = new Color(64, 64, 64);
                _timeColor = new Color(sdk.Colors.White);
                _shadowColor = new Color(sdk.Colors.Black);
                _developerInfoColor = new Color(sdk.Colors.White);
                _developerHighLightColor = new Color(sdk.Colors.White);
                // The sub-pane selection colour is a copy of the selected border colour, made at
                // reset time. Changing SelectedBorderColor later does not change it.
                _subPaneSelectedBorderColor = new Color(_selectedBorderColor);
                _paneBackgroundColor = new Color(29, 29, 29);
                // These Color values take alpha first. The pane heading fades from
                // half-transparent white (alpha 128) to fully transparent.
                _paneHeadingColor1 = new Color(128, 255, 255, 255);
                _paneHeadingColor2 = new Color(0, 0, 0, 0);
                // The privacy zone colour is opaque black. Only the selection mask below has its
                // alpha lowered.
                _privacyZoneColor = new Color(sdk.Colors.Black);
                // White at alpha 192, which is about 75% opaque.
                _privacyMaskSelectionColor = new Color(sdk.Colors.White) { A = 192 };
                // The four-argument form takes alpha first. The overlay is white at alpha 80,
                // about 31% opaque, and the frame number colour is fully opaque with red 0, green
                // 255 and blue 108.
                _overlayBackgroundColor = new Color(80, 255, 255, 255);
                _frameNumberColor = new Color(255, 0, 255, 108);
                _frameNumberShadowColor = new Color(sdk.Colors.White);

                // Each brush and pen is a snapshot of its colour at reset time. Setting a Color
                // property afterwards does not rebuild the matching brush or pen.
                _titleBrush = new System.Windows.Media.SolidColorBrush(_titleColor.toColor());
                // The brushes are assigned in a different order from the colours, but every colour
                // they read was already set above, so the order among the brushes does not matter.
                _selectBrush = new System.Windows.Media.SolidColorBrush(_selectedBorderColor.toColor());
                _borderBrush = new System.Windows.Media.SolidColorBrush(_borderColor.toColor());
                _timeBrush = new System.Windows.Media.SolidColorBrush(_timeColor.toColor());
                _shadowBrush = new System.Windows.Media.SolidColorBrush(_shadowColor.toColor());
                _developerInfoBrush = new System.Windows.Media.SolidColorBrush(_developerInfoColor.toColor());
                _developerHighLightBrush = new System.Windows.Media.SolidColorBrush(_developerHighLightColor.toColor());
                _subPaneSelectedBorderBrush = new System.Windows.Media.SolidColorBrush(_subPaneSelectedBorderColor.toColor());
                _paneBackgroundBrush = new System.Windows.Media.SolidColorBrush(_paneBackgroundColor.toColor());
                // The gradient runs vertically from (0,0) to (0,100) in the brush's default
                // relative units, so it reaches its end colour at the bottom of the area being
                // painted.
                _paneHeadingBrush = new System.Windows.Media.LinearGradientBrush(_paneHeadingColor1.toColor(), _paneHeadingColor2.toColor(), new System.Windows.Point(0, 0), new System.Windows.Point(0, 100));

                // Each pen shares the brush object created above it, so replacing a brush property
                // later does not change the pen.
                _borderPen = new System.Windows.Media.Pen(_borderBrush, _paneBorderThickness) { EndLineCap = System.Windows.Media.PenLineCap.Flat };
                // All three pens use flat end caps, so lines end exactly at their end points with
                // no extra cap length.
                _selectBorderPen = new System.Windows.Media.Pen(_selectBrush, _selectBorderThickness) { EndLineCap = System.Windows.Media.PenLineCap.Flat };
                _subPaneSelectedBorderPen = new System.Windows.Media.Pen(_subPaneSelectedBorderBrush, _subPaneBorderThickness) { EndLineCap = System.Windows.Media.PenLineCap.Flat };

                // These are fixed defaults in whole units. For example, the debug text sits 15
                // down, below the profile text at 10 and the title at 5.
                _titleHorizontalMargin = 5;
                _titleVerticalMargin = 5;
                _profileHorizontalMargin = 5;
                _profileVerticalMargin = 10;
                _debugHorizontalMargin = 5;
                _debugVerticalMargin = 15;
                _timeVerticalMargin = 5;
                _osdHorizontalMargin = 5;
                _osdVerticalMargin = 5;
                // The watermark margins start at 0 and can only become non-zero through their
                // setters.
                _osdWatermarkHorizontalMargin = 0;
                _osdWatermarkVerticalMargin = 0;


                // The capture path is the current application path with a trailing directory
                // separator, so callers can append file names directly.
                _capturePath = sdk.Singleton<Environment_>.get().CurrentPath + System.IO.Path.DirectorySeparatorChar;
                
            }

            #endregion constructor
            #region property

            /// <summary>
            /// This flag and the ones below it wrap their int fields through sdk.BOOLExtension, so
            /// a caller only ever sees bool.
            /// </summary>
            public bool DisplayPaneCI
            {
                get { return sdk.BOOLExtension.toBool(ref _displayPaneCI); }
                set { sdk.BOOLExtension.set(ref _displayPaneCI, value); }
            }

            public bool DisplayPaneBorder
            {
                get { return sdk.BOOLExtension.toBool(ref _displayPaneBorder); }
                set { sdk.BOOLExtension.set(ref _displayPaneBorder, value); }
            }

            public bool DisplaySelectedPaneBorder
            {
                get { return sdk.BOOLExtension.toBool(ref _displaySelectedPaneBorder); }
                set { sdk.BOOLExtension.set(ref _displaySelectedPaneBorder, value); }
            }

            public bool DisplayPaneOSD
            {
                get { return sdk.BOOLExtension.toBool(ref _displayPaneOSD); }
                set { sdk.BOOLExtension.set(ref _displayPaneOSD, value); }
            }

            public bool DoMouseActionHandling
            {
                get { return sdk.BOOLExtension.toBool(ref _doMouseActionHandling); }
                set { sdk.BOOLExtension.set(ref _doMouseActionHandling, value); }
            }

            public bool UseCameraPaneContextMenu
            {
                get { return sdk.BOOLExtension.toBool(ref _useCameraPaneContextMenu); }
                set { sdk.BOOLExtension.set(ref _useCameraPaneContextMenu, value); }
            }

            public bool UseSelection
            {
                get { return sdk.BOOLExtension.toBool(ref _useSelection); }
                set { sdk.BOOLExtension.set(ref _useSelection, value); }
            }


            public bool DisplayWatermark
            {
                get { return sdk.BOOLExtension.toBool(ref _displayWatermark); }
                set { sdk.BOOLExtension.set(ref _displayWatermark, value); }
            }
            public bool DeveloperMode
            {
                get { return sdk.BOOLExtension.toBool(ref _developerMode); }
                set { sdk.BOOLExtension.set(ref _developerMode, value); }
            }

            /// <summary>
            /// The getter returns the int directly, with no conversion.
            /// </summary>
            public int ProfileInterval { get { return _profileInterval; } }

            /// <summary>
            /// This flag has no setter, so it keeps the value reset() gives it, which is true.
            /// </summary>
            public bool UseDewarpMenu { get { return sdk.BOOLExtension.toBool(ref _useDewarpMenu); } }


            /// <summary>
            /// This reads the same _useDetection backing field as the screen detection flag. It is
            /// separate from VideoAnalyticsCategory.UseDetection.
            /// </summary>
            public bool UseDetectionOnPlaying
            {
                get { return sdk.BOOLExtension.toBool(ref _useDetection); }
                set { sdk.BOOLExtension.set(ref _useDetection , value); }
            }

            /// <summary>
            /// The setter stores any value as given, including 0 or a negative number. The minimum
            /// of 1 is applied only by reset().
            /// </summary>
            public int SinglePaneDecodingThreadCount { get { return _singlePaneDecodingThreadCount; } set { _singlePaneDecodingThreadCount = value; } }
            /// <summary>
            /// The multi-pane count can be read but not set, so it stays at the value from reset(),
            /// which is 1.
            /// </summary>
            public int MultiPaneDecodingThreadCount { get { return _multiPaneDecodingThreadCount; } }
            /// <summary>
            /// Both getters are read-only. The select border thickness has no property.
            /// </summary>
            public float PaneBorderThickness { get { return _paneBorderThickness; } }
            public float SubPaneBorderThickness { get { return _subPaneBorderThickness; } }

            /// <summary>
            /// The names are read-only. Changing a font is done only by reset(), which rebuilds the
            /// name and its FontFamily together.
            /// </summary>
            public string OSDTitleFontName { get { return _osdTitleFontName; } }
            public string OSDTimeFontName { get { return _osdTimeFontName; } }
            public string OSDStatusFontName { get { return _osdStatusFontName; } }
            public string OSDProfileFontName { get { return _osdProfileFontName; } }
            public string OSDFrameNumberFontName { get { return _osdFrameNumberFontName; } }
            public string OSDWatermarkFontName { get { return _osdWatermarkFontName; } }

            /// <summary>
            /// These return the shared FontFamily objects built in reset(), not new ones.
            /// </summary>
            public System.Windows.Media.FontFamily OSDTitleFont { get { return _osdTitleFont; } }
            public System.Windows.Media.FontFamily OSDTimeFont { get { return _osdTimeFont; } }
            public System.Windows.Media.FontFamily OSDStatusFont { get { return _osdStatusFont; } }
            public System.Windows.Media.FontFamily OSDProfileFont { get { return _osdProfileFont; } }
            /// <summary>
            /// There is no property exposing the frame-number FontFamily, only its name and size.
            /// </summary>
            public System.Windows.Media.FontFamily OSDWatermarkFont { get { return _osdWatermarkFont; } }

            /// <summary>
            /// The interlocked read returns the current stored size. With no setters, that value
            /// changes only when reset() runs.
            /// </summary>
            public int OSDTitleFontSize { get { return sdk.InterlockedExtension.read(ref _osdTitleFontSize); } }
            public int OSDTimeFontSize { get { return sdk.InterlockedExtension.read(ref _osdTimeFontSize); } }
            public int OSDStatusFontSize { get { return sdk.InterlockedExtension.read(ref _osdStatusFontSize); } }
            public int OSDProfileFontSize { get { return sdk.InterlockedExtension.read(ref _osdProfileFontSize); } }
            public int OSDFrameNumberFontSize { get { return sdk.InterlockedExtension.read(ref _osdFrameNumberFontSize); } }
            public int OSDWatermarkFontSize { get { return sdk.InterlockedExtension.read(ref _osdWatermarkFontSize); } }

            /// <summary>
            /// Each colour setter replaces only the colour field. Code that draws through the
            /// matching brush or pen keeps using the old colour until reset() runs.
            /// </summary>
            public Color TitleColor { get { return _titleColor; } set { _titleColor = value; } }
            public Color StatusTextColor { get { return _statusTextColor; } set { _statusTextColor = value; } }
            public Color SelectedBorderColor { get { return _selectedBorderColor; } set { _selectedBorderColor = value; } }
            public Color BorderColor { get { return _borderColor; } set { _borderColor = value; } }
            public Color TimeColor { get { return _timeColor; } set { _timeColor = value; } }
            public Color ShadowColor { get { return _shadowColor; } set { _shadowColor = value; } }
            public Color DeveloperInfoColor { get { return _developerInfoColor; } set { _developerInfoColor = value; } }
            public Color DeveloperHighLightColor { get { return _developerHighLightColor; } set { _developerHighLightColor = value; } }
            public Color SubPaneSelectedBorderColor { get { return _subPaneSelectedBorderColor; } set { _subPaneSelectedBorderColor = value; } }
            public Color PaneBackgroundColor { get { return _paneBackgroundColor; } set { _paneBackgroundColor = value; } }
            public Color PaneHeadingColor1 { get { return _paneHeadingColor1; } set { _paneHeadingColor1 = value; } }
            public Color PaneHeadingColor2 { get { return _paneHeadingColor2; } set { _paneHeadingColor2 = value; } }
            public Color PrivacyZoneColor { get { return _privacyZoneColor; } set { _privacyZoneColor = value; } }
            public Color PrivacyMaskSelectionColor { get { return _privacyMaskSelectionColor; } set { _privacyMaskSelectionColor = value; } }
            public Color OverlayBackgroundColor { get { return _overlayBackgroundColor; } set { _overlayBackgroundColor = value; } }
            public Color FrameNumberColor { get { return _frameNumberColor; } set { _frameNumberColor = value; } }
            public Color FrameNumberShadowColor { get { return _frameNumberShadowColor; } set { _frameNumberShadowColor = value; } }

            /// <summary>
            /// These five brushes are read-only.
            /// </summary>
            public System.Windows.Media.SolidColorBrush TitleBrush { get { return _titleBrush; } }
            public System.Windows.Media.SolidColorBrush SelectBrush { get { return _selectBrush; } }
            public System.Windows.Media.SolidColorBrush BorderBrush { get { return _borderBrush; } }
            public System.Windows.Media.SolidColorBrush TimeBrush { get { return _timeBrush; } }
            public System.Windows.Media.SolidColorBrush ShadowBrush { get { return _shadowBrush; } }
            /// <summary>
            /// These brushes can be replaced from outside. A replacement is not checked and can be
            /// null.
            /// </summary>
            public System.Windows.Media.SolidColorBrush DeveloperInfoBrush { get { return _developerInfoBrush; } set { _developerInfoBrush = value; } }
            public System.Windows.Media.SolidColorBrush DeveloperInfoHighLightBrush { get { return _developerHighLightBrush; } set { _developerHighLightBrush = value; } }
            public System.Windows.Media.SolidColorBrush SubPaneSelectedBorderBrush { get { return _subPaneSelectedBorderBrush; } set { _subPaneSelectedBorderBrush = value; } }
            public System.Windows.Media.SolidColorBrush PaneBackgroundBrush { get { return _paneBackgroundBrush; } set { _paneBackgroundBrush = value; } }
            public System.Windows.Media.LinearGradientBrush PaneHeadingBrush { get { return _paneHeadingBrush; } set { _paneHeadingBrush = value; } }

            /// <summary>
            /// The pens are read-only and belong to the brushes that reset() created.
            /// </summary>
            public System.Windows.Media.Pen BorderPen { get { return _borderPen; } }
            public System.Windows.Media.Pen SelectBorderPen { get { return _selectBorderPen; } }
            public System.Windows.Media.Pen SubPaneSelectedBorderPen { get { return _subPaneSelectedBorderPen; } }

            /// <summary>
            /// These image getters return whatever the fields hold. This class does not load or
            /// replace them.
            /// </summary>
            public System.Windows.Media.Imaging.BitmapImage CI { get { return _ci; } }
            public System.Windows.Media.Imaging.BitmapImage DewarpOnImage { get { return _dewarpOnImage; } }
            public System.Windows.Media.Imaging.BitmapImage DewarpOffImage { get { return _dewarpOffImage; } }

            public System.Windows.Media.Imaging.BitmapImage FocusNearImage { get { return _ptzFocusNearImage; } }
            public System.Windows.Media.Imaging.BitmapImage FocusNearImageNormal { get { return _ptzFocusNearImageNormal; } }
            public System.Windows.Media.Imaging.BitmapImage FocusNearImagePressed { get { return _ptzFocusNearImagePressed; } }
            public System.Windows.Media.Imaging.BitmapImage FocusNearImageOver { get { return _ptzFocusNearImageOver; } }

            public System.Windows.Media.Imaging.BitmapImage FocusFarImage { get { return _ptzFocusFarImage; } }
            public System.Windows.Media.Imaging.BitmapImage FocusFarImageNormal { get { return _ptzFocusFarImageNormal; } }
            public System.Windows.Media.Imaging.BitmapImage FocusFarImagePressed { get { return _ptzFocusFarImagePressed; } }
            public System.Windows.Media.Imaging.BitmapImage FocusFarImageOver { get { return _ptzFocusFarImageOver; } }

            /// <summary>
            /// These property names drop the "p" in "Dewarp". Use them as spelled.
            /// </summary>
            public System.Windows.Media.Imaging.BitmapImage DewarMenuImageDisabled { get { return _dewarpMenuImageDisabled; } }
            public System.Windows.Media.Imaging.BitmapImage DewarMenuImageNormal { get { return _dewarpMenuImageNormal; } }
            public System.Windows.Media.Imaging.BitmapImage DewarMenuImageOver { get { return _dewarpMenuImageOver; } }
            public System.Windows.Media.Imaging.BitmapImage DewarMenuImagePressed { get { return _dewarpMenuImagePressed; } }

            /// <summary>
            /// Both sizes are read-only.
            /// </summary>
            public System.Windows.Size HarborItemSize { get { return _harborItemSize; } }
            public System.Windows.Size DewarpMenuSize { get { return _dewarpMenuSize; } }

            /// <summary>
            /// These margins are read-only and keep the values set in reset().
            /// </summary>
            public int TitleHorizontalMargin { get { return _titleHorizontalMargin; } }
            public int TitleVerticalMargin { get { return _titleVerticalMargin; } }
            public int ProfileHorizontalMargin { get { return _profileHorizontalMargin; } }
            public int ProfileVerticalMargin { get { return _profileVerticalMargin; } }
            public int DebugHorizontalMargin { get { return _debugHorizontalMargin; } }
            public int DebugVerticalMargin { get { return _debugVerticalMargin; } }
            public int TimeVerticalMargin { get { return _timeVerticalMargin; } }
            public int OSDHorizontalMargin { get { return _osdHorizontalMargin; } }
            public int OSDVerticalMargin { get { return _osdVerticalMargin; } }
            /// <summary>
            /// The setters accept any int, including negative values.
            /// </summary>
            public int OSDWatermarkHorizontalMargin { get { return _osdWatermarkHorizontalMargin; } set { _osdWatermarkHorizontalMargin = value; } }
            public int OSDWatermarkVerticalMargin { get { return _osdWatermarkVerticalMargin; } set { _osdWatermarkVerticalMargin = value; } }

            /// <summary>
            /// The ratio setters store any double with no range check. A replacement for the WxH
            /// factor and the threshold should be chosen together, since the default factor on a
            /// 1920x1080 area gives about the default threshold.
            /// </summary>
            public double OSDWatermarkHorizontalMarginRatio { get { return _osdWatermarkHorizontalMarginRatio; } set { _osdWatermarkHorizontalMarginRatio = value; } }
            public double OSDWatermarkVerticalMarginRatio { get { return _osdWatermarkVerticalMarginRatio; } set { _osdWatermarkVerticalMarginRatio = value; } }
            public double OSDWatermarkFontSizeRatio { get { return _osdWatermarkFontSizeRatio; } set { _osdWatermarkFontSizeRatio = value; } }
            public double OSDWatermarkFontSizeRatioWxH { get { return _osdWatermarkFontSizeRatioWxH; } set { _osdWatermarkFontSizeRatioWxH = value; } }
            public int OSDWatermarkFontSizeThreshold { get { return _osdWatermarkFontSizeThreshold; } set { _osdWatermarkFontSizeThreshold = value; } }
            /// <summary>
            /// A value set here replaces the path built in reset(), including its trailing
            /// separator.
            /// </summary>
            public string CapturePath { get { return _capturePath; } set { _capturePath = value; } }

            /// <summary>
            /// These three flags are not given a value in reset(), so each holds whatever its
            /// setter last stored.
            /// </summary>
            public bool ProfileCameraPaneDraw { get { return sdk.BOOLExtension.toBool(ref _profileCameraPaneDraw); } set { sdk.BOOLExtension.set(ref _profileCameraPaneDraw, value); } }

            public bool DisplayMouseOverStatus { get { return sdk.BOOLExtension.toBool(ref _displayMouseOverStatus); } set { sdk.BOOLExtension.set(ref _displayMouseOverStatus, value); } }
            public bool UseDrawTextAsImage
            {
                get { return sdk.BOOLExtension.toBool(ref _useDrawTextAsImage); }
                set { sdk.BOOLExtension.set(ref _useDrawTextAsImage, value); }
            }

            #endregion property
            #region override

            #region destructor

            /// <summary>
            /// The finalizer passes false, so the base class is told that the call does not come
            /// from an explicit Dispose.
            /// </summary>
            ~ScreenCategory()
            {
                Dispose(false);
            }

            #endregion destructor
            #region dispose

            /// <summary>
            /// The list of objects to dispose is empty, so managed disposal only forwards to the
            /// base class. Add an item here if this class ever takes ownership of something that
            /// must be disposed.
            /// </summary>
            protected override void onDisposingManaged(bool disposing)
            {
                // The array is rebuilt on each call and holds the disposable objects this class
                // owns.
                IDisposable[] list = new IDisposable[]{
                };

                // Null entries are skipped, so a field that was never assigned can be listed here
                // safely.
                foreach (IDisposable i in list)
                {
                    if (i != null)
                    {
                        i.Dispose();
                    }
                }

                // The base call comes after the loop, so this class releases its own items before
                // the base class finishes disposal.
                base.onDisposingManaged(disposing);
            }



            #endregion dispose

            #endregion override
        } // class ScreenCategory
    }
}
