using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using sdk;
using solnevo;
using Xunit;

namespace tests
{
	/// <summary>
	/// The core library behind Core (stubs/native/core.c): the dongle licence check (issue 10), the
	/// clock, the save-video option lists, and the data context's rules the editing jobs rest on.
	/// </summary>
	[Collection("DataContext")]
	public class CoreTests
	{
		[Fact]
		public void TheLicenceCheckFindsNoDongleAndRefusesEveryKeyType()
		{
			// what LicenseChecker asks on every USB event and timer tick: Core.get().checkLicenseWibuKey(VersionInfo.WibuKeyType)
			var core = Core.get();
			foreach (var type in new[] { -1, 0, 1, 2, 42, int.MaxValue })
				Assert.False(core.checkLicenseWibuKey(type));
		}

		[Fact]
		public void AClipBeforeItsExpiringTimePassesTheClock()
		{
			var info = new ClipTimeExpirationInfoEx(new Time(DateTime.Now.AddDays(1)), new List<ServerInfo>(), new List<ServerInfo>());
			var now = Core.get().checkCurrentTime(info, out int check);
			Assert.Equal((int)TIME_EXPIRATION_ERROR.NO_ERROR, check);
			Assert.True(now.valid() && now < info.ExpiringTime);
			Assert.InRange(((DateTime)now - DateTime.Now).TotalSeconds, -5, 5);
		}

		[Fact]
		public void TheSaveVideoOptionsComeFromTheCoreTables()
		{
			var d = new SaveVideoOptionDescriptor();
			Assert.Equal(new[] { 1, 2, 3 }, d.Codec.Select(c => c.Item1));
			Assert.Equal("H.264", d.Codec[2].Item2);
			Assert.Equal(3, d.CodecBase.Count);
			Assert.Equal((uint)(1280 << 16 | 720), d.Resolution[2].Item1);
			Assert.Equal(3, d.Ratio.Count);
			Assert.Equal((256, 16384), (d.Bitrate.Min, d.Bitrate.Max));
			Assert.Equal((1, 100), (d.Quality.Min, d.Quality.Max));
			Assert.Equal(new[] { 1, 2, 3 }, d.CodecFileSizes.Keys.OrderBy(k => k));
			Assert.Equal("AVI (*.avi)|*.avi", PARAM_SAVE_VIDEO_EXTENSION.containerFileFilter(PARAM_SAVE_VIDEO.VIDEO_CODEC.MJPEG));
		}

		[Fact]
		public void GoPsScopesAndMaskRunsFollowTheKeyFramesAndMasks()
		{
			// 10 frames a camera, 100 ms apart, key frames 0 and 5
			var path = Clips.ThreeCameras().Save(Path.Combine(Clips.Dir(), "a.clp"));
			var (clip, _, opened) = Clips.Open(path, "pw");
			Assert.True(opened);
			Clips.LoadFrames(clip);
			var ctx = clip.PrivacyContext;
			Spot spot(int i) => ctx.spotByIndex(0, i, true);

			Assert.Equal((1, 5, 5), (ctx.gopIndex(0, 7), ctx.gopSize(0, 7), ctx.keyFrameIndexByGoPIndex(0, 1)));
			using (var ch = new ScopedDataContextChannel(0))
				Assert.Equal(Tuple.Create(5, 5, 1), PrivacyContext.keyFrameIndexAndGoPInfoOp(ch.PCh, 7));
			Assert.Equal(-1, ctx.gopIndex(0, 10));

			// a range starts at the key frame that decodes its first frame, unless the clip begins inside it
			Assert.Equal(Tuple.Create(5, 9), ctx.scopeToRange(0, new Scope(spot(7), spot(9))));
			Assert.Equal(Tuple.Create(8, 9), ctx.scopeToRange(new ChannelSet(0), new Scope(spot(7), spot(9)), spot(8))[0]);
			var b = new Time(Clips.Day.AddMilliseconds(720));
			var e = new Time(Clips.Day.AddMilliseconds(880));
			var scope = ctx.timeRangeToScope(new ChannelSet(0), b, e, true);
			Assert.Equal((spot(5).Time, spot(8).Time), (scope.Begin.Time, scope.End.Time));
			Assert.Equal(spot(8).Time, ctx.timeRangeToScope(new ChannelSet(0), b, e, false).Begin.Time);

			// masks on frames 2, 3 and 6: the runs the time line draws
			Assert.True(ctx.addObject(new PrivacyObject("A", new sdk.Color(0, 255, 0), 1, false), true));
			foreach (var i in new[] { 2, 3, 6 })
				Assert.True(ctx.setMask(1, 0, i, new PrivacyMask(new RectF(0.1f, 0.1f, 0.2f, 0.2f), ctx.spotByIndex(1, i, true))));
			Assert.Equal((4, 6, -1), (ctx.greaterEmptyMaskIndex(1, 0, 2), ctx.greaterValidMaskIndex(1, 0, 3), ctx.greaterValidMaskIndex(1, 0, 6)));
			Assert.Equal((3, 1, -1), (ctx.lesserValidMaskIndex(1, 0, 6), ctx.lesserEmptyMaskIndex(1, 0, 3), ctx.lesserValidMaskIndex(1, 0, 2)));
			Assert.False(ctx.mask(1, 0, 4).valid());
			clip.close();
		}
	}
}
