/*
 * Runs a nine-argument function with nine stored arguments as a Worker<R>. The base is given null
 * for its Func<R> because the doWorkImpl override never calls it. onDone and manualStart are
 * passed up unchanged, so start, pause, cancel and Result all come from the base.
 */
using sdk;
using System;

namespace solnevo
{
    public class Worker<P1, P2, P3, P4, P5, P6, P7, P8, P9, R> : Worker<R>
	{
		protected Func<P1, P2, P3, P4, P5, P6, P7, P8, P9, R> _doFunc;
		protected P1 _p1;
		protected P2 _p2;
		protected P3 _p3;
		protected P4 _p4;
		protected P5 _p5;
		protected P6 _p6;
		protected P7 _p7;
		protected P8 _p8;
		protected P9 _p9;

		public Worker(Func<P1, P2, P3, P4, P5, P6, P7, P8, P9, R> doFunc = null, P1 p1 = default, P2 p2 = default, P3 p3 = default, P4 p4 = default, P5 p5 = default, P6 p6 = default, P7 p7 = default, P8 p8 = default, P9 p9 = default, Action onDone = null, bool manualStart = false) : base(null, onDone, manualStart)
		{
			_doFunc = doFunc;
			_p1 = p1;
			_p2 = p2;
			_p3 = p3;
			_p4 = p4;
			_p5 = p5;
			_p6 = p6;
			_p7 = p7;
			_p8 = p8;
			_p9 = p9;
		}
		/// <summary>
		/// Arguments go to Invoker.invoke in declaration order and are read at call time, so Param
		/// values set before start or restart take effect.
		/// </summary>
		public override R doWorkImpl()
		{
			return Invoker.invoke(_doFunc, _p1, _p2, _p3, _p4, _p5, _p6, _p7, _p8, _p9);
		}

		public P1 Param1 { get => _p1; set => _p1 = value; }
		public P2 Param2 { get => _p2; set => _p2 = value; }
		public P3 Param3 { get => _p3; set => _p3 = value; }
		public P4 Param4 { get => _p4; set => _p4 = value; }
		public P5 Param5 { get => _p5; set => _p5 = value; }
		public P6 Param6 { get => _p6; set => _p6 = value; }
		public P7 Param7 { get => _p7; set => _p7 = value; }
		public P8 Param8 { get => _p8; set => _p8 = value; }
		public P9 Param9 { get => _p9; set => _p9 = value; }
	}
}
