/*
 * Wraps a single TIME64 value in a reference type with calendar field access, truncation to
 * coarser precision, and two-way implicit conversions with TIME64, ulong, long and DateTime. Every
 * constructor and conversion funnels into the one _time field. Equality, ordering and hashing all
 * read that field through TIME64's operators or its ulong conversion.
 */
using System;

namespace sdk
{
	public class Time : ICloneable, IComparable, IComparable<Time>, IEquatable<Time>
	{
		/// <summary>
		/// Built with the parameterless constructor, so it holds whatever TIME64.create() returns
		/// with no argument. As a static field it is one shared instance.
		/// </summary>
		public static readonly Time Invalid = new Time();

		/// <summary>
		/// The only state. Only constructors assign it, so a Time never changes after construction,
		/// and every property, conversion and comparison reads from it.
		/// </summary>
		private TIME64 _time;

		public static readonly string KR_DATE_FORMAT = "yyyy년 MM월 dd일";
		public static readonly string DATE_FORMAT = "yyyy-MM-dd";

		public Time()
		{
			_time = TIME64.create();
		}

		public Time(UInt64 t)
		{
			_time = TIME64.create(t);
		}

		public Time(Int64 t)
		{
			_time = TIME64.create(t);
		}

		public Time(ref TIME64 t)
		{
			_time = t;
		}

		public Time(ref DateTime dt)
		{
			_time = new TIME64(ref dt);
		}

		public Time(DateTime dt)
		{
			_time = new TIME64(ref dt);
		}
		
		/// <summary>
		/// Overloads taking fewer components pass only those to TIME64; the fields left out get
		/// whatever that constructor fills in.
		/// </summary>
		public Time(int y, int m)
		{
			_time = new TIME64(y, m);
		}

		public Time(int y, int m, int d)
		{
			_time = new TIME64(y, m, d);
		}

		public Time(int y, int m, int d, int h)
		{
			_time = new TIME64(y, m, d, h);
		}

		public Time(int y, int m, int d, int h, int min)
		{
			_time = new TIME64(y, m, d, h, min);
		}

		public Time(int y, int m, int d, int h, int min, int s)
		{
			_time = new TIME64(y, m, d, h, min, s, 0);
		}

		public Time(int y, int m, int d, int h, int min, int s, int ms)
		{
			_time = new TIME64(y, m, d, h, min, s, ms);
		}


		// Property

		public bool Valid
		{
			get { return _time.valid; }
		}

		public int Year
		{
			get { return _time.year; }
		}

		public int Month
		{
			get { return _time.month; }
		}

		public int Day
		{
			get { return _time.day; }
		}

		public int Hour
		{
			get { return _time.hour; }
		}

		public int Minute
		{
			get { return _time.minute; }
		}

		public int Second
		{
			get { return _time.second; }
		}

		public int MilliSecond
		{
			get { return _time.milliSecond; }

		}

		/// <summary>
		/// DateHourMinute, DateHour, Date and YearMonth each return a new Time built from the
		/// leading fields only. They drop, in that order, seconds and finer, minutes and finer,
		/// hours and finer, or days and finer.
		/// </summary>
		public Time DateHourMinute
		{
			get
			{
				return new Time(_time.year, _time.month, _time.day, _time.hour, _time.minute);
			}
		}

		public Time DateHour
		{
			get
			{
				return new Time(_time.year, _time.month, _time.day, _time.hour);
			}
		}

		public Time Date
		{
			get
			{
				return new Time(_time.year, _time.month, _time.day);
			}
		}

		public Time YearMonth
		{
			get
			{
				return new Time(_time.year, _time.month);
			}
		}


		/// <summary>
		/// TIME64 암시적 형변환
		/// </summary>
		static public implicit operator TIME64(Time time)
		{
			return time._time;
		}

		/// <summary>
		/// TIME64 암시적 형변환
		/// </summary>
		static public implicit operator Time(TIME64 t)
		{
			return new Time(ref t);
		}

		/// <summary>
		/// UInt64 암시적 형변환
		/// </summary>
		static public implicit operator ulong(Time time)
		{
			return (ulong)time._time;
		}

		/// <summary>
		/// UInt64 암시적 형변환
		/// </summary>
		static public implicit operator Time(UInt64 ti)
		{
			return new Time(ti);
		}

		/// <summary>
		/// Int64 암시적 형변환
		/// </summary>
		static public implicit operator long(Time time)
		{
			return (long)time._time;
		}

		/// <summary>
		/// Int64 암시적 형변환
		/// </summary>
		static public implicit operator Time(Int64 ti)
		{
			return new Time(ti);
		}

		/// <summary>
		/// DateTime 암시적 형변환
		/// </summary>
		static public implicit operator DateTime(Time time)
		{
			// Rebuilds the DateTime from its components rather than from the raw value, so the
			// result has unspecified Kind. DateTime's constructor throws
			// ArgumentOutOfRangeException if any component is out of range.
			return new DateTime(time.Year
			                  , time.Month
			                  , time.Day
			                  , time.Hour
			                  , time.Minute
			                  , time.Second
			                  , time.MilliSecond);
		}

		/// <summary>
		/// DateTime 암시적 형변환
		/// </summary>
		static public implicit operator Time(DateTime dt)
		{
			return new Time(ref dt);
		}


		/// <summary>
		/// String 변환
		/// </summary>
		public override string ToString()
		{
			return _time.ToString();
		}

		/// <summary>
		/// Clone (ICloneable)
		/// </summary>
		public object Clone()
		{
			return new Time(ref _time);
		}

		public int CompareTo(object obj)
		{
			// An obj that is not a Time makes this cast throw InvalidCastException. The result is
			// -1 when the argument is later, 1 when it is earlier and 0 when neither operator
			// holds, giving ascending order.
			Time lhs = (Time)(obj);

			if (lhs._time > this._time)
			{
				return -1;
			}

			if (lhs._time < this._time)
			{
				return 1;
			}

			return 0;
		}

		public int CompareTo(Time time)
		{
			Time lhs = (Time)(time);

			if (lhs._time > this._time)
			{
				return -1;
			}

			if (lhs._time < this._time)
			{
				return 1;
			}

			return 0;
		}


		// Equals

		public bool Equals(Time other)
		{
			return other._time == this._time;
		}

		public override bool Equals(Object obj)
		{
			return obj is Time && this.Equals((Time)obj);
		}



		// Operator

		public static bool operator ==(Time lhs, Time rhs)
		{
			// Nulls are tested through object casts so this operator does not call itself: two
			// nulls are equal, one null is not, and two instances compare their TIME64 values.
			bool result = (object)lhs != null && (object)rhs != null;

			if (result)
			{
				result = lhs._time == rhs._time;
			}
			else
			{
				result = (object)lhs == null && (object)rhs == null;
			}

			return result;
		}


		public static bool operator !=(Time lhs, Time rhs)
		{
			return !(lhs == rhs);
		}

		public static bool operator >(Time lhs, Time rhs)
		{
			// Goes through the overloaded == above, so a null on either side throws
			// ArgumentNullException before _time is read.
			if (lhs == null || rhs == null)
			{
				throw new ArgumentNullException();
			}

			return lhs._time > rhs._time;
		}

		public static bool operator <(Time lhs, Time rhs)
		{
			if (lhs == null || rhs == null)
			{
				throw new ArgumentNullException();
			}

			return lhs._time < rhs._time;
		}

		public static bool operator <=(Time lhs, Time rhs)
		{
			return !(lhs._time > rhs._time);
		}

		public static bool operator >=(Time lhs, Time rhs)
		{
			return !(lhs._time < rhs._time);
		}

		public override int GetHashCode()
		{
			// Hashes the 64-bit value produced by the ulong conversion of _time.
			return ((ulong)_time).GetHashCode();
		}


		// Static

		public static bool ValidHour(int hour)
		{
			// Range checks for a 24-hour clock: hours 0 to 23, minutes and seconds 0 to 59, so 24
			// or 60 is rejected.
			return 0 <= hour && hour < 24;
		}

		public static bool ValidMinute(int min)
		{
			return 0 <= min && min < 60;
		}

		public static bool ValidSecond(int sec)
		{
			return 0 <= sec && sec < 60;
		}
	}

}
