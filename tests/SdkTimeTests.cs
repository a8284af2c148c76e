using sdk;
using Xunit;
using TimeSpan = sdk.TimeSpan;

namespace tests
{
	/// <summary>Job 27: sdk time, spot and scope arithmetic through the Foundation and common stand-ins.</summary>
	public class SdkTimeTests
	{
		[Fact]
		public void TimeSpotAndScopeBuildConvertCompareAndAdd()
		{
			var begin = new Time(2024, 5, 10, 8, 30, 15);
			Assert.Equal((2024, 5, 10, 8, 30, 15), (begin.Year, begin.Month, begin.Day, begin.Hour, begin.Minute, begin.Second));
			var end = new Time(new System.DateTime(2024, 5, 10, 9, 0, 0));
			Assert.True(begin < end);
			Assert.Contains(new Time(2024, 5, 10, 8, 30, 15), new System.Collections.Generic.HashSet<Time> { begin });

			var scope = new Scope(new Spot(1, begin, 10), new Spot(1, end, 20));
			Assert.True(scope.contains(new Spot(1, new Time(2024, 5, 10, 8, 45, 0), 15)));
			Assert.False(scope.contains(new Spot(1, new Time(2024, 5, 10, 9, 0, 1), 25)));

			// 9:00:00 minus 8:30:15 is 29 minutes 45 seconds; the span's arguments are days,
			// hours, minutes, seconds.
			Assert.Equal(new TimeSpan(0, 0, 29, 45), (TimeSpan)((TIME64)end - (TIME64)begin));
		}

		[Fact]
		public void InvalidTimeIsNotValid()
		{
			// 2023 is not a leap year, so February 29 does not exist; 2024 has it.
			Assert.False(new Time(2023, 2, 29).Valid);
			Assert.True(new Time(2024, 2, 29).Valid);
			Assert.False(new Scope(new Spot(new Time(2024, 1, 2)), new Spot(new Time(2024, 1, 1))).Valid);
		}

		[Fact]
		public void SpotsOrderBySegmentThenTimeThenTick()
		{
			var t = new Time(2024, 1, 1, 12, 0, 0);
			Assert.True(new Spot(1, t, 5) < new Spot(1, t, 6));
			// A later time outweighs a larger tick, and a larger segment outweighs a later time.
			Assert.True(new Spot(1, new Time(2024, 1, 1, 13, 0, 0), 0) > new Spot(1, t, 99));
			Assert.True(new Spot(1, new Time(2024, 1, 1, 13, 0, 0), 0) < new Spot(2, t, 0));
			Assert.True(new Spot(3, t, 7) == new Spot(3, t, 7));
		}

		[Fact]
		public void SpanArithmeticCrossesDayAndMonthEnds()
		{
			// 2024 is a leap year, so Feb 28 23:00 to Mar 1 01:30 passes Feb 29: 1 day, 2 hours,
			// 30 minutes.
			TIME64 before = new Time(2024, 2, 28, 23, 0, 0), after = new Time(2024, 3, 1, 1, 30, 0);
			Assert.Equal(new TimeSpan(1, 2, 30, 0), (TimeSpan)(after - before));
			Assert.Equal(new TimeSpan(-1, -2, -30, 0), (TimeSpan)(before - after));
		}
	}
}
