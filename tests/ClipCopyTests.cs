using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using sdk;
using solnevo;
using Xunit;

namespace tests
{
	/// <summary>
	/// ClipCopier copies the open clip to new protected clip files through the storage
	/// stand-in, driven as ClipCopyWindow drives it (CopyWindow).
	/// </summary>
	[Collection("DataContext")]
	public class ClipCopyTests
	{
		static readonly ChannelSet Cams02 = new ChannelSet(new[] { 0, 2 });

		static Scope Span(int fromMs, int toMs) => new Scope(new Spot(new Time(Clips.Day.AddMilliseconds(fromMs))), new Spot(new Time(Clips.Day.AddMilliseconds(toMs))));

		/// <summary>
		/// ClipCopyWindow's side of a copy of cameras 0 and 2 with the password "newpw" typed (and the
		/// player path VersionInfo gives, internal: ClipPlayer), as
		/// startClipCopy and startClipCopyImpl set it up: the writer and the copier with the window's
		/// handlers, which reach the window's thread as the window's do (Dispatcher.Invoke waits for it,
		/// BeginInvoke does not); the user confirms the measured sections. The thread that calls Run
		/// is the window's: it pumps (DispatcherPump.doEvents) until the copier is done.
		/// </summary>
		sealed class CopyWindow
		{
			private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
			public readonly ClipCopier Copier;
			public readonly List<string> Sections = new List<string>();
			private Action _storing;

			public CopyWindow(Clip clip, string path, Scope scope, ulong splitSize = ClipCopyOption.PRESET.SPLIT_SIZE.SZ_003_GB)
			{
				var writer = new MetaDataWriter(clip, clip.PrivacyContext, new MetaDataWriterOption(path, scope, null, Cams02, UInt32.MinValue))
				{
					FnOnPhaseUpdate = phase => invoke(() => { }),
					FnOnProgressUpdate = (step, percent) => invoke(() => { }),
				};
				var option = new ClipCopyOption
				{
					Cameras = Cams02, Scope = scope, Path = path, Password = clip.reviseClipPassword("newpw"),
					PlayerPath = "ClipPlayer", Slice = true, MaxFileSize = splitSize,
				};
				Copier = new ClipCopier(clip, clip.PrivacyContext, option)
				{
					FnOnPhaseUpdate = phase => _queue.Add(() => { }),
					FnOnProgressUpdate = (step, percent) =>
					{
						var storing = step == ClipCopier.PHASE.CLIP_COPY_VIDEO_STORE ? Interlocked.Exchange(ref _storing, null) : null;
						if (storing != null) _queue.Add(storing);
						_queue.Add(() => { });
						if (storing != null) YieldK.create(() => Copier.PauseRequested || Copier.Paused, true, 10000);
					},
					FnOnScopeUpdated = updated => invoke(() => { }),
					FnOnMeasuringCompleted = (name, measured) => { bool ok = false; invoke(() => ok = true); return ok; },
					FnOnSectionFinished = (section, measured) => { Sections.Add(section); return false; },
					MetaDataWriter = writer,
				};
			}

			private void invoke(Action action)
			{
				using var done = new ManualResetEventSlim();
				_queue.Add(() => { action(); done.Set(); });
				done.Wait();
			}

			/// <summary>DispatcherPump.doEvents on the window's thread.</summary>
			public void DoEvents(Func<bool> fnBreak)
			{
				while (!fnBreak())
					if (_queue.TryTake(out var action, 1)) action();
			}

			public void Run()
			{
				Copier.start();
				DoEvents(() => Copier.Done);
			}

			/// <summary>
			/// action reaches the window's thread just before the first progress of the copy storing
			/// its data; the storage stores nothing more until action has asked for a pause (a slow
			/// disk, so that the pause finds the copy storing).
			/// </summary>
			public void OnceStoring(Action action) => _storing = action;
		}

		/// <summary>The clip opened and indexed, with the object "door" masked on camera 0's frame 3.</summary>
		static Clip Source(string dir, ClipFileWriter writer = null)
		{
			var source = (writer ?? Clips.ThreeCameras()).Expiry(new Time(DateTime.Now.AddYears(1)));
			var (clip, _, opened) = Clips.Open(source.Save(Path.Combine(dir, "src.clp")), "pw");
			Assert.True(opened);
			Clips.LoadFrames(clip);
			var ctx = clip.PrivacyContext;
			var door = new PrivacyObject("door", new Color(255, 9, 9, 9), 0, false);
			Assert.True(ctx.addObject(door, true));
			Assert.True(ctx.setMask(door, 3, new PrivacyMask(new RectF(0.1f, 0.1f, 0.5f, 0.5f), ctx.spotByIndex(0, 3, true)), true));
			return clip;
		}

		[Fact]
		public void CopiesTwoCamerasOverPartOfTheScopeWithTheMasks()
		{
			var dir = Clips.Dir();
			var clip = Source(dir);
			var target = Path.Combine(dir, "copy.clp");
			var window = new CopyWindow(clip, target, Span(200, 600));
			window.Run();
			Assert.True(window.Copier.Result);
			clip.close();

			// opened with the password typed in the window, which also reads the expiry info (ClipReader)
			var (copy, _, opened) = Clips.Open(target, "newpw");
			Assert.True(opened);
			Assert.NotNull(copy.getTimeExpirationInfo("newpw"));
			Assert.Equal(new[] { 0, 2 }, copy.Cameras.ToArray());
			Clips.LoadFrames(copy);
			Assert.Equal((new Time(Clips.Day.AddMilliseconds(200)), new Time(Clips.Day.AddMilliseconds(600))),
				(copy.Scope.Begin.Time, copy.PrivacyContext.lastSpot(0, true).Time));
			PrivacyTests.ReadBack(copy);
			var door2 = copy.PrivacyContext.objects(0, true).Single();
			Assert.Equal("door", door2.Name);
			Assert.Equal(new RectF(0.1f, 0.1f, 0.5f, 0.5f), copy.PrivacyContext.mask(door2, 1, true));	// frame 3 is the copy's frame 1
			copy.close();
		}

		[Fact]
		public void ALicencePauseAndResumeFinishACopySplitBySize()
		{
			// 4 MiB frames on cameras 0 and 2: 80 MiB to copy, split at the smallest preset
			var dir = Clips.Dir();
			var clip = Source(dir, new ClipFileWriter().Site("Store").Password("pw").Camera(0, "Door").Camera(1, "Till").Camera(2, "Yard")
				.Frames(0, Clips.Day, 10, width: 1024, height: 1024).Frames(1, Clips.Day, 10).Frames(2, Clips.Day, 10, width: 1024, height: 1024)
				.OriginalBegin(new Spot(0, new Time(Clips.Day), 0)));
			var target = Path.Combine(dir, "copy.clp");
			var window = new CopyWindow(clip, target, Span(0, 900), ClipCopyOption.PRESET.SPLIT_SIZE.SZ_064_MB);
			var copier = window.Copier;
			window.OnceStoring(() =>
			{
				// MainWindow.pauseForLicence: ClipCopyWindow.pause (pauseClipCopy); then, the licence back, resume (resumeClipCopy)
				copier.pauseAndSync(true);
				var written = new FileInfo(copier.CurrentSectionPath).Length;
				Thread.Sleep(100);
				Assert.Equal(written, new FileInfo(copier.CurrentSectionPath).Length);
				Assert.True(copier.Paused);
				copier.resume(true);
			});
			window.Run();

			Assert.True(copier.Result);
			var files = new[] { Path.Combine(dir, "copy_1.clp"), Path.Combine(dir, "copy_2.clp") };
			Assert.Equal(files, window.Sections);
			Assert.False(File.Exists(target));
			clip.close();
			var (last, _, opened) = Clips.Open(files[1], "newpw");
			Assert.True(opened);
			Clips.LoadFrames(last);
			Assert.Equal(5, last.PrivacyContext.frameCount(0));
			last.close();
		}

		[Fact]
		public void CancelMidwayRemovesThePartialFile()
		{
			var dir = Clips.Dir();
			var clip = Source(dir);
			var window = new CopyWindow(clip, Path.Combine(dir, "copy.clp"), Span(0, 900));
			var copier = window.Copier;
			string partial = null;
			window.OnceStoring(() =>
			{
				// the Cancel button (ClipCopyWindow.cancelClipCopy): pause and wait, the user confirms, cancel
				copier.pause(true);
				window.DoEvents(() => copier.checkPaused());
				partial = copier.CurrentSectionPath;
				Assert.True(File.Exists(partial));
				YieldK.create(() => copier.Paused, true, 10000);	// while the user reads the question
				Assert.True(copier.Paused);
				copier.cancel(false, true);
			});
			window.Run();

			Assert.False(copier.Result);
			Assert.Equal(ClipCopier.ERROR.CLIP_COPY_ERR_CANCELED, copier.Error);
			Assert.False(File.Exists(partial));
			clip.close();
		}

		[Fact]
		public void CopyErrorsAreMappedByErrorMessage()
		{
			var dir = Clips.Dir();
			var clip = Source(dir);
			var window = new CopyWindow(clip, Path.Combine(dir, "missing", "copy.clp"), Span(0, 900));
			window.Run();

			// the masks' metadata for a target that can't be written fails first: the window (onClipCopyDone)
			// then shows the writer's error
			Assert.False(window.Copier.Result);
			Assert.Equal(ClipCopier.ERROR.META_DATA_WRITER, window.Copier.Error);
			var writerError = window.Copier.MetaDataWriter.Error;
			Assert.Equal(MetaDataWriter.ERROR.FAILED_MEASURE_BEGIN, (int)writerError);
			Assert.Equal(296, ErrorMessage.toStringCode((MetaDataWriter.ERROR)writerError));
			clip.close();
		}
	}
}
