/*
 * Runs a one-argument function on a Worker<R>: doWorkImpl passes the stored delegate and argument
 * to Invoker.invoke, and the base keeps the return as Result.
 */
using sdk;
using System;

namespace solnevo
{
    public class Worker<P1, R> : Worker<R>
	{
		protected Func<P1, R> _doFunc;
		protected P1 _p1;

		public Worker(Func<P1, R> doFunc = null, P1 p1 = default(P1), Action onDone = null, bool manualStart = false) : base(null, onDone, manualStart)
		{
			_doFunc = doFunc;
			_p1 = p1;
		}
		public override R doWorkImpl()
		{
			return Invoker.invoke(_doFunc, _p1);
		}

		public P1 Param1 { get => _p1; set => _p1 = value; }
	}
}
