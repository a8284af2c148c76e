using System;
using System.IO;
using System.Text;
using sdk;

namespace tests
{
	/// <summary>
	/// Test-only writer of clip files in the storage stand-in's format (top of stubs/native/storage.c).
	/// Calls chain; Save writes the file. Frames hold raw 32-bit BGRA pixels (Pattern by default),
	/// with spot (segment, time, tick); unless given, the tick counts the camera's frames written
	/// before (0, 1, ...), so frames written in step on several cameras share their spots.
	/// </summary>
	public sealed class ClipFileWriter
	{
		private readonly MemoryStream _records = new MemoryStream();
		private readonly uint[] _ticks = new uint[256];

		private ClipFileWriter Rec(string tag, Action<BinaryWriter> payload)
		{
			var body = new MemoryStream();
			using (var w = new BinaryWriter(body, Encoding.UTF8, true)) payload(w);
			using (var w = new BinaryWriter(_records, Encoding.UTF8, true))
			{
				w.Write(Encoding.ASCII.GetBytes(tag));
				w.Write((uint)body.Length);
				w.Write(body.ToArray());
			}
			return this;
		}
		private static byte[] Utf8(string s) => Encoding.UTF8.GetBytes(s ?? "");
		private static void Spot(BinaryWriter w, Spot s) { w.Write((ulong)s.Time); w.Write(s.SegmentId); w.Write(s.Tick); }

		public ClipFileWriter Site(string name) => Rec("SITE", w => w.Write(Utf8(name)));
		/// <summary>The password as the storage keeps it: revised as its reviseClipPassword revises what the user types.</summary>
		public ClipFileWriter Password(string password) => Rec("PASS", w => w.Write(Utf8(Revised(password))));
		private static string Revised(string p)
		{
			ulong h = 1469598103934665603UL;	// the stand-in's FNV-1a-64 start
			foreach (byte b in Utf8(p)) h = (h ^ b) * 1099511628211UL;
			return h.ToString("x16");
		}
		public ClipFileWriter Camera(int camera, string title) => Rec("CAM ", w => { w.Write((uint)camera); w.Write(Utf8(title)); });
		/// <summary>A fisheye camera: its frames carry mount, centre and radius (pixels) as FRAME's fishEye.</summary>
		public ClipFileWriter FishEye(int camera, int mount, uint centerX, uint centerY, uint radiusX, uint radiusY) => Rec("FEYE", w =>
		{
			w.Write((uint)camera); w.Write((byte)mount); w.Write(new byte[3]);
			w.Write(centerX); w.Write(centerY); w.Write(radiusX); w.Write(radiusY);
		});

		/// <summary>One frame; bgra defaults to Pattern(camera, tick, width, height).</summary>
		public ClipFileWriter Frame(int camera, Time time, bool key, int width = 8, int height = 6, byte[] bgra = null, uint segment = 0, uint? tick = null)
		{
			uint t = tick ?? _ticks[camera]++;
			var pixels = bgra ?? Pattern(camera, (int)t, width, height);
			return Rec("FRM ", w =>
			{
				w.Write((ulong)time); w.Write(segment); w.Write(t);
				w.Write((byte)camera); w.Write((byte)(key ? 1 : 0)); w.Write((ushort)width); w.Write((ushort)height);
				w.Write((ushort)0); w.Write((uint)pixels.Length); w.Write(pixels);
			});
		}

		/// <summary>count frames of a camera from start, intervalMs apart, every keyEvery-th a key frame (the first is one).</summary>
		public ClipFileWriter Frames(int camera, DateTime start, int count, int intervalMs = 100, int keyEvery = 5, int width = 8, int height = 6, uint segment = 0)
		{
			for (int i = 0; i < count; i++)
				Frame(camera, new Time(start.AddMilliseconds(i * intervalMs)), i % keyEvery == 0, width, height, null, segment);
			return this;
		}

		/// <summary>B = x*16+index, G = y*16+camera*40, R = index*8, A = 255 (bytes mod 256), top row first.</summary>
		public static byte[] Pattern(int camera, int index, int width, int height)
		{
			var p = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					int o = (y * width + x) * 4;
					p[o] = (byte)(x * 16 + index); p[o + 1] = (byte)(y * 16 + camera * 40); p[o + 2] = (byte)(index * 8); p[o + 3] = 255;
				}
			return p;
		}

		/// <summary>User data by number (NUMBERED_USER_DATA).</summary>
		public ClipFileWriter UserData(uint number, string value) => Rec("UNUM", w => { w.Write(number); w.Write(Utf8(value)); });

		public ClipFileWriter Zone(int camera, params RectF[] zones) => Rec("ZONE", w =>
		{
			w.Write((uint)camera); w.Write((uint)zones.Length);
			foreach (var z in zones) { w.Write(z.Left); w.Write(z.Top); w.Write(z.Right); w.Write(z.Bottom); }
		});

		/// <summary>kind 0: OSD watermark, 1: service OSD watermark; position OSD_WATER_MARK.POS, colours ARGB.</summary>
		public ClipFileWriter WaterMark(int kind, int position, uint color, uint outline, string text)
			=> Rec("WMRK", w => { w.Write((uint)kind); w.Write(position); w.Write(color); w.Write(outline); w.Write(Utf8(text)); });

		/// <summary>The expiry info: the expiring time, no time servers.</summary>
		public ClipFileWriter Expiry(Time time) => Rec("EXPI", w => { w.Write((ulong)time); w.Write(0u); });

		public ClipFileWriter OriginalBegin(Spot spot) => Rec("OBEG", w => Spot(w, spot));

		/// <summary>type: EVENT_QUERY_CONDITION_EX.EVT_KEY.</summary>
		public ClipFileWriter Event(Time time, EVENT_QUERY_CONDITION_EX.EVT_KEY type, int camera, string label, int id = 0)
			=> Rec("EVNT", w => { w.Write((ulong)time); w.Write((byte)type); w.Write((byte)camera); w.Write((byte)id); w.Write((byte)0); w.Write(Utf8(label)); });
		public ClipFileWriter TextIn(Time time, int channel, uint recordCameras, string text)
			=> Rec("TXIN", w => { w.Write((ulong)time); w.Write((byte)channel); w.Write(new byte[3]); w.Write(recordCameras); w.Write(Utf8(text)); });
		public ClipFileWriter Gps(Time time, string text) => Rec("GPS ", w => { w.Write((ulong)time); w.Write(Utf8(text)); });

		public string Save(string path)
		{
			using (var f = File.Create(path))
			{
				f.Write(Encoding.ASCII.GetBytes("TDSCLIP1"));
				_records.WriteTo(f);
			}
			return path;
		}
	}
}
