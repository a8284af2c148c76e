using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using sdk;
using Xunit;

namespace tests
{
	/// <summary>
	/// Job 29: live watch, PTZ, two-way audio and admin through Watch, AudioWrapper and Admin on the
	/// watch, audio and admin stand-ins (stubs/native/watch.c, audio.c, admin.c); the results reach a
	/// TaldetecClientListener through the callbacks registered with the sdk classes.
	/// </summary>
	public class SdkLiveTests
	{
		// the recorder the stand-ins connect to, by name (they keep its alarm outputs in a file named after it): one per run
		static readonly string Host = "recorder-" + Guid.NewGuid().ToString("N");

		/// <summary>Writes what reaches it as lines; Next takes the next line with a prefix.</summary>
		class Client : TaldetecClientListener
		{
			readonly BlockingCollection<string> _got = new BlockingCollection<string>();
			public LPLISTENER_FUNC[] Callbacks;

			public string Next(string prefix)
			{
				string s;
				while (_got.TryTake(out s, 5000))
					if (s.StartsWith(prefix)) return s;
				return null;
			}

			public void watch_onConnected() { _got.Add("watch connected"); }
			public void watch_onDisconnected(int reason) { _got.Add("watch disconnected " + reason); }
			public void watch_onFrameLoaded(IntPtr frameInfo)
			{
				var f = Marshal.PtrToStructure<PARAMWS_FRAMEINFO>(frameInfo);
				_got.Add($"frame {f._hostcamera} {f._frameType} {f._cxImage}x{f._cyImage} {f._szBuffer} {Marshal.ReadByte(f._lpBuffer)}");
			}
			public void watch_onStatusLoaded(IntPtr status)
			{
				var s = Marshal.PtrToStructure<WATCH_NETSTATUS>(status);
				_got.Add($"status {s._szSiteDesc} {s._szCameraDesc[2]._value} live {string.Concat(s._camStatus.Take(s._cameraCount))}");
			}
			public void admin_onConnected() { _got.Add("admin connected"); }
			public void admin_onDisconnected(int reason) { _got.Add("admin disconnected " + reason); }
			public void admin_onAlarmOutStatusChanged(int index, ADMIN_ALARM_OUT_STATUS newStatus) { _got.Add($"alarm out {index} {(int)newStatus}"); }

			public void search_onConnected() { }
			public void search_onDisconnected(int reason) { }
			public void search_onFrameLoaded(IntPtr ptrChannel, IntPtr ptrFrameInfo) { }
			public void search_onNoFrameLoaded(IntPtr wParam, IntPtr lParam) { }
			public void search_onEndOfPlay(IntPtr wParam, IntPtr lParam) { }
			public void search_onRecordedDateLoaded(IntPtr ptrChannel, IntPtr ptrDateInfo) { }
			public void search_onSearchRecordedTimeRecLoaded(IntPtr ptrChannel, IntPtr ptrTimeMinInfo) { }
			public void search_playbackStopped() { }
			public void search_playbackRequested() { }
			public void backToLive() { }
			public void search_onPlayspeedChanged(int speed) { }
			public DateTime lastGoToTime() { return DateTime.MinValue; }
			public void audio_onConnected() { }
			public void audio_onDisconnected(int reason) { }
			public void audio_onSpeakerOpened() { }
			public void audio_onSpeakerClosed() { }
			public void audio_onMicOpened() { }
			public void audio_onMicClosed() { }
			public void audio_onSpeakerChanged() { }
			public void switchMode(uint mode, bool stopPlayback) { }
		}

		static int Reason(IntPtr lParam) { return (int)Marshal.PtrToStructure<PARAM_DISCONNECT>(lParam)._reason; }

		/// <summary>A Watch whose callbacks go to the client, connected and with its product info.</summary>
		static Watch Connect(Client c)
		{
			var w = new Watch();
			w.startup(4);
			c.Callbacks = new LPLISTENER_FUNC[] {
				(h, wp, lp) => c.watch_onConnected(),
				(h, wp, lp) => c.watch_onDisconnected(Reason(lp)),
				(h, wp, lp) => c.watch_onFrameLoaded(lp),
				(h, wp, lp) => c.watch_onStatusLoaded(lp) };
			w.registerCallback(WATCH_CALLBACK.ON_CONNECTED_WATCH, c.Callbacks[0]);
			w.registerCallback(WATCH_CALLBACK.ON_DISCONNECTED_WATCH, c.Callbacks[1]);
			w.registerCallback(WATCH_CALLBACK.ON_FRAME_LOADED, c.Callbacks[2]);
			w.registerCallback(WATCH_CALLBACK.ON_STATUS_LOADED, c.Callbacks[3]);
			Assert.True(w.connect("shop", Host, "admin", "1234", 8016));
			Assert.Equal("watch connected", c.Next("watch"));
			w.buildProductInfo();
			return w;
		}

		[Fact]
		public void WatchConnectsShowsTheChosenCamerasAndDisconnects()
		{
			var c = new Client();
			using var w = Connect(c);
			Assert.Equal((4, 2, true, (ushort)8016), (w.ProductInfo.Device.CameraCount, w.ProductInfo.Device.AlarmOutCount,
				w.ProductInfo.General.WatchAudio, w.ProductInfo.Network.WatchPort));

			w.setCameraList(new ChannelSet(new[] { 0, 2 }));
			Assert.Equal("frame 0 I 64x48 12288 0", c.Next("frame"));
			Assert.Equal("frame 2 I 64x48 12288 0", c.Next("frame"));
			w.sendRequestCheck();
			Assert.Equal("status shop Camera 3 live 1010", c.Next("status"));
			Assert.True(w.setStreamSet(new ChannelStreamSet(new byte[] { 0x01, 0x00, 0x02 })));	// camera 2 on its second stream
			Assert.True(w.getStreamSet().ContainsChannel(2));

			w.disconnect(true);
			Assert.Equal("watch disconnected 0", c.Next("watch"));
			Assert.False(w.isConnected());
		}

		[Fact]
		public void PtzMovesTheViewOfAPtzCamera()
		{
			var c = new Client();
			using var w = Connect(c);
			Assert.True(w.hasAuthorityForPTZ() && w.getUsePTZ(0));
			Assert.False(w.getUsePTZ(3));
			w.setCameraList(new ChannelSet(0));
			Assert.EndsWith(" 0", c.Next("frame"));

			// The picture is a window on the scene (u*4 + v*16): pan right 3 steps, then tilt down 1.
			w.setPtz(2, 0, 3);
			Assert.Equal("frame 0 I 64x48 12288 12", c.Next("frame"));
			w.setPtz(4, 0, 1);
			Assert.Equal("frame 0 I 64x48 12288 28", c.Next("frame"));
		}

		[Fact]
		public void AudioListensAndTalksThroughWatchOrItsOwnConnection()
		{
			var c = new Client();
			using var w = Connect(c);
			using var a = new AudioWrapper(IntPtr.Zero, w);
			Assert.True(a.Unified);
			a.registerWatchAudioCallbacks();
			Assert.True(a.connect(Host, "admin", "1234", 8016, 3));
			Assert.True(a.enableSpeaker());
			Assert.Equal("frame 2 WIS_AUDIO 0x0 320 0", c.Next("frame"));
			Assert.True(a.changeIndex(2));
			Assert.Equal("frame 1 WIS_AUDIO 0x0 320 0", c.Next("frame"));
			Assert.Throws<InvalidOperationException>(() => a.sendAudioData(new byte[320]));

			a.CameraNoForAudio = 1;
			Assert.True(a.enableMic());
			Assert.True(SpinWait.SpinUntil(() => a.AudioCodecInfo._samplesPerSec == 8000, 5000));
			Assert.True(a.sendAudioData(new byte[320]));

			using var own = new AudioWrapper(IntPtr.Zero, null);
			Assert.True(own.connect(Host, "admin", "1234", 8016, 2));
			Assert.True(SpinWait.SpinUntil(own.isConnected, 5000));
			Assert.True(own.changeIndex(4));
			Assert.True(own.enableSpeaker());
			own.disconnect();
			Assert.True(SpinWait.SpinUntil(() => own.Channel == Const.INVALID_CHANNEL, 5000));
		}

		[Fact]
		public void AdminReportsTheAlarmOutputsSwitchedThroughWatch()
		{
			var c = new Client();
			using var w = Connect(c);
			using var admin = new Admin();
			admin.startup(1);
			var callbacks = new LPLISTENER_FUNC[] {
				(h, wp, lp) => c.admin_onConnected(),
				(h, wp, lp) => c.admin_onDisconnected(Reason(lp)),
				(h, wp, lp) => c.admin_onAlarmOutStatusChanged((int)wp, (ADMIN_ALARM_OUT_STATUS)(int)lp) };
			for (int kind = 0; kind < callbacks.Length; kind++)
				admin.registerCallback(admin.Handle, (ADMIN_CALLBACK)kind, callbacks[kind]);

			Assert.True(w.setAlarmOut(1, true));
			Assert.True(admin.connect("", Host, "admin", "1234", 8016, 8016));
			Assert.Equal("admin connected", c.Next("admin"));
			admin.requestStatus();
			Assert.Equal("alarm out 1 1", c.Next("alarm out 1"));
			admin.disconnect();
			Assert.Equal("admin disconnected 0", c.Next("admin"));
			GC.KeepAlive(callbacks);
		}

		[Fact]
		public void AFinalizedAdminOrAudioLeavesTheHandleTakenNextAlone()
		{
			// the next one made takes the freed handle; disposing the finalized one must not free it again
			var admin = new Admin();
			admin.finalize();
			using var nextAdmin = new Admin();
			admin.Dispose();
			nextAdmin.startup(1);
			Assert.True(nextAdmin.connect("", Host, "admin", "1234", 8016, 8016));

			var audio = new Audio(IntPtr.Zero);
			audio.finalizeImpl();
			using var nextAudio = new Audio(IntPtr.Zero);
			audio.Dispose();
			Assert.True(nextAudio.connect("", Host, "admin", "1234", 8016));
		}

		[Fact]
		public void CallsWithoutAConnectionDoNothing()
		{
			using var w = new Watch();
			w.startup(1);
			Assert.False(w.connect("", "", "admin", "1234", 8016));
			Assert.False(w.setAlarmOut(0, true));
			Assert.Null(w.getStreamSet());
			Assert.False(w.isConnected());

			using var a = new AudioWrapper(IntPtr.Zero, null);
			Assert.False(a.enableSpeaker());
			Assert.False(a.changeIndex(1));
		}
	}
}
