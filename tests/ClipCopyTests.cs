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
	/// ClipCopier copies the open clip to new protected clip files through the storage
	/// stand-in (jobs 17, 19), driven as ClipCopyWindow drives it (the window answers the scope
	/// choice and the measured sections; here the copy takes them as they are).
	/// </summary>
	[Collection("DataContext")]
	public class ClipCopyTests
	{
		static readonly ChannelSet Cams02 = new ChannelSet(new[] { 0, 2 });

		static Scope Span(int fromMs, int toMs) => new Scope(new Spot(new Time(Clips.Day.AddMilliseconds(fromMs))), new Spot(new Time(Clips.Day.AddMilliseconds(toMs))));

		static ClipCopier Copier(Clip clip, string target, Scope scope, ulong maxFileSize = 0)
		{
			// the password typed, revised as ClipCopyWindow.startClipCopy revises it
			var option = new ClipCopyOption(Cams02, scope, target, clip.reviseClipPassword("newpw"), "player.exe", maxFileSize > 0, maxFileSize);
			return new ClipCopier(clip, clip.PrivacyContext, option)
			{
				MetaDataWriter = new MetaDataWriter(clip, clip.PrivacyContext, new MetaDataWriterOption(target, scope, null, Cams02)),
			};
		}

		static void Run(ClipCopier copier)
		{
			copier.start();
			YieldK.create(() => copier.Done, true, 20000);
			Assert.True(copier.Done);
		}

		static Clip Source(string dir)
		{
			var (clip, _, opened) = Clips.Open(Clips.ThreeCameras().Expiry(new Time(Clips.Day.AddYears(1))).Save(Path.Combine(dir, "src.clp")), "pw");
			Assert.True(opened);
			Clips.LoadFrames(clip);
			return clip;
		}

		/// <summary>Pauses the copy at its first progress while its data is stored.</summary>
		static void PauseWhenStoring(ClipCopier copier)
		{
			int once = 0;
			copier.FnOnProgressUpdate = (step, percent) =>
			{
				if (step == ClipCopier.PHASE.CLIP_COPY_VIDEO_STORE && System.Threading.Interlocked.Exchange(ref once, 1) == 0)
					copier.pause(false);
			};
		}

		[Fact]
		public void CopiesTwoCamerasOverPartOfTheScopeWithTheMasks()
		{
			var dir = Clips.Dir();
			var clip = Source(dir);
			var ctx = clip.PrivacyContext;
			var door = new PrivacyObject("door", new Color(255, 9, 9, 9), 0, false);
			Assert.True(ctx.addObject(door, true));
			Assert.True(ctx.setMask(door, 3, new PrivacyMask(new RectF(0.1f, 0.1f, 0.5f, 0.5f), ctx.spotByIndex(0, 3, true)), true));
			var target = Path.Combine(dir, "copy.clp");
			var copier = Copier(clip, target, Span(200, 600));
			Run(copier);
			Assert.True(copier.Result);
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
		public void CopySplitBySizePausesAndResumes()
		{
			var dir = Clips.Dir();
			var clip = Source(dir);
			var target = Path.Combine(dir, "copy.clp");
			var copier = Copier(clip, target, Span(0, 900), 1024);
			var sections = new List<string>();
			copier.FnOnSectionFinished = (path, measured) => { sections.Add(path); return true; };
			PauseWhenStoring(copier);

			copier.start();
			YieldK.create(() => copier.checkPaused(), true, 10000);
			Assert.True(copier.checkPaused());
			var written = new FileInfo(copier.CurrentSectionPath).Length;
			System.Threading.Thread.Sleep(100);
			Assert.Equal(written, new FileInfo(copier.CurrentSectionPath).Length);
			Assert.False(copier.Done);
			copier.resume(false);
			YieldK.create(() => copier.Done, true, 20000);

			Assert.True(copier.Result);
			var files = Enumerable.Range(1, 5).Select(k => Path.Combine(dir, $"copy_{k}.clp")).ToArray();
			Assert.Equal(files, sections);
			Assert.All(files, f => Assert.True(File.Exists(f)));
			Assert.False(File.Exists(target));
			clip.close();
			var (last, _, opened) = Clips.Open(files[4], "newpw");
			Assert.True(opened);
			Clips.LoadFrames(last);
			Assert.Equal(2, last.PrivacyContext.frameCount(0));
			last.close();
		}

		[Fact]
		public void CancelMidwayRemovesThePartialFile()
		{
			var dir = Clips.Dir();
			var clip = Source(dir);
			var copier = Copier(clip, Path.Combine(dir, "copy.clp"), Span(0, 900));
			PauseWhenStoring(copier);

			copier.start();
			YieldK.create(() => copier.checkPaused(), true, 10000);
			var partial = copier.CurrentSectionPath;
			Assert.True(File.Exists(partial));
			copier.cancel(false, false);
			YieldK.create(() => copier.Done, true, 10000);

			Assert.True(copier.Done);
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
			var copier = Copier(clip, Path.Combine(dir, "missing", "copy.clp"), Span(0, 900));
			Run(copier);

			// the storage can't create the file (its error 13, generation 3): V3 code 13 is -30
			Assert.False(copier.Result);
			Assert.Equal(-30, copier.Error);
			Assert.Equal(270, ErrorMessage.toStringCode((ClipCopier.ERROR)copier.Error));	// STR.FILE_IO_FAILED
			clip.close();
		}
	}
}
