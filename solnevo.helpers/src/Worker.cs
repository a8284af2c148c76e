/*
 * Runs one unit of work on a BackgroundWorker and tracks its progress in the int _status. start
 * moves READY to START_REQUESTED and launches the run, onDoWork moves it to RUNNING and calls
 * doWork, and onCompleted writes the final status before calling onDone. Pause and cancel only
 * change the status; the work itself must call respond to stop at a pause or to see a cancel. Most
 * operations come in a direct form and in a form taking locked that goes through _la. The *AndSync
 * variants also wait through YieldK for the matching status.
 */
using sdk;
using System;
using System.ComponentModel;
using System.Threading;

namespace solnevo
{
	public class Worker : SRWLockable
	{
		protected Action _doAction;
		protected Action _onDone;
		protected string _name;
		protected bool _manualStart = false;

		protected int _status = STATUS.READY;
		/// <summary>
		/// The normal path is READY, START_REQUESTED, RUNNING, then COMPLETED, CANCELED or
		/// EXCEPTION_THROWN. A pause cycles through PAUSE_REQUESTED, PAUSED, RESUME_REQUESTED and
		/// back to RUNNING, and CANCEL_REQUESTED can follow START_REQUESTED or any running or
		/// pausing state.
		/// </summary>
		public struct STATUS
		{
			public const int INVALID = -1;
			public const int READY = 0;
			public const int START_REQUESTED = 1;
			public const int RUNNING = 2;
			public const int COMPLETED = 3;
			public const int CANCEL_REQUESTED = 4;
			public const int CANCELED = 5;
			public const int PAUSE_REQUESTED = 6;
			public const int PAUSED = 7;
			public const int RESUME_REQUESTED = 8;
			public const int EXCEPTION_THROWN = 9;
		}
		// the same codes under the names the subclasses use: bare (VideoSaver), Status (ClipFrameLoader), _Status (ParallelWorker)
		protected const int PAUSED = STATUS.PAUSED, RESUME_REQUESTED = STATUS.RESUME_REQUESTED;
		public struct Status { public const int ACTIVE = STATUS.RUNNING, PAUSED = STATUS.PAUSED, CANCEL_REQUESTED = STATUS.CANCEL_REQUESTED; }
		protected enum _Status { STARTING = STATUS.START_REQUESTED, RUNNING = STATUS.RUNNING, CANCELING = STATUS.CANCEL_REQUESTED, PAUSED = STATUS.PAUSED, RESUMING = STATUS.RESUME_REQUESTED, CANCELED = STATUS.CANCELED }
		protected BackgroundWorker _worker;
		// setting the lock also rebuilds SRWLockable's _la on it
		protected new ReaderWriterLockSlim _lock { get => base._lock; set { base._lock = value; _la = new LockableAccess<SRWLockable, ReaderWriterLockSlim, ScopedSRWLock, SRWGuardFactory>(this, value); } }

		public Worker(Action doFunc = null, Action onDone = null, bool manualStart = false)
		{
			// With NoRecursion a thread cannot take this lock twice, so code already inside it,
			// such as onCompleted, uses the overloads that skip _la.
			_lock = new System.Threading.ReaderWriterLockSlim(System.Threading.LockRecursionPolicy.NoRecursion);
			_status = STATUS.READY;
			_doAction = doFunc;
			_onDone = onDone;
			_manualStart = manualStart;
			if (_manualStart == false)
			{
				start(false);
			}
		}
		public virtual void startAndSync(bool sync = false, bool locked = false)
		{
			start(locked);
			if (sync)
			{
				startSync(locked);
			}
		}
		public void start(bool locked = false)
		{
			_la.access(true, start, locked);
		}
		/// <summary>
		/// The BackgroundWorker and its handlers are created once and reused. The swap succeeds
		/// only from READY: on a COMPLETED worker setStatus returns COMPLETED, so nothing runs
		/// until reset restores READY.
		/// </summary>
		public virtual void start()
		{
			if (_worker == null)
			{
				_worker = new BackgroundWorker
				{
					WorkerSupportsCancellation = true,
					WorkerReportsProgress = false
				};
				_worker.DoWork += onDoWork;
				_worker.RunWorkerCompleted += onCompleted;
			}
			if (setStatus(STATUS.START_REQUESTED, STATUS.READY) == STATUS.READY)
			{
				_worker?.RunWorkerAsync();
			}
		}

		protected virtual void startSync(bool locked = false)
		{
			if (status(STATUS.START_REQUESTED, locked))
			{
				YieldK.create(() => status(STATUS.RUNNING, locked), waitUntilYield: true);
			}
		}
		public virtual void restart(bool sync = false, bool force = false, bool locked = false)
		{
			// The reset always waits: the BackgroundWorker starts again only once its run has ended.
			reset(true, force, locked);
			startAndSync(sync, locked);
		}
		public virtual void cancelAndSync(bool sync = false, bool force = false, bool locked = false)
		{
			cancel(force, locked);
			if (sync)
			{
				cancelSync(locked);
			}
		}
		public void cancel(bool force = false, bool locked = false)
		{
			_la.access(true, cancel, force, locked);
		}
		/// <summary>
		/// Only marks the status. force adds CancelAsync, which raises the BackgroundWorker's
		/// pending flag but does not stop the thread, so the work must still check respond or
		/// CancelRequested.
		/// </summary>
		public virtual void cancel(bool force = false)
		{
			if (allowCancelation() == true)
			{
				setStatus(STATUS.CANCEL_REQUESTED);
				if (force && _worker != null && _worker.WorkerSupportsCancellation)
				{
					_worker.CancelAsync();
				}
			}
		}
		/// <summary>
		/// CANCELED is written only by onCompleted, so a synced cancel returns after the run has
		/// ended.
		/// </summary>
		protected virtual void cancelSync(bool locked = false)
		{
			if (status(STATUS.CANCEL_REQUESTED, locked))
			{
				YieldK.create(() => status(STATUS.CANCELED, locked), waitUntilYield: true);
			}
		}
		public virtual void pauseAndSync(bool sync = false, bool locked = false)
		{
			pause(locked);
			if (sync)
			{
				pauseSync(locked);
			}
		}
		public void pause(bool locked = false)
		{
			_la.access(true, pause, locked);
		}
		public virtual void pause()
		{
			setStatus(STATUS.PAUSE_REQUESTED, STATUS.RUNNING);
		}
		protected virtual void pauseSync(bool locked = false)
		{
			if (status(STATUS.PAUSE_REQUESTED, locked))
			{
				YieldK.create(() => status(STATUS.PAUSED, locked), waitUntilYield: true);
			}
		}
		public virtual void resumeAndSync(bool sync = false, bool locked = false)
		{
			resume(locked);
			if (sync)
			{
				resumeSync(locked);
			}
		}
		public void resume(bool locked = false)
		{
			_la.access(true, resume, locked);
		}
		public virtual void resume()
		{
			if (allowResume() == true)
			{
				setStatus(STATUS.RESUME_REQUESTED);
			}
		}
		protected virtual void resumeSync(bool locked = false)
		{
			if (status(STATUS.RESUME_REQUESTED, locked))
			{
				YieldK.create(() => status(STATUS.RUNNING, locked), waitUntilYield: true);
			}
		}
		/// <summary>
		/// With sync, the resume wait ends at RUNNING and the cancel wait ends after onCompleted,
		/// so READY and resetImpl come only once the run is over. On a finished worker neither wait
		/// applies.
		/// </summary>
		public void reset(bool sync = false, bool force = false, bool locked = false)
		{
			resumeAndSync(sync, locked);
			cancelAndSync(sync, force, locked);
			setStatus(STATUS.READY, locked);
			resetImpl(locked);
		}
		protected void resetImpl(bool locked = false)
		{
			_la.access(true, resetImpl, locked);
		}
		protected virtual void resetImpl()
		{
		}

		public virtual void doWork()
		{
			try
			{
				Invoker.invoke(_doAction);
			}
			catch (Exception ex)
			{
				Profile.printGeneral(0, ex.ToString());
				throw ex;
			}
		}
		/// <summary>
		/// Runs on the worker thread. From PAUSE_REQUESTED it sets PAUSED and waits until the
		/// status leaves PAUSED. A resume then sets RESUME_REQUESTED, which the last swap turns
		/// into RUNNING, while a cancel leaves CANCEL_REQUESTED in place. From RUNNING both swaps
		/// fail and the method returns at once.
		/// </summary>
		protected virtual void doPause()
		{
			// pause
			setStatus(STATUS.PAUSED, STATUS.PAUSE_REQUESTED, true);
			YieldK.create(() => !Paused, waitUntilYield: true);
			setStatus(STATUS.RUNNING, STATUS.RESUME_REQUESTED, true);
		}
		// Event Handlers
		protected void onDoWork(object sender, DoWorkEventArgs e)
		{
			// start
			Thread.CurrentThread.Name = Name.isNullOrEmpty() ? $"pk.Worker" : Name;
			// The swap fails when, for example, a cancel has already replaced START_REQUESTED;
			// doWork is then skipped and onCompleted records CANCELED.
			if (STATUS.START_REQUESTED == setStatus(STATUS.RUNNING, STATUS.START_REQUESTED, true))
				doWork();
		}
		protected void onCompleted(object s, RunWorkerCompletedEventArgs e)
		{
			// final
			int finalStatus = e.Error == null ? e.Cancelled ? STATUS.CANCELED : STATUS.COMPLETED : STATUS.EXCEPTION_THROWN;
			// e.Error outranks e.Cancelled, but a pending CANCEL_REQUESTED overrides both, so a
			// run that finished or threw after a cancel ends as CANCELED.
			using (new ScopedSRWLock(_lock, true))
			{
				if (status(STATUS.CANCEL_REQUESTED))
					finalStatus = STATUS.CANCELED;
				setStatus(finalStatus);
			}
			// Called after the lock is released, so onDone may use the locked members.
			Invoker.invoke(_onDone);
		}

		/// <summary>
		/// The checkpoint for the work's own code: it blocks while paused, then returns true if a
		/// cancel is pending, telling the work to stop.
		/// </summary>
		public bool respond()
		{
			doPause();
			return CancelRequested;
		}

		public string name(bool locked = false) => _la.access(name, locked);
		public string name() => _name;
		public string Name
		{
			get => name(true);
			set => setName(value, true);
		}
		public void setName(string value, bool locked = false) => _la.access(true, setName, value, locked);
		public void setName(string value) => _name = value;
		public bool manualStart(bool locked = false) => _la.access(manualStart, locked);
		public bool manualStart() => _manualStart;
		public bool ManualStart
		{
			get => manualStart(true);
			set => setManualStart(value, true);
		}
		public void setManualStart(bool value, bool locked = false) => _la.access(true, setManualStart, value, locked);
		public void setManualStart(bool value) => _manualStart = value;
		public Action onDone(bool locked = false) => _la.access(onDone, locked);
		public Action onDone() => _onDone;
		public Action OnDone
		{
			get => onDone(true);
			set => setOnDone(value, true);
		}
		public void setOnDone(Action onDone, bool locked = false) => _la.access(true, setOnDone, onDone, locked);
		public void setOnDone(Action onDone) => _onDone = onDone;
		/// <summary>
		/// A call with a single int binds to the direct comparison below, since C# prefers the
		/// overload with no omitted optional parameter.
		/// </summary>
		public bool status(int status, bool locked = false) => _la.access(this.status, status, locked);
		public bool status(int comparand) => _status == comparand;
		public bool Ready => status(STATUS.READY, true);
		public bool StartRequested => status(STATUS.START_REQUESTED, true);
		public bool Running => status(STATUS.RUNNING, true);
		public bool Completed => status(STATUS.COMPLETED, true);
		public bool CancelRequested => status(STATUS.CANCEL_REQUESTED, true);
		public bool Canceled => status(STATUS.CANCELED, true);
		public bool PauseRequested => status(STATUS.PAUSE_REQUESTED, true);
		public bool Paused => status(STATUS.PAUSED, true);
		public bool ResumeRequested => status(STATUS.RESUME_REQUESTED, true);
		public bool ExceptionThrown => status(STATUS.EXCEPTION_THROWN, true);

		public int setStatus(int value, bool locked = false) => _la.access(true, STATUS.INVALID, setStatus, value, locked);
		/// <summary>
		/// Returns the previous status; a CompareExchange swap took place exactly when the result
		/// equals comparand.
		/// </summary>
		public int setStatus(int value) => System.Threading.Interlocked.Exchange(ref _status, value);
		public int setStatus(int value, int comparand, bool locked = false) => _la.access(true, STATUS.INVALID, setStatus, value, comparand, locked);
		public int setStatus(int value, int comparand) => System.Threading.Interlocked.CompareExchange(ref _status, value, comparand);
		protected bool allowResume(bool locked = false) => _la.access(allowResume, locked);
		protected bool allowResume() => _status == STATUS.PAUSE_REQUESTED || _status == STATUS.PAUSED;
		public bool AllowResume => allowResume(true);
		protected bool allowCancelation(bool locked = false) => _la.access(allowCancelation, locked);
		/// <summary>
		/// READY and the end states are excluded, so cancel on an idle or finished worker changes
		/// nothing.
		/// </summary>
		protected bool allowCancelation() => _status == STATUS.START_REQUESTED || _status == STATUS.RUNNING || _status == STATUS.PAUSE_REQUESTED || _status == STATUS.PAUSED || _status == STATUS.RESUME_REQUESTED;
		public bool AllowCancelation => allowCancelation(true);
		protected bool shouldBreakPause(bool locked = false) => _la.access(shouldBreakPause, locked);
		protected bool shouldBreakPause() => _status == STATUS.RESUME_REQUESTED || _status == STATUS.CANCEL_REQUESTED;
		protected bool ShouldBreakPause => shouldBreakPause(true);
		public bool done(bool locked = false) => _la.access(done, locked);
		/// <summary>
		/// The three end states that onCompleted writes.
		/// </summary>
		public bool done() => _status == STATUS.COMPLETED || _status == STATUS.CANCELED || _status == STATUS.EXCEPTION_THROWN;
		public bool Done => done(true);
	}
}
