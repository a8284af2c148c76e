// The player's parts that run without a WPF object (jobs 6, 9, 10, 16): the frame queues, the
// buffer controller's resume rule, the dewarp menu's state changes, OSD anchors, screen layouts,
// and the playback commands through the storage stand-in. The panes, the painter and ClipPlayer
// need a ScreenPane (an Image): the tests make their calls in their order, the rest is read.
using System;
using System.Collections.Concurrent;
using System.IO;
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
		public void DewarpMenuItemsChangeTheDewarpState()
		{
			var d = new DewarpContext();
			Assert.True(d.applyMenuItem("MENU_DW_VIEW_QUAD", null));
			Assert.True(d.On);
			Assert.Equal(sdk.G2FishEyeDefs.VIEW.QUAD, d.View);
			Assert.True(d.applyMenuItem("MENU_DWSI_MOUNT_WALL", null));
			Assert.Equal(sdk.G2FishEyeDefs.MOUNT.WALL, d.Mount);
			Assert.True(d.applyMenuItem("MENU_DW_ORIGINAL_IMAGE", null));
			Assert.False(d.On);
			Assert.False(d.applyMenuItem("MENU_AR_ORIGINAL", null));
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
			public void onPlayerCommandBegin(STORAGE_PLAYBACK_CMD cmd) => Events.Add("begin " + cmd);
			public void onPlayerCommandEnd(STORAGE_PLAYBACK_CMD cmd) { Previous = (int)cmd; Events.Add("end " + cmd); }
			public void onPlayerEndOfPlay() => Events.Add("end of play");
			public void onPlayerError(PLAY_ERROR ec) => Events.Add("error " + ec);
			public void onPlayerFrameLoaded(FrameElement frame) => Events.Add($"frame {frame.HostCamera}:{frame.Tick}" + (frame.Display ? "" : " hidden"));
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
				step(() => clip.next(), "begin NEXT", "frame 0:2", "frame 1:2", "end NEXT");
				step(() => clip.prev(), "begin PREV", "frame 0:0 hidden", "frame 0:1", "frame 1:0 hidden", "frame 1:1", "end PREV");
				Assert.True(clip.last());
				Assert.Equal(new[] { "begin LAST", "frame 0:2 hidden", "frame 0:3", "frame 1:2 hidden", "frame 1:3", "end LAST" }, rec.Until("end LAST"));
				// nothing after the last frame: the end of play, within NEXT, ends ClipPlayer's waiting command
				step(() => clip.next(), "begin NEXT", "end of play", "end NEXT");
				step(() => clip.prev(), "begin PREV", "frame 0:2", "frame 1:2", "end PREV");
				Assert.True(clip.play());
				Assert.Equal(new[] { "begin PLAY", "speed 1", "frame 0:3", "frame 1:3", "end of play", "speed 0", "end PLAY" }, rec.Until("end PLAY"));
			}
			finally
			{
				clip.close();
			}
		}
	}
}
