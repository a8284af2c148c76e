using System;
using System.Collections.Concurrent;
using System.Threading;
using sdk.helper;
using solnevo;
using Xunit;

namespace tests
{
	/// <summary>
	/// The workers under the licence window's loader (LicenseViewWindow.startWorker) and the
	/// metadata reader (a ParallelWorker with a result).
	/// </summary>
	public class WorkerTests
	{
		// Job 23: a licence chosen while the last one still loads: startWorker sets Param1 and restarts.
		[Fact]
		public void ALicenceChosenWhileAnotherLoadsIsLoadedAfterIt()
		{
			var loaded = new ConcurrentQueue<string>();
			var worker = new Worker<OpenSourceItemDataObject, bool>(item => { Thread.Sleep(item.Name == "a" ? 300 : 0); loaded.Enqueue(item.Name); return true; }, onDone: null, manualStart: true);
			worker.Param1 = new OpenSourceItemDataObject("a", "a.txt");
			worker.restart();
			Assert.True(SpinWait.SpinUntil(() => worker.Running, 5000));
			worker.Param1 = new OpenSourceItemDataObject("b", "b.txt");
			worker.restart();
			Assert.True(SpinWait.SpinUntil(() => worker.Done, 5000));
			Assert.Equal(new[] { "a", "b" }, loaded);
			Assert.True(worker.Completed);
		}

		// A work function that throws ends the run as thrown (MainWindow then shows the metadata as failed).
		[Fact]
		public void AThrowingParallelWorkEndsAsThrown()
		{
			var worker = new ParallelWorker<bool>(() => throw new InvalidOperationException("bad metadata"), manualStart: true);
			worker.start();
			Assert.True(SpinWait.SpinUntil(() => worker.Done, 5000));
			Assert.True(worker.ExceptionThrown);
		}
	}
}
