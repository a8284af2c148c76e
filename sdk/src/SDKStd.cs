/*
 * Defines small value types, constants and helpers shared across the SDK: deinterlace mode codes,
 * CPU feature bit masks, per-stage timing records, a four-plane picture descriptor, structures and
 * codes laid out like the Windows multimedia wave API, a pinned audio buffer, and extension
 * methods for paths, byte arrays and int-backed flags. Timing flows from Elapse, which owns a
 * Stopwatch and an ELAPSED record, to ScopedElapsed, which starts a category on construction and
 * stops it on disposal. WaveBuffer owns one pinned allocation obtained from GCHandleManager and
 * fills its WAVEHDR only when data is copied in. Several members store booleans in int fields so
 * they can be read and written through the Interlocked-based helpers of BOOLExtension.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace sdk
{
    /// <summary>
    /// Wraps a deinterlace mode code, converting implicitly to and from int so it can be passed
    /// where a plain code is expected.
    /// </summary>
    public struct DEINTERLACE
    {
        public const int NONE = 0;
        public const int SOFTEN = 1;
        public const int SHARPEN = 2;
        public const int EDGEDETECT = 3;
        public const int MAX_DUMMY = 4;

        private int _value;

        public DEINTERLACE(int value) => _value = value;
        public static DEINTERLACE create() => new DEINTERLACE(NONE);
        public static implicit operator int(DEINTERLACE d) => d._value;
        /// <summary>
        /// Any int converts without range checking, so codes outside NONE..EDGEDETECT can be
        /// stored; only ToString treats them specially.
        /// </summary>
        public static implicit operator DEINTERLACE(int v) => new DEINTERLACE(v);
        public override string ToString() => convert(_value);
        /// <summary>
        /// Maps a code to its display name; MAX_DUMMY and every unknown code fall to the default
        /// branch, so for example 3 gives "Edge-Detect" while 4 or 7 give "None".
        /// </summary>
        static string convert(int value)
        {
            string strVal = "";
            switch (value)
            {
                case NONE:
                    strVal = "None";
                    break;
                case SOFTEN:
                    strVal = "Soften";
                    break;
                case SHARPEN:
                    strVal = "Sharpen";
                    break;
                case EDGEDETECT:
                    strVal = "Edge-Detect";
                    break;
                default:
                    strVal = "None";
                    break;
            }
            return strVal;
        }
    }

    /// <summary>
    /// Bit masks for CPU capabilities, tested against a feature word passed in as int; the bits are
    /// not assigned in declaration order, and the SLOW and ATOM variants sit in the high bits 26 to
    /// 30.
    /// </summary>
    public struct CPU_FEATURES
    {
        public const UInt32 MMX = 1U << 0;
        public const UInt32 MMXEXT = 1U << 1;
        public const UInt32 AMD_3DNOW = 1U << 2;
        public const UInt32 SSE = 1U << 3;
        public const UInt32 SSE2 = 1U << 4;
        public const UInt32 SSE2SLOW = 1U << 30;
        public const UInt32 AMD_3DNOWEXT = 1U << 5;
        public const UInt32 SSE3 = 1U << 6;
        public const UInt32 SSE3SLOW = 1U << 29;
        public const UInt32 SSSE3 = 1U << 7;
        /// <summary>
        /// These masks shift an int rather than a uint, but every shift here is below 31, so the
        /// values stay positive and convert to UInt32 unchanged.
        /// </summary>
        public const UInt32 SSSE3SLOW = 1 << 26;
        public const UInt32 ATOM = 1 << 28;
        public const UInt32 SSE4 = 1 << 8;
        public const UInt32 SSE42 = 1 << 9;
        public const UInt32 AESNI = 1 << 19;
        public const UInt32 AVX = 1 << 14;
        public const UInt32 AVXSLOW = 1 << 27;
        public const UInt32 XOP = 1 << 10;
        public const UInt32 FMA4 = 1 << 11;
        public const UInt32 CMOV = 1 << 12;
        public const UInt32 AVX2 = 1 << 15;
        public const UInt32 FMA3 = 1 << 16;
        public const UInt32 BMI1 = 1 << 17;
        public const UInt32 BMI2 = 1 << 18;
        public const UInt32 AVX512 = 1 << 20;

        /// <summary>
        /// Returns true only when every bit of feat is also set in value, so a combined mask
        /// requires all of its features; for value 0x18 (SSE|SSE2), support(SSE2, 0x18) computes
        /// 0x10 &amp; 0x18 = 0x10 and returns true, while support(AVX, 0x18) gives 0 and returns
        /// false.
        /// </summary>
        public static bool support(UInt32 feat, int value)
        {
            // The unchecked cast keeps the bit pattern, so a negative int still has bit 31 set
            // when compared.
            UInt32 uV = (UInt32)value;
            return (feat & uV) == feat;
        }
        public static bool support_SSE_2_0(int value) => support(SSE2, value);
        public static bool support_SSE_2_0_SLOW(int value) => support(SSE2SLOW, value);
        public static bool support_SSE_3_0(int value) => support(SSE3, value);
        public static bool support_SSE_3_0_SLOW(int value) => support(SSE3SLOW, value);
        public static bool support_SSSE_3_0(int value) => support(SSSE3, value);
        public static bool support_SSE_4_0(int value) => support(SSE4, value);
        public static bool support_SSE_4_2(int value) => support(SSE42, value);
        public static bool support_FMA3(int value) => support(FMA3, value);
        public static bool support_AVX(int value) => support(AVX, value);
        public static bool support_AVX_2(int value) => support(AVX2, value);
        public static bool support_AVX_512(int value) => support(AVX512, value);
    }
    /// <summary>
    /// Holds one duration in milliseconds per pipeline stage; Elapse writes these slots by category
    /// index and sum adds them.
    /// </summary>
    public struct ELAPSED {
        public Int64 _decode;
        public Int64 _dewarp;
        public Int64 _scale;
        public Int64 _render;
        public Int64 _thread;
        public Int64 _track;
        public Int64 _detect;
        public ELAPSED(int decode, int dewarp, int scale, int render, int thread, int track, int detect)
        {
            _decode = decode;
            _dewarp = dewarp;
            _scale = scale;
            _render = render;
            _thread = thread;
            _track = track;
            _detect = detect;
        }
        public static ELAPSED create() => new ELAPSED();
        public void reset() {
            _decode = _dewarp = _scale = _render = _thread = _track = _detect = 0;
        }
        /// <summary>
        /// D04 pads each value to at least four digits, so 12 prints as "0012"; values of 10000 or
        /// more simply print wider.
        /// </summary>
        public override string ToString() => string.Format("Dec:{0:D04} Dwp:{1:D04} Scl:{2:D04} Ren:{3:D04} Thr:{4:D04} Trk:{5:D04} Dct:{6:D04}", 
            _decode, _dewarp, _scale, _render, _thread, _track, _detect);

        public Int64 sum => _decode + _scale + _dewarp + _render + _thread + _track + _detect;
    }
    /// <summary>
    /// Measures one stage at a time: restart(type) records the category, zeroes that slot and
    /// restarts the stopwatch, and stop() writes the elapsed milliseconds back into the same slot,
    /// so the two calls must be paired in that order.
    /// </summary>
    public class Elapse
    {
        public const int ALL = -1;
        public const int DECODE = 0;
        public const int DEWARP = 1;
        public const int SCALE = 2;
        public const int RENDER = 3;
        public const int THREAD = 4;
        public const int TRACK = 5;
        public const int DETECT = 6;

        /// <summary>
        /// Held by value; the ref constructor and set copy the caller's struct, so later
        /// measurements change only this copy, not the caller's variable.
        /// </summary>
        ELAPSED _param;
        System.Diagnostics.Stopwatch _sw;
        /// <summary>
        /// Category of the running measurement, used by stop() to pick the slot; ALL or any unknown
        /// value means no single slot.
        /// </summary>
        int _current;
        public Elapse()
        {
            _current = ALL;
            _sw = new System.Diagnostics.Stopwatch();
            _param = ELAPSED.create();
        }
        public Elapse(ref ELAPSED param)
        {
            _current = ALL;
            _sw = new System.Diagnostics.Stopwatch();
            set(ref param);
        }
        public void set(ref ELAPSED param) => _param = param;
        public int current() => _current;
        public void setCurrent(int value) => _current = value;
        /// <summary>
        /// Clears all seven durations and the stopwatch but leaves the current category unchanged.
        /// </summary>
        public void reset()
        {
            _param.reset();
            _sw?.Reset();
        }

        public void restart() => restart(ALL);
        /// <summary>
        /// Zeroing only the chosen slot keeps the other stages' last results, so one Elapse can
        /// collect a full set of stage timings across separate restart/stop pairs.
        /// </summary>
        public void restart(int type)
        {
            if (_sw != null)
            {
                _current = type;
                switch (type)
                {
                    case DECODE:
                        _param._decode = 0;
                        break;
                    case DEWARP:
                        _param._dewarp = 0;
                        break;
                    case SCALE:
                        _param._scale = 0;
                        break;
                    case RENDER:
                        _param._render = 0;
                        break;
                    case THREAD:
                        _param._thread = 0;
                        break;
                    case TRACK:
                        _param._track = 0;
                        break;
                    case DETECT:
                        _param._detect = 0;
                        break;
                    // ALL (-1) and any value outside 0..6 clear every slot instead of one.
                    default:
                        _param.reset();
                        break;
                }
                // The stopwatch restarts after the slot is cleared, so the clearing work is not
                // counted in the measurement.
                _sw.Restart();
            }
        }
        /// <summary>
        /// Returns the elapsed milliseconds even when nothing is stored; with category ALL the
        /// record is cleared and the result exists only in the return value.
        /// </summary>
        public Int64 stop()
        {
            Int64 elapsed = 0;
            if (_sw != null)
            {
                _sw.Stop();
                elapsed = _sw.ElapsedMilliseconds;
                // The category is read at stop time, so changing it through setCurrent or category
                // between restart and stop moves the result to another slot.
                switch (_current)
                {
                    case DECODE:
                        _param._decode = elapsed;
                        break;
                    case DEWARP:
                        _param._dewarp = elapsed;
                        break;
                    case SCALE:
                        _param._scale = elapsed;
                        break;
                    case RENDER:
                        _param._render = elapsed;
                        break;
                    case THREAD:
                        _param._thread = elapsed;
                        break;
                    case TRACK:
                        _param._track = elapsed;
                        break;
                    case DETECT:
                        _param._detect = elapsed;
                        break;
                    // For ALL or unknown categories, every stored duration is reset to zero rather
                    // than overwritten.
                    default:
                        _param.reset();
                        break;
                }
            }
            return elapsed;
        }

        // scope elapse in ms.
        public Int64 scale { set => InterlockedExtension.exchange(ref _param._scale, value); get => _param._scale; }
        /// <summary>
        /// Setters go through InterlockedExtension.exchange on the stored field, while getters read
        /// the field directly.
        /// </summary>
        public Int64 dewarp { set => InterlockedExtension.exchange(ref _param._dewarp, value); get => _param._dewarp; }
        public Int64 decode { set => InterlockedExtension.exchange(ref _param._decode, value); get => _param._decode; }
        public Int64 render { set => InterlockedExtension.exchange(ref _param._render, value); get => _param._render; }
        public Int64 thread { set => InterlockedExtension.exchange(ref _param._thread, value); get => _param._thread; }
        public Int64 track { set => InterlockedExtension.exchange(ref _param._track, value); get => _param._track; }
        public Int64 detect { set => InterlockedExtension.exchange(ref _param._detect, value); get => _param._detect; }
        public Int64 sum => _param.sum;
        /// <summary>
        /// Exposes the same category that restart sets and stop reads, so assigning it redirects
        /// where the next stop stores its result.
        /// </summary>
        public int category { get => current(); set => setCurrent(value); }

        public override string ToString() => _param.ToString();
    }
    /// <summary>
    /// Times a block through the dispose pattern: the constructor restarts the Elapse for a
    /// category, and the disposal path stops it, keeps the result in Measured and passes it to the
    /// optional callback.
    /// </summary>
    public class ScopedElapsed : DisposableBase
    {
        Int64 _measured;
        Elapse _elapse;
        int _enabled;
        Action<long> _fnOnDone;

        /// <summary>
        /// With no Elapse supplied, a private instance is created, so the result is reachable only
        /// through Measured, the Elapse property or a callback.
        /// </summary>
        public ScopedElapsed(int cate) 
            : this(null, cate, null, true)
        {
        }
        /// <summary>
        /// Uses the Elapse's current category, or ALL when elapse is null; with ALL the measured
        /// value is returned by stop but every stored slot is cleared.
        /// </summary>
        public ScopedElapsed(Elapse elapse, Action<Int64> fnOnDone = null, bool enable = true) 
            : this(elapse, elapse?.category ?? Elapse.ALL, fnOnDone, enable)
        {
        }
        public ScopedElapsed(Elapse elapse, int cate, Action<Int64> fnOnDone = null, bool enable = true)
        {
            _elapse = elapse ?? new Elapse();
            // The enabled flag lives in an int and is written through the BOOLExtension helper, so
            // it is read back with toBool at disposal.
            _enabled.set(enable);
            _fnOnDone = fnOnDone;
            // When disabled, neither restart nor stop runs, Measured stays 0 and the callback is
            // never invoked.
            if (_enabled.toBool())
                _elapse.restart(cate);
        }

        /// <summary>
        /// Stops the timer before calling the base handler, so the callback receives the value
        /// before the base disposal logic runs.
        /// </summary>
        protected override void onDisposingManaged(bool disposing)
        {
            if (_enabled.toBool())
            {
                _measured = _elapse.stop();
                if (_fnOnDone != null)
                    Invoker.invoke(_fnOnDone, _measured);
            }
            base.onDisposingManaged(disposing);
        }

        public Elapse Elapse => _elapse;
        public Int64 Measured => _measured;
    }
    public static class ElapseExtension
    {
        /// <summary>
        /// Typical use wraps a block, as in using (elapse.scoped(Elapse.DECODE)) { ... }, which
        /// fills the decode slot when the block exits.
        /// </summary>
        public static ScopedElapsed scoped(this Elapse elapse, Action<long> fnOnDone = null, bool enable = true) => new ScopedElapsed(elapse, fnOnDone, enable);
        public static ScopedElapsed scoped(this Elapse elapse, int cate, Action<long> fnOnDone = null, bool enable = true) => new ScopedElapsed(elapse, cate, fnOnDone, enable);
    }
    /// <summary>
    /// Describes up to four image planes as pointer and line-size pairs held in a PARAMD_PICTURE;
    /// every accessor here reads and writes only indices 0 to 3.
    /// </summary>
    public class Picture : DisposableBase
    {
        PARAMD_PICTURE _pic;
        public Picture()
        {
            _pic = PARAMD_PICTURE.create();
        }
        public Picture(ref PARAMD_PICTURE param)
        {
            _pic = param;
        }
        /// <summary>
        /// Copies the first four entries of each array; shorter arrays leave the remaining planes
        /// as zero pointer and zero size, and entries past the fourth are ignored.
        /// </summary>
        public Picture(IntPtr[] data, uint[] linesize)
        {
            _pic = PARAMD_PICTURE.create();
            var maxData = 4;
            for (int i = 0; i < maxData; i++)
            {
                _pic._data[i] = data.Length > i ? data[i] : IntPtr.Zero;
                _pic._linesize[i] = linesize.Length > i ? linesize[i] : 0;
            }
        }
        /// <summary>
        /// Same as the uint overload, but each line size is cast to uint, so a negative int becomes
        /// a large unsigned value.
        /// </summary>
        public Picture(IntPtr[] data, int[] linesize)
        {
            _pic = PARAMD_PICTURE.create();
            var maxData = 4;
            for (int i = 0; i < maxData; i++)
            {
                _pic._data[i] = data.Length > i ? data[i] : IntPtr.Zero;
                _pic._linesize[i] = (uint)(linesize.Length > i ? linesize[i] : 0);
            }
        }
        /// <summary>
        /// Out-of-range indices return IntPtr.Zero instead of throwing; lineSize below does the
        /// same with 0.
        /// </summary>
        public IntPtr data(int idx)
        {
            IntPtr ptr = IntPtr.Zero;
            if (idx > -1 && idx < 4)
            {
                ptr = _pic._data[idx];
            }
            return ptr;
        }
        public uint lineSize(int idx)
        {
            uint sz = 0;
            if (idx > -1 && idx < 4)
            {
                sz = _pic._linesize[idx];
            }
            return sz;
        }
        /// <summary>
        /// Copies element by element into the existing _data and _linesize of _pic rather than
        /// replacing the whole struct.
        /// </summary>
        public void set(ref PARAMD_PICTURE param)
        {
            for (int i = 0; i < 4; i++)
            {
                _pic._data[i] = param._data[i];
                _pic._linesize[i] = param._linesize[i];
            }
        }

        /// <summary>
        /// Prints each plane pointer in hexadecimal with its line size in decimal.
        /// </summary>
        public override string ToString()
            => string.Format("[Picture] data : {0:x}/size:{1}, {2:x}/size:{3}, {4:x}/size:{5}, {6:x}/size:{7}",
                (UInt64)((IntPtr)data(0)), lineSize(0),
                (UInt64)((IntPtr)data(1)), lineSize(1),
                (UInt64)((IntPtr)data(2)), lineSize(2),
                (UInt64)((IntPtr)data(3)), lineSize(3)
            );  

        public static implicit operator PARAMD_PICTURE(Picture p) => p._pic;
        public static implicit operator Picture(PARAMD_PICTURE p) => new Picture(ref p);

        /// <summary>
        /// A picture is valid when each of the four planes is either fully set (pointer and size
        /// both non-zero) or fully unset (both zero); for example, a non-zero data[1] with
        /// linesize[1] = 0 makes it invalid.
        /// </summary>
        public bool Valid => ((_pic._data[0] != IntPtr.Zero && _pic._linesize[0] != 0) 
            || (_pic._data[0] == IntPtr.Zero && _pic._linesize[0] == 0))
            && ((_pic._data[1] != IntPtr.Zero && _pic._linesize[1] != 0)
            || (_pic._data[1] == IntPtr.Zero && _pic._linesize[1] == 0))
            && ((_pic._data[2] != IntPtr.Zero && _pic._linesize[2] != 0)
            || (_pic._data[2] == IntPtr.Zero && _pic._linesize[2] == 0))
            && ((_pic._data[3] != IntPtr.Zero && _pic._linesize[3] != 0)
            || (_pic._data[3] == IntPtr.Zero && _pic._linesize[3] == 0));

        /// <summary>
        /// A single shared instance built with PARAMD_PICTURE.create().
        /// </summary>
        public static readonly Picture Empty = new Picture();
    }
    #region WAVE & WAVEHDR
    /// <summary>
    /// Pack = 1 with sequential layout fixes the field order and removes padding, so the field
    /// order below must not change when the struct is passed to native code.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    public struct WAVEHDR
    {
        public IntPtr	/* LPSTR */ _bufData;              // pointer to locked data block
	    public UInt32    _bufLength;			    // length of data buffer
	    public UInt32    _bytesRecorded;		    // used for input only
	    public UIntPtr   _user;				    // for client's use
	    public UInt32    _flags;				    // assorted flags (see defines)
	    public UInt32    _loops;				    // loop control counter
	    public IntPtr    /* struct wavehdr_tag * LPWAVEHDR */ _next;	    // reserved for driver
	    public UIntPtr   _reserved;			    // reserved for driver

        /// <summary>
        /// The bytesRecorded argument is not stored; the field starts at 0 and _reserved always
        /// starts zero.
        /// </summary>
        public WAVEHDR(IntPtr bufData, UInt32 bufLength, UInt32 bytesRecorded, UIntPtr user, UInt32 flags, UInt32 loops, 
                        IntPtr next)
        {
            _bufData = bufData;
            _bufLength = bufLength;
            _bytesRecorded = 0;
            _user = user;
            _flags = flags;
            _loops = loops;
            _next = next;
            _reserved = UIntPtr.Zero;
        }

        /// <summary>
        /// Zeroes every field, including the pointer to the data block; the memory it pointed to is
        /// not released here.
        /// </summary>
        public void reset()
        {
            _bufData = IntPtr.Zero;
            _bufLength = 0;
            _bytesRecorded = 0;
            _user = UIntPtr.Zero;
            _flags = 0;
            _loops = 0;
            _next = IntPtr.Zero;
            _reserved = UIntPtr.Zero;
        }

        public static WAVEHDR create() => new WAVEHDR(IntPtr.Zero, 0, 0, UIntPtr.Zero, 0, 0, IntPtr.Zero);

        public override string ToString()
        => $"Buf:{_bufData}, BufLength:{_bufLength}, BytesRecorded:{_bytesRecorded}, User:{_user}, Flags:{_flags}, Next:{_next}";
    }
    /// <summary>
    /// Flag bits carried in WAVEHDR._flags; each helper tests one bit, so flags 0x3 report both
    /// done and prepared.
    /// </summary>
    public struct WAVE_HEADER_FLAG
    {
        public const int WHDR_DONE = 0x00000001;  // Done bit
        public const int WHDR_PREPARED = 0x00000002;  // Set if this header has been prepared
        public const int WHDR_BEGINLOOP = 0x00000004;  // Loop start block
        public const int WHDR_ENDLOOP = 0x00000008;  // Loop end block
        public const int WHDR_INQUEUE = 0x00000010;  // Reserved for driver

        public static bool IS_DONE(UInt32 flag) => (flag & WHDR_DONE) != 0;
        public static bool IS_PREPARED(UInt32 flag) => (flag & WHDR_PREPARED) != 0;
        public static bool IS_BEGIN_OF_LOOP(UInt32 flag) => (flag & WHDR_BEGINLOOP) != 0;
        public static bool IS_END_OF_LOOP(UInt32 flag) => (flag & WHDR_ENDLOOP) != 0;
        public static bool IS_IN_QUEUE(UInt32 flag) => (flag & WHDR_INQUEUE) != 0;
    }
    /// <summary>
    /// Wave-specific error codes occupy 32 to 35, above the general MMSYS codes.
    /// </summary>
    public struct WAVE_EC
    {
        public const int WAVERR_BASE = 32; /* base for WAVE error codes */
        public const int WAVERR_BADFORMAT = (WAVERR_BASE + 0); /* unsupported wave format */
        public const int WAVERR_STILLPLAYING = (WAVERR_BASE + 1); /* still something playing */
        public const int WAVERR_UNPREPARED = (WAVERR_BASE + 2); /* header not prepared */
	    public const int WAVERR_SYNC = (WAVERR_BASE + 3); /* device is synchronous */
	    public const int WAVERR_LASTERROR = (WAVERR_BASE + 3);	/* last error in range */

        /// <summary>
        /// True for 0 and for every value outside 32..35, including general codes such as
        /// MMSYSERR_INVALHANDLE (5); it only rules out the wave-specific range.
        /// </summary>
        public static bool IS_NOT_ERR(int ec) => !IS_ERR(ec);
        public static bool IS_ERR(int ec) => ec != default && ec >= WAVERR_BADFORMAT && ec <= WAVERR_LASTERROR;
    }
    public struct MMSYS_EC
    {
        public const int MMSYSERR_NOERROR = 0;                    /* no error */
        public const int MMSYSERR_ERROR = (1);                    /* unspecified error */
        public const int MMSYSERR_BADDEVICEID = (2);              /* device ID out of range */
        public const int MMSYSERR_NOTENABLED = (3);               /* driver failed enable */
        public const int MMSYSERR_ALLOCATED = (4);                /* device already allocated */
        public const int MMSYSERR_INVALHANDLE = (5);              /* device handle is invalid */
        public const int MMSYSERR_NODRIVER = (6);                 /* no device driver present */
        public const int MMSYSERR_NOMEM = (7);                    /* memory allocation error */
        public const int MMSYSERR_NOTSUPPORTED = (8);             /* function isn't supported */
        public const int MMSYSERR_BADERRNUM = (9);                /* error value out of range */
        public const int MMSYSERR_INVALFLAG = (10);               /* invalid flag passed */
        public const int MMSYSERR_INVALPARAM = (11);              /* invalid parameter passed */
        public const int MMSYSERR_HANDLEBUSY = (12);              /* handle being used simultaneously on another thread (eg callback) */
        public const int MMSYSERR_INVALIDALIAS = (13);            /* "Specified alias not found in WIN.INI" */
        public const int MMSYSERR_BADDB = (14);                   /* bad registry database */
        public const int MMSYSERR_KEYNOTFOUND = (15);             /* registry key not found */
        public const int MMSYSERR_READERROR = (16);               /* registry read error */
        public const int MMSYSERR_WRITEERROR = (17);              /* registry write error */
        public const int MMSYSERR_DELETEERROR = (18);             /* registry delete error */
        public const int MMSYSERR_VALNOTFOUND = (19);             /* registry value not found */
        public const int MMSYSERR_NODRIVERCB = (20);              /* driver does not call DriverCallback */
        public const int MMSYSERR_MOREDATA = (21);                /* more data to be returned */
        public const int MMSYSERR_LASTERROR = (21);               /* last error in range */

        /// <summary>
        /// Only MMSYSERR_NOERROR (0) counts as success.
        /// </summary>
        public static bool IS_NOT_ERROR(int ec) => ec == MMSYSERR_NOERROR;

    }
    /// <summary>
    /// Wraps a wave output message code for logging, with implicit conversions to and from int.
    /// </summary>
    public struct MM_MSG
    {
	    public const int MM_WOM_OPEN = 0x3BB;
        public const int MM_WOM_CLOSE = 0x3BC;
	    public const int MM_WOM_DONE = 0x3BD;

        int _val;
        public MM_MSG(int val) => _val = val;
        /// <summary>
        /// Known codes map to short names; any other value prints with its decimal number, for
        /// example 0x3BE gives "UNKNOWN 958".
        /// </summary>
        public override string ToString()
        {
            switch(_val)
            {
                case MM_WOM_OPEN:
                    return "OPEN";
                case MM_WOM_CLOSE:
                    return "CLOSE";
                case MM_WOM_DONE:
                    return "DONE";
                default:
                    return $"UNKNOWN {_val}";
            }
        }

        public static implicit operator MM_MSG(int val) => new MM_MSG(val);
        public static implicit operator int(MM_MSG param) => param._val;
    }
    /// <summary>
    /// Owns one pinned block from GCHandleManager plus a WAVEHDR describing the data copied into
    /// it; the header's buffer pointer stays zero until setData succeeds.
    /// </summary>
    public class WaveBuffer : DisposableBase
    {
        public const int INVALID_ID = -1;

        int _id;
        IntPtr _ptr;
        Int64 _capacity;
        int _inUse;
        internal WAVEHDR _header;

        /// <summary>
        /// Overloads taking a locked flag route the call through this accessor, which is built over
        /// this instance and Lock.
        /// </summary>
        LockableAccess<WaveBuffer> _la;

        public WaveBuffer() 
        { 
            _la = new LockableAccess<WaveBuffer>(this, Lock);
            _ptr = IntPtr.Zero;
            reset(INVALID_ID, 0);
        }
        public WaveBuffer(int id, int size) 
        {
            _la = new LockableAccess<WaveBuffer>(this, Lock);
            _ptr = IntPtr.Zero;
            reset(id, size);
        }
        /// <summary>
        /// If the allocator reports that the free failed, _ptr and _capacity keep their values
        /// while id, use flag and header are still reset.
        /// </summary>
        public void clear()
        {
            _id = INVALID_ID;
            if(_ptr != IntPtr.Zero)
            {
                if(GCHandleManager.get().free_allocation(ref _ptr))
                {
                    _ptr = IntPtr.Zero;
                    _capacity = 0;
                }
            }
            _inUse = 0;
            _header.reset();
        }

        public void clear(bool locked) => _la.access(clear, locked);

        /// <summary>
        /// A valid id (0 or more) with a positive size reuses the existing block when its capacity
        /// matches and otherwise frees and reallocates; any other input releases everything through
        /// clear().
        /// </summary>
        public void reset(int id, int size)
        {
            if(id > INVALID_ID && size > 0)
            {
                _id = id;
                _inUse = 0;
                _header.reset();

                // For example, with capacity 4096, reset(1, 4096) keeps the block, while reset(1,
                // 8192) frees it and allocates 8192 bytes.
                if(_ptr != IntPtr.Zero)
                {
                    if(size != _capacity)
                    {
                        if(GCHandleManager.get().free_allocation(ref _ptr))
                            _capacity = 0;
                        else
                            throw new Exception("WaveBuffer buffer free error occurred");
                    }
                }

                // Runs both for a first allocation and after a size change freed the old block;
                // allocation failure throws instead of leaving a buffer with no memory.
                if (_ptr == IntPtr.Zero)
                {
                    _ptr = GCHandleManager.get().allocate_pinned(size);
                    if(_ptr == IntPtr.Zero)
                        throw new Exception("WaveBuffer buffer free error occurred");
                    _capacity = size;
                }

                // The header is emptied so that stale data from a previous use is not described
                // until new data is copied in.
                if(_ptr != IntPtr.Zero && _capacity > 0)
                {
                    _header._bufData = IntPtr.Zero;
                    _header._bufLength = 0;
                    _header._bytesRecorded = 0;
                }
            }
            else
            {
                // Reached for INVALID_ID, any negative id or a size of 0 or less.
                clear();
            }
        }
        public void reset(int id, int size, bool locked) => _la.access(reset, id, size, locked);

        /// <summary>
        /// Returns false without copying for null or empty data, or when the block is missing or
        /// smaller than the data; with capacity 4096, a 5000-byte array is rejected.
        /// </summary>
        public bool setData(byte[] data)
        {
            bool bRet = false;
            if(data != default && data.Length > 0)
            {
                // Only the copied length is recorded in the header, so _bufLength can be smaller
                // than the capacity.
                if(_ptr != IntPtr.Zero && _capacity >= data.Length)
                {
                    System.Runtime.InteropServices.Marshal.Copy(data, 0, _ptr, data.Length);
                    _header._bufData = _ptr;
                    _header._bufLength = (uint)data.Length;
                    bRet = true;
                }
            }

            return bRet;
        }
        /// <summary>
        /// Passes false as the value returned when access does not run setData.
        /// </summary>
        public bool setData(byte[] data, bool locked) 
            => _la.access(setData, data, false, locked);

        /// <summary>
        /// Returns null when nothing is allocated; otherwise the bytes come from GCHandleManager
        /// for this allocation.
        /// </summary>
        public byte[] bufferBytes()
            => _ptr == IntPtr.Zero ? null
            : GCHandleManager.get().allocated_bytes(_ptr);
        public byte[] bufferBytes(bool locked) => _la.access(bufferBytes, default(byte[]), locked);

        /// <summary>
        /// Frees the pinned block on disposal through the locked overload of clear.
        /// </summary>
        protected override void onDisposingUnmanaged(bool disposing)
        {
            clear(true);
        }

        public int ID { get => _id; set => _id = value; }
        /// <summary>
        /// The getter exchanges the field with its own value, so it returns the current pointer
        /// without changing it.
        /// </summary>
        public IntPtr Ptr { get => Interlocked.Exchange(ref _ptr, _ptr); set => Interlocked.Exchange(ref _ptr, value); }
        /// <summary>
        /// Stored as an int through the BOOL conversions rather than as a bool field.
        /// </summary>
        public bool InUse { get => BOOL.IsTrue(_inUse); set => _inUse = (int)(BOOL)value; }
        public byte[] BufferBytes => bufferBytes();
        public WAVEHDR Header { get => _header; set => _header = value; }
    }
    #endregion WAVE & WAVEHDR

    /// <summary>
    /// Explicit layout makes a union: wType at offset 0 selects which view of the bytes from offset
    /// 4 onward is meaningful.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit)]
    public struct MMTIME
    {
        public const int TIME_MS = 1;
        public const int TIME_SAMPLES = 2;
        public const int TIME_BYTES = 4;
        public const int TIME_SMPTE = 8;
        public const int TIME_MIDI = 16;
        public const int TIME_TICKS = 32;

        /// <summary>
        /// One of the TIME_ constants; the fields at offset 4 overlap, so writing one view
        /// overwrites the others.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(0)]
        public UInt32 wType;         /* indicates the contents of the union */
        [System.Runtime.InteropServices.FieldOffset(4)]
        public UInt32 ms;            /* milliseconds */
        [System.Runtime.InteropServices.FieldOffset(4)]
        public UInt32 sample;        /* samples */
        [System.Runtime.InteropServices.FieldOffset(4)]
        public UInt32 cb;            /* byte count */
        [System.Runtime.InteropServices.FieldOffset(4)]
        public UInt32 ticks;         /* MIDI ticks */

        /// <summary>
        /// The SMPTE view spreads single bytes over offsets 4 to 11, covering the same first four
        /// bytes as ms, sample, cb and ticks and four bytes beyond them.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(4)]
        public byte smpteHour;     /* hours */ 
        [System.Runtime.InteropServices.FieldOffset(5)]
        public byte smpteMin;      /* minutes */
        [System.Runtime.InteropServices.FieldOffset(6)]
        public byte smpteSec;      /* seconds */
        [System.Runtime.InteropServices.FieldOffset(7)]
        public byte smpteFrame;    /* frames  */
        [System.Runtime.InteropServices.FieldOffset(8)]
        public byte smpteFps;      /* frames per second */
        [System.Runtime.InteropServices.FieldOffset(9)]
        public byte smpteDummy;    /* padding */
        [System.Runtime.InteropServices.FieldOffset(10)]
        public byte smptePad0;     /* padding */
        [System.Runtime.InteropServices.FieldOffset(11)]
        public byte smptePad1;     /* padding */

        [System.Runtime.InteropServices.FieldOffset(4)]
        public UInt32 midiSongPtrPos;        /* song pointer position */


        /// <summary>
        /// Every field is assigned even though they overlap, because C# requires a struct
        /// constructor to assign all fields; the result is all zero apart from wType.
        /// </summary>
        public MMTIME(UInt32 type)
        {
            wType = type;
            ms = sample = cb = ticks = midiSongPtrPos = smpteHour = smpteMin = smpteSec 
                = smpteFrame = 0;
            smpteFps = smpteDummy = smptePad0 = smptePad1 = 0;
        }
        public static MMTIME create() => new MMTIME(0);
        /// <summary>
        /// Names a time format value for display, with implicit conversions to and from int and
        /// UInt32.
        /// </summary>
        public struct TYPE
        {
            public UInt32 _val;

            public TYPE(UInt32 val) => _val = val;
            public TYPE(int val) => _val = (UInt32)val;

            /// <summary>
            /// Each case matches exactly one bit, so combined values such as 3 print "unknown".
            /// </summary>
            public override string ToString()
            {
                string strVal = "";
                switch((int)_val)
                {
                    case TIME_MS:
                        strVal = "ms";
                        break;
                    case TIME_SAMPLES:
                        strVal = "samples";
                        break;
                    case TIME_BYTES:
                        strVal = "bytes";
                        break;
                    case TIME_SMPTE:
                        strVal = "SMPTE";
                        break;
                    case TIME_MIDI:
                        strVal = "MIDI";
                        break;
                    case TIME_TICKS:
                        strVal = "ticks";
                        break;
                    default:
                        strVal = "unknown";
                        break;
                }
                return strVal;
            }

            public static implicit operator UInt32(TYPE param) => param._val;
            public static implicit operator int(TYPE param) => (int)param._val;
            public static implicit operator TYPE(UInt32 val) => new TYPE(val);
            public static implicit operator TYPE(int val) => new TYPE(val);
        }
    }
    public static class DirectoryExtension
    {
        /// <summary>
        /// Returns the root of the given path through Directory.GetDirectoryRoot, for example "C:\"
        /// for "C:\data\a.txt"; null or empty input returns string.Empty.
        /// </summary>
        public static string driveRootPath(this string path)
        {
            var strRootDir = string.Empty;
            if (!path.isNullOrEmpty())
                strRootDir = System.IO.Directory.GetDirectoryRoot(path);
            return strRootDir;
        }

        /// <summary>
        /// Returns 0 when no root can be found; otherwise the free bytes DriveInfo reports as
        /// available to the current user on that root's drive.
        /// </summary>
        public static Int64 driveFreeSpaceSize(this string path)
        {
            Int64 size = 0;
            var strRootDir = path.driveRootPath();
            if (!strRootDir.isNullOrEmpty())
            {
                var driverInfo = new System.IO.DriveInfo(strRootDir);
                size = driverInfo?.AvailableFreeSpace ?? 0;
            }
            return size;
        }
    }
    public static class ArrayExtension
    {
        /// <summary>
        /// Always allocates length bytes when the checks pass; if the range runs past the end of
        /// src, only the bytes that exist are copied and the rest stay zero, so for a 10-byte src,
        /// offset 8 and length 5, two bytes are copied and three trailing zeros remain.
        /// </summary>
        public static byte[] copy(this byte[] src, int srcOffset, int length)
        {
            byte[] copied = null;
            if (src != null && length > 0 && INDEX.valid(srcOffset, src.Length))
            {
                copied = new byte[length];
                // Clamps the copy length to what remains after srcOffset so BlockCopy does not
                // read past the source array.
                int actualLen = srcOffset + length > src.Length ? src.Length - srcOffset : length;
                Buffer.BlockCopy(src, srcOffset, copied, 0, actualLen);
            }
            return copied;
        }
        public static byte[] copy(this byte[] src, int length) => copy(src, 0, length);
        public static byte[] copy(this byte[] src) => copy(src, 0, src.Length);
        /// <summary>
        /// Unlike the allocating overload, this one does not clamp: it copies only when the full
        /// range fits in both arrays and otherwise returns false with dst untouched.
        /// </summary>
        public static bool copy(this byte[] src, int srcOffset, byte[] dst, int dstOffset, int length)
        {
            bool bRet = false;
            if (length > 0 && src != null && INDEX.valid(srcOffset, src.Length) && src.Length >= srcOffset + length
                && dst != null && INDEX.valid(dstOffset, dst.Length) && dst.Length >= dstOffset + length)
            {
                Buffer.BlockCopy(src, srcOffset, dst, dstOffset, length);
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Null or empty input gives null, not an empty string.
        /// </summary>
        public static string toHexString(this byte[] src)
        {
            if (src == null || src.Length == 0)
                return null;
            var strRet = BitConverter.ToString(src);
            // BitConverter separates bytes with dashes, so removing them turns { 0x0A, 0xFF } into
            // "0AFF".
            return strRet?.Replace("-", string.Empty);
        }
    }
    /// <summary>
    /// Helpers for bools stored as ints, converting through the BOOL type and reading or writing
    /// the int through InterlockedExtension.
    /// </summary>
    public static class BOOLExtension
    {
        public static byte toByte(this ref bool target) => (byte)(BOOL)target;
        public static int toInt(this ref bool target) => (int)(BOOL)target;
        public static bool toBool(this ref int target) => BOOL.IsTrue(InterlockedExtension.read(ref target));
        /// <summary>
        /// Writes the int form of value through a three-argument InterlockedExtension.exchange,
        /// with the int form of the opposite value as the third argument, and returns the result
        /// converted back to bool.
        /// </summary>
        public static bool set(this ref int target, bool value) 
            => (bool)(BOOL)InterlockedExtension.exchange(ref target, (int)(BOOL)value, (int)(BOOL)!value);
        /// <summary>
        /// Reads the current flag and then writes its opposite through set, returning what set
        /// returns.
        /// </summary>
        public static bool toggle(this ref int target) => target.set(!target.toBool());
    }
}
