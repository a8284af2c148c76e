/*
 * Runs a four-argument function with stored arguments as a Worker<R>, returning its value through
 * Result.
 */
using sdk;
using System;

namespace solnevo
{
    public class Worker<P1, P2, P3, P4, R> : Worker<R>
    {
        private protected Func<P1, P2, P3, P4, R> _doFunc;
        private P1 _p1;
        private P2 _p2;
        private P3 _p3;
        private P4 _p4;

        /// <summary>
        /// doFunc has no default here, so each caller names the function. The fields are private,
        /// so subclasses reach the arguments only through Param1 to Param4.
        /// </summary>
        public Worker(Func<P1, P2, P3, P4, R> doFunc, P1 p1 = default, P2 p2 = default, P3 p3 = default, P4 p4 = default, Action onDone = null, bool manualStart = false) : base(null, onDone, manualStart)
        {
            _doFunc = doFunc;
            _p1 = p1;
            _p2 = p2;
            _p3 = p3;
            _p4 = p4;
        }
        public override R doWorkImpl()
        {
            return Invoker.invoke(_doFunc, _p1, _p2, _p3, _p4);
        }

        public P1 Param1 { get => _p1; set => _p1 = value; }
        public P2 Param2 { get => _p2; set => _p2 = value; }
        public P3 Param3 { get => _p3; set => _p3 = value; }
        public P4 Param4 { get => _p4; set => _p4 = value; }
    }
}
