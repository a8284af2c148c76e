/*
 * Holds this build's fixed version, brand and feature settings and exposes them as brand-dependent
 * properties. The constructor copies the CURRENT_* constants into fields. It then derives the
 * default language, the fixed clip-copy folder and the player table from the brand, so _oem must
 * be assigned before those steps. Most feature flags are worked out on each read by comparing
 * _oem, or the SI info, with Oem.Type members. The player table can be changed at runtime through
 * setPlayer, and playerPath turns its entries into executable paths under the current directory.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;

using sdk;
using solnevo;

namespace solnevo
{
    class VersionInfo : SharedSection<VersionInfo>
    {
        public static readonly DateTime               TIME_EPOCH                      = new DateTime(1900, 1, 1, 0, 0, 0)              ;
        /// <summary>
        /// Converted by the constructor into a millisecond count held in _expiringDate;
        /// ExpiringDate exposes that number, not this DateTime.
        /// </summary>
        private        static readonly DateTime       CURRENT_EXPIRING_DATE           = new DateTime(2021, 12, 31, 23, 59, 59)         ; //current version's expiring date

        /// <summary>
        /// Parsed by the constructor into _ver. BuildNumberString shows the fourth part (20 becomes
        /// "20"), while VersionDispString shows only the first three parts, "2.2.0".
        /// </summary>
        public const   string                         CURRENT_VER                     = "2.2.0.20"                                     ; //current build version x.x.x.x(major.minor.revision.build)

        /// <summary>
        /// Used as the brand id handed to Oem.Info, and also as a switch label and map key next to
        /// Oem.Type members.
        /// </summary>
        public const   int                            CURRENT_OEM                     = 42                                             ; //OEM brand type
        /// <summary>
        /// Handed to SI.Info in the constructor; IsMIVENIX is true only when the resulting SI.ID is
        /// 0.
        /// </summary>
        public const   int                            CURRENT_SI                      = -1                                             ; //Software Installer brand

        /// <summary>
        /// Default executable name, without extension, for both player generations in _playerMap,
        /// and the fallback playerPath uses.
        /// </summary>
        public const   string                         CLIP_PLAYER                     = "ClipPlayer"                                   ; //player executable name as born
        public const   string                         MOBILE_PLAYER                   = "MobilePlayer"                                 ; //swap player & copier as using

        public const   bool                           CURRENT_BETA_STATUS             = false                                          ;
        public const   bool                           CURRENT_DEMO_STATUS             = false                                          ;
        public const   short                          CURRENT_BETA_NUM                = 0                                              ;

        public const   string                         CURRENT_META_DATA_VER           = "1.0.1"                                        ;
        public const   bool                           CURRENT_MAC_VERIFY_STATUS       = false;
        public const   bool                           CURRENT_MAC_VERIFY_V2_STATUS    = false;
        public const   bool                           CURRENT_MULTIPLE_RUNNING_ALLOWANCE = false                                        ;

        private        Version                        _ver                            = null;

        private        Oem.Info                       _oem                            = null;
        private        SI.Info                        _si                             = null;

        private        bool                           _beta                           = false;
        private        bool                           _demo                           = false;

        private        short                          _betaNum                        = 0;

        /// <summary>
        /// Holds the bit pattern of a double, not a count. Storing the double as a long lets
        /// Interlocked.Read and Interlocked.Exchange give whole-value atomic access, which the
        /// ExpiringDate property relies on.
        /// </summary>
        private        long                           _expiringDate                   = 0;

        private        bool                           _macVerify                      = false;
        private        bool                           _macVerifyV2                    = false;

        private        bool                           _runMultiple                    = false;

        /// <summary>
        /// Stays empty unless the brand uses a fixed clip-copy path; FixedFilePath returns it as
        /// is.
        /// </summary>
        private        string                         _fixedFilePath                  = "";

        /// <summary>
        /// Keyed by brand id. Item1 is the executable name for player generation 3 and Item2 the
        /// name for generation 4, both without ".exe". The field is null until genPlayerPaths runs,
        /// which the constructor does last.
        /// </summary>
        private        Dictionary<int, Tuple<string, string>> _playerMap            = null;

        /// <summary>
        /// Holds -1 only until the constructor runs defaultLanguage, which returns 0 or 5.
        /// </summary>
        private        int                                    _defLang               = -1;

        /// <summary>
        /// The only publicly settable flag here; while it is true, UseWibuKey reports true for
        /// every brand.
        /// </summary>
        private        bool                           _testWibuKey                    = false;

        /// <summary>
        /// Order matters here. _oem is assigned before defaultLanguage, UseFixedFilePathForClipCopy
        /// and genPlayerPaths run, because all three read the brand.
        /// </summary>
        public VersionInfo()
        {
            _ver            = new Version(CURRENT_VER);
            _oem            = new Oem.Info(CURRENT_OEM);
            _si             = new SI.Info(CURRENT_SI);
            _beta           = CURRENT_BETA_STATUS;
            _demo           = CURRENT_DEMO_STATUS;
            _betaNum        = CURRENT_BETA_NUM;
            _defLang        = defaultLanguage();
            // The DateTime becomes a millisecond double, which is stored by its raw bits so later
            // reads through ExpiringDate return exactly the same double.
            long tmpDouble  = BitConverter.DoubleToInt64Bits(EXPIRING_TIME.ToMilliScondsFromEpoch(CURRENT_EXPIRING_DATE));
            Interlocked.Exchange(ref _expiringDate, tmpDouble);
            _macVerify      = CURRENT_MAC_VERIFY_STATUS;
            _macVerifyV2    = CURRENT_MAC_VERIFY_V2_STATUS;
            _runMultiple    = CURRENT_MULTIPLE_RUNNING_ALLOWANCE;

            if (UseFixedFilePathForClipCopy)
            {
                // On Windows this yields C:\CCTV. The separator is appended because Path.Combine
                // would otherwise produce the drive-relative C:CCTV.
                _fixedFilePath          = Path.Combine(@"C:" + Path.DirectorySeparatorChar, "CCTV");
            }

            genPlayerPaths();
        }

        /// <summary>
        /// Language index by brand: 5 for CURRENT_OEM and the Japan, Philiphines, Korea, Brazil and
        /// World brands, 0 for TALDETEC and any other brand.
        /// </summary>
        protected int defaultLanguage()
        {
            Oem.Info    oem         = _oem;
            int         language    = -1;
            switch(oem)
            {
                case Oem.Type.TALDETEC:
                {
                    language    = 0;
                    break;
                }
                case CURRENT_OEM:
                case Oem.Type.Japan:
                case Oem.Type.Philiphines:
                case Oem.Type.Korea:
                case Oem.Type.Brazil:
                case Oem.Type.World:
                {
                    language    = 5;
                    break;
                }
                default:
                {
                    language    = 0;
                    break;
                }
            }
            return (language);
        }

        /// <summary>
        /// Only TALDETEC has distinct short and long titles; every other brand gets "Privacy
        /// Keeper" whatever makeShort is.
        /// </summary>
        protected string genTitle(bool makeShort, bool trimSpace)
        {
            string title    = "";
            switch(_oem)
            {
                case Oem.Type.TALDETEC:
                {
                    title   = makeShort ? "MELVIVEX Compact" : "TALDETEC Dynamic Privacy Masking Compact";
                    break;
                }
                case Oem.Type.Japan:
                case Oem.Type.Philiphines:
                case Oem.Type.Korea:
                case Oem.Type.Brazil:
                case Oem.Type.World:
                {
                    title   = "Privacy Keeper";
                    break;
                }
                default:
                {
                    title   = "Privacy Keeper";
                    break;
                }
            }
            if(!string.IsNullOrEmpty(title) && trimSpace)
            {
                title.Trim();
            }
            return (title);
        }

        /// <summary>
        /// Builds the table only while it is still null, so a repeat call keeps any names changed
        /// by setPlayer. Every listed brand starts with CLIP_PLAYER for both generations. Brands
        /// not listed have no entry, so playerPath falls back to CLIP_PLAYER for them and setPlayer
        /// ignores them.
        /// </summary>
        protected void genPlayerPaths()
        {
            if(null == _playerMap)
            {
                _playerMap  = new Dictionary<int, Tuple<string, string>>();
                _playerMap.add((int)Oem.Type.TALDETEC, new Tuple<string, string>(CLIP_PLAYER, CLIP_PLAYER));
                _playerMap.add(CURRENT_OEM, new Tuple<string, string>(CLIP_PLAYER, CLIP_PLAYER));
                _playerMap.add((int)Oem.Type.Japan, new Tuple<string, string>(CLIP_PLAYER, CLIP_PLAYER));
                _playerMap.add((int)Oem.Type.Philiphines, new Tuple<string, string>(CLIP_PLAYER, CLIP_PLAYER));
                _playerMap.add((int)Oem.Type.Korea, new Tuple<string, string>(CLIP_PLAYER, CLIP_PLAYER));
                _playerMap.add((int)Oem.Type.Brazil, new Tuple<string, string>(CLIP_PLAYER, CLIP_PLAYER));
                _playerMap.add((int)Oem.Type.World, new Tuple<string, string>(CLIP_PLAYER, CLIP_PLAYER));
                _playerMap.add((int)Oem.Type.GENERAL, new Tuple<string, string>(CLIP_PLAYER, CLIP_PLAYER));
            }
        }

        /// <summary>
        /// Looks up the current brand's entry and picks a name by generation: 3 takes Item1 and 4
        /// takes Item2. Any other value, or a missing entry, keeps CLIP_PLAYER. For example, gen 3
        /// with the starting table gives CurrentPath followed by ClipPlayer.exe.
        /// </summary>
        public string playerPath(int gen)
        {
            string pathStr = CLIP_PLAYER;
            if (_playerMap.contains((int)_oem))
            {
                Tuple<string, string> paths = _playerMap.at((int)_oem);
                switch (gen)
                {
                    case 3:
                    {
                        pathStr = paths.Item1;
                        break;
                    }
                    case 4:
                    {
                        pathStr = paths.Item2;
                        break;
                    }
                    default:
                    {
                        //exe name as born
                        break;
                    }
                }
            }
            // A separator is appended to CurrentPath before combining, and the ".exe" suffix is
            // added here, so map entries must not carry it.
            return (Path.Combine(sdk.Singleton<Environment_>.get().CurrentPath + Path.DirectorySeparatorChar, pathStr + ".exe"));
        }

        /// <summary>
        /// Tuples are immutable, so a new pair is built that replaces one generation's name and
        /// copies the other. After setPlayer(4, MOBILE_PLAYER), playerPath(4) ends in
        /// MobilePlayer.exe while playerPath(3) still ends in ClipPlayer.exe. Generations other
        /// than 3 and 4, and brands without an entry, change nothing.
        /// </summary>
        public void setPlayer(int gen, string name)
        {
            if (_playerMap.contains((int)_oem))
            {
                Tuple<string, string> paths = _playerMap.at((int)_oem);
                Tuple<string, string> newPaths = null;
                switch (gen)
                {
                    case 3:
                    {
                        newPaths = new Tuple<string, string>(name, paths.Item2);
                        break;
                    }
                    case 4:
                    {
                        newPaths = new Tuple<string, string>(paths.Item1, name);
                        break;
                    }
                    default:
                    {
                        //exe name as born
                        break;
                    }
                }
                // newPaths stays null for an unknown generation, which leaves the stored pair
                // untouched.
                if (null != newPaths)
                {
                    _playerMap.setAt((int)_oem, newPaths);
                }
            }
        }

        #region Properties

        public            Version                        Ver                             { get { return (_ver); } private set { _ver = value; } }

        public            Oem                            Oem                             { get { return (_oem); } private set { _oem = (Oem.Info)value; } }
        public            SI.Info                        SI                              { get { return (_si) ; } private set { _si  = value; } }

        public            bool                           Beta                            { get { return (_beta);} private set { _beta = value;} }
        public            int                            DefaultLanguage                 { get { return (_defLang.read());} }

        public            bool                           Demo                            { get { return (_demo);} private set { _demo = value;} }

        public            short                          BetaNumber                      { get { return (_betaNum);} private set { _betaNum = value;} }

        /// <summary>
        /// Decodes the stored bit pattern back into the millisecond double. The private setter
        /// writes the same encoding, so reads and writes both stay atomic.
        /// </summary>
        public            double                         ExpiringDate                    { get { return (BitConverter.Int64BitsToDouble(Interlocked.Read(ref _expiringDate)));} private set { Interlocked.Exchange(ref _expiringDate, BitConverter.DoubleToInt64Bits(value));} }

        #region OEM Custom Encapsulized Properties
        public            string                         VersionDispString               { get { return (_ver != null ? _ver.ToString(3) : new Version(0, 0, 0, 0).ToString(3));} }
        /// <summary>
        /// Shows Revision, the fourth version part, padded to two digits: 20 gives "20" and 5 would
        /// give "05".
        /// </summary>
        public            string                         BuildNumberString               { get { return (_ver != null ? _ver.Revision.ToString("D02") : "00");} }
        /// <summary>
        /// Pads the beta number, 0 here, to "00". The null check is on _ver, not _betaNum.
        /// </summary>
        public            string                         BetaNumberString                { get { return (_ver != null ? _betaNum.ToString("D02") : "00");} }

        public            string                         ShortTitle                      { get { return (genTitle(true, false)); } }
        public            string                         Title                           { get { return (genTitle(false, false)); } }

        public            bool                           UseSideViewPanels               { get { return (_oem == Oem.Type.Korea); } }

        public            bool                           ForceMaximizedWindowOnStartUp   { get { return (_oem == Oem.Type.Korea || _oem == Oem.Type.Brazil); } }

        /// <summary>
        /// True for TALDETEC and for the build's own brand; DisplayEULA is narrower and covers only
        /// the build's own brand.
        /// </summary>
        public            bool                           DisplayCopyRight                { get { return (_oem == Oem.Type.TALDETEC || _oem == CURRENT_OEM); } }
        public            bool                           DisplayEULA                     { get { return (_oem == CURRENT_OEM); } }
        /// <summary>
        /// Covers exactly the brands for which WebAuthURL returns a non-null path.
        /// </summary>
        public            bool                           UseWebAuth                      { get { return (_oem == Oem.Type.Japan || _oem == Oem.Type.Korea || _oem == Oem.Type.Brazil || _oem == Oem.Type.World); } }
        /// <summary>
        /// TestWibuKey can turn this on at runtime for any brand.
        /// </summary>
        public            bool                           UseWibuKey                      { get { return (_oem == CURRENT_OEM || _oem == Oem.Type.Philiphines || _testWibuKey); } }
        public            bool                           TestWibuKey                     { get { return (_testWibuKey); } set { _testWibuKey = value; } }
        /// <summary>
        /// Returns -1 when there is no SI info.
        /// </summary>
        public            int                            WibuKeyType                     { get { return (null != _si ? _si.WibuKeyType : -1); } }
        /// <summary>
        /// Returns a relative path, not a full URL. Japan gets a longer prefix, while Korea, Brazil
        /// and World share one path. Every other brand gets null, so callers must check UseWebAuth
        /// or test for null.
        /// </summary>
        public            string                         WebAuthURL                      
        { 
            get 
            { 
                if(_oem == Oem.Type.Japan)
                {
                    return ("/vms/privacyKeeper/getAuthKey");
                }
                else if(_oem == Oem.Type.Korea)
                {
                    return ("/privacyKeeper/getAuthKey");
                }
                else if(_oem == Oem.Type.Brazil)
                {
                    return ("/privacyKeeper/getAuthKey");
                }
                else if(_oem == Oem.Type.World)
                {
                    return ("/privacyKeeper/getAuthKey");
                }
                else
                {
                    return (null);
                }
            } 
        }

        public            bool                           MacVerify                       { get { return (_macVerify); } }

        public            bool                           MacVerifyV2                     { get { return (_macVerifyV2); } }

        public            bool                           RunMultiple                     { get { return (_runMultiple); } }

        /// <summary>
        /// True for every brand except TALDETEC and GENERAL, including the build's own brand.
        /// </summary>
        public            bool                           HasPasswordRule                 { get { return ((_oem != Oem.Type.TALDETEC) && (_oem != Oem.Type.GENERAL)); } }
        public            bool                           UsePasswordVisibility           { get { return (_oem == Oem.Type.Korea); } }
        public            bool                           PasswordToggleAlwaysVisible     { get { return (_oem == Oem.Type.Korea); } }

        /// <summary>
        /// Read by the constructor to decide whether _fixedFilePath is set. It covers Philiphines
        /// in addition to the brands that use web auth.
        /// </summary>
        public            bool                           UseFixedFilePathForClipCopy     { get { return (_oem == Oem.Type.Japan || _oem == Oem.Type.Korea || _oem == Oem.Type.Brazil || _oem == Oem.Type.Philiphines || _oem == Oem.Type.World); } }
        /// <summary>
        /// The same brands as UseFixedFilePathForClipCopy, minus Japan.
        /// </summary>
        public            bool                           ClipCopyPopUpSavedFolderOnSuccess { get { return (_oem == Oem.Type.Korea || _oem == Oem.Type.Brazil || _oem == Oem.Type.Philiphines || _oem == Oem.Type.World); } }
        public            string                         FixedFilePath                   { get { return (_fixedFilePath); } }
        #endregion OEM Custom Encapsulized Properties

        /// <summary>
        /// Depends only on the SI info, not on the brand; WebLoggerType and UseCaptureProtection
        /// both derive from it.
        /// </summary>
        public            bool                           IsMIVENIX                           { get { return (this.SI.ID == 0); } }
        /// <summary>
        /// The same brand set as ClipCopyPopUpSavedFolderOnSuccess.
        /// </summary>
        public            bool                           IsBType                         { get { return (this.Oem == Oem.Type.Korea || this.Oem == Oem.Type.Brazil || this.Oem == Oem.Type.Philiphines || this.Oem == Oem.Type.World ? true : false); } }

        public            bool                           UseWebLog                       { get { return (this.SI.UseWebLog || this.Oem.UseWebLog); } }
        public            int                            WebLoggerType                   { get { return (IsMIVENIX ? 1 : 2); } }

        public            bool                           UseCaptureProtection            { get { return (IsMIVENIX); } }

        #endregion Properties
    }

    public static class VersionExtension
    {
        /// <summary>
        /// Always emits four parts and replaces an undefined Revision (-1) with 0, so new
        /// Version(1, 2, 3) gives 1.2.3.0. A null version gives 0.0.0.0.
        /// </summary>
        public static string toString(this Version ver)
        {
            return (null != ver ? string.Format("{0}.{1}.{2}.{3}", ver.Major, ver.Minor, ver.Build, ver.Revision > -1 ? ver.Revision : 0) : "0.0.0.0");
        }
    }
}
