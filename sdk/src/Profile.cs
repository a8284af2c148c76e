/*
 * Routes log text by category to per-category writers, with a numeric level per category deciding
 * whether each message is written. Profile builds one Category subclass per CATEGORY id at init,
 * points all of them at the same file beside the running executable, and keeps them in a
 * dictionary keyed by ID. Static print helpers get the shared instance from
 * Singleton<Profile>.get() and call Profile.write. Profile.write takes _lock, looks up the
 * category and hands the text to Category.write. Category.write puts the category tag in front of
 * the text and drops the message if its level is above the category's threshold. Mode, file path
 * and timestamp setters on Profile fan out to every stored category, and disposing disposes each
 * category once.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;

namespace sdk
{
    public class Profile : Singleton<Profile>, IDisposable
    {
        /// <summary>
        /// Output destinations for a category; each value is turned into a LogWriter destination by
        /// toLogWriterDest whenever a category's mode is set or changed.
        /// </summary>
        public struct MODE
        {
            public const int STD_OUT = 0;
            public const int ON_FILE = 1;
            public const int CONSOLE = 2;
        }
        /// <summary>
        /// Category ids, used as keys in _categories; COUNT equals the number of ids before it
        /// (nine) and is not itself a category.
        /// </summary>
        public struct CATEGORY
        {
            public const int GENERAL = 0;
            public const int SCREEN = 1;
            public const int PROTOCOL = 2;
            public const int AUDIO = 3;
            public const int MEMORY = 4;
            public const int PAINTER = 5;
            public const int TRACKER = 6;
            public const int DETECTOR = 7;
            public const int WEB = 8;
            public const int COUNT = 9;
        }
        /// <summary>
        /// Ordered thresholds: a message passes when its level is not greater than the category's
        /// level, so OFF (-2) sits below NA (-1) and blocks NA-level messages too, while L3 lets
        /// everything from NA up to L3 through.
        /// </summary>
        public struct LEVEL
        {
            public const int OFF = -2;
            public const int NA = -1;
            public const int L0 = 0;
            public const int L1 = 1;
            public const int L2 = 2;
            public const int L3 = 3;
        }
        /// <summary>
        /// One log channel made of an id, a level threshold, a mode and its own LogWriter;
        /// subclasses change only the tag returned by ToString, which write puts in front of every
        /// message.
        /// </summary>
        public class Category : DisposableBase
        {
            /// <summary>
            /// Leaves field defaults: id -1, level NA, mode 0 (STD_OUT), and no path or destination
            /// set on the writer.
            /// </summary>
            public Category()
            {
            }
            /// <summary>
            /// Starts in STD_OUT with level NA; a null path falls back to PROFILE_TXT, a bare file
            /// name with no directory.
            /// </summary>
            public Category(int id, string path = null)
            {
                _id = id;
                _mode = MODE.STD_OUT;
                _writer.FilePath = path ?? PROFILE_TXT;
                _writer.Destination = _mode.toLogWriterDest();
            }
            /// <summary>
            /// Tag written in brackets before each message; each subclass overrides it with its own
            /// three-letter tag.
            /// </summary>
            public override string ToString()
            {
                return "CAT";
            }
            public int level()
            {
                return _level;
            }
            /// <summary>
            /// Same value as level(), read through _la.access with the locked flag.
            /// </summary>
            public int level(bool locked)
            {
                return _la.access<int>(level, locked);
            }
            /// <summary>
            /// Swaps atomically and returns the previous threshold, unlike the Level setter, which
            /// assigns without returning anything.
            /// </summary>
            public int setLevel(int level)
            {
                return Interlocked.Exchange(ref _level, level);
            }
            public int setLevel(int level, bool locked)
            {
                return _la.access<int, int>(true, setLevel, level, locked);
            }
            public int mode() { return _mode; }
            public int mode(bool locked) { return _la.access<int>(mode, locked); }
            public void setMode(int mode)
            {
                // Exchange returns the old mode, so the writer's destination is rebuilt only when
                // the mode actually changes; setting the same mode twice leaves the writer alone.
                if (mode != Interlocked.Exchange(ref _mode, mode))
                {
                    _writer.Destination = mode.toLogWriterDest();
                }
            }
            public void setMode(int mode, bool locked = false)
            {
                _la.access<int>(true, setMode, mode, locked);
            }
            public string filePath() { return _writer.FilePath; }
            public string filePath(bool locked)
            {
                return _la.access<string>(filePath, locked);
            }
            public void setFilePath(string path) { _writer.FilePath = path; }
            public void setFilePath(string path, bool locked)
            {
                _la.access<string>(true, setFilePath, path, locked);
            }
            /// <summary>
            /// Formats "[TAG] content", so on a ScreenCategory "ready" becomes "[SCR] ready", then
            /// goes through the locked overload.
            /// </summary>
            public bool write(int level, string content)
            {
                return write(level, new StringBuilder().append("[{0}] {1}", ToString(), content), true);
            }
            /// <summary>
            /// The tag prefix is appended first, so args are applied only to content.
            /// </summary>
            public bool write(int level, string content, params Object[] args)
            {
                return write(level, new StringBuilder().append("[{0}] ", ToString()).append(content, args), true);
            }
            /// <summary>
            /// Level gate: with the default threshold NA (-1), a message at NA passes because -1
            /// &gt; -1 is false, but one at L0 is dropped because 0 &gt; -1, and false is returned;
            /// otherwise the writer's result is returned.
            /// </summary>
            public bool write(int level, StringBuilder sb)
            {
                return level > _level ? false : _writer.write(sb);
            }
            /// <summary>
            /// Both string overloads end here; this forwards to the unlocked write above through
            /// _la.access.
            /// </summary>
            public bool write(int level, StringBuilder sb, bool locked)
            {
                return _la.access<int, StringBuilder, bool>(true, write, level, sb, locked);
            }
            public int ID
            {
                get
                {
                    return _id;
                }
                set
                {
                    _id = value;
                }
            }
            /// <summary>
            /// Plain field access with no interlocking; Profile.setLevel, enable and enabled all go
            /// through this property.
            /// </summary>
            public int Level
            {
                get
                {
                    return _level;
                }
                set
                {
                    _level = value;
                }
            }
            /// <summary>
            /// Goes through the locked mode accessors, so a change here also updates the writer
            /// destination.
            /// </summary>
            public int Mode
            {
                get
                {
                    return mode(true);
                }
                set
                {
                    setMode(value, true);
                }
            }
            /// <summary>
            /// Sets the writer path directly, bypassing _la; Profile.FilePath uses this for every
            /// category.
            /// </summary>
            public string FilePath
            {
                get
                {
                    return _writer.FilePath;
                }
                set
                {
                    _writer.FilePath = value;
                }
            }
            public bool UseTimeStamp
            {
                get
                {
                    return _writer.UseTimeStamp;
                }
                set
                {
                    _writer.UseTimeStamp = value;
                }
            }
            public bool LineFeed
            {
                get
                {
                    return _writer.LineFeed;
                }
                set
                {
                    _writer.LineFeed = value;
                }
            }
            private int _mode;
            private int _id = -1;
            private int _level = LEVEL.NA;
            private LogWriter _writer = new LogWriter();
        }
        /// <summary>
        /// Each subclass below fixes its id from CATEGORY and its tag, and passes the path argument
        /// through unchanged.
        /// </summary>
        public class GeneralCategory : Category
        {
            public GeneralCategory(string path = null)
                : base(CATEGORY.GENERAL, path)
            {
            }
            public override string ToString()
            {
                return "GEN";
            }
        };
        public class ScreenCategory : Category
        {
            public ScreenCategory(string path = null)
                : base(CATEGORY.SCREEN, path)
            {
            }
            public override string ToString()
            {
                return "SCR";
            }
        };
        public class AudioCategory : Category
        {
            public AudioCategory(string path = null)
                : base(CATEGORY.AUDIO, path)
            {
            }
            public override string ToString()
            {
                return "AUD";
            }
        };
        public class ProtocolCategory : Category
        {
            public ProtocolCategory(string path = null)
                : base(CATEGORY.PROTOCOL, path)
            {
            }
            public override string ToString()
            {
                return "PRO";
            }
        };
        public class MemoryCategory : Category
        {
            public MemoryCategory(string path = null)
                : base(CATEGORY.MEMORY, path)
            {
            }
            public override string ToString()
            {
                return "MEM";
            }
        };
        public class PainterCategory : Category
        {
            public PainterCategory(string path = null)
                : base(CATEGORY.PAINTER, path)
            {
            }
            public override string ToString()
            {
                return "PNT";
            }
        };
        public class TrackerCategory : Category
        {
            public TrackerCategory(string path = null)
                : base(CATEGORY.TRACKER, path)
            {
            }
            public override string ToString()
            {
                return "TRK";
            }
        };
        public class DetectorCategory : Category
        {
            public DetectorCategory(string path = null)
                : base(CATEGORY.DETECTOR, path)
            {
            }
            public override string ToString()
            {
                return "DTC";
            }
        };
        public class WebCategory : Category
        {
            public WebCategory(string path = null)
                : base(CATEGORY.WEB, path)
            {
            }
            public override string ToString()
            {
                return "WEB";
            }
        };
        /// <summary>
        /// Default log file name, used when no name or path is given.
        /// </summary>
        public const string PROFILE_TXT = "Profile.txt";
        public const string PROFILE_PROTOCOL_TXT = "Profile_Protocol.txt";
        public const string PROFILE_SCREEN_TXT = "Profile_Screen.txt";
        public const int BYTE_BUFFER_LENGTH = 1024;

        public Profile()
        {
            init();
        }
        /// <summary>
        /// Both constructors run init, which builds the lock accessor and all nine categories
        /// before applying mode to each of them.
        /// </summary>
        public Profile(int mode = MODE.STD_OUT, string name = null)
        {
            init(mode, name);
        }
        /// <summary>
        /// Same as Dispose(): categories are disposed and the finalizer is suppressed.
        /// </summary>
        public new void finalize()
        {
            Dispose();
        }
        /// <summary>
        /// The finalizer passes false, so categories are not disposed from here.
        /// </summary>
        ~Profile()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs under _lock; _disposed turns repeated calls into no-ops, and categories are
        /// disposed only when disposing is true.
        /// </summary>
        public void Dispose(bool disposing)
        {
            using (_lock.guard(true))
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        onDisposingManaged();
                    }
                    onDisposingUnmanaged();
                    _disposed = true;
                }
            }
        }
        protected void onDisposingManaged()
        {
            _categories.forValues((Category cate) =>
            {
                cate.Dispose();
            });
        }
        protected void onDisposingUnmanaged()
        {
        }
        public void init(int mode = MODE.STD_OUT, string name = null)
        {
            _la = new LockableAccess<Profile, ReaderWriterLockSlim, ScopedSRWLock, SRWGuardFactory>(this, _lock);
            // The main module's file name is the executable's full path.
            var exe_path = Process.GetCurrentProcess().MainModule.FileName;
            // Keeps everything up to and including the last separator, so /opt/app/run gives
            // /opt/app/; with no separator LastIndexOf is -1, the length becomes 0 and _path is
            // empty.
            _path = @"" + exe_path.Substring(0, exe_path.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            _name = name ?? PROFILE_TXT;
            // Categories must exist before setMode runs, since it only touches categories already
            // in the dictionary.
            initializeCategories();
            setMode(mode);
        }
        /// <summary>
        /// Every category gets the same combined path, so all nine write to one file unless
        /// FilePath or setFilePath changes it later.
        /// </summary>
        public void initializeCategories()
        {
            var full_path = Path.Combine(_path, _name);
            addCategory(new GeneralCategory(full_path));
            addCategory(new ScreenCategory(full_path));
            addCategory(new ProtocolCategory(full_path));
            addCategory(new AudioCategory(full_path));
            addCategory(new MemoryCategory(full_path));
            addCategory(new PainterCategory(full_path));
            addCategory(new TrackerCategory(full_path));
            addCategory(new DetectorCategory(full_path));
            addCategory(new WebCategory(full_path));
        }

        /// <summary>
        /// These setters fan out to every stored category; with no categories they do nothing.
        /// </summary>
        public int Mode { set { _categories.forValues((Category cate) => { cate.Mode = value; }); } }
        private void setMode(int value)
        {
            _categories.forValues((Category cate) => { cate.Mode = value; });
        }
        public string FilePath { set { _categories.forValues((Category cate) => { cate.FilePath = value; }); } }
        public string Directory { get { return _path; } }
        public bool TimeStamp { set { _categories.forValues((Category cate) => { cate.UseTimeStamp = value; }); } }

        /// <summary>
        /// Returns NA both when at finds no category and when the category's threshold is NA, so
        /// the result cannot tell the two apart.
        /// </summary>
        public int level(int category)
        {
            return _categories.at(category)?.Level ?? LEVEL.NA;
        }
        /// <summary>
        /// Returns the previous threshold, or NA when no category is found. For example,
        /// setLevel(CATEGORY.SCREEN, LEVEL.L2) lets screen messages from NA through L2 pass and
        /// drops those at L3.
        /// </summary>
        public int setLevel(int category, int level)
        {
            var prev = LEVEL.NA;
            var c = _categories.at(category);
            if (c != null)
            {
                prev = c.Level;
                c.Level = level;
            }
            return prev;
        }
        /// <summary>
        /// true resets every category to NA rather than to its earlier level, so afterwards only
        /// NA-level messages pass; false sets OFF, which blocks even those.
        /// </summary>
        public void enable(bool value)
        {
            _categories.Values.foreach_((Category cate) => { cate.Level = value ? LEVEL.NA : LEVEL.OFF; });
        }
        /// <summary>
        /// True when at least one category is above OFF, so re-enabling a single category with
        /// setLevel makes the whole profile report enabled.
        /// </summary>
        public bool enabled()
        {
            return _categories.Values.Any((Category cate) => cate.Level > LEVEL.OFF);
        }
        public bool Enabled { get { return enabled(); } set { enable(value); } }

        /// <summary>
        /// Stored under the category's own ID, so the key depends on which constructor built it;
        /// the Category() default gives -1.
        /// </summary>
        public void addCategory(Category c) { _categories.setAt(c.ID, c); }
        public void removeCategory(int key) { _categories.remove(key); }
        public Category category(int key) { return _categories.at(key); }

        /// <summary>
        /// Holds _lock while finding the category and writing; an unknown category id and a dropped
        /// message both return false.
        /// </summary>
        public bool write(int cate, int level, string s)
        {
            var b = false;
            using (_lock.guard(true))
            {
                b = category(cate)?.write(level, s) ?? false;
            }
            return b;
        }
        public bool write(int cate, int level, string s, params Object[] args)
        {
            var b = false;
            using (_lock.guard(true))
            {
                b = category(cate)?.write(level, s, args) ?? false;
            }
            return b;
        }
        #region << print >>
        /// <summary>
        /// Uses the shared instance from Singleton&lt;Profile&gt;.get(), not any Profile built with
        /// new, and discards write's result.
        /// </summary>
        public static void print(int cate, int level, string s)
        {
            Singleton<Profile>.get().write(cate, level, s);
        }
        public static void print(int cate, int level, string s, params Object[] args)
        {
            Singleton<Profile>.get().write(cate, level, s, args);
        }
        public static void printGeneral(int level, string s) { print(CATEGORY.GENERAL, level, s); }
        /// <summary>
        /// Overloads without a level use NA, which passes at the default threshold and is blocked
        /// only by OFF.
        /// </summary>
        public static void printGeneral(string s) { print(CATEGORY.GENERAL, LEVEL.NA, s); }
        public static void printGeneral(int level, string s, params Object[] args) { print(CATEGORY.GENERAL, level, s, args); }
        public static void printGeneral(string s, params Object[] args) { print(CATEGORY.GENERAL, LEVEL.NA, s, args); }
        public static void printScreen(int level, string s) { print(CATEGORY.SCREEN, level, s); }
        public static void printScreen(string s) { print(CATEGORY.SCREEN, LEVEL.NA, s); }
        public static void printScreen(int level, string s, params Object[] args) { print(CATEGORY.SCREEN, level, s, args); }
        public static void printScreen(string s, params Object[] args) { print(CATEGORY.SCREEN, LEVEL.NA, s, args); }
        public static void printAudio(int level, string s) { print(CATEGORY.AUDIO, level, s); }
        public static void printAudio(string s) { print(CATEGORY.AUDIO, LEVEL.NA, s); }
        public static void printAudio(int level, string s, params Object[] args) { print(CATEGORY.AUDIO, level, s, args); }
        public static void printAudio(string s, params Object[] args) { print(CATEGORY.AUDIO, LEVEL.NA, s, args); }
        public static void printProtocol(int level, string s) { print(CATEGORY.PROTOCOL, level, s); }
        public static void printProtocol(string s) { print(CATEGORY.PROTOCOL, LEVEL.NA, s); }
        public static void printProtocol(int level, string s, params Object[] args) { print(CATEGORY.PROTOCOL, level, s, args); }
        public static void printProtocol(string s, params Object[] args) { print(CATEGORY.PROTOCOL, LEVEL.NA, s, args); }
        public static void printMemory(int level, string s) { print(CATEGORY.MEMORY, level, s); }
        public static void printMemory(string s) { print(CATEGORY.MEMORY, LEVEL.NA, s); }
        public static void printMemory(int level, string s, params Object[] args) { print(CATEGORY.MEMORY, level, s, args); }
        public static void printMemory(string s, params Object[] args) { print(CATEGORY.MEMORY, LEVEL.NA, s, args); }
        public static void printPainter(int level, string s) { print(CATEGORY.PAINTER, level, s); }
        public static void printPainter(string s) { print(CATEGORY.PAINTER, LEVEL.NA, s); }
        public static void printPainter(int level, string s, params Object[] args) { print(CATEGORY.PAINTER, level, s, args); }
        public static void printPainter(string s, params Object[] args) { print(CATEGORY.PAINTER, LEVEL.NA, s, args); }
        public static void printTracker(int level, string s) { print(CATEGORY.TRACKER, level, s); }
        public static void printTracker(string s) { print(CATEGORY.TRACKER, LEVEL.NA, s); }
        public static void printTracker(int level, string s, params Object[] args) { print(CATEGORY.TRACKER, level, s, args); }
        public static void printTracker(string s, params Object[] args) { print(CATEGORY.TRACKER, LEVEL.NA, s, args); }
        public static void printDetector(int level, string s) { print(CATEGORY.DETECTOR, level, s); }
        public static void printDetector(string s) { print(CATEGORY.DETECTOR, LEVEL.NA, s); }
        public static void printDetector(int level, string s, params Object[] args) { print(CATEGORY.DETECTOR, level, s, args); }
        public static void printDetector(string s, params Object[] args) { print(CATEGORY.DETECTOR, LEVEL.NA, s, args); }
        public static void printWeb(int level, string s) { print(CATEGORY.WEB, level, s); }
        public static void printWeb(string s) { print(CATEGORY.WEB, LEVEL.NA, s); }
        public static void printWeb(int level, string s, params Object[] args) { print(CATEGORY.WEB, level, s, args); }
        public static void printWeb(string s, params Object[] args) { print(CATEGORY.WEB, LEVEL.NA, s, args); }
        #endregion

        private bool _disposed;
        private string _path;
        private string _name = PROFILE_TXT;
        private byte[] _buf;
        private FileStream _fs;
        private LockableAccess<Profile, ReaderWriterLockSlim, ScopedSRWLock, SRWGuardFactory> _la;
        /// <summary>
        /// Keyed by Category.ID; filled by initializeCategories through addCategory.
        /// </summary>
        private Dictionary<int, Category> _categories = new Dictionary<int, Category>();
        private bool _timestamp = true;
        /// <summary>
        /// With NoRecursion the same thread must not take this lock again while holding it, so
        /// write and Dispose must not be re-entered from inside a guarded section.
        /// </summary>
        private ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
    }
}
