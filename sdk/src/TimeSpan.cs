/*
 * Holds a span as separate day, hour, minute and second fields in a TIME_SPAN and carries overflow
 * into the next larger unit. The constructors and the Hours, Minutes and Seconds setters normalize
 * by truncating division, and the Total properties fold the fields back into one count. Equality
 * defers to TIME_SPAN's own == operator.
 */
using System;

namespace sdk
{
	public class TimeSpan : IEquatable<TimeSpan>
	{
		protected TIME_SPAN _value;

		public TimeSpan()
		{
			_value = TIME_SPAN.create();
		}

		public TimeSpan(int days, int hours, int minutes, int seconds, int msec = 0)
		{
			// Each carry uses C# truncating division and a remainder that keeps the dividend's
			// sign. For example, seconds 125 adds 2 to minutes and leaves 5, while -75 gives -1
			// minute and -15 seconds. Seconds are carried first so their carry can push minutes
			// past 60.
			_value = new TIME_SPAN(days, hours, minutes, seconds);

			if (Math.Abs(_value._seconds) >= 60)
			{
				_value._minutes += _value._seconds / 60;
				_value._seconds %= 60;
			}
			
			if (Math.Abs(_value._minutes) >= 60)
			{
				_value._hours += _value._minutes / 60;
				_value._minutes %= 60;
			}

			if (Math.Abs(_value._hours) >= 24)
			{
				_value._days += _value._hours / 24;
				_value._hours %= 24;
			}
		}

		public TimeSpan(TIME_SPAN p)
		{
			_value = p;
		}

		public TimeSpan(int totalSeconds)
		{
			// Splits a count of seconds into fields, for example 90061 gives 1 day, 1 hour, 1
			// minute and 1 second; a negative count yields fields that are all zero or negative.
			_value = new TIME_SPAN(	totalSeconds / (24 * 60 * 60), //DAY
									totalSeconds % (24 * 60 * 60) / (60 * 60), //HOUR
									totalSeconds % (24 * 60 * 60) % (60 * 60) / 60, //MIN
									totalSeconds % (24 * 60 * 60) % (60 * 60) % 60); //SEC

		}



		// Conversion
		public static implicit operator TIME_SPAN(TimeSpan ts)
		{
			if (ts == null)
			{
				throw new ArgumentNullException();
			}

			return ts._value;
		}

		public static implicit operator TimeSpan(TIME_SPAN p)
		{
			return new TimeSpan(p);
		}

		// Operator
		public static bool operator ==(TimeSpan l, TimeSpan r)
		{
			// The same reference, including both null, is equal; otherwise both must be non-null
			// with equal TIME_SPAN values.
			return (object)l == (object)r
				|| (object)l != null && (object)r != null && l._value == r._value;
		}

		public static bool operator !=(TimeSpan l, TimeSpan r)
		{
			return !(l == r);
		}

		public override bool Equals(object obj)
		{
			return obj is TimeSpan && this.Equals((TimeSpan)obj);
		}

		public bool Equals(TimeSpan ts)
		{
			return this == ts;
		}

		public override int GetHashCode()
		{
			return _value.GetHashCode();

		}


		// Property
		public int Days
		{
			get { return _value._days; }
			set { _value._days = value; }
		}

		public int Hours
		{
			get { return _value._hours; }
			set
			{
				// The carry is assigned rather than added, so Hours = 50 sets 2 hours and Days to
				// 2 whatever Days held before.
				_value._hours = value % 24;
				Days = value / 24;
			}
		}

		public int Minutes
		{
			get { return _value._minutes; }
			set
			{
				_value._minutes = value % 60;
				Hours = value / 60;
			}
		}

		public int Seconds
		{
			get { return _value._seconds; }
			set
			{
				// Cascades down through the setters. Seconds = 3725 sets 5 seconds, then Minutes =
				// 62 sets 2 minutes, then Hours = 1 sets 1 hour and Days = 0, rewriting every
				// field.
				_value._seconds = value % 60;
				Minutes = value / 60;
			}
		}

		public int TotalDays
		{
			get { return _value._days; }
		}

		public int TotalHours
		{
			get { return _value._hours + TotalDays * 24; }
		}

		public int TotalMinutes
		{
			get { return _value._minutes + TotalHours * 60; }
		}

		public int TotalSeconds
		{
			// Each Total builds on the next larger one. For 1 day, 1 hour, 1 minute and 1 second,
			// TotalSeconds is 1 + (1 + (1 + 24) * 60) * 60 = 90061.
			get { return _value._seconds + TotalMinutes * 60; }
		}
	}

}
