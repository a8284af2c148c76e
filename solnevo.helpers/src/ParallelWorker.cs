/*
 * Extends Worker with a list of child workers. Start, cancel, pause and resume first act on this
 * worker, then forward the same command to each child with locked set. Each matching *Sync
 * override waits through YieldK on a condition that combines this worker's own status with a check
 * over every child, and doWork waits after its own work until every child is Done. Overloads
 * taking a locked flag pass the flagless overload to _la.access. ParallelWorker<R> swaps the
 * action for a function whose value is kept in Result, and ParallelWorker<P1, R> feeds that
 * function one stored argument.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using sdk;

namespace solnevo
{
  public class ParallelWorker : Worker
  {
    protected List<Worker> _workers;

    public ParallelWorker(Action doFunc = null,
                          Action onDone = null,
                          bool manualStart = false) : base(doFunc, onDone, manualStart)
    { _workers = new(); }

    public ParallelWorker append(Worker w, bool locked = false) => _la.access(true, append, w, locked);

    /// <summary>
    /// Contains skips a worker already in the list, so appending the same one twice keeps a single
    /// entry.
    /// </summary>
    public ParallelWorker append(Worker w) { if (_workers != null && !_workers.Contains(w)) _workers.Add(w); return this; }

    public ParallelWorker append(IEnumerable<Worker> workers, bool locked = false) => _la.access(true, append, workers, locked);

    public ParallelWorker append(IEnumerable<Worker> workers)
    {
      if (_workers != null)
      {
        foreach (var w in workers)
        {
          if (!_workers.Contains(w))
            _workers.Add(w);
        }
      }
      return this;
    }

    public override void doWork()
    {
      base.doWork();

      // The wait ends at once when there are no children, because the check is then true.
      YieldK.create(() => workersDone(locked: true), waitUntilYield: true);
    }

    public bool workersDone(bool locked = false) => statusOfWorkers(w => w.Done, locked);

    public bool workersCompleted(bool locked = false) => statusOfWorkers(w => w.Completed, locked);

    public bool workersCanceled(bool locked = false) => statusOfWorkers(w => w.Canceled, locked);

    public bool workersRunning(bool locked = false) => statusOfWorkers(w => w.Running, locked);

    public bool workersPaused(bool locked = false) => statusOfWorkers(w => w.Paused, locked);

    public bool statusOfWorkers(Func<Worker, bool> checkFn, bool locked = false) => _la.access(statusOfWorkers, checkFn, locked);

    /// <summary>
    /// An all-of check: it is true for a null or empty list and returns false at the first child
    /// that fails checkFn.
    /// </summary>
    public bool statusOfWorkers(Func<Worker, bool> checkFn)
    {
      bool s = true;

      if (_workers != null)
      {
        foreach (var w in _workers)
        {
          if (!checkFn(w))
          {
            s = false;
            break;
          }
        }
      }
      return s;
    }

    public override void start()
    {
      base.start();

      if (_workers != null)
      {
        foreach (var w in _workers)
        {
          w.start(locked: true);
        }
      }
    }

    protected override void startSync(bool locked = false)
    {
      if (status(status: (int)_Status.STARTING, locked))
      {
        // The start wait combines status with RUNNING for this worker and workersRunning for the
        // children.
        YieldK.create(() => status((int)_Status.RUNNING, locked) && workersRunning(locked: locked), waitUntilYield: true);
      }
    }

    public override void cancel(bool force = false)
    {
      base.cancel(force);

      // Propagate command
      if (_workers != null)
      {
        foreach (var w in _workers)
        {
          w.cancel(force, locked: true);
        }
      }
    }

    protected override void cancelSync(bool locked = false)
    {
      if (status(status: (int)_Status.CANCELING, locked))
      {
        // Cancel follows the same pattern: CANCELED for this worker and Canceled for every child.
        YieldK.create(() => status((int)_Status.CANCELED, locked) && workersCanceled(locked: locked), waitUntilYield: true);
      }
    }

    public override void pause()
    {
      base.pause();

      // Propagate command
      if (_workers != null)
      {
        foreach (var w in _workers)
        {
          w.pause(locked: true);
        }
      }
    }

    protected override void pauseSync(bool locked = false)
    {
      // The wait only ends once this worker is paused and every child reports paused too.
      if (status(STATUS.PAUSE_REQUESTED, locked))
      {
        YieldK.create(() => status((int)_Status.PAUSED, locked) && workersPaused(locked: locked), waitUntilYield: true);
      }
    }

    public override void resume()
    {
      base.resume();

      // Propagate command
      if (_workers != null)
      {
        foreach (var w in _workers)
        {
          w.resume(locked: true);
        }
      }
    }

    protected override void resumeSync(bool locked = false)
    {
      if (status(status: (int)_Status.RESUMING, locked))
      {
        // Resume shares start's target: RUNNING for this worker and Running for every child.
        YieldK.create(() => status((int)_Status.RUNNING, locked) && workersRunning(locked: locked), waitUntilYield: true);
      }
    }
  }

  public class ParallelWorker<R> : ParallelWorker
  {
    protected Func<R> _doResultFunc;
    protected R _result;

    public ParallelWorker(Func<R> doFunc = null,
                          Action onDone = null,
                          bool manualStart = false) : base(null, onDone, manualStart) => _doResultFunc = doFunc;

    /// <summary>
    /// Readers take _lock, and doWork stores the value under the same lock with the extra true
    /// argument.
    /// </summary>
    public R Result { get { using (new ScopedSRWLock(_lock)) return _result; } }

    /// <summary>
    /// Replaces the base work entirely; an exception is logged and rethrown, as Worker's is, and
    /// leaves the previous result in place.
    /// </summary>
    public override void doWork()
    {
      try
      {
        // The work runs outside the lock, so the lock is held only while storing the value and
        // Result stays readable in the meantime.
        var r = doWorkImpl();
        using (new ScopedSRWLock(_lock, true))
        {
          _result = r;
        }
      }
      catch (Exception e) { Profile.printGeneral(0, e.ToString()); throw e; }
    }

    /// <summary>
    /// Reset puts Result back to default(R), for example null or 0.
    /// </summary>
    protected override void resetImpl() => _result = default;

    // Set work function by overriding this method.
    public virtual R doWorkImpl() => Invoker.invoke(_doResultFunc);
  }

  public class ParallelWorker<P1, R> : ParallelWorker<R>
  {
    protected Func<P1, R> _doFunc;
    protected P1 _p1;

    public ParallelWorker(Func<P1, R> doFunc = null,
                          P1 p1 = default,
                          Action onDone = null,
                          bool manualStart = false) : base(null, onDone, manualStart) { _doFunc = doFunc; _p1 = p1; }

    /// <summary>
    /// Uses _p1 as it stands when the work runs, so a value set through Param1 beforehand takes
    /// effect.
    /// </summary>
    public override R doWorkImpl() => Invoker.invoke(_doFunc, _p1);

    public P1 Param1 { get => _p1; set => _p1 = value; }
  }

  public static class WorkerExtension
  {
    /// <summary>
    /// Returns the same worker typed as T so that calls can be chained.
    /// </summary>
    public static T onDone<T>(this T worker, Action onDone) where T : Worker
    { (worker as Worker)?.setOnDone(onDone); return worker; }
  }

}
