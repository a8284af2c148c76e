using System;
using System.IO;
using System.Linq;
using sdk;
using solnevo;
using Xunit;

namespace tests
{
	/// <summary>
	/// The data context behind PrivacyContext is one per process (Core), so the tests that fill it
	/// run one at a time.
	/// </summary>
	[CollectionDefinition("DataContext", DisableParallelization = true)]
	public class DataContextCollection { }

	/// <summary>
	/// Clip files in the storage stand-in's format, opened the way ClipReader opens them (its
	/// open() reads Preference, so the steps run here on Clip, with a ClipReader as the clip's
	/// reader listener for the password), and loaded the way ClipFrameLoader loads them.
	/// </summary>
	public static class Clips
	{
		public static readonly DateTime Day = new DateTime(2024, 5, 10, 8, 0, 0);

		public static string Dir() => Directory.CreateTempSubdirectory("clip").FullName;

		/// <summary>Cameras 0, 1 and 2 ("Door", "Till", "Yard"), 10 frames each 100 ms apart, a key frame every 5; a zone on camera 0.</summary>
		public static ClipFileWriter ThreeCameras(string password = "pw") => new ClipFileWriter().Site("Store").Password(password)
			.Camera(0, "Door").Camera(1, "Till").Camera(2, "Yard")
			.Frames(0, Day, 10).Frames(1, Day, 10).Frames(2, Day, 10)
			.Zone(0, new RectF(0.1f, 0.1f, 0.3f, 0.4f))
			.OriginalBegin(new Spot(0, new Time(Day), 0));

		/// <summary>preCheck, open (the reader answers the password) and the camera, zone and begin spot reads.</summary>
		public static (Clip clip, ClipReader reader, bool opened) Open(string path, string password)
		{
			var clip = new Clip { UseActualCameraTitle = true };
			var reader = new ClipReader(clip, path, () => password, manualStart: true);
			clip.setReaderListener(reader);
			clip.clear();
			clip.preCheck(path);
			bool opened = clip.open(path)
				&& clip.updateCamerasInfo() && clip.updatePrivacyZones() && clip.updateOriginalBeginSpot();
			if (opened && clip.OriginalBeginSpot.valid())
				clip.setScope(new Scope(clip.OriginalBeginSpot, new Spot()));
			return (clip, reader, opened);
		}

		/// <summary>Frames of every camera into the data context through ClipFrameLoader's listener, then the channel infos.</summary>
		public static ClipFrameLoader LoadFrames(Clip clip)
		{
			var loader = new ClipFrameLoader(clip, manualStart: true);
			clip.setFrameLoaderListener(loader, true);
			Assert.True(clip.loadFrames(clip.Cameras, clip.Scope, false, false, true));
			foreach (var ch in clip.Cameras)
				Assert.True(clip.PrivacyContext.buildChannelInfoElement(ch, true));
			return loader;
		}
	}

	/// <summary>Open, index and close a clip through the storage stand-in, and an expired clip refused (jobs 2, 3, 5, 22).</summary>
	[Collection("DataContext")]
	public class ClipTests
	{
		[Fact]
		public void OpensWithPasswordAndReadsCamerasTitlesScopeAndZones()
		{
			var path = Clips.ThreeCameras().Save(Path.Combine(Clips.Dir(), "a.clp"));
			var (clip, reader, opened) = Clips.Open(path, "pw");

			Assert.True(opened);
			Assert.True(clip.IsOpened);
			Assert.True(ClipReader.ERROR.IS_NOT_ERROR(reader.Error));
			Assert.Equal(new[] { 0, 1, 2 }, clip.Cameras.ToArray());
			Assert.Equal(new[] { "Door", "Till", "Yard" }, clip.Cameras.Select(c => clip.CameraTitles[c]));
			Assert.Equal(new Time(Clips.Day), clip.Scope.Begin.Time);
			Assert.True(clip.HasPrivacyZone);
			Assert.Equal(new RectF(0.1f, 0.1f, 0.3f, 0.4f), clip.privacyZones(0).Single());
			Assert.Null(clip.privacyZones(1));
			Assert.Equal(new[] { 0, 1, 2 }, clip.PrivacyContext.ChannelSet.ToArray());
			clip.close();
		}

		[Fact]
		public void WrongPasswordAndMissingFileAreRefused()
		{
			var dir = Clips.Dir();
			var (clip, reader, opened) = Clips.Open(Clips.ThreeCameras().Save(Path.Combine(dir, "a.clp")), "wrong");
			Assert.False(opened);
			Assert.False(clip.IsOpened);
			Assert.Equal(ClipReader.ERROR.INVALID_PASSWORD, (int)reader.Error);
			Assert.Equal(ClipReader.ERROR.INVALID_PASSWORD, ClipReader.ERROR.fromStorageError(clip.getLastError()));
			Assert.Equal(44, ErrorMessage.toStringCode(reader.Error));	// STR.INVALID_PASSWORD

			var missing = Path.Combine(dir, "none.clp");
			Assert.False(clip.preCheck(missing));
			Assert.False(clip.open(missing));
			Assert.Equal(ClipReader.ERROR.FILE_NOT_EXIST, ClipReader.ERROR.fromStorageError(clip.getLastError()));
		}

		[Fact]
		public void CloseClearsTheClipAndItsContext()
		{
			var (clip, reader, opened) = Clips.Open(Clips.ThreeCameras().Save(Path.Combine(Clips.Dir(), "a.clp")), "pw");
			Assert.True(opened);
			Clips.LoadFrames(clip);

			Assert.True(clip.close());
			Assert.False(clip.IsOpened);
			Assert.Empty(clip.Cameras);
			Assert.Equal(0, clip.PrivacyContext.frameCount(0));
			Assert.False(clip.close());
		}

		[Fact]
		public void FrameLoadingIndexesEveryCameraInThePrivacyContext()
		{
			var path = Clips.ThreeCameras().Frames(1, Clips.Day.AddSeconds(1), 4, keyEvery: 2).Save(Path.Combine(Clips.Dir(), "a.clp"));
			var (clip, _, opened) = Clips.Open(path, "pw");
			Assert.True(opened);
			var loader = Clips.LoadFrames(clip);
			var ctx = clip.PrivacyContext;

			Assert.Equal(ClipFrameLoader.PHASE.IN_PROGRESS, (int)loader.Phase);
			Assert.Equal(new[] { 10, 14, 10 }, clip.Cameras.Select(c => ctx.frameCount(c)));
			Assert.Equal(new[] { 2, 4, 2 }, clip.Cameras.Select(c => ctx.keyFrameCount(c)));
			Assert.Equal(5, ctx.keyFrameIndex(0, 7, true, true));
			Assert.Equal(12, ctx.keyFrameIndex(1, 13, true, true));
			var spot = ctx.spotByIndex(2, 3, true);
			Assert.Equal(new Time(Clips.Day.AddMilliseconds(300)), spot.Time);
			Assert.Equal(3, ctx.frameIndex(2, spot, true));
			Assert.Equal(new Time(Clips.Day.AddMilliseconds(1300)), ctx.lastSpot(1, true).Time);
			clip.close();
		}

		[Fact]
		public void ExpiredClipIsRefusedByTheExpiryCheck()
		{
			var path = Clips.ThreeCameras().Expiry(new Time(DateTime.Now.AddDays(-1))).Save(Path.Combine(Clips.Dir(), "a.clp"));
			var (clip, _, opened) = Clips.Open(path, "pw");
			Assert.True(opened);

			// what ClipReader.open does after the export spot: the info read with the typed password,
			// then the expiry check (ClipExpirationChecker.startCheck: Core.checkCurrentTime)
			Assert.True(clip.hasTimeExpirationInfo());
			var info = clip.getTimeExpirationInfo("pw");
			Assert.True(info.valid());
			var now = Core.get().checkCurrentTime(info, out int check);
			Assert.True(now.valid() && !(now < info.ExpiringTime));
			Assert.Equal((int)TIME_EXPIRATION_ERROR.OVER_THE_EXPIRING_TIME, check);
			var ec = ErrorMessage.toReaderError((TIME_EXPIRATION_ERROR)check);
			Assert.Equal(ClipReader.ERROR.TIME_EXPIRED, (int)ec);
			Assert.Equal(335, ErrorMessage.toStringCode(ec));	// STR.CLIP_IS_EXPIRED
			clip.close();
		}
	}
}
