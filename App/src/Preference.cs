/*
 * Gathers application-wide preferences in a class deriving from sdk.SharedSection<Preference>.
 * Top-level values are plain fields with direct get and set accessors, while grouped settings live
 * in nested category objects that keep their own int-backed flags. Each category is created by a
 * field initializer when a Preference is built and exposed through a getter-only property. Callers
 * can therefore change a category's contents but cannot replace the category object.
 */
using System;

namespace solnevo
{
    public partial class Preference : sdk.SharedSection<Preference>
    {
        #region member

        protected int _language;
        protected bool _macVerify;
        protected bool _macVerifyV2;
        protected bool _debug;
        protected bool _logging;
        protected bool _wmDebug;
        protected bool _runMultiple;
        protected bool _useWibuKey;
        protected bool _skipSplash;
        protected bool _verbose;
        protected bool _testing;
        protected bool _acceptDeveloperKey;
        protected int _delay;
        protected bool _useDetailedPhaseMessage;
        protected bool _pretendHeavyWorkload;
        protected bool _simulateError;
        protected bool _workWithWebService;
        protected bool _passwordToggleAlwaysVisible;
        /// <summary>
        /// Crash logging and the play-mode change prompt start enabled; every other bool field here
        /// starts false.
        /// </summary>
        protected bool _crashLog = true;
        protected bool _askOnPlayModeChange = true;
        /// <summary>
        /// MetaDataVersion defaults to 1.0.1 until assigned.
        /// </summary>
        protected Version _metaDataVersion = new Version(1, 0, 1);
        /// <summary>
        /// The default maximum window size comes from the VR_UHD_1 resolution through an explicit
        /// conversion to sdk.Size.
        /// </summary>
        protected sdk.Size _maxWindowSize = (sdk.Size)sdk.VideoResolution.VR_UHD_1;
        protected string _webServiceUrl = "";
        /// <summary>
        /// These two sizes are fixed at 720×680 and 1003×800, and their properties have no setters.
        /// </summary>
        protected sdk.Size _normalSize = new sdk.Size(720, 680);
        protected sdk.Size _sideViewContainedSize = new sdk.Size(1003, 800);
        protected bool _usePasswordVisibility = true;

        /// <summary>
        /// Field initializers run before the constructor body, so constructing a Preference also
        /// runs VideoAnalyticsCategory's constructor and with it the Environment_ singleton lookup.
        /// </summary>
        protected ClipCopyCategory _clipCopy = new ClipCopyCategory();
        protected ScreenCategory _screen = new ScreenCategory();
        protected TimeLineCategory _timeline = new TimeLineCategory();
        protected ObjectViewCategory _objectView = new ObjectViewCategory();
        protected ObjectCategory _object = new ObjectCategory();
        protected TrackingCategory _tracking = new TrackingCategory();
        protected VideoAnalyticsCategory _videoAnalytics = new VideoAnalyticsCategory();

        #endregion member
        #region constructor

        public Preference()
        {

        }

        #endregion constructor
        #region property

        public int Language { get { return _language; } set { _language = value; } }
        public bool Debug { get { return _debug; } set { _debug = value; } }
        public bool CrashLog { get { return _crashLog; } set { _crashLog = value; } }
        public bool Logging { get { return _logging; } set { _logging = value; } }
        public bool WMDebug { get { return _wmDebug; } set { _wmDebug = value; } }
        public bool SkipSplash { get { return _skipSplash; } set { _skipSplash = value; } }
        public bool Verbose { get { return _verbose; } set { _verbose = value; } }
        public bool Testing { get { return _testing; } set { _testing = value; } }
        public int Delay { get { return _delay; } set { _delay = value; } }
        public bool AcceptDeveloperKey { get { return _acceptDeveloperKey; } set { _acceptDeveloperKey = value; } }
        public bool AskOnPlayModeChange { get { return _askOnPlayModeChange; } set { _askOnPlayModeChange = value; } }
        public Version MetaDataVersion { get { return _metaDataVersion; } set { _metaDataVersion = value; } }
        public bool UseDetailedPhaseMessage { get { return _useDetailedPhaseMessage; } set { _useDetailedPhaseMessage = value; } }
        public bool PretendHeavyWorkload { get { return _pretendHeavyWorkload; } set { _pretendHeavyWorkload = value; } }
        public sdk.Size MaxWindowSize { get { return _maxWindowSize; } set { _maxWindowSize = value; } }
        /// <summary>
        /// Returns a reference to the same field SimulateError uses, so a caller can pass it by ref
        /// and any write through it shows up in SimulateError.
        /// </summary>
        public ref bool SimulateErrorRef { get { return ref _simulateError; } }
        public bool SimulateError { get { return _simulateError; } set { _simulateError = value; } }
        public bool WorkWithWebService { get { return _workWithWebService; } set { _workWithWebService = value; } }
        public string WebServiceUrl { get { return _webServiceUrl; } set { _webServiceUrl = value; } }
        public sdk.Size NormalSize { get { return _normalSize; } }
        public sdk.Size SideViewCointainedSize { get { return _sideViewContainedSize; } }
        public bool UsePasswordVisibility { get { return _usePasswordVisibility; } set { _usePasswordVisibility = value; } }
        public bool PasswordToggleAlwaysVisible { get { return _passwordToggleAlwaysVisible; } set { _passwordToggleAlwaysVisible = value; } }

        /// <summary>
        /// Each category getter returns the instance created at construction, so every caller
        /// shares the same object.
        /// </summary>
        public ClipCopyCategory ClipCopy { get { return _clipCopy; } }
        public ScreenCategory Screen { get { return _screen; } }
        public TimeLineCategory TimeLine { get { return _timeline; } }
        public ObjectViewCategory ObjectView { get { return _objectView; } }
        public ObjectCategory Object { get { return _object; } }
        public TrackingCategory Tracking { get { return _tracking; } }
        public VideoAnalyticsCategory VideoAnalytics { get { return _videoAnalytics; } }

        #endregion property

        /// <summary>
        /// Holds object view settings; the flags start at 1 and are used only through
        /// BOOLExtension, while the two counts use InterlockedExtension.
        /// </summary>
        public class ObjectViewCategory
        {
            #region member

            protected int _displayTimeLineThumb = 1;
            protected int _useAnimation = 1;

            /// <summary>
            /// Up to 5 tracked objects and 64 objects per camera by default; the setters accept any
            /// int without bounds checks.
            /// </summary>
            protected int _maxTrackingObjectCount = 5;
            protected int _maxObjectCountPerCamera = 64;
            protected int _selectObjectOnAdd = 1;

            #endregion member
            #region constructor

            public ObjectViewCategory()
            {
            }

            #endregion constructor
            #region property

            public bool DisplayTimeLineThumb
            {
                get { return sdk.BOOLExtension.toBool(ref _displayTimeLineThumb); }
                set { sdk.BOOLExtension.set(ref _displayTimeLineThumb, value); }
            }

            public bool UseAnimation
            {
                get { return sdk.BOOLExtension.toBool(ref _useAnimation); }
                set { sdk.BOOLExtension.set(ref _useAnimation, value); }
            }

            public int MaxTrackingObjectCount
            {
                get { return sdk.InterlockedExtension.read(ref _maxTrackingObjectCount); }
                set { sdk.InterlockedExtension.exchange(ref _maxTrackingObjectCount, value); }
            }

            public int MaxObjectCountPerCamera
            {
                get { return sdk.InterlockedExtension.read(ref _maxObjectCountPerCamera); }
                set { sdk.InterlockedExtension.exchange(ref _maxObjectCountPerCamera, value); }
            }

            public bool SelectObjectOnAdd
            {
                get { return sdk.BOOLExtension.toBool(ref _selectObjectOnAdd); }
                set { sdk.BOOLExtension.set(ref _selectObjectOnAdd, value); }
            }

            #endregion property

        } // class ObjectViewCategory

        /// <summary>
        /// Holds a name length limit fixed at 16 characters.
        /// </summary>
        public class ObjectCategory
        {
            public const int NAME_LENGTH_LIMIT = 16;

            /// <summary>
            /// No setter exists, so outside derived classes the limit stays at NAME_LENGTH_LIMIT
            /// for every instance.
            /// </summary>
            protected int _nameLengthLimit = NAME_LENGTH_LIMIT;

            public ObjectCategory()
            {

            }

            public int NameLengthLimit
            {
                get { return _nameLengthLimit; }
            }
        }
    } // class Preference
} // namespace pk
