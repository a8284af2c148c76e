/*
 * Defines two structs that name a position by segment id, 64-bit time and tick, and that compare
 * and order those positions. SPOT is the main form; PARAM_SPOT holds the same three fields with
 * time declared first, and each converts to the other field by field. All equality and ordering in
 * both goes through Common.common_compareSpots. PARAM_SPOT first converts both operands to SPOT,
 * so the two types agree on order. The value 0xFFFFFFFF marks an unset segment or tick,
 * TIME64.INVALID marks an unset time, and create() returns a position with all three unset.
 */
using System;
using System.Linq;

namespace sdk
{
    public struct SPOT : IEquatable<SPOT>, IComparable, IComparable<SPOT>, ICloneable
    {
        /// <summary>
        /// These are the sentinels for an unset segment or tick. Valid checks the segment sentinel
        /// but not the tick one.
        /// </summary>
        public const uint INVALID_SEGMENT_ID = 0xFFFFFFFF;
        public const uint INVALID_TICK = 0xFFFFFFFF;

        public uint _segmentId;
        public ulong _time;
        public uint _tick;

        /// <summary>
        /// Overwrites all three fields in place. The TIME64 is stored through its conversion to
        /// ulong.
        /// </summary>
        public void reset(uint seg, TIME64 time, uint tick)
        {
            _segmentId = seg;
            _time = time;
            _tick = tick;
        }

        public SPOT(ref SPOT rhs)
        {
            _segmentId = rhs._segmentId;
            _time = rhs._time;
            _tick = rhs._tick;
        }

        public SPOT(ref DateTime dt)
        {
            // Only a time is known here, so segment and tick are marked unset.
            _segmentId = INVALID_SEGMENT_ID;
            // Only year through second reach TIME64.create, and the DateTime's sub-second part is
            // not passed on.
            _time = TIME64.create(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, 0);
            _tick = INVALID_TICK;
        }

        /// <summary>
        /// Builds a time-only position with segment and tick unset.
        /// </summary>
        public SPOT(ulong time)
        {
            _segmentId = INVALID_SEGMENT_ID;
            _time = time;
            _tick = INVALID_TICK;
        }
        public SPOT(uint seg, ulong time, uint tick)
        {
            _segmentId = seg;
            _time = time;
            _tick = tick;
        }

        public SPOT(uint seg, TIME64 time, uint tick)
        {
            _segmentId = seg;
            _time = time;
            _tick = tick;
        }

        public static SPOT create()
        {
            return new SPOT(INVALID_SEGMENT_ID, INVALID_TIME, INVALID_TICK);
        }

        public static SPOT from(IntPtr ptr)
        {
            // A null pointer yields the all-unset SPOT instead of reading memory.
            if (ptr == IntPtr.Zero)
                return SPOT.create();

            // Copies from unmanaged memory using SPOT's sequential field layout: segment id, then
            // time, then tick.
            return (SPOT)System.Runtime.InteropServices.Marshal.PtrToStructure(ptr, typeof(SPOT));
        }

        public override string ToString()
        {
            return $"Seg.:{_segmentId.ToString()},Time:{_time.ToString()},Tick:{_tick.ToString()}";
        }

        public bool Equals(SPOT other)
        {
            // Equality means exactly a 0 result from the shared comparator, not a field-by-field
            // match.
            return Common.common_compareSpots(ref this, ref other) == 0;
        }

        public override bool Equals(object obj)
        {
            bool ret = obj != null;
            if (ret)
            {
                // The unboxing cast throws InvalidCastException when the object is not a SPOT,
                // rather than returning false.
                ret = Equals((SPOT) obj);
            }

            return ret;
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                // A null argument is rejected with ArgumentNullException rather than being
                // ordered.
                throw new ArgumentNullException();
            }

            return CompareTo((SPOT)obj);
        }

        public int CompareTo(SPOT s)
        {
            // Returns -1 when the < operator holds, 1 when > holds, and 0 otherwise.
            if (this < s)
                return -1;
            if (this > s)
                return 1;
            return 0;
        }

        public override int GetHashCode()
        {
            // Hashes the raw fields through Hash.combine in the order segment, time, tick.
            Hash h = Hash.combine(0, _segmentId);
            h = h.combine(_time);
            return (int)h.combine(_tick);
        }

        public static bool operator ==(SPOT lhs, SPOT rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(SPOT lhs, SPOT rhs)
        {
            return !(lhs.Equals(rhs));
        }

        public static bool operator <(SPOT lhs, SPOT rhs)
        {
            // For this comparator, a result of 1 means lhs orders before rhs and -1 means after.
            // The > operator below tests for -1.
            return Common.common_compareSpots(ref lhs, ref rhs) == 1;
        }

        public static bool operator >(SPOT lhs, SPOT rhs)
        {
            return Common.common_compareSpots(ref lhs, ref rhs) == -1;
        }

        public static bool operator <=(SPOT lhs, SPOT rhs)
        {
            // This is the negation of the strict operator, so <= holds whenever the comparator
            // returns anything other than -1.
            return !(lhs > rhs);
        }

        public static bool operator >=(SPOT lhs, SPOT rhs)
        {
            return !(lhs < rhs);
        }

        public object Clone()
        {
            return new SPOT(ref this);
        }

        public static implicit operator PARAM_SPOT(SPOT s)
        {
            // Copies the three fields by name, because PARAM_SPOT declares them in a different
            // order.
            return new PARAM_SPOT(s._segmentId, s._time, s._tick);
        }

        /// <summary>
        /// This is static readonly rather than const because its value is read from TIME64.INVALID
        /// when the type initializes.
        /// </summary>
        public static readonly ulong INVALID_TIME = TIME64.INVALID._time;

        public bool Valid
        {
            get
            {
                // A position is valid when it has a real segment id and its time forms a valid
                // TIME64. The tick is not consulted.
                if (_segmentId == INVALID_SEGMENT_ID || !TIME64.create(_time).valid)
                    return false;
                return true;
            }
        }
    }


    /// <summary>
    /// Holds the same data as SPOT, but time is declared before segment id, so its sequential
    /// memory layout differs from SPOT's. Every comparison converts to SPOT first.
    /// </summary>
    public struct PARAM_SPOT : IEquatable<PARAM_SPOT>, IComparable,
        IComparable<PARAM_SPOT>, ICloneable
    {
        public static readonly uint INVALID_SEGMENT_ID = 0xFFFFFFFF;
        public static readonly uint INVALID_TICK = 0xFFFFFFFF;
        public static readonly ulong INVALID_TIME = TIME64.INVALID._time;

        /// <summary>
        /// The field order is time, segment, tick, unlike SPOT's segment, time, tick.
        /// </summary>
        public ulong _time;
        public uint _segmentId;
        public uint _tick;

        public void reset(uint seg, TIME64 time, uint tick)
        {
            _segmentId = seg;
            _time = time;
            _tick = tick;
        }

        public PARAM_SPOT(ref PARAM_SPOT rhs)
        {
            _segmentId = rhs._segmentId;
            _time = rhs._time;
            _tick = rhs._tick;
        }

        public PARAM_SPOT(ref DateTime dt)
        {
            _segmentId = INVALID_SEGMENT_ID;
            _time = TIME64.create(dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second, 0);
            _tick = INVALID_TICK;
        }

        public PARAM_SPOT(ulong time)
        {
            _segmentId = INVALID_SEGMENT_ID;
            _time = time;
            _tick = INVALID_TICK;
        }
        public PARAM_SPOT(uint seg, ulong time, uint tick)
        {
            _segmentId = seg;
            _time = time;
            _tick = tick;
        }

        public PARAM_SPOT(uint seg, TIME64 time, uint tick)
        {
            _segmentId = seg;
            _time = time;
            _tick = tick;
        }

        public static PARAM_SPOT create()
        {
            return new PARAM_SPOT(INVALID_SEGMENT_ID, INVALID_TIME, INVALID_TICK);
        }


        public override string ToString()
        {
            return $"Seg.:{_segmentId.ToString()},Time:{_time.ToString()},Tick:{_tick.ToString()}";
        }

        public bool Equals(PARAM_SPOT other)
        {
            // Both sides are converted to SPOT, so equality follows exactly the same comparator
            // rule as SPOT.
            SPOT loc = (SPOT)this;
            SPOT rhs = (SPOT)other;
            // As in SPOT, only a 0 result counts as equal.
            return Common.common_compareSpots(ref loc, ref rhs) == 0;
        }

        public override bool Equals(object obj)
        {
            bool ret = obj != null;
            if (ret)
            {
                ret = Equals((PARAM_SPOT)obj);
            }

            return ret;
        }

        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException();
            }

            return CompareTo((PARAM_SPOT)obj);
        }

        public int CompareTo(PARAM_SPOT s)
        {
            if (this < s)
                return -1;
            if (this > s)
                return 1;
            return 0;
        }

        public override int GetHashCode()
        {
            Hash h = Hash.combine(0, _segmentId);
            h = h.combine(_time);
            return (int)h.combine(_tick);
        }

        public static bool operator ==(PARAM_SPOT lhs, PARAM_SPOT rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(PARAM_SPOT lhs, PARAM_SPOT rhs)
        {
            return !(lhs.Equals(rhs));
        }

        public static bool operator <(PARAM_SPOT lhs, PARAM_SPOT rhs)
        {
            SPOT loc = (SPOT)lhs;
            SPOT rsh = (SPOT)rhs;
            // Uses the same convention as SPOT's < operator, where 1 means lhs orders first.
            return Common.common_compareSpots(ref loc, ref rsh) == 1;
        }

        public static bool operator >(PARAM_SPOT lhs, PARAM_SPOT rhs)
        {
            SPOT loc = (SPOT)lhs;
            SPOT rhss = (SPOT)rhs;
            return Common.common_compareSpots(ref loc, ref rhss) == -1;
        }

        public static bool operator <=(PARAM_SPOT lhs, PARAM_SPOT rhs)
        {
            // As in SPOT, <= holds for any comparator result other than -1.
            return !(lhs > rhs);
        }

        public static bool operator >=(PARAM_SPOT lhs, PARAM_SPOT rhs)
        {
            return !(lhs < rhs);
        }

        public SPOT to_SPOT()
        {
            // Copies field by field. Together with SPOT's conversion to PARAM_SPOT, a round trip
            // keeps segment, time and tick unchanged.
            return new SPOT(_segmentId, _time, _tick);
        }
        public static implicit operator SPOT(PARAM_SPOT ps)
        {
            return ps.to_SPOT();
        }
        public object Clone()
        {
            // Returns a boxed copy of this struct.
            return new PARAM_SPOT(ref this);
        }
    }
}
