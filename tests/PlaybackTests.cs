// Issue 9: the player's parts that run without a WPF object: the frame queues, the buffer
// controller's resume rule, the dewarp menu's state changes, OSD anchors, screen layouts, and the
// playback commands through the storage stand-in (jobs 6, 9, 10, 16). The panes, the painter and
// ClipPlayer's command paths need a ScreenPane (an Image) and are checked by reading.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using sdk;
using solnevo;
using Xunit;

namespace tests
{
	public class PlaybackTests
	{
		static FrameElement Frame(int camera, uint tick, FRAME_TYPE type, int stream = 0)
		{
			FRAME f = FRAME.create();
			f._spot = new Spot(0, new Time(Clips.Day.AddMilliseconds(tick * 100)), tick);
			f._hostCamera = (byte)camera;
			f._streamId = (byte)stream;
			f._frameType = type;
			f._display = BOOL.TRUE;
			return new FrameElement(ref f);
		}
		const FRAME_TYPE P = (FRAME_TYPE)1;

		[Fact]
		public void FrameQueueKeepsOrderAndAfterADiscardTakesOnlyAKeyFrame()
		{
			var q = new FrameQueue(3);
			var k0 = Frame(0, 0, LiveFrameType.KEY);
			var p1 = Frame(0, 1, P);
			var x2 = Frame(0, 2, LiveFrameType.INTER_FLOAT);
			Assert.True(q.push(k0) && q.push(p1) && q.push(x2));
			Assert.False(q.push(Frame(0, 3, P)));            // full
			Assert.Same(p1, q.discardGoP().Single());          // keeps the key and X2 frames
			Assert.Same(k0, q.pop());
			Assert.Same(x2, q.pop());

			q = new FrameQueue(3);
			q.discard(false);
			Assert.False(q.push(Frame(0, 4, P)));
			Assert.False(q.push(Frame(0, 5, LiveFrameType.INTER_FLOAT))); // no key known yet
			Assert.True(q.push(Frame(0, 6, LiveFrameType.KEY)));
			Assert.False(q.Discard);
			Assert.True(q.push(Frame(0, 7, P)));
		}

		[Fact]
		public void FrameQueueMapPopsInArrivalOrderAndDropsFramesOfOtherStreams()
		{
			var m = new FrameQueueMap(4);
			m.setChannelStreamSet(new ChannelStreamSet(new ChannelSet { 0, 1 }));
			var a = Frame(1, 0, FRAME_TYPE.I);
			var b = Frame(0, 0, FRAME_TYPE.I);
			var c = Frame(0, 1, P);
			Assert.True(m.push(a) && m.push(b) && m.push(c));
			var otherStream = Frame(0, 2, P, stream: 1);
			var otherCamera = Frame(2, 2, FRAME_TYPE.I);
			Assert.False(m.push(otherStream));
			Assert.False(m.push(otherCamera));
			Assert.True(otherStream.Discard && otherCamera.Discard);
			m.push(FrameElement.End);

			Assert.Equal(0.5f, m.used(0));
			Assert.Same(c, m.last());                          // the End marker is skipped
			m.discardGoP(0, false);                            // camera 0 keeps its key frame only
			Assert.Same(a, m.pop());
			Assert.Same(b, m.pop());
			Assert.True(m.pop().IsEnd);
			Assert.Null(m.pop());
		}

		[Fact]
		public void BufferControllerDiscardsReloadedFramesUpToTheResumeSpot()
		{
			var cbc = new ClipBufferController() { Enabled = true };
			var resume = Frame(0, 2, P);
			Assert.True(cbc.update(resume.CameraSpot, isRollback: false));
			foreach (uint tick in new uint[] { 0, 1, 2 })
			{
				var f = Frame(0, tick, tick == 0 ? FRAME_TYPE.I : P);
				cbc.checkIn(f);
				Assert.True(f.Discard);
				Assert.True(cbc.Active);
			}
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
			Assert.True(d.applyMenuItem("MENU_DWSI_FILTER_CUBIC", null));
			Assert.Equal(sdk.G2FishEyeDefs.FILTER.CUBIC, d.Filter);
			Assert.True(d.applyMenuItem("MENU_DWSI_EPTZ", null));
			Assert.True(d.ePTZEnabled);
			Assert.True(d.applyMenuItem("MENU_DW_ORIGINAL_IMAGE", null));
			Assert.False(d.On);
			Assert.False(d.applyMenuItem("MENU_AR_ORIGINAL", null));
		}

		[Fact]
		public void OSDIsPlacedAtTheNineAnchors()
		{
			var box = new RectF(0f, 0f, 100f, 50f);
			var text = new RectF(0f, 0f, 20f, 10f);
			Assert.Equal(new RectF(0f, 0f, 20f, 10f), text.position(box, OSD_POSITION.LEFT_TOP));
			Assert.Equal(new RectF(40f, 20f, 60f, 30f), text.position(box, OSD_POSITION.CENTER));
			Assert.Equal(new RectF(80f, 40f, 100f, 50f), text.position(box, OSD_POSITION.RIGHT_BOTTOM));
			Assert.Equal(new sdk.Rect(45, 0, 55, 4), new sdk.Rect(0, 0, 10, 4).position(new sdk.Rect(0, 0, 100, 50), OSD_POSITION.TOP));
			Assert.Null(text.position(box, OSD_POSITION.UNDEFINED));
			// a watermark's position names the row first
			Assert.Equal(OSD_POSITION.LEFT_BOTTOM, (int)(OSD_POSITION)(OSD_WATER_MARK.POS)OSD_WATER_MARK.POS.BOTTOM_LEFT);
		}

		[Theory]
		[InlineData(1, 0)]
		[InlineData(4, 1)]
		[InlineData(5, 2)]
		[InlineData(16, 3)]
		[InlineData(17, 4)]
		[InlineData(256, 15)]
		[InlineData(257, -1)]
		[InlineData(0, -1)]
		public void LayoutIsTheNearestSquareThatHoldsThePanes(int panes, int layout)
		{
			Assert.Equal(layout, ScreenLayout.getNearestSquareLayoutFromPaneCount(panes));
			var l = new ScreenLayout(layout);
			Assert.Equal(layout >= 0, l.Valid && l.IsPredefined && l.PaneCount >= panes && l.Row == l.Column);
		}

		/// <summary>What the clip hands its player listener (ClipPlayer in the program).</summary>
		class Recorder : IClipPlayerListener
		{
			public readonly BlockingCollection<string> Events = new BlockingCollection<string>();
			public void onPlayerCommandBegin(STORAGE_PLAYBACK_CMD cmd) => Events.Add("begin " + cmd);
			public void onPlayerCommandEnd(STORAGE_PLAYBACK_CMD cmd) => Events.Add("end " + cmd);
			public void onPlayerEndOfPlay() => Events.Add("end of play");
			public void onPlayerError(PLAY_ERROR ec) => Events.Add("error " + ec);
			public void onPlayerFrameLoaded(FrameElement frame) => Events.Add($"frame {frame.HostCamera}:{frame.Tick}");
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
			var path = new ClipFileWriter().Site("Store").Camera(0, "Door")
				.Frames(0, Clips.Day, 4, intervalMs: 20, keyEvery: 2).Save(Path.Combine(Clips.Dir(), "p.clp"));
			var (clip, _, opened) = Clips.Open(path, null);
			Assert.True(opened);
			var rec = new Recorder();
			clip.setPlayerListener(rec);
			try
			{
				Assert.True(clip.first());
				Assert.Equal(new[] { "begin FIRST", "frame 0:0", "end FIRST" }, rec.Until("end FIRST"));
				Assert.True(clip.next());
				Assert.Equal(new[] { "begin NEXT", "frame 0:1", "end NEXT" }, rec.Until("end NEXT"));
				Assert.True(clip.play());
				Assert.Equal(new[] { "begin PLAY", "speed 1", "frame 0:2", "frame 0:3", "end of play", "speed 0", "end PLAY" }, rec.Until("end PLAY"));
			}
			finally
			{
				clip.close();
			}
		}
	}
}
