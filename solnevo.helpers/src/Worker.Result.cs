/*
 * Adds a typed return to Worker: doWork stores doWorkImpl's value in _result under the write lock,
 * Result reads it under the read lock, and resetImpl clears it.
 */
using sdk;
using System;

namespace solnevo
{
    public class Worker<R> : Worker
	{
		protected Func<R> _doResultFunc;
		protected R _result;
		public Worker(Func<R> doFunc = null, Action onDone = null, bool manualStart = false) : base(null, onDone, manualStart)
		{
			_doResultFunc = doFunc;
		}
		public R Result
		{
			get {
				using (new ScopedSRWLock(_lock))
				{
					return _result;
				}
			}
		}

		public override void doWork()
		{
			try
			{
				R result = doWorkImpl();
				using (new ScopedSRWLock(_lock, true))
				{
					_result = result;
				}
			}
			catch (Exception ex)
			{
				Profile.printGeneral(0, ex.ToString());
				// Rethrown so BackgroundWorker hands the error to onCompleted as e.Error, which
				// becomes EXCEPTION_THROWN.
				throw ex;
			}
		}
		protected override void resetImpl()
		{
			_result = default;
		}
		public virtual R doWorkImpl()
		{
			return Invoker.invoke(_doResultFunc);
		}
	}
}
