// The player's parts that run without a WPF object: the frame queues, the
// buffer controller's resume rule, a fisheye frame dewarped while paused, OSD anchors, screen layouts,
// and the playback commands through the storage stand-in. The panes, the painter and ClipPlayer
// need a ScreenPane (an Image): the tests make their calls in their order, the rest is read.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using sdk;
using solnevo;
using Xunit;

namespace tests
{
	[Collection("DataContext")]
	public class PlaybackTests
	{
		static FrameElement Frame(int camera, uint tick, FRAME_TYPE type)
		{
			FRAME f = FRAME.create();
			f._spot = new Spot(0, new Time(Clips.Day.AddMilliseconds(tick * 100)), tick);
			f._hostCamera = (byte)camera;
			f._frameType = type;
			f._display = BOOL.TRUE;
			return new FrameElement(ref f);
		}
		const FRAME_TYPE P = (FRAME_TYPE)1;

		[Fact]
		public void FrameQueuesKeepArrivalOrderAndAfterADiscardWaitForAKeyFrame()
		{
			// the Actuator's frame buffer, cameras 0 and 1 chosen
			var m = new FrameQueueMap(4);
			m.setChannelStreamSet(new ChannelStreamSet(new ChannelSet { 0, 1 }));
			var a = Frame(1, 0, LiveFrameType.KEY);
			var b = Frame(0, 0, LiveFrameType.KEY);
			Assert.True(m.push(a) && m.push(b) && m.push(Frame(0, 1, P)));
			var otherCamera = Frame(2, 0, LiveFrameType.KEY);
			Assert.False(m.push(otherCamera));
			Assert.True(otherCamera.Discard);

			m.discardGoP(0, false);                            // camera 0 keeps its key frame only
			Assert.False(m.push(Frame(0, 2, P)));              // and takes nothing before the next key
			var d = Frame(0, 3, LiveFrameType.KEY);
			Assert.True(m.push(d));
			Assert.Same(a, m.pop());
			Assert.Same(b, m.pop());
			Assert.Same(d, m.pop());
			Assert.Null(m.pop());
		}

		[Fact]
		public void AFrameRefusedByAFullArrivalQueueLeavesItsCameraFree()
		{
			var m = new FrameQueueMap(1);                      // one frame a camera, 64 entries in all
			m.setChannelStreamSet(new ChannelStreamSet(new ChannelSet { 0 }));
			for (int i = 0; i < 64; i++) m.push(FrameElement.Invalid);
			Assert.False(m.push(Frame(0, 0, LiveFrameType.KEY)));
			while (m.count() > 0) m.pop();
			var b = Frame(0, 1, LiveFrameType.KEY);
			Assert.True(m.push(b));
			Assert.Same(b, m.pop());
			Assert.Null(m.pop());
		}

		[Fact]
		public void DecodedFramesAreFoundByTheirTickWhenSixteenAreOutstanding()
		{
			// the Actuator's decode-order records: a frame in, its decoded DTS picks it out
			var m = new ChannelFrameMap();
			var frames = new FrameElement[17];
			for (uint t = 0; t < 17; t++) Assert.True(m.pushFrame(frames[t] = Frame(0, t, P)));
			Assert.Same(frames[16], m.popFrame(0, 16));
			Assert.Null(m.popFrame(0, 0));                     // the oldest made room
			Assert.Same(frames[1], m.popFrame(0, 1));
		}

		[Fact]
		public void BufferControllerDiscardsReloadedFramesUpToTheResumeSpot()
		{
			var cbc = new ClipBufferController() { Enabled = true };
			var resume = Frame(0, 2, P);
			Assert.True(cbc.update(resume.CameraSpot, isRollback: false));
			cbc.checkIn(resume);
			Assert.True(resume.Discard && cbc.Active);

			cbc.enable(false);
			Assert.False(cbc.Active);
			Assert.False(cbc.update(resume.CameraSpot, isRollback: false));
		}

		[Fact]
		public void DewarpMenuItemsOnAPausedKeyFrameOfAFisheyeClipDrawItDewarped()
		{
			var path = new ClipFileWriter().Site("Store").Camera(0, "Hall").FishEye(0, sdk.G2FishEyeDefs.MOUNT.CEILING, 4, 3, 4, 3)
				.Frames(0, Clips.Day, 1).Save(Path.Combine(Clips.Dir(), "f.clp"));
			var (clip, _, opened) = Clips.Open(path, null);
			Assert.True(opened);
			var rec = new Recorder();
			clip.setPlayerListener(rec);
			Assert.True(clip.first());
			rec.Until("end FIRST");
			clip.close();
			var f = rec.Loaded;

			// ClipPlayer.onPlayerFrameLoaded: the pane's dewarp state (Has enables the Dewarp menu)
			var d = new DewarpContext();
			var has = d.Has;
			d.Has = f.FishEyeInfo.Has;
			if (!has && d.Has) d.Mount = f.FishEyeInfo.Mount;
			Assert.True(d.Has);
			Assert.Equal(sdk.G2FishEyeDefs.MOUNT.CEILING, d.Mount);

			// the Actuator pops the frame from its buffer and decodes it into the pane's buffer;
			// the end of FIRST pauses the screen, which clears the buffer
			var m = new FrameQueueMap(4);
			m.setChannelStreamSet(new ChannelStreamSet(new ChannelSet { 0 }));
			Assert.True(m.push(f));
			Assert.Same(f, m.pop());
			var decoded = new byte[Decoder.pictureBufLen(8, 6, 0)];
			var h = GCHandle.Alloc(decoded, GCHandleType.Pinned);
			try
			{
				IntPtr y = h.AddrOfPinnedObject();
				PARAMWS_FRAMEINFO fi = f;
				var p = PARAMD_DECODERS_V2.create();
				p._byFrameType = fi._frameType; p._camId = fi._hostcamera; p._imgWidth = fi._cxImage; p._imgHeight = fi._cyImage;
				p._lpCompData = fi._lpBuffer; p._lpCompSize = fi._szBuffer; p._lpDecompData = y; p._pts = fi._tmTick;
				var r = PARAMD_DECODERS_RESULT.create();
				using (var decoder = new Decoder()) Assert.True(decoder.decompress_v2(ref p, ref r));
				m.clear((ChannelSet)null);

				// a view chosen on the pane redraws its last frame dewarped (CameraPane.dewarp)
				Assert.True(d.applyMenuItem("MENU_DW_VIEW_QUAD", f));
				Assert.True(d.On);
				Assert.Equal(sdk.G2FishEyeDefs.VIEW.QUAD, d.View);
				var input = new Picture(new IntPtr[] { y, y + 8 * 6, y + 8 * 6 + 4 * 3, IntPtr.Zero }, new int[] { 8, 4, 4, 0 });
				Assert.True(d.update(f, input, 8, 6) && d.render(true));
				var drawn = new byte[48];
				Marshal.Copy(d.OutPic.data(PIC_PLANE.Y), drawn, 0, 48);
				Assert.Equal(decoded[..48], drawn);      // the fisheye stand-in's view is its input
			}
			finally
			{
				h.Free();
			}
			Assert.True(d.applyMenuItem("MENU_DWSI_MOUNT_WALL", f));
			Assert.Equal(sdk.G2FishEyeDefs.MOUNT.WALL, d.Mount);
			Assert.True(d.applyMenuItem("MENU_DW_ORIGINAL_IMAGE", f));
			Assert.False(d.On);
			Assert.False(d.applyMenuItem("MENU_AR_ORIGINAL", f));
		}

		[Fact]
		public void OSDTextIsPlacedAtItsAnchor()
		{
			// as CameraPane.drawText places a watermark: its position names the row first
			var pane = new sdk.Rect(0, 0, 100, 50);
			Assert.Equal(new sdk.Rect(0, 46, 10, 50), new sdk.Rect(0, 0, 10, 4).position(pane, (OSD_WATER_MARK.POS)OSD_WATER_MARK.POS.BOTTOM_LEFT));
			Assert.Equal(new sdk.Rect(90, 23, 100, 27), new sdk.Rect(0, 0, 10, 4).position(pane, OSD_POSITION.RIGHT));
			Assert.Null(new sdk.Rect(0, 0, 10, 4).position(pane, OSD_POSITION.UNDEFINED));
		}

		[Fact]
		public void LayoutIsTheNearestSquareThatHoldsThePanes()
		{
			Assert.Equal(2, ScreenLayout.getNearestSquareLayoutFromPaneCount(5));     // 3 x 3
			Assert.Equal(-1, ScreenLayout.getNearestSquareLayoutFromPaneCount(0));
			Assert.Equal(-1, ScreenLayout.getNearestSquareLayoutFromPaneCount(257));
		}

		/// <summary>What the clip hands its player listener (ClipPlayer in the program).</summary>
		class Recorder : IClipPlayerListener
		{
			public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
			public int Previous = -1;          // ClipPlayer.PreviousCommand: the command that ended last
			public FrameElement Loaded;
			public void onPlayerCommandBegin(STORAGE_PLAYBACK_CMD cmd) => Events.Add("begin " + cmd);
			public void onPlayerCommandEnd(STORAGE_PLAYBACK_CMD cmd) { Previous = (int)cmd; Events.Add("end " + cmd); }
			public void onPlayerEndOfPlay() => Events.Add("end of play");
			public void onPlayerError(PLAY_ERROR ec) => Events.Add("error " + ec);
			public void onPlayerFrameLoaded(FrameElement frame) { Loaded = frame; Events.Add($"frame {frame.HostCamera}:{frame.Tick}" + (frame.Display ? "" : " hidden")); }
			public void onPlayerNoFrameLoaded() => Events.Add("no frame");
			public void onPlayerRequireRollbackInfo(RollbackInfo rb) { }
			public void onPlayerSpeedChanged(int speed) => Events.Add("speed " + speed);

			public string[] Until(string last)
			{
				var seen = new System.Collections.Generic.List<string>();
				while (Events.TryTake(out var e, 5000)) { seen.Add(e); if (e == last) break; }
				return seen.ToArray();
			}
		}

		[Fact]
		public void PlaybackCommandsReachTheStandInAndFramesArriveInOrder()
		{
			var path = new ClipFileWriter().Site("Store").Camera(0, "Door").Camera(1, "Till")
				.Frames(0, Clips.Day, 4, intervalMs: 20, keyEvery: 2).Frames(1, Clips.Day, 4, intervalMs: 20, keyEvery: 2)
				.Save(Path.Combine(Clips.Dir(), "p.clp"));
			var (clip, _, opened) = Clips.Open(path, null);
			Assert.True(opened);
			var rec = new Recorder();
			clip.setPlayerListener(rec);
			// ClipPlayer.next and prev on a paused player: pause(fnOnPaused, requiresRollback, true)
			// rolls back to the frame drawn first unless the previous command was a step or a move
			void step(Func<bool> command, params string[] expected)
			{
				var cmd = rec.Previous;
				var requiresRollback = cmd.IsStepCommand() is false && cmd.IsMoveCommand() is false;
				Assert.False(requiresRollback);
				Assert.True(command());
				Assert.Equal(expected, rec.Until(expected[^1]));
			}
			try
			{
				// the clip opened: ClipPlayer.setCameras selects its cameras and goes to the first frame
				Assert.True(clip.setSelected(new ChannelSet(clip.Cameras)) && clip.first());
				Assert.Equal(new[] { "begin FIRST", "frame 0:0", "frame 1:0", "end FIRST" }, rec.Until("end FIRST"));
				step(() => clip.next(), "begin NEXT", "frame 0:1", "frame 1:1", "end NEXT");
				var buffered = rec.Loaded.CameraSpot;
				step(() => clip.next(), "begin NEXT", "frame 0:2", "frame 1:2", "end NEXT");
				step(() => clip.prev(), "begin PREV", "frame 0:0 hidden", "frame 0:1", "frame 1:0 hidden", "frame 1:1", "end PREV");
				Assert.True(clip.last());
				Assert.Equal(new[] { "begin LAST", "frame 0:2 hidden", "frame 0:3", "frame 1:2 hidden", "frame 1:3", "end LAST" }, rec.Until("end LAST"));
				// nothing after the last frame: the end of play, within NEXT, ends ClipPlayer's waiting command
				step(() => clip.next(), "begin NEXT", "end of play", "end NEXT");
				step(() => clip.prev(), "begin PREV", "frame 0:2", "frame 1:2", "end PREV");
				Assert.True(clip.play());
				Assert.Equal(new[] { "begin PLAY", "speed 1", "frame 0:3", "frame 1:3", "end of play", "speed 0", "end PLAY" }, rec.Until("end PLAY"));
				// ClipBufferController's FnPause hands the last buffered frame's spot: play goes on after it
				Assert.True(clip.pause(new RollbackInfo(buffered), true));
				Assert.Equal(new[] { "begin PAUSE", "end PAUSE" }, rec.Until("end PAUSE"));
				Assert.True(clip.play());
				Assert.Equal(new[] { "begin PLAY", "speed 1", "frame 0:2", "frame 1:2", "frame 0:3", "frame 1:3", "end of play", "speed 0", "end PLAY" }, rec.Until("end PLAY"));
			}
			finally
			{
				clip.close();
			}
		}
	}
}
