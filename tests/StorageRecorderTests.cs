using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using sdk;
using Xunit;
using EVT_KEY = sdk.EVENT_QUERY_CONDITION_EX.EVT_KEY;

namespace tests
{
	/// <summary>
	/// Records the IStorageListener calls (name, arguments) that one Storage handle receives; Hook, when
	/// set, runs on each call first (to answer one, e.g. the password request).
	/// </summary>
	public class StorageCalls : DispatchProxy
	{
		public readonly ConcurrentQueue<(string Name, object[] Args)> Calls = new();
		public Action<string, object[]> Hook;
		/// <summary>
		/// Hook runs before the call is queued, so it can answer the call before the test sees it
		/// recorded.
		/// </summary>
		protected override object Invoke(MethodInfo m, object[] args) { Hook?.Invoke(m.Name, args); Calls.Enqueue((m.Name, args)); return null; }
		public int Count(string name) => Calls.Count(c => c.Name == name);
		/// <summary>
		/// Takes the first argument of the latest call with that name; throws if no such call was
		/// recorded.
		/// </summary>
		public T Last<T>(string name) => (T)Calls.Last(c => c.Name == name).Args[0];

		/// <summary>Subscribes a recorder for the storage's handle and registers the storage's callbacks.</summary>
		public static StorageCalls Listen(Storage storage)
		{
			var listener = Create<IStorageListener, StorageCalls>();
			StorageListeners.get().subscribe(storage.Handle, listener, true);
			storage.registerCallbacks();
			storage.registerCallbacksEx();
			// Create returns the interface type, while the object is a StorageCalls, so it is cast
			// through object.
			return (StorageCalls)(object)listener;
		}
	}

	/// <summary>Job 28: Storage connected to a recorder (a folder of clip files) and searched.</summary>
	public class StorageRecorderTests
	{
		static readonly DateTime Day = new DateTime(2024, 5, 10, 8, 0, 0);
		static Time At(DateTime t) => new Time(t);

		static string Recorder()
		{
			var dir = Directory.CreateTempSubdirectory("recorder").FullName;
			// Camera 0 records from 08:00 and camera 1 from 13:00 on May 10; b.clp adds May 12.
			// That gives two dates and the hours 8 and 13.
			new ClipFileWriter().Site("Store A").Camera(0, "Door").Camera(1, "Till")
				.Frames(0, Day, 10).Frames(1, Day.AddHours(5), 10)
				.Event(At(Day.AddMilliseconds(300)), EVT_KEY.MOTION_DETECT, 0, "door motion")
				.Event(At(Day.AddHours(5)), EVT_KEY.ALARM_IN, 1, "till alarm")
				.TextIn(At(Day.AddSeconds(1)), 0, 1, "POS 12.50")
				.Gps(At(Day), "37.56,126.97")
				.Save(Path.Combine(dir, "a.clp"));
			new ClipFileWriter().Site("Store B").Camera(0, "Gate").Frames(0, Day.AddDays(2), 5).Save(Path.Combine(dir, "b.clp"));
			return dir;
		}

		static EventQueryOption Events(DateTime begin, DateTime end)
		{
			var opt = new EventQueryOption { Begin = At(begin), End = At(end) };
			// Motion on channel 0 and alarm on channels 0 and 1 match both recorded events: door
			// motion on channel 0 and till alarm on channel 1.
			opt.Add((int)EVT_KEY.MOTION_DETECT, new ChannelSet(0));
			opt.Add((int)EVT_KEY.ALARM_IN, new ChannelSet(new[] { 0, 1 }));
			return opt;
		}

		[Fact]
		public void ConnectedRecorderAnswersDatesHoursEventsTextInAndGps()
		{
			using var storage = new Storage();
			var calls = StorageCalls.Listen(storage);
			Assert.True(storage.connect(Recorder()));
			Assert.Equal(1, calls.Count("onStorageConnected"));

			Assert.True(storage.loadRecDates());
			Assert.Equal(new ulong[] { new Time(2024, 5, 10), new Time(2024, 5, 12) },
				calls.Last<List<Time>>("onStorageRecordedDateLoaded").Select(t => (ulong)t));
			var day = new Scope(new Spot(new Time(2024, 5, 10)), new Spot(new Time(2024, 5, 10, 23, 59, 59)));
			Assert.True(storage.loadRecHours(day));
			Assert.Equal(new[] { 8, 13 }, calls.Last<List<StorageTimeHour>>("onStorageRecordedHourLoaded").Single().Hours.Select(t => t.Hour));

			Assert.True(storage.queryEvent(Events(Day, Day.AddDays(1))));
			Assert.Equal((2, 1), (calls.Count("onStorageReceivedEventLog"), calls.Count("onStorageReceivedEventLogList")));
			Assert.True(storage.queryTextIn(new TextInQueryOption { Begin = At(Day), End = At(Day.AddDays(1)), Channels = new ChannelSet(0) }));
			Assert.Equal((1, 1), (calls.Count("onStorageReceivedTextIn"), calls.Count("onStorageReceivedTextInList")));
			Assert.True(storage.queryGPS(new GPSDataQueryCondition(At(Day), At(Day.AddHours(1))), false));
			Assert.Equal((1, 1), (calls.Count("onStorageReceivedGPS"), calls.Count("onStorageReceivedGPSList")));

			// a query with no match still answers, with an empty list
			Assert.True(storage.queryEvent(Events(Day.AddDays(1), Day.AddDays(3))));
			// No events fall in the later range, so only the list count rises, to 2.
			Assert.Equal((2, 2), (calls.Count("onStorageReceivedEventLog"), calls.Count("onStorageReceivedEventLogList")));

			Assert.True(storage.disconnect());
			Assert.Equal(1, calls.Count("onStorageDisconnected"));
		}

		[Fact]
		public void CallsWithoutAConnectionFailWithTheStorageErrorAndCallNothingBack()
		{
			using var storage = new Storage();
			var calls = StorageCalls.Listen(storage);
			// A fresh GUID makes sure the folder does not exist.
			Assert.False(storage.connect(Path.Combine(Path.GetTempPath(), "no-recorder-" + Guid.NewGuid())));
			Assert.Equal(STORAGE_ERROR.FILE_NOT_EXIST, storage.getLastError());

			Assert.False(storage.loadRecDates());
			// The failed connect leaves the storage uninitialised, and this call replaces the
			// earlier error.
			Assert.Equal(STORAGE_ERROR.NOT_INITIALIZED, storage.getLastError());
			// Neither failure called any listener method, not even onStorageConnected.
			Assert.Empty(calls.Calls);
		}
	}
}
