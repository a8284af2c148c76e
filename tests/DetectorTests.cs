using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using sdk;
using solnevo;
using Xunit;

namespace tests
{
	/// <summary>Job 15: automatic object detection through IdleVideoDetector, the Idle sampler and its stand-in (idle.c).</summary>
	public class DetectorTests
	{
		static DetectorTests()
		{
			// As the app does from Preference.VideoAnalytics.IdleSamplerPath.
			Idle.SamplerPath = Path.Combine(AppContext.BaseDirectory, Idle.DLL);
		}

		/// <summary>Hands det a 64 x 64 YUV 4:2:0 frame, black (Y 16) but for a white (Y 235) side x side square at x, y.</summary>
		static bool detect(IdleVideoDetector det, int x, int y, int side)
		{
			byte[] luma = Enumerable.Repeat((byte)16, 64 * 64).ToArray(), chroma = Enumerable.Repeat((byte)128, 32 * 32).ToArray();
			for (int row = y; row < y + side; row++)
				Array.Fill(luma, (byte)235, row * 64 + x, side);
			GCHandle hy = GCHandle.Alloc(luma, GCHandleType.Pinned), hc = GCHandle.Alloc(chroma, GCHandleType.Pinned);
			try
			{
				var result = PARAMD_DECODERS_RESULT.create();
				var dr = new DecodedResult(ref result) { Picture = new Picture(new[] { hy.AddrOfPinnedObject(), hc.AddrOfPinnedObject(), hc.AddrOfPinnedObject() }, new[] { 64, 32, 32 }), Width = 64, Height = 64 };
				return det.detect(dr, new Spot(1, new Time(2024, 1, 1, 12, 0, 0), 0));
			}
			finally
			{
				hy.Free();
				hc.Free();
			}
		}

		static (float, float, float, float)[] boxes(IdleVideoDetector det)
			=> det.DetectedObjectsROIs.Select(r => (r.Left, r.Top, r.Right, r.Bottom)).ToArray();

		[Fact]
		public void BrightSquareIsOneObjectWithItsBox()
		{
			using var det = new IdleVideoDetector();
			Assert.True(detect(det, 16, 32, 16));
			Assert.Equal(new[] { (0.25f, 0.5f, 0.5f, 0.75f) }, boxes(det));
		}

		[Fact]
		public void BlackFrameYieldsNoObject()
		{
			using var det = new IdleVideoDetector();
			Assert.True(detect(det, 0, 0, 0));
			Assert.Empty(boxes(det));
		}

		[Fact]
		public void ClosedDetectorGetsNoMoreReports()
		{
			var closed = new IdleVideoDetector();
			detect(closed, 0, 0, 8);
			closed.Dispose();
			using var open = new IdleVideoDetector();
			Assert.True(detect(open, 32, 32, 8));
			Assert.Equal(new[] { (0.5f, 0.5f, 0.625f, 0.625f) }, boxes(open));
			Assert.Equal(new[] { (0f, 0f, 0.125f, 0.125f) }, boxes(closed));
		}
	}
}
