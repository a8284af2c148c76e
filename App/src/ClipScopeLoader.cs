/*
 * Opens a clip file from a path into its Clip on a worker, without ClipReader's phases or loading
 * steps. The run clears the clip, needs a non-empty path to an existing file, asks PasswordGetter
 * when the pre-check finds meta data, and opens the clip. A failed open keeps the clip's last
 * error in _sec. The result is false for a null clip, an empty or missing path, or a failed open.
 */
using System;
using System.IO;



namespace solnevo
{
    public class ClipScopeLoader : Worker<string, bool> 
    {
        public struct ERROR {
            public const int UNKNOWN = -100;
            public const int NONE = 0; }

        private Clip _clip;
        private PrivacyContext _context;
        private int _ec;
        private int _sec;
        private Func<string> _passwordGetter;
        private string _passwordReserved;

        public Clip Clip { 
            get { return clip(true); } 
            set { setClip(value, true); } }
        public Func<string> PasswordGetter { 
            get { return passwordGetter(true); } 
            set { setPasswordGetter(value, true); } }
        
        /// <summary>
        /// The worker job is the one-parameter open, the only overload that fits Func&lt;string,
        /// bool&gt;.
        /// </summary>
        public ClipScopeLoader(Clip clip, PrivacyContext context) : base(null, null, null, false) {
            _clip = clip;_doFunc = open;_context = context; }
        
        public bool open(string path, bool locked = false) {
            return this._la.access<string, bool>(true, open, path, locked); }
        public bool open( string path) {
            // clear(true) runs before the path is checked, so it also runs for an empty or missing
            // path.
            bool ret = false; if (null != _clip) { _clip.clear(true);
                if (!String.IsNullOrEmpty(path) && File.Exists(path)) {
                    if (_clip.preCheck(path, true) && _clip.HasMetaData) {
                        // PasswordGetter must be set before a run reaches a clip with meta data;
                        // its answer is kept in _passwordReserved.
                        _passwordReserved = _passwordGetter.Invoke(); }
                    ret = _clip.open(path, true);
                    if(!ret) {
                        _sec = _clip.getLastError(true); } } }
            return ret; 
        }
        
        public Clip clip(bool locked = false) { 
            return this._la.access<Clip>(clip, locked); }
        public Clip clip() { return _clip; }
        public void setClip(Clip clip, bool locked = false) { 
            this._la.access<Clip>(true, setClip, clip, locked); }
        public void setClip(Clip clip) { _clip = clip; }
        protected int setError(int ec, bool locked = false) { 
            return this._la.access<int, int>(true, 0, setError, ec, locked); }
        protected int setError(int ec) { 
            // Compare-exchange against 0 keeps the first nonzero code and returns the value held
            // before the call; for example, setting -100 and then -5 keeps -100.
            return System.Threading.Interlocked.CompareExchange(ref _ec, ec, 0); }
        protected int setStorageError(int sec, bool locked = false) { 
            return this._la.access<int, int>(true, 0, setStorageError, sec, locked); }
        protected int setStorageError(int sec) { 
            return System.Threading.Interlocked.CompareExchange(ref _sec, sec, 0); }
        
        public Func<string> passwordGetter(bool locked = false) {
            return this._la.access<Func<string>>(passwordGetter, locked); }
        public Func<string> passwordGetter() { return _passwordGetter; }
        public void setPasswordGetter(Func<string> func, bool locked = false) { 
            this._la.access<Func<string>>(true, setPasswordGetter, func, locked); }
        public void setPasswordGetter(Func<string> func) { _passwordGetter = func; }
    } // end of ClipScopeLoader

} // end of namespace
