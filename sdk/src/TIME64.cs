using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Native 64-bit time (taldetecFoundationWin64). _time holds the ordered encoding, so a later
    /// time is always a larger value and _time compares directly. INVALID is all bits set.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TIME64
    {
        public ulong _time;

        public static readonly TIME64 INVALID = Foundation.foundation_getInvalidTaldetecTime64();

        public static TIME64 create()
        {
            return INVALID;
        }

        public static TIME64 create(ulong value)
        {
            TIME64 t;
            t._time = value;
            return t;
        }

        public static TIME64 create(long value)
        {
            return create((ulong)value);
        }

        public static TIME64 create(int y, int m, int d, int h, int mi, int s, int ms)
        {
            return new TIME64(y, m, d, h, mi, s, ms);
        }

        public TIME64(ref DateTime dt)
            : this(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, dt.Millisecond)
        {
        }

        /// <summary>
        /// The day is set to the first of the month.
        /// </summary>
        public TIME64(int y, int m) : this(y, m, 1, 0, 0, 0, 0) { }
        public TIME64(int y, int m, int d) : this(y, m, d, 0, 0, 0, 0) { }
        public TIME64(int y, int m, int d, int h) : this(y, m, d, h, 0, 0, 0) { }
        public TIME64(int y, int m, int d, int h, int mi) : this(y, m, d, h, mi, 0, 0) { }

        /// <summary>
        /// Parts that are no calendar time but fit the encoding (such as year, month and day 0) are
        /// kept and read back; valid is then false.
        /// </summary>
        public TIME64(int y, int m, int d, int h, int mi, int s, int ms)
        {
            _time = INVALID._time;
            Foundation.foundation_timeToTaldetecTime64(y, m, d, h, mi, s, ms, ref this);
        }

        public bool valid => Foundation.foundation_taldetecTime64IsValid(ref this);
        public int year => Foundation.foundation_taldetecTime64Year(ref this);
        public int month => Foundation.foundation_taldetecTime64Month(ref this);
        public int day => Foundation.foundation_taldetecTime64Day(ref this);
        public int hour => Foundation.foundation_taldetecTime64Hour(ref this);
        public int minute => Foundation.foundation_taldetecTime64Minute(ref this);
        public int second => Foundation.foundation_taldetecTime64Second(ref this);
        public int milliSecond => Foundation.foundation_taldetecTime64MilliSecond(ref this);

        public static bool operator ==(TIME64 lhs, TIME64 rhs)
        {
            return lhs._time == rhs._time;
        }

        public static bool operator !=(TIME64 lhs, TIME64 rhs)
        {
            return lhs._time != rhs._time;
        }

        public static bool operator <(TIME64 lhs, TIME64 rhs)
        {
            return lhs._time < rhs._time;
        }

        public static bool operator >(TIME64 lhs, TIME64 rhs)
        {
            return lhs._time > rhs._time;
        }

        /// <summary>
        /// lhs minus rhs, computed natively.
        /// </summary>
        public static TIME_SPAN operator -(TIME64 lhs, TIME64 rhs)
        {
            return Foundation.foundation_subTaldetecTime64(ref lhs, ref rhs);
        }

        public static implicit operator ulong(TIME64 t)
        {
            return t._time;
        }

        public static explicit operator long(TIME64 t)
        {
            return (long)t._time;
        }

        public override string ToString()
        {
            return valid
                ? string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}.{6:D3}", year, month, day, hour, minute, second, milliSecond)
                : "INVALID";
        }
    }
}
