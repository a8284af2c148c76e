/*
 * Opens a clip file on a worker and reports progress, or closes the clip, depending on the mode.
 * setMode points the worker job at open or at a close wrapper. open runs a fixed chain: readiness
 * check, closing any open clip, password prompt, file open, then loading cameras, privacy zones,
 * watermarks, spots, user data, time-expiration data and storage status. Each step runs only while
 * no error is recorded. The clip calls back through the IClipReaderListener methods, which share
 * the error, phase and password fields with open, and the first error recorded decides the result.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using sdk;

namespace solnevo
{
    public static class ClipReaderExtension
    {
        /// <summary>
        /// Sets the mode on a possibly null reader and returns that same reader so calls can chain,
        /// as in reader.mode(ClipReader.MODE.CLOSE); a null reader passes through unchanged.
        /// </summary>
        public static ClipReader mode(this ClipReader reader, int mode)
        {
            reader?.setMode(mode);
            return reader;
        }
    } // end of class ClipReaderExtension

    /// <summary>
    /// Worker that takes a clip path and returns true only when no error is recorded at the end of
    /// the run; it also receives the clip's listener callbacks.
    /// </summary>
    public class ClipReader : Worker<string, bool>,
        IClipReaderListener
    {
        /// <summary>
        /// Progress steps reported through the update callback, in the order open passes through
        /// them. The struct wraps an int and converts both ways, so its constants compare directly
        /// with the int from phase().
        /// </summary>
        public struct PHASE
        {
            public const int IDLE                               = 0;
            public const int OPENING_CLIP                       = 1;

            public const int LOADING_CLIP_CAMERAS               = 2;
            public const int LOADING_CLIP_PRIVACY_ZONES         = 3;
            public const int LOADING_CLIP_OSD_WATER_MARK        = 4;
            public const int LOADING_CLIP_BEGIN_SPOT_INFO       = 5;
            public const int LOADING_CLIP_USER_DATA             = 6;

            public const int CLOSING_CLIP                       = 7;
            private int _value;
            public PHASE(int v) {
                _value = v; }
            public static PHASE create(int v) { return new PHASE(v); }
            public static implicit operator int(PHASE e) { return e._value; }
            public static implicit operator PHASE(int v) { return new PHASE(v); }
        }

        // ERROR is defined as dependent to CLIP CONTEXT AND PHASE
        public struct ERROR
        {
            /// <summary>
            /// Every failure code is negative and NONE is zero, so IS_NOT_ERROR treats any nonzero
            /// value as a failure.
            /// </summary>
            public const int UNKNOWN                            = -100;

            /// <summary>
            /// fromStorageError never returns these three time codes.
            /// </summary>
            public const int TIME_SERVER_CONNECTION_FAILURE 	= -12;
            public const int TIME_EXPIRATION_INFO_INVALID 	    = -11;
            public const int TIME_EXPIRED       		        = -10;
            public const int FILE_IO_FAILURE                    = -9;

            // added 5.3.X
            public const int INVALID_META_HEADER                = -8;
            public const int REQUIRES_UNSUPPORTED_META_FEATURE  = -7;
            public const int BROKEN_SYSTEM_LOCALE               = -6;

            public const int FILE_NOT_EXIST                     = -5;

            public const int INVALID_PASSWORD                   = -4;

            // error states : clip cant be open
            public const int UNSUPPORTED_STORAGE                = -3;
            public const int CLIP_NOT_INITIALIZED               = -2;
            public const int CANCELED                           = -1;

            // non error states //////////////////////////
            public const int NONE                               = 0;
            ///////////////////////////////////////////////
            private int _value;
            public ERROR(int v) {
                _value = v; }
            public static ERROR create() { return new ERROR(NONE); }
            public static implicit operator int(ERROR e) { return e._value; }
            public static implicit operator ERROR(int v) { return new ERROR(v); }
            public static bool IS_NOT_ERROR(int v) {
                return (NONE == v); }

            public static implicit operator ERROR(STORAGE_ERROR sec) {
                return fromStorageError(sec); }
            /// <summary>
            /// Maps a storage error onto the reader's codes. For example,
            /// STORAGE_ERROR.INVALID_FILE_in_READ becomes FILE_IO_FAILURE (-9) and
            /// STORAGE_ERROR.FILE_NOT_EXIST becomes FILE_NOT_EXIST (-5). Any code outside the seven
            /// listed cases stays UNKNOWN (-100).
            /// </summary>
            public static int fromStorageError(int sec) {
                int ec = UNKNOWN;
                switch (sec)
                {
                    case STORAGE_ERROR.NOT_INITIALIZED: ec = CLIP_NOT_INITIALIZED; break;
                    case STORAGE_ERROR.FILE_NOT_EXIST: ec = FILE_NOT_EXIST; break;
                    case STORAGE_ERROR.BROKEN_SYSTEM_LOCALE_SETTINGS: ec = BROKEN_SYSTEM_LOCALE; break;
                    case STORAGE_ERROR.INVALID_PASSWORD: ec = INVALID_PASSWORD; break;
                    case STORAGE_ERROR.UNSUPPORTED_STORAGE: ec = UNSUPPORTED_STORAGE; break;
                    case STORAGE_ERROR.INVALID_FILE_in_READ: ec = FILE_IO_FAILURE; break;
                    case STORAGE_ERROR.INVALID_META_HEADER: ec = INVALID_META_HEADER; break;
                }
                return ec;
            }
        };
        
        /// <summary>
        /// Selects the worker job. OPEN makes a run open the clip, and any other value, CLOSE
        /// included, makes it close the clip (see setMode). valid hands the range check to
        /// INDEX.valid with COUNT as the bound.
        /// </summary>
        public struct MODE
        {
            public const int INVALID    = -1;
            public const int OPEN       = 0;
            public const int CLOSE      = 1;
            public const int COUNT      = 2;
            private int _value;
            public MODE(int value) {
                _value = value; }
            public static MODE create() { return new MODE(OPEN); }
            public static implicit operator int(MODE p) {
                return p._value; }
            public static implicit operator MODE(int v) {
                return new MODE(v); } 
            public static bool valid(int v) {
                return INDEX.valid(v, COUNT); }
        }

        /// <summary>
        /// Each property calls its accessor with locked set to true; the single-argument overloads
        /// further down are the ones that touch the fields.
        /// </summary>
        public Clip Clip { 
            get { return clip(true); }
            set { setClip(value, true); } }
        public ERROR Error { 
            get { return (ERROR)error(true); } 
            set { setError(value, true); } }
        public PHASE Phase { 
            get { return (PHASE)phase(true); } 
            set { setPhase(value, true); } }
        public MODE Mode { 
            get { return (MODE)mode(true); } 
            set { setMode(value, true); } }

        /// <summary>
        /// Returns the password typed by the user; open and OnClipCheckPassword treat a null or
        /// empty result as a cancel.
        /// </summary>
        public Func<string> FnAskPassword { 
            get { return _fnAskPassword; } 
            set { _fnAskPassword = value; } }
        /// <summary>
        /// Given the clip's expiration info, returns whether the clip may be used and, when it may
        /// not, a code that open casts to TIME_EXPIRATION_ERROR and maps to a reader error.
        /// </summary>
        public Func<ClipTimeExpirationInfoEx,Tuple<bool,int>> FnCheckTimeExpiration { 
            get { return _fnCheckTimeExpiration; } 
            set { _fnCheckTimeExpiration = value; }}
        /// <summary>
        /// Invoked from OnClipClosed once the clip reports that it has closed.
        /// </summary>
        public Action FnStopCheckingTimeExpiration { 
            get { return _fnStopCheckingTimeExpiration; } 
            set { _fnStopCheckingTimeExpiration = value; }}

        private Clip    _clip;
        private int     _ec;    // ERROR
        private int     _sec;   // STORAGE_ERROR : refer to implementation of operator ERROR
        private int     _phase;
        /// <summary>
        /// Receives the new phase right after each setPhase in open and close.
        /// </summary>
        private Action<int> _fnOnUpdate;

        private int         _mode;
        private Func<string>    _fnAskPassword;
        private Func<ClipTimeExpirationInfoEx,Tuple<bool,int>> _fnCheckTimeExpiration;
        private Action _fnStopCheckingTimeExpiration;

        /// <summary>
        /// _password is what gets handed to the clip and may be replaced by its revised form;
        /// _userInputPassword keeps a copy of what the user typed and is what the time-expiration
        /// info is read with.
        /// </summary>
        private string _password;
        private string _userInputPassword;

        /// <summary>
        /// The job and fields are assigned before start(true), because the job it starts, open,
        /// reads the clip and the callbacks. With manualStart the caller starts the worker later.
        /// </summary>
        public ClipReader(Clip clip, 
            string path, 
            Func<string> fnAskPassword,
            Action fnOnDone    = null, 
            Action<int> fnOnUpdate = null,
            bool manualStart   = false
            ) : base(null, path, fnOnDone, true) 
        {
            _doFunc         = open;
            _clip           = clip;
            _fnOnUpdate     = fnOnUpdate;
            _fnAskPassword  = fnAskPassword;
            _manualStart    = manualStart;
            if (!_manualStart) {
                start(true); }            
        }
        // after cancel is called, this function should assign
        // proper error code to the worker instance
        protected bool open(string path)
        {
            // The timing scope exists only when logging is enabled; disposing it at the end prints
            // how many milliseconds open took. No path returns early, so each run reaches that
            // dispose.
            var scope = Singleton<Preference>.get().Logging ?
                new Elapse().scoped((ms) => {
                    Profile.printGeneral(-1, 
                        "ClipReader.open - Took {0}", ms);
                }, true) : null;
            setError(ERROR.NONE, true);
            // A null clip counts as not ready and gives CLIP_NOT_INITIALIZED as well.
            if (!(_clip?.IsReady ?? false)) {
                setError(ERROR.CLIP_NOT_INITIALIZED, true); }
            else
            {
                // Registers this reader so the clip's open, close and password callbacks land in
                // the OnClip methods below.
                _clip.setReaderListener(this);
                // Any clip still open is closed first; if closing fails, or the clip still reports
                // opened, nothing else runs and an error stays set.
                if (close() && false == _clip.opened())
                {
                    setPhase(PHASE.OPENING_CLIP, true);
                    _fnOnUpdate.invoke(phase(true));
                    _clip.clear();
                    if (!File.Exists(path)) {
                        setError(ERROR.FILE_NOT_EXIST, true); }
                    else 
                    if (_clip.preCheck(path) && _clip.HasMetaData) {
                        _password = _fnAskPassword.invoke(); 
                        _userInputPassword = _password.clone();
                        if (_password.isNullOrEmpty()) {
                            setError(ERROR.CANCELED, true); } }
                    if (ERROR.IS_NOT_ERROR(error(true)))
                    {
                        setPhase(PHASE.OPENING_CLIP, true);
                        _fnOnUpdate.invoke(phase(true));
                        // On failure the clip's last storage error is translated, and a code
                        // without a mapping ends as UNKNOWN.
                        if (false == _clip.open(path)) {
                            int ec = ERROR.fromStorageError(_clip.getLastError());
                            setError(ec, true); }
                        else {
                            // The error is read before doPause, so CANCELED is recorded only when
                            // no error was set before the pause and a cancel was requested.
                            int ec = error(true);
                            doPause();
                            if (ERROR.IS_NOT_ERROR(ec) && CancelRequested) {
                                setError(ERROR.CANCELED, true); }
                            if (_clip.opened()) 
                            {
                                // Read again so that an error recorded since the earlier read also
                                // skips every loading step that follows.
                                ec = error(true);
                                // Only clips whose generation is VMS_FILE go on; any other
                                // generation fails with UNSUPPORTED_STORAGE.
                                if (ERROR.IS_NOT_ERROR(ec) && ClipGeneration.VMS_FILE != _clip.Generation) {
                                    ec = ERROR.UNSUPPORTED_STORAGE; }
                                if (ERROR.IS_NOT_ERROR(ec))
                                {
                                    // From here each step changes only the local ec, so the chain
                                    // stops at the first failed step and the error is written
                                    // once, after the chain.
                                    setPhase(PHASE.LOADING_CLIP_CAMERAS, true);
                                    _fnOnUpdate.invoke(phase(true));
                                    if (false == _clip.updateCamerasInfo()) {
                                        ec = ERROR.CLIP_NOT_INITIALIZED; }
                                }
                                if (ERROR.IS_NOT_ERROR(ec))
                                {
                                    setPhase(PHASE.LOADING_CLIP_PRIVACY_ZONES, true);
                                    _fnOnUpdate.invoke(phase(true));
                                    if (false == _clip.updatePrivacyZones()) {
                                        ec = ERROR.CLIP_NOT_INITIALIZED; }
                                }
                                if (ERROR.IS_NOT_ERROR(ec))
                                {
                                    setPhase(PHASE.LOADING_CLIP_OSD_WATER_MARK, true);
                                    _fnOnUpdate.invoke(phase(true));
                                    if (false == _clip.updateServiceOSDWaterMark()) {
                                        ec = ERROR.CLIP_NOT_INITIALIZED; }
                                    else {
                                        // osd color and outline alpha adjustment for common scene
                                        _clip.ServiceOSDWaterMark.Color.A = (_clip.ServiceOSDWaterMark.Color.A * 2).clamp(0, 255);
                                        // The outline alpha is doubled like the color alpha: 100
                                        // becomes 200, and 180 becomes 360, clamped to 255. Any
                                        // alpha of 128 or more therefore ends fully opaque.
                                        _clip.ServiceOSDWaterMark.Outline.A = (_clip.ServiceOSDWaterMark.Outline.A * 2).clamp(0, 255);
                                    }
                                }
                                if (ERROR.IS_NOT_ERROR(ec))
                                {
                                    // This step reports the same phase value as the service
                                    // watermark step, so the update callback receives it twice in
                                    // a row.
                                    setPhase(PHASE.LOADING_CLIP_OSD_WATER_MARK, true);
                                    _fnOnUpdate.invoke(phase(true));
                                    if (false == _clip.updateOSDWaterMark()) {
                                        ec = ERROR.CLIP_NOT_INITIALIZED; }
                                    else {
                                        // osd color and outline alpha adjustment for common scene
                                        _clip.OSDWaterMark.Color.A = (_clip.OSDWaterMark.Color.A * 2).clamp(0, 255);
                                        _clip.OSDWaterMark.Outline.A = (_clip.OSDWaterMark.Outline.A * 2).clamp(0, 255);
                                    }
                                }
                                if (ERROR.IS_NOT_ERROR(ec))
                                {
                                    setPhase(PHASE.LOADING_CLIP_BEGIN_SPOT_INFO, true);
                                    _fnOnUpdate.invoke(phase(true));
                                    if (false == _clip.updateOriginalBeginSpot()) {
                                        ec = ERROR.CLIP_NOT_INITIALIZED; }
                                }
                                if (ERROR.IS_NOT_ERROR(ec))
                                {
                                    setPhase(PHASE.LOADING_CLIP_USER_DATA, true);
                                    _fnOnUpdate.invoke(phase(true));
                                    if (false == _clip.updateNumberedUserData()) {
                                        ec = ERROR.CLIP_NOT_INITIALIZED; }
                                    else {
                                        // When the begin spot is valid, the clip's scope is set to
                                        // start there, with a default Spot as its end.
                                        var spotBegin = _clip.OriginalBeginSpot;
                                        if (spotBegin.valid()) { {
                                                _clip.setScope(new Scope(spotBegin, new Spot()));
                                                Profile.printProtocol(-1, "ClipReader.open : original begin spot is {0}", spotBegin.ToString()); } } 
                                    }

                                    // A failed export spot update also ends as
                                    // CLIP_NOT_INITIALIZED; otherwise a valid export spot is only
                                    // logged.
                                    if (ERROR.IS_NOT_ERROR(ec) && false == _clip.updateExportSpot()) {
                                        ec = ERROR.CLIP_NOT_INITIALIZED; }
                                    else {
                                        var spotExport = _clip.ExportSpot;
                                        if (spotExport.valid()) {
                                            Profile.printProtocol(-1, "ClipReader.open : export spot is {0}", spotExport.ToString()); } }

                                    if (_clip.hasTimeExpirationInfo()) {
                                        // The expiration info is read with the password as the
                                        // user typed it, not the revised one held in _password.
                                        ClipTimeExpirationInfoEx info = _clip.getTimeExpirationInfo(_userInputPassword);
                                        // when there are valid data but partial
                                        if (!info.valid()) {
                                            // will trigger shutdown sequence
                                            ec = ERROR.TIME_EXPIRATION_INFO_INVALID;
                                            Profile.printProtocol(-1,"Time Expiration Info Invalid - Trigger Shutdown Sequence");
                                        }
                                        else {
                                            // The export spot is stored on the info as its export
                                            // time before the info is saved on the clip and passed
                                            // to the check callback.
                                            info.ExportTime = _clip.ExportSpot;
                                            Profile.printGeneral("Time Expiration Info - {0}", info);
                                            _clip.TimeExpirationInfo = info;
                                            // A false first item fails the open; the second item
                                            // goes through TIME_EXPIRATION_ERROR and
                                            // ErrorMessage.toReaderError to become the reader
                                            // error.
                                            var result = _fnCheckTimeExpiration.invoke(info);
                                            if (!result.Item1) {
                                                ec = (ERROR)ErrorMessage.toReaderError((TIME_EXPIRATION_ERROR)result.Item2);
                                            }
                                        }
                                    }

                                    if (ERROR.IS_NOT_ERROR(ec)) {
                                        // check clip type and try aggregation to complete it
                                        if (!_clip.updateMobileStorageStatus()) {
                                            ec = ERROR.fromStorageError(_clip.getLastError());
                                        } else {
                                            string playerName = "ClipPlayer";
                                            // MobilePlayer is chosen only when the clip has GPS
                                            // data, sits on mobile device storage and the OEM is
                                            // OEMID.AVA; every other case keeps ClipPlayer.
                                            if (_clip.HasGPSData && _clip.IsMobileDeviceStorage && (int)OEMID.AVA == (int)Singleton<VersionInfo>.get().Oem) {
                                                playerName = "MobilePlayer";
                                            }
                                            Singleton<VersionInfo>.get().setPlayer(ApplicationType.PLAYBACK, playerName);
                                        }
                                    }
                                }
                                // Only a failure is written back through setError, so a successful
                                // chain leaves any error already recorded in place.
                                if (!ERROR.IS_NOT_ERROR(ec)) {
                                    setError(ec, true); }
                            }
                        }
                    }
                }
                else if (ERROR.IS_NOT_ERROR(error(true))) {
                    // Reached when closing the earlier clip failed or the clip still reports
                    // opened. If close recorded no error, UNKNOWN is set so that open cannot
                    // return true.
                    setError(ERROR.UNKNOWN, true); }

                // postprocessing for failed opening
                if (!ERROR.IS_NOT_ERROR(error(true)) && 
                    _clip.opened() && 
                    _clip.close()) {
                    // The clip is cleared only when its close succeeds, because && stops at the
                    // first false test.
                    _clip.clear(); }
            }
            scope?.Dispose();
            // True only when the recorded error is NONE.
            return ERROR.IS_NOT_ERROR(error(true));
        }
        /// <summary>
        /// Closes the clip only when it reports opened, reporting CLOSING_CLIP first. A failed
        /// close records its translated storage error, and a successful one clears the clip. The
        /// result is true when the recorded error is NONE.
        /// </summary>
        protected bool close()
        {
            setError(ERROR.NONE, true);
            if (_clip.opened()) {
                setPhase(PHASE.CLOSING_CLIP, true);
                _fnOnUpdate.invoke(phase(true));
                if (false == _clip.close()) {
                    int ec = ERROR.fromStorageError(_clip.getLastError());
                    setError(ec, true); }
                else {
                    _clip.clear(); } }
            return ERROR.IS_NOT_ERROR(error(true));
        }
        public void OnClipOpened() {
            // Listener callback that marks the clip as opened.
            _clip.setOpened(true); }

        /// <summary>
        /// On close the clip is marked not opened and cleared, and time-expiration checking is
        /// stopped through FnStopCheckingTimeExpiration.
        /// </summary>
        public void OnClipClosed() {
            _clip.setOpened(false);
            _clip.clear();
            _fnStopCheckingTimeExpiration.invoke();
        }
        /// <summary>
        /// Password callback from the clip. It asks for a password only if none is held, then
        /// revises it and checks it against the meta data, header version and required features. It
        /// swaps in the password returned by revisePassword and passes it to checkClipPassword only
        /// if no error is recorded.
        /// </summary>
        public void OnClipCheckPassword()
        {
            if (_password.isNullOrEmpty()) {
                _password = _fnAskPassword.invoke();
                _userInputPassword = _password.clone();
                if (_password.isNullOrEmpty() || CancelRequested) {
                    // Example: the user types a password but a cancel was requested meanwhile.
                    // Both fields are emptied and CANCELED is set, so the block below is skipped.
                    if(!_password.isNullOrEmpty()) {
                        _password = _userInputPassword = ""; 
                    }
                    setError(ERROR.CANCELED, true); } }
            if (!_password.isNullOrEmpty()) {
                _password = _clip.reviseClipPassword(_password);
                setPhase(PHASE.OPENING_CLIP, true);
                if(_clip.hasMetaData()) {
                    if(!_clip.updateInternalMetaDataContext(_password)) {
                        setError(ERROR.INVALID_PASSWORD, true); } 
                    else {
                        _clip.updateMetaHeaderInfo(_password);
                        var version = _clip.metaHeaderVersion();
                        // 5.3.4 - Invalid meta
                        if (version <= -1) {
                            setError(ERROR.INVALID_META_HEADER, true); }
                        else 
                        if (!_clip.supportsRequiredFeatures()) {
                            setError(ERROR.REQUIRES_UNSUPPORTED_META_FEATURE, true); }
                        else 
                        {
                            // revisePassword returns whether it worked and the password to use
                            // from then on.
                            var res = _clip.revisePassword(_password);
                            // 5.3.6 - 'Password Mismatch': when clip is fresh opened												
                            if (!res.Item1) {
                                int ec = ERROR.fromStorageError(_clip.getLastError());
                                setError(ec, true); } 
                            else {
                                _password = res.Item2; } } } }
                if (ERROR.IS_NOT_ERROR(error(true))) {
                    _clip.checkClipPassword(_password); } }
        }
        /// <summary>
        /// Records INVALID_PASSWORD only when no earlier error is recorded, so a cancel or meta
        /// error reported first keeps priority.
        /// </summary>
        public void OnClipCheckPasswordResultFailed() {
            if (ERROR.IS_NOT_ERROR(error(true))) {
                setError(ERROR.INVALID_PASSWORD, true); }
        }



        /// <summary>
        /// Each field has a pair of accessors: the overload taking locked forwards to the plain
        /// overload through _la.access, and the plain overload reads or writes the field itself.
        /// </summary>
        public Clip clip(bool locked = false) {
            return this._la.access<Clip>(clip, locked); }
        public Clip clip() { return _clip; }
        public void setClip(Clip clip, bool locked = false) {
            this._la.access<Clip>(true, setClip, clip, locked); }
        public void setClip(Clip clip) { _clip = clip; }
        public int error(bool locked = false) {
            return this._la.access<int>(ERROR.NONE, error, locked); }
        public int error() { return _ec; }
        public void setError(int ec, bool locked = false) {
            this._la.access<int>(true, setError, ec, locked); }
        public void setError(int ec) {
            // A compare-exchange against NONE, so only the first error is kept.
            InterlockedExtension.exchange(ref _ec, ec, ERROR.NONE); }
        public int mode(bool locked = false) {
            return this._la.access<int>(MODE.INVALID, mode, locked); }
        public int mode() { return InterlockedExtension.read(ref _mode); }
        public void setMode(int mode, bool locked = false) {
            this._la.access<int>(true, setMode, mode, locked); }
        /// <summary>
        /// Stores the mode and rewires the worker job. MODE.OPEN runs open with the path; any other
        /// value runs close and ignores the path. For example, setMode(1) makes the next run close
        /// the clip.
        /// </summary>
        public void setMode(int mode) {
            InterlockedExtension.exchange(ref _mode, mode);
            _doFunc = InterlockedExtension.read(ref _mode) == ClipReader.MODE.OPEN ?
                new Func<string, bool>(open) :
                (path) => { return close(); }; }
        public int phase(bool locked = false) {
            return this._la.access<int>(PHASE.IDLE, phase, locked); }
        public int phase() { return InterlockedExtension.read(ref _phase); }
        public void setPhase(int phase, bool locked = false) {
            this._la.access<int>(true, setPhase, phase, locked); }
        /// <summary>
        /// Phase is overwritten on every call, so phase() always returns the latest value set.
        /// </summary>
        public void setPhase(int phase) {
            InterlockedExtension.exchange(ref _phase, phase); }
    }

} // end of namespace
