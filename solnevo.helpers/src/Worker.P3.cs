/*
 * Runs a three-argument function with stored arguments as a Worker<R>.
 */
using sdk;
using System;

namespace solnevo
{
    public class Worker<P1, P2, P3, R> : Worker<R>
	{
		protected Func<P1, P2, P3, R> _doFunc;
		protected P1 _p1;
		protected P2 _p2;
		protected P3 _p3;

		public Worker(Func<P1, P2, P3, R> doFunc = null, P1 p1 = default, P2 p2 = default, P3 p3 = default, Action onDone = null, bool manualStart = false) : base(null, onDone, manualStart)
		{
			_doFunc = doFunc;
			_p1 = p1;
			_p2 = p2;
			_p3 = p3;
		}
		/// <summary>
		/// Fields are read when the run happens, so values set through Param1 to Param3 before
		/// start or restart are the ones passed.
		/// </summary>
		public override R doWorkImpl()
		{
			return Invoker.invoke(_doFunc, _p1, _p2, _p3);
		}

		public P1 Param1 { get => _p1; set => _p1 = value; }
		public P2 Param2 { get => _p2; set => _p2 = value; }
		public P3 Param3 { get => _p3; set => _p3 = value; }
	}
}
