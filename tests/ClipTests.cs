using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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

		static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

		/// <summary>
		/// ClipReader.open (MODE.OPEN) after its Preference read, step by step in its order, with the reader as the
		/// clip's reader listener (it answers the password when storage asks); phases go to onUpdate as to
		/// MainWindow's wait box. The expiry check is ClipExpirationChecker.startCheck's (its timer needs a window);
		/// the player choice after it sets VersionInfo, internal to the program, and is left out.
		/// </summary>
		public static (Clip clip, ClipReader reader, bool opened) Open(string path, string password, Action<int> onUpdate = null)
		{
			var clip = new Clip { UseActualCameraTitle = true };
			var reader = new ClipReader(clip, path, () => password, null, onUpdate, manualStart: true);
			Func<int, bool> ok = ClipReader.ERROR.IS_NOT_ERROR;
			Action<int> phase = ph => { reader.setPhase(ph, true); onUpdate?.Invoke(reader.phase(true)); };
			reader.setError(ClipReader.ERROR.NONE, true);
			Assert.True(clip.IsReady);
			clip.setReaderListener(reader);
			Assert.False(clip.opened());	// close(): nothing to close
			phase(ClipReader.PHASE.OPENING_CLIP);
			clip.clear();
			if (!File.Exists(path)) reader.setError(ClipReader.ERROR.FILE_NOT_EXIST, true);
			else if (clip.preCheck(path) && clip.HasMetaData && string.IsNullOrEmpty(password)) reader.setError(ClipReader.ERROR.CANCELED, true);
			if (ok(reader.error(true)))
			{
				phase(ClipReader.PHASE.OPENING_CLIP);
				if (!clip.open(path)) reader.setError(ClipReader.ERROR.fromStorageError(clip.getLastError()), true);
				else if (clip.opened())
				{
					int ec = reader.error(true);
					if (ok(ec) && ClipGeneration.VMS_FILE != clip.Generation) ec = ClipReader.ERROR.UNSUPPORTED_STORAGE;
					Func<int, Func<bool>, bool> step = (ph, update) =>
					{
						if (!ok(ec)) return false;
						phase(ph);
						if (!update()) ec = ClipReader.ERROR.CLIP_NOT_INITIALIZED;
						return ok(ec);
					};
					Action<OSDWaterMark> adjust = wm => { wm.Color.A = (wm.Color.A * 2).clamp(0, 255); wm.Outline.A = (wm.Outline.A * 2).clamp(0, 255); };
					step(ClipReader.PHASE.LOADING_CLIP_CAMERAS, clip.updateCamerasInfo);
					step(ClipReader.PHASE.LOADING_CLIP_PRIVACY_ZONES, clip.updatePrivacyZones);
					if (step(ClipReader.PHASE.LOADING_CLIP_OSD_WATER_MARK, clip.updateServiceOSDWaterMark)) adjust(clip.ServiceOSDWaterMark);
					if (step(ClipReader.PHASE.LOADING_CLIP_OSD_WATER_MARK, clip.updateOSDWaterMark)) adjust(clip.OSDWaterMark);
					step(ClipReader.PHASE.LOADING_CLIP_BEGIN_SPOT_INFO, clip.updateOriginalBeginSpot);
					if (ok(ec))
					{
						if (step(ClipReader.PHASE.LOADING_CLIP_USER_DATA, clip.updateNumberedUserData) && clip.OriginalBeginSpot.valid())
							clip.setScope(new Scope(clip.OriginalBeginSpot, new Spot()));
						if (ok(ec) && !clip.updateExportSpot()) ec = ClipReader.ERROR.CLIP_NOT_INITIALIZED;
						if (clip.hasTimeExpirationInfo())
						{
							var info = clip.getTimeExpirationInfo(password);
							if (!info.valid()) ec = ClipReader.ERROR.TIME_EXPIRATION_INFO_INVALID;
							else
							{
								info.ExportTime = clip.ExportSpot;
								clip.TimeExpirationInfo = info;
								var now = Core.get().checkCurrentTime(info, out int check);
								bool live = now.valid() && now < info.ExpiringTime;
								if (now.valid() && !live) check = (int)CLIP_EXPIRATION_ERROR.OVER_THE_EXPIRING_TIME;
								if (!live) ec = ErrorMessage.toReaderError((TIME_EXPIRATION_ERROR)check);
							}
						}
						if (ok(ec) && !clip.updateMobileStorageStatus()) ec = ClipReader.ERROR.fromStorageError(clip.getLastError());
					}
					if (!ok(ec)) reader.setError(ec, true);
				}
			}
			if (!ok(reader.error(true)) && clip.opened() && clip.close()) clip.clear();
			return (clip, reader, ok(reader.error(true)));
		}

		/// <summary>
		/// ClipFrameLoader.load after its Preference reads, step by step in its order, with the loader made after the
		/// open as MainWindow makes it; the Actuator's dummy-frame callbacks (behind the WPF screen pane) add to
		/// dummies. Where load waits for a final phase without end, this gives up after 5 s. No cancel here.
		/// </summary>
		public static ClipFrameLoader LoadFrames(Clip clip, List<FrameElement> dummies = null)
		{
			var loader = new ClipFrameLoader(clip, manualStart: true)
			{
				FnCollectFrame = (fe, _) => { dummies?.Add(fe); return true; },
				FnMakeRequiredSetOfDummyFrames = cameras => true,
			};
			var ctx = clip.PrivacyContext;
			int ec = 0;
			clip.setFrameLoaderListener(loader, true);
			var chSet = loader.Param1.Count > 0 ? loader.Param1 : clip.cameras(true);
			Assert.NotEmpty(Field<Dictionary<int, bool>>(loader, "_collected"));	// so load keeps the constructor's maps
			bool ret = clip.loadFrames(chSet, loader.Param2, loader.IncData, false, true);
			Assert.True(ret);
			foreach (var ch in chSet)
				if (!(ret = ctx.buildChannelInfoElement(ch))) { ec = -3; loader.setPhase(ClipFrameLoader.PHASE.FAILED, true); break; }
			if (ret)
			{
				loader.setPhase(ClipFrameLoader.PHASE.COLLECT_DUMMY_FRAMES);
				var dummyScopes = Field<Dictionary<int, Scope>>(loader, "_dummyScopes");
				foreach (var ch in chSet)
				{
					var lfi = ctx.lastFrameIndex(ch);
					if (!INDEX.valid(lfi)) continue;
					var ks = ctx.keyFrameSpot(ch, lfi);
					var fi_b = ctx.frameIndex(ch, ks);
					var fi_e = Math.Min(fi_b + Math.Max(1, Environment.ProcessorCount / 2) - 1, lfi);	// SinglePaneDecodingThreadCount
					if (!INDEX.valid(fi_b) || !INDEX.valid(fi_e)) continue;
					var window = new Scope(ks, ctx.spotByIndex(ch, fi_e));
					if (window.valid()) dummyScopes.setAt(ch, window);
				}
				if (dummyScopes.anyValue(s => s.valid() == false)) ret = false;
				if (ret)
					foreach (var ch in chSet)
						if (!(ret = clip.loadFrames((ChannelSet)ch, dummyScopes.at(ch), true, false, true))) break;
				if (!ret) ec = -3;
				else if (!loader.FnMakeRequiredSetOfDummyFrames(clip.cameras(false))) loader.setError(-3);
				loader.setPhase(ClipFrameLoader.PHASE.FINISHED, true);
			}
			YieldK.create(() => loader.checkFinished(), true, 5000);
			if (!ret)
			{
				loader.setError(ec, true);
				using (clip.Lock.guard(true)) if (clip.close()) clip.clear();
			}
			else
			{
				Spot max = null;
				foreach (var fe in Field<Dictionary<int, FrameElement>>(loader, "_lastFrames").Values)
					if (max == null || max < fe.Spot) max = fe.Spot;
				if (clip.Scope.Begin.valid() && clip.Scope.Begin < max) clip.Scope.End = max;
			}
			return loader;
		}
	}

	/// <summary>Open, index and close a clip through the storage stand-in, and an expired clip refused.</summary>
	[Collection("DataContext")]
	public class ClipTests
	{
		[Fact]
		public void OpensWithPasswordAndReadsCamerasTitlesScopeZonesAndWaterMarks()
		{
			var path = Clips.ThreeCameras().WaterMark(0, OSD_WATER_MARK.POS.BOTTOM_RIGHT, 0x40FFFFFF, 0x20000000, "Store")
				.WaterMark(1, OSD_WATER_MARK.POS.TOP_LEFT, 0xA0FF0000, 0xFF000000, "Service").Save(Path.Combine(Clips.Dir(), "a.clp"));
			var texts = new List<int>();
			var (clip, reader, opened) = Clips.Open(path, "pw", ph => texts.Add(((ClipReader.PHASE)ph).toStringCode()));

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
			// alphas doubled for the scene, at most 255
			Assert.Equal(("Store", OSD_WATER_MARK.POS.BOTTOM_RIGHT, 0x80, 0x40), (clip.OSDWaterMark.Text, clip.OSDWaterMark.Position, clip.OSDWaterMark.Color.A, clip.OSDWaterMark.Outline.A));
			Assert.Equal(("Service", 255), (clip.ServiceOSDWaterMark.Text, clip.ServiceOSDWaterMark.Color.A));
			// the wait box: opening (twice), camera info, privacy zones, watermark (twice), begin spot, user data
			Assert.Equal(new[] { 239, 239, 236, 237, 322, 322, 323, 324 }, texts);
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

			// MainWindow.closeClip: a reader in MODE.CLOSE, its phases to the wait box
			var texts = new List<int>();
			var closer = new ClipReader(clip, null, () => "", null, ph => texts.Add(((ClipReader.PHASE)ph).toStringCode()), true).mode(ClipReader.MODE.CLOSE);
			closer.start();
			YieldK.create(() => closer.Done, true, 10000);
			Assert.True(closer.Result);
			Assert.Equal(new[] { 255 }, texts);	// STR.CLOSING_CLIP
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
			var dummies = new List<FrameElement>();
			var loader = Clips.LoadFrames(clip, dummies);
			var ctx = clip.PrivacyContext;

			Assert.Equal((ClipFrameLoader.PHASE.FINISHED, ClipFrameLoader.ERROR.NONE), ((int)loader.Phase, (int)loader.Error));
			Assert.Equal(new Time(Clips.Day.AddMilliseconds(1300)), clip.Scope.End.Time);
			// one frame a camera for the panes, from the last key frame on
			Assert.Equal(new[] { (0, 500), (1, 1200), (2, 500) }, dummies.Select(f => ((int)f.HostCamera, (int)((DateTime)f.Spot.Time - Clips.Day).TotalMilliseconds)));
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
			var (clip, reader, opened) = Clips.Open(path, "pw");
			Assert.False(opened);
			Assert.False(clip.IsOpened);
			Assert.Equal(ClipReader.ERROR.TIME_EXPIRED, (int)reader.Error);
			Assert.Equal(335, ErrorMessage.toStringCode(reader.Error));	// STR.CLIP_IS_EXPIRED
		}

		[Fact]
		public void ACameraWithoutFramesFailsTheIndexing()
		{
			var (clip, _, opened) = Clips.Open(Clips.ThreeCameras().Camera(3, "Back").Save(Path.Combine(Clips.Dir(), "a.clp")), "pw");
			Assert.True(opened);
			var loader = Clips.LoadFrames(clip);
			Assert.Equal(ClipFrameLoader.PHASE.FAILED, (int)loader.Phase);
			Assert.Equal("Frame Indexing Failed", loader.Error.ToString());	// what MainWindow shows
			Assert.False(clip.IsOpened);
		}
	}
}
