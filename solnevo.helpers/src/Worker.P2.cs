/*
 * Binds a two-argument function and its arguments to a Worker<R>. The base gets null for its own
 * Func<R> because the doWorkImpl override never calls it.
 */
using sdk;
using System;

namespace solnevo
{
    public class Worker<P1, P2, R> : Worker<R>
	{
		protected Func<P1, P2, R> _doFunc;
		protected P1 _p1;
		protected P2 _p2;

		public Worker(Func<P1, P2, R> doFunc = null, P1 p1 = default, P2 p2 = default, Action onDone = null, bool manualStart = false) : base(null, onDone, manualStart)
		{
			_doFunc = doFunc;
			_p1 = p1;
			_p2 = p2;
		}
		public override R doWorkImpl()
		{
			return Invoker.invoke(_doFunc, _p1, _p2);
		}

		public P1 Param1 { get => _p1; set => _p1 = value; }
		public P2 Param2 { get => _p2; set => _p2 = value; }
	}
}
