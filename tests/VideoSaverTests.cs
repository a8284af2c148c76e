using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using sdk;
using solnevo;
using Xunit;

namespace tests
{
	/// <summary>
	/// A clip saved as a video file by VideoSaver, with the storage stand-in
	/// playing the clip and the core stand-in writing its container (top of stubs/native/core.c).
	/// </summary>
	[Collection("DataContext")]
	public class VideoSaverTests
	{
		const int W = 32, H = 24;
		// StringTable's (internal) message ids: ERRMSG_SAVE_ERROR_HEADER, RQMSG_CLIP_SAVE_STOP_REASON_FAILED_TO_GET_IMAGES
		const int MSG_HEADER = 195, MSG_NO_IMAGES = 183;

		/// <summary>One frame of the output container.</summary>
		public record Frame(int Camera, Time Time, byte[] Pixels);

		/// <summary>The frames of one output file.</summary>
		public static List<Frame> ReadVideo(string path)
		{
			var frames = new List<Frame>();
			using var r = new BinaryReader(File.OpenRead(path));
			Assert.Equal("PKVIDEO1", Encoding.ASCII.GetString(r.ReadBytes(8)));
			r.ReadBytes(16);
			r.ReadBytes(r.ReadInt32());
			r.ReadBytes(r.ReadInt32());
			for (string tag; (tag = Encoding.ASCII.GetString(r.ReadBytes(4))) == "FRAM";)
			{
				int camera = r.ReadByte();
				r.ReadBytes(7);
				var time = new Time(r.ReadUInt64());
				r.ReadBytes(8);
				int size = r.ReadInt32();
				frames.Add(new Frame(camera, time, r.ReadBytes(size)));
			}
			Assert.Equal(frames.Count, r.ReadInt32());
			return frames;
		}

		/// <summary>The clip written, opened and indexed.</summary>
		static (Clip, PrivacyContext) Open(ClipFileWriter writer, string dir)
		{
			var (clip, _, opened) = Clips.Open(writer.OriginalBegin(new Spot(0, new Time(Clips.Day), 0)).Save(Path.Combine(dir, "a.clp")), "pw");
			Assert.True(opened);
			Clips.LoadFrames(clip);
			return (clip, clip.PrivacyContext);
		}

		/// <summary>Cameras 0 and 1, frames 100 ms apart, indexed; on camera 0 the object "Face" masked over the top left quarter of frames 2..5.</summary>
		static (Clip, PrivacyContext, string dir) Clip(int frames = 30)
		{
			var dir = Clips.Dir();
			var (clip, ctx) = Open(new ClipFileWriter().Site("Store").Password("pw").Camera(0, "Door").Camera(1, "Till")
				.Frames(0, Clips.Day, frames, width: W, height: H).Frames(1, Clips.Day, frames, width: W, height: H), dir);
			Assert.True(ctx.addObject(new PrivacyObject("Face", new sdk.Color(255, 0, 0), 0, false), true));
			for (int i = 2; i <= 5; i++)
				Assert.True(ctx.setMask(0, 0, i, new PrivacyMask(new RectF(0f, 0f, 0.5f, 0.5f), ctx.spotByIndex(0, i, true)), true));
			return (clip, ctx, dir);
		}

		/// <summary>
		/// The options of ClipCopyWindow's video panel as it opens (initializeSaveVideoElements, read by
		/// currentSaveVideoOption), then what the user changes.
		/// </summary>
		static SaveVideoOption Panel(Action<SaveVideoOption> change = null)
		{
			var d = Singleton<SaveVideoOptionDescriptor>.get();
			int pick(List<Tuple<int, string>> items, int value) => items.Select(i => new DescriptionDataObject(i.Item1, i.Item2)).ToList().Find(o => o.Value == value).Value;
			int range(MinMax<int> r, int value) => new RangeWidgetViewModel(new RangeDataObject(r.Min, r.Max, value)).Current;
			int codec = pick(d.Codec, 5);
			var spec = new SaveVideoOption
			{
				Codec = codec, CodecBase = pick(d.CodecBase, 1), AspectRatio = pick(d.Ratio, 2),
				Resolution = d.Resolution.Select(i => new ResolutionDataObject(i.Item1, i.Item2)).ToList().Find(o => o.Width == 1920 && o.Height == 1080).Value,
				Interpolation = true, Bitrate = range(d.Bitrate, 8000), KeyInterval = range(d.KeyInterval, 60), Quality = range(d.Quality, 80),
				MaxFileSize = range(d.CodecFileSizes.at(codec), 2000), FileSplit = true, FileLimit = true,
			};
			change?.Invoke(spec);
			return spec;
		}

		/// <summary>
		/// Camera 0 from the time of its frame first to that of frame last (the user's date picks), shown
		/// at frame first, saved as ClipCopyWindow saves it (startSaveAsVideo, startSaveVideoImpl).
		/// </summary>
		static VideoSaver Saver(Clip clip, PrivacyContext ctx, string path, int first, int last, SaveVideoOption spec = null)
		{
			var scope = new Scope((Spot)ctx.spotByIndex(0, first, true).Time, (Spot)ctx.spotByIndex(0, last, true).Time);
			var option = new VideoSaverOption(new ChannelSet(0), scope, path, ctx.selected(), ctx.spotByIndex(0, first, true), spec ?? Panel(),
				clip.PrivacyZones.toList(kv => new PrivacyZoneInfo(kv.Key, kv.Value)), clip.OSDWaterMark, clip.ServiceOSDWaterMark);
			return new VideoSaver(clip, ctx, option) { Name = "VideoSaver" };
		}

		static void Wait(Func<bool> done, int seconds = 30)
		{
			var until = DateTime.Now.AddSeconds(seconds);
			while (!done()) { Assert.True(DateTime.Now < until, "timed out"); Thread.Sleep(20); }
		}

		[Fact]
		public void SavesOneCameraOverAScopeWithItsMasksBurntIn()
		{
			var (clip, ctx, dir) = Clip();
			var path = Path.Combine(dir, "v.avi");
			var saver = Saver(clip, ctx, path, 2, 7);
			saver.start();
			Wait(() => saver.Done);

			Assert.True(saver.Result);
			Assert.Equal(SAVE_VIDEO_STOP_REASON.VIDEO_SAVE_STOP_REASON_COMPLETED, saver.Reason);
			Assert.Equal(VideoSaver.PHASE.DONE, saver.Phase);
			var frames = ReadVideo(path);
			Assert.Equal(Enumerable.Range(2, 6).Select(i => ctx.spotByIndex(0, i, true).Time), frames.Select(f => f.Time));
			Assert.All(frames, f => Assert.Equal(0, f.Camera));
			for (int k = 0; k < frames.Count; k++)
			{
				int tick = k + 2;	// camera 0's frames are written first, so its tick is its index
				var expected = ClipFileWriter.Pattern(0, tick, W, H);
				if (tick <= 5)
					for (int y = 0; y < H / 2; y++)
						for (int x = 0; x < W / 2; x++)
							Array.Copy(new byte[] { 0, 0, 0, 255 }, 0, expected, (y * W + x) * 4, 4);
				Assert.Equal(expected, frames[k].Pixels);
			}
			saver.reset();
			clip.close();
		}

		[Fact]
		public void ASizeLimitSplitsTheOutput()
		{
			// 320x400 frames: two (2 * 512 032 bytes with the header and footer) fit in 1 MiB, three do not
			var dir = Clips.Dir();
			var (clip, ctx) = Open(new ClipFileWriter().Site("Store").Password("pw").Camera(0, "Door").Frames(0, Clips.Day, 5, width: 320, height: 400), dir);
			var path = Path.Combine(dir, "v.mp4");
			var saver = Saver(clip, ctx, path, 0, 4, Panel(o => { o.Codec = 3; o.MaxFileSize = 1; }));
			saver.start();
			Wait(() => saver.Done);
			Assert.True(saver.Result);
			var parts = new[] { path, Path.Combine(dir, "v_1.mp4"), Path.Combine(dir, "v_2.mp4") };
			Assert.Equal(new[] { 2, 2, 1 }, parts.Select(p => ReadVideo(p).Count));
			Assert.All(parts, p => Assert.True(new FileInfo(p).Length <= 1024 * 1024));
			saver.reset();
			clip.close();
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void PausedThenCanceledKeepsThePartialFileOnlyWhenAsked(bool partial)
		{
			var (clip, ctx, dir) = Clip(300);
			var path = Path.Combine(dir, "v.avi");
			var saver = Saver(clip, ctx, path, 0, 299);
			saver.start();
			Wait(() => File.Exists(path) && new FileInfo(path).Length > 20000);

			// as ClipCopyWindow cancels: pause and wait, then the choice, cancel and resume
			saver.pause(true);
			Wait(() => saver.Paused);
			saver.Partial = partial;
			saver.cancel(false, true);
			saver.resume(true);
			Wait(() => saver.Done);

			Assert.False(saver.Result);
			Assert.Equal(VideoSaver.ERROR.CANCELED, saver.Error);
			Assert.Equal(partial, File.Exists(path));
			if (partial)
				Assert.InRange(ReadVideo(path).Count, 1, 299);
			saver.reset();
			clip.close();
		}

		[Fact]
		public void PauseHoldsTheSaveAndResumeFinishesIt()
		{
			var (clip, ctx, dir) = Clip(60);
			var path = Path.Combine(dir, "v.avi");
			var saver = Saver(clip, ctx, path, 0, 59);
			saver.start();
			Wait(() => File.Exists(path) && new FileInfo(path).Length > 10000);
			saver.pause(true);
			Wait(() => saver.Paused);
			Thread.Sleep(300);
			long held = new FileInfo(path).Length;
			Thread.Sleep(500);
			Assert.Equal(held, new FileInfo(path).Length);
			Assert.False(saver.Done);

			saver.resume(true);
			Wait(() => saver.Done);
			Assert.True(saver.Result);
			var times = ReadVideo(path).Select(f => f.Time).ToList();
			Assert.Equal(Enumerable.Range(0, 60).Select(i => ctx.spotByIndex(0, i, true).Time), times);
			saver.reset();
			clip.close();
		}

		[Fact]
		public void StopReasonsAndErrorsMapToTheirMessages()
		{
			// an output that can't be created: the engine's header error, and its text
			var (clip, ctx, dir) = Clip();
			var saver = Saver(clip, ctx, Path.Combine(dir, "missing", "v.avi"), 0, 5);
			saver.start();
			Wait(() => saver.Done);
			Assert.False(saver.Result);
			Assert.Equal(VideoSaver.ERROR.NOT_ENOUGH_MEMORY, saver.Error);	// the header error's code (-3)
			Assert.Equal(MSG_HEADER, ErrorMessage.toStringCode((VideoSaver.ERROR)saver.Error));
			saver.reset();
			clip.close();

			// the storage limit ends a save without an error; failing to get images is an error with its own text
			Assert.Equal(VideoSaver.ERROR.NONE, (int)((SAVE_VIDEO_STOP_REASON)SAVE_VIDEO_STOP_REASON.STORAGE_LIMIT).toError(0));
			var failed = ((SAVE_VIDEO_STOP_REASON)SAVE_VIDEO_STOP_REASON.VIDEO_SAVE_STOP_REASON_FAILED_TO_GET_IMAGES).toError(0);
			Assert.Equal(VideoSaver.ERROR.NO_FREE_SPACE, (int)failed);
			Assert.Equal(MSG_NO_IMAGES, ErrorMessage.toStringCode(failed));
		}
	}
}
