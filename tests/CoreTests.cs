using System;
using System.IO;
using sdk;
using solnevo;
using Xunit;

namespace tests
{
	/// <summary>
	/// The core library behind Core (stubs/native/core.c): the dongle licence check the start runs,
	/// and the data context's look-ups that the copy, the scope choice and the time line rest on.
	/// </summary>
	[Collection("DataContext")]
	public class CoreTests
	{
		[Fact]
		public void TheLicenceCheckFindsNoDongle()
		{
			// what LicenseChecker asks on every USB event and timer tick, with the build's key type (VersionInfo.CURRENT_SI)
			Assert.False(Core.get().checkLicenseWibuKey(-1));
		}

		[Fact]
		public void RangesStartAtTheirKeyFrameAndMaskRunsEndWhereTheMasksDo()
		{
			// 10 frames a camera, 100 ms apart, key frames 0 and 5
			var (clip, _, opened) = Clips.Open(Clips.ThreeCameras().Save(Path.Combine(Clips.Dir(), "a.clp")), "pw");
			Assert.True(opened);
			Clips.LoadFrames(clip);
			var ctx = clip.PrivacyContext;
			Spot spot(int i) => ctx.spotByIndex(0, i, true);

			// MetaDataWriter's ranges start at the key frame that decodes the first frame, unless the clip begins inside
			Assert.Equal(Tuple.Create(5, 9), ctx.scopeToRange(new ChannelSet(0), new Scope(spot(7), spot(9)), new Spot())[0]);
			Assert.Equal(Tuple.Create(8, 9), ctx.scopeToRange(new ChannelSet(0), new Scope(spot(7), spot(9)), spot(8))[0]);
			// ClipCopyWindow's time range becomes a scope from that key frame
			var scope = ctx.timeRangeToScope(new ChannelSet(0), new Time(Clips.Day.AddMilliseconds(720)), new Time(Clips.Day.AddMilliseconds(880)));
			Assert.Equal((spot(5).Time, spot(8).Time), (scope.Begin.Time, scope.End.Time));

			// masks on frames 2, 3 and 6: ObjectView's next run after a masked and an unmasked frame, and none after the last
			Assert.True(ctx.addObject(new PrivacyObject("A", new sdk.Color(0, 255, 0), 1, false), true));
			foreach (var i in new[] { 2, 3, 6 })
				Assert.True(ctx.setMask(1, 0, i, new PrivacyMask(new RectF(0.1f, 0.1f, 0.2f, 0.2f), ctx.spotByIndex(1, i, true))));
			Assert.Equal((4, 6, -1), (ctx.greaterEmptyMaskIndex(1, 0, 2), ctx.greaterValidMaskIndex(1, 0, 3), ctx.greaterValidMaskIndex(1, 0, 6)));
			clip.close();
		}
	}
}
