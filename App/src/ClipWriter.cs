/*
 * Opens a file into a held Clip, fetching a password first when the clip has metadata, and keeps
 * the first error codes seen. Accessors come in pairs: an overload with a locked flag hands the
 * plain overload to _la, and the plain one touches the field directly. The Clip and PasswordGetter
 * properties call the flagged overloads with true. The constructor registers open as the base's
 * work function.
 */
using System;
using sdk;
using System.IO;

namespace solnevo
{
    public class ClipWriter : Worker<string, bool>
    {
        public struct ERROR
        {
            public const int UNKNOWN = -100;
            public const int NONE = 0;
        }

        private Clip _clip;
        private PrivacyContext _context;
        private int _ec;
        private int _sec;

        Func<string> _passwordGetter;

        string _passwordReserved;

        public ClipWriter(Clip clip, PrivacyContext context) : 
            base(null,null,null,false)
        {
            _clip = clip;
            _doFunc = open;
            _context = context;
        }



        public bool open(string path, bool locked = false)
        {
            return _la.access<string, bool>(true, open, path, locked);
        }


        /// <summary>
        /// Clears the clip first, so an empty or missing path leaves it empty and returns false.
        /// When preCheck passes and metadata is present, the password is fetched into
        /// _passwordReserved before opening. A failed open copies the clip's last error straight
        /// into _sec, overwriting any earlier value instead of going through setStorageError.
        /// </summary>
        public bool open(string path)
        {
            bool ret = false;

            if (_clip != null)
            {
                _clip.clear();
                if ((!string.IsNullOrEmpty(path)) && (File.Exists(path)))
                {
                    if (_clip.preCheck(path) && _clip.HasMetaData)
                    {
                        _passwordReserved = _passwordGetter();
                    }
                    
                    ret = _clip.open(path);
                    if (!ret)
                    {
                        _sec = _clip.getLastError();
                    }
                }
            }

            return ret;
        }


        public Clip clip(bool locked = false)
        {
            return _la.access<Clip>(clip, locked);
        }

        public Clip clip()
        {
            return _clip;
        }

        public void setClip(Clip clip, bool locked = false)
        {
            _la.access<Clip>(true, setClip, clip, locked);
        }

        public void setClip(Clip clip)
        {
            _clip = clip;
        }


        protected int setError(int ec, bool locked = false)
        {
            return _la.access<int, int>(true, 0, setError, ec, locked);
        }

        /// <summary>
        /// CompareExchange writes ec only while _ec is still 0, so the first error sticks and the
        /// previous value is returned: from 0, setError(-100) stores -100 and returns 0, and a
        /// later setError(5) leaves -100 and returns -100.
        /// </summary>
        protected int setError(int ec)
        {
            return System.Threading.Interlocked.CompareExchange(ref _ec, ec, 0);
        }


        protected int setStorageError(int sec, bool locked = false)
        {
            return _la.access<int, int>(true, 0, setStorageError, sec, locked);
        }

        /// <summary>
        /// Follows the same first-error-wins rule as setError, applied to the storage error.
        /// </summary>
        protected int setStorageError(int sec)
        {
            return System.Threading.Interlocked.CompareExchange(ref _sec, sec, 0);
        }


        public Func<string> passwordGetter(bool locked = false)
        {
            return _la.access<Func<string>>(passwordGetter, locked);
        }

        public Func<string> passwordGetter()
        {
            return _passwordGetter;
        }


        public void setPasswordGetter(Func<string> func, bool locked = false)
        {
            _la.access<Func<string>>(true, setPasswordGetter, func, locked);
        }

        public void setPasswordGetter(Func<string> func)
        {
            _passwordGetter = func;
        }

        public Clip Clip
        {
            get
            {
                return clip(true);
            }
            set
            {
                setClip(value, true);
            }
        }

        public Func<string> PasswordGetter
        {
            get
            {
                return passwordGetter(true);
            }
            set
            {
                setPasswordGetter(value, true);
            }
        }
    }
}
