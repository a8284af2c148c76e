using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using sdk;
using solnevo;
using Xunit;

namespace tests
{
	/// <summary>
	/// Objects and masks in PrivacyContext, their range operations, and their metadata
	/// written by MetaDataWriter and parsed back by MetaDataReader.
	/// </summary>
	[Collection("DataContext")]
	public class PrivacyTests
	{
		static PrivacyMask Mask(PrivacyContext ctx, int ch, int fidx, float l, float t, float r, float b)
			=> new PrivacyMask(new RectF(l, t, r, b), ctx.spotByIndex(ch, fidx, true), false);

		static void Near(RectF e, RectF a) => Assert.True(new[] { e.Left - a.Left, e.Top - a.Top, e.Right - a.Right, e.Bottom - a.Bottom }.All(d => System.Math.Abs(d) < 1e-5), $"{e} != {a}");

		static (Clip, PrivacyContext) Loaded(string path, string password)
		{
			var (clip, _, opened) = Clips.Open(path, password);
			Assert.True(opened);
			Clips.LoadFrames(clip);
			return (clip, clip.PrivacyContext);
		}

		/// <summary>
		/// MetaDataReader.load on the opened clip (header version 3: elements up to a zero length), then its parse
		/// and reflect, step by step (load, parse and reflect read Preference). The queue between load and parse is
		/// private and parse's version check reads VersionInfo, internal to the program: each element goes straight
		/// to parseObject and addResult.
		/// </summary>
		public static void ReadBack(Clip clip)
		{
			var reader = new MetaDataReader(clip, manualStart: true);
			var ctx = clip.PrivacyContext;
			int index = 0;
			reader.setPhase(MetaDataReader.PHASE.LOADING, true);
			Assert.True(clip.beginReadPrivacyMetaElements(true).Item1);
			for (ulong length; (length = clip.getPrivacyMetaElementLength(true)) > 0;)
			{
				var buf = new char[length + 1];
				Assert.True(clip.readPrivacyMetaElement(buf));
				var json = JsonConvert.DeserializeObject<JsonPrivacyClipInfo>(new string(buf));
				Assert.Equal("PrivacyMaskInfoForClip", json.Magic);
				var (result, error) = reader.parseObject(index++, json);
				Assert.Equal(MetaDataReader.ERROR.NONE, error);
				Assert.True(reader.addResult(result, true));
			}
			Assert.Equal(103, clip.getLastError(true));	// no more elements
			Assert.True(clip.endReadPrivacyMetaElements(true).Item1);
			reader.FinishedLoading = true;
			reader.batchSetChannelResultsStatus(MetaDataReader.ChannelResults.STATUS.READY, true);
			bool clipWide = false;
			foreach (int ch in ctx.ChannelSet)
			{
				var cr = reader.results(ch, true);
				if (cr == null) continue;
				reader.setPhase(MetaDataReader.PHASE.REFLECTING, true);
				var ordered = cr.IndexResultMap.OrderBy(kv => kv.Key).Select(kv => kv.Value).ToList();
				using (var cache = new ScopedDataContextChannel(ch))
				{
					Assert.True(ctx.clearObjectIndicesOp(ch, cache.PCh));
					Assert.True(ctx.setReversed(ch, ordered[0].ChannelReversed, true));
					if (!clipWide)
					{
						clipWide = true;
						var r = ordered[0];
						ctx.setSpotInclusion(r.SpotInclusion); ctx.setTickInclusion(r.TickInclusion); ctx.setMetaDataVersion(r.MetaDataVersion); ctx.setMagic(r.Magic); ctx.setSelected(r.SelectedCamera);
					}
					foreach (var r in ordered.Where(r => r.Object != null))
						Assert.True(ctx.addObjectIndex(cache.PCh, r.Object, true));
				}
				cr.setStatus(MetaDataReader.ChannelResults.STATUS.DONE, true);
			}
			Assert.True(reader.ReflectionDone);
		}

		[Fact]
		public void ObjectsAndMasksWrittenIntoAClipAreReadBackIntoAFreshContext()
		{
			var dir = Clips.Dir();
			var path = Clips.ThreeCameras().Save(Path.Combine(dir, "a.clp"));
			var target = Path.Combine(dir, "b.clp");
			File.Copy(path, target);
			var (clip, ctx) = Loaded(path, "pw");
			var door = new PrivacyObject("#1-1", new Color(255, 200, 10, 10), 0, false);
			Assert.True(ctx.addObject(door, true));
			Assert.True(ctx.setMask(door, 3, Mask(ctx, 0, 3, 0.1f, 0.2f, 0.3f, 0.4f), true));
			Assert.True(ctx.setMask(door, 4, Mask(ctx, 0, 4, 0.2f, 0.2f, 0.4f, 0.4f), true));
			Assert.True(ctx.setReversed(1, true, true));

			var writer = new MetaDataWriter(clip, ctx, new MetaDataWriterOption(target, new Scope(ctx.firstSpot(0, true), ctx.lastSpot(2, true)), null, clip.Cameras));
			writer.start();
			sdk.YieldK.create(() => writer.Done, true, 10000);
			Assert.True(writer.Result);
			clip.close();

			var (copy, fresh) = Loaded(target, "pw");
			ReadBack(copy);
			Assert.True(fresh.reversed(1, true));
			Assert.False(fresh.reversed(0, true));
			var door2 = fresh.objects(0, true).Single();
			Assert.Equal(("#1-1", door.Color), (door2.Name, door2.Color));
			Assert.Equal(new RectF(0.1f, 0.2f, 0.3f, 0.4f), fresh.mask(door2, 3, true));
			Assert.Equal(new RectF(0.2f, 0.2f, 0.4f, 0.4f), fresh.mask(door2, 4, true));
			Assert.True(fresh.mask(door2, 5, true).empty());
			copy.close();
		}

		[Fact]
		public void MetadataWithNoElementsIsParsedToTheEnd()
		{
			var dir = Clips.Dir();
			var path = Clips.ThreeCameras().Save(Path.Combine(dir, "a.clp"));
			var target = Path.Combine(dir, "b.clp");
			File.Copy(path, target);
			var (clip, _) = Loaded(path, "pw");
			Assert.True(clip.setPrivacyMetaContextTargetFilePath(target) && clip.beginWritePrivacyMetaElements(1024, 0));
			Assert.True(clip.endWritePrivacyMetaElements().Item1);	// begun and ended with no element
			clip.close();

			// MetaDataReader.load met a zero length at once, so it only set FinishedLoading; a parser runs parse
			var (copy, _) = Loaded(target, "pw");
			Assert.Equal((int)FileFormat.DATA_MASK_STRING_TABLE_VERSION_3, copy.MetaHeaderVersion);
			var reader = new MetaDataReader(copy, manualStart: true) { FinishedLoading = true };
			var parse = System.Threading.Tasks.Task.Run(() => reader.parse());
			Assert.True(parse.Wait(5000));
			Assert.True(parse.Result);
			copy.close();
		}

		[Fact]
		public void AnOldestFormatElementWithANullMaskEntryKeepsItsOtherMasks()
		{
			var (clip, ctx) = Loaded(Clips.ThreeCameras().Save(Path.Combine(Clips.Dir(), "a.clp")), "pw");
			var json = JsonConvert.DeserializeObject<JsonPrivacyClipInfo>("{\"Masks\":[{\"channel\":0,\"totalFrames\":10,\"channelMasks\":"
				+ "[{\"name\":\"#1-1\",\"maskBoxes\":[null,{\"index\":3,\"l\":0.1,\"t\":0.2,\"r\":0.3,\"b\":0.4}]}]}]}");
			Assert.Equal(MetaDataReader.ERROR.NONE, new MetaDataReader(clip, manualStart: true).parseClip(json));
			Assert.Equal(new RectF(0.1f, 0.2f, 0.3f, 0.4f), ctx.mask(ctx.objects(0, true).Single(), 3, true));
			clip.close();
		}

		[Fact]
		public void MasksAreInterpolatedAndRemovedOverARange()
		{
			var (clip, ctx) = Loaded(Clips.ThreeCameras().Save(Path.Combine(Clips.Dir(), "a.clp")), "pw");
			var obj = new PrivacyObject("car", new Color(255, 0, 255, 0), 0, false);
			Assert.True(ctx.addObject(obj, true));
			Assert.True(ctx.setMask(obj, 2, Mask(ctx, 0, 2, 0.0f, 0.0f, 0.2f, 0.2f), true));
			Assert.True(ctx.setMask(obj, 6, Mask(ctx, 0, 6, 0.4f, 0.4f, 0.6f, 1.0f), true));

			Assert.True(ctx.interpolateMasks(obj, new IndexRange(2, 6)));
			Near(new RectF(0.1f, 0.1f, 0.3f, 0.4f), ctx.mask(obj, 3, true));
			Near(new RectF(0.2f, 0.2f, 0.4f, 0.6f), ctx.mask(obj, 4, true));
			Assert.True(ctx.mask(obj, 7, true).empty());
			Assert.False(ctx.interpolateMasks(obj, new IndexRange(6, 8)));	// no mask at frame 8

			Assert.True(ctx.removeMasks(obj, new IndexRange(3, 6)));
			Assert.True(new[] { 3, 4, 5, 6 }.All(i => ctx.mask(obj, i, true).empty()));
			Assert.Equal(new RectF(0.0f, 0.0f, 0.2f, 0.2f), ctx.mask(obj, 2, true));
			clip.close();
		}

		[Fact]
		public void MaskSetBySpotLandsOnTheFrameOfTheObjectsCamera()
		{
			// camera 1 runs on past camera 0: its frame 12 has no frame of camera 0 at that spot
			var (clip, ctx) = Loaded(Clips.ThreeCameras().Frames(1, Clips.Day.AddSeconds(1), 5).Save(Path.Combine(Clips.Dir(), "a.clp")), "pw");
			ctx.setSelected(0, true);
			var till = new PrivacyObject("till", new Color(255, 0, 0, 255), 1, false);
			Assert.True(ctx.addObject(till, true));
			Assert.True(ctx.setMask(till, ctx.spotByIndex(1, 12, true), Mask(ctx, 1, 12, 0.1f, 0.1f, 0.5f, 0.5f), true));
			Assert.Equal(new RectF(0.1f, 0.1f, 0.5f, 0.5f), ctx.mask(till, 12, true));
			clip.close();
		}

		[Fact]
		public void DuplicateObjectNameIsRefusedOnItsChannel()
		{
			var (clip, ctx) = Loaded(Clips.ThreeCameras().Save(Path.Combine(Clips.Dir(), "a.clp")), "pw");
			Assert.True(ctx.addObject(new PrivacyObject("a", new Color(255, 1, 2, 3), 0, false), true));
			Assert.False(ctx.addObject(new PrivacyObject("a", new Color(255, 4, 5, 6), 0, false), true));
			Assert.True(ctx.addObject(new PrivacyObject("a", new Color(255, 4, 5, 6), 1, false), true));
			Assert.Single(ctx.objects(0, true));
			clip.close();
		}
	}
}
