/*
 * Extension methods that invoke an Action or Func only when the delegate is non-null, for up to
 * eight arguments with Action and up to ten with Func. Each one reads the delegate once through
 * Interlocked.CompareExchange and calls that snapshot. A null receiver does nothing for Action and
 * yields default(T) for Func instead of throwing. Because these are extension methods,
 * handler.invoke() compiles and runs even when handler is null.
 */
using System;
using System.Threading;


namespace sdk {
    public static class Invoker {
        //--------------------------------------------------------------------------------
        #region -2:Action
        //--------------------------------------------------------------------------------

        public static void invoke(this Action action) {
            // CompareExchange with a comparand of null and a value of null writes only when the
            // slot already holds null, so it never changes the delegate; it returns the delegate
            // under a full memory fence.
            Interlocked.CompareExchange(ref action, null, null)?.Invoke();
        }

        public static void invoke<P1>(this Action<P1> action, P1 p1) {
            // A multicast Action runs every handler in its invocation list, in order.
            Interlocked.CompareExchange(ref action, null, null)?.Invoke(p1);
        }

        public static void invoke<P1, P2>(this Action<P1, P2> action, P1 p1, P2 p2) {
            // An exception from a handler propagates to the caller and skips the handlers after
            // it.
            Interlocked.CompareExchange(ref action, null, null)?.Invoke(p1, p2);
        }

        public static void invoke<P1, P2, P3>(this Action<P1, P2, P3> action, P1 p1, P2 p2, P3 p3) {
            // The caller evaluates the arguments before the null check, so their side effects
            // happen even when nothing is invoked.
            Interlocked.CompareExchange(ref action, null, null)?.Invoke(p1, p2, p3);
        }

        public static void invoke<P1, P2, P3, P4>(this Action<P1, P2, P3, P4> action, P1 p1, P2 p2, P3 p3, P4 p4) {
            Interlocked.CompareExchange(ref action, null, null)?.Invoke(p1, p2, p3, p4);
        }

        public static void invoke<P1, P2, P3, P4, P5>(this Action<P1, P2, P3, P4, P5> action, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5) {
            Interlocked.CompareExchange(ref action, null, null)?.Invoke(p1, p2, p3, p4, p5);
        }

        public static void invoke<P1, P2, P3, P4, P5, P6>(this Action<P1, P2, P3, P4, P5, P6> action, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6) {
            Interlocked.CompareExchange(ref action, null, null)?.Invoke(p1, p2, p3, p4, p5, p6);
        }

        public static void invoke<P1, P2, P3, P4, P5, P6, P7>(this Action<P1, P2, P3, P4, P5, P6, P7> action, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7) {
            Interlocked.CompareExchange(ref action, null, null)?.Invoke(p1, p2, p3, p4, p5, p6, p7);
        }

        public static void invoke<P1, P2, P3, P4, P5, P6, P7, P8>(this Action<P1, P2, P3, P4, P5, P6, P7, P8> action, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7, P8 p8) {
            // The caller's delegate variable is passed by value, so the exchange acts on this
            // method's own copy and leaves the caller's field untouched.
            Interlocked.CompareExchange(ref action, null, null)?.Invoke(p1, p2, p3, p4, p5, p6, p7, p8);
        }
        #endregion

        //--------------------------------------------------------------------------------
        #region -1:Func<T,R>
        //--------------------------------------------------------------------------------
        public static T invoke<T>(this Func<T> func) {
            // A null func returns default(T), for example 0 for int and null for a reference type.
            var f = Interlocked.CompareExchange(ref func, null, null);

            return (null != f) ? f() : default(T);
        }

        public static T invoke<P1, T>(this Func<P1, T> func, P1 p1) {
            var f = Interlocked.CompareExchange(ref func, null, null);

            return (null != f) ? f(p1) : default(T);
        }

        public static T invoke<P1, P2, T>(this Func<P1, P2, T> func, P1 p1, P2 p2) {
            // For a multicast Func, only the last handler's return value comes back.
            var f = Interlocked.CompareExchange(ref func, null, null);

            return (null != f) ? f(p1, p2) : default(T);
        }

        public static T invoke<P1, P2, P3, T>(this Func<P1, P2, P3, T> func, P1 p1, P2 p2, P3 p3) {
            var f = Interlocked.CompareExchange(ref func, null, null);

            return (null != f) ? f(p1, p2, p3) : default(T);
        }

        public static T invoke<P1, P2, P3, P4, T>(this Func<P1, P2, P3, P4, T> func, P1 p1, P2 p2, P3 p3, P4 p4) {
            // The snapshot is held in the local f, so the null check and the call act on the same
            // delegate.
            var f = Interlocked.CompareExchange(ref func, null, null);

            return (null != f) ? f(p1, p2, p3, p4) : default(T);
        }

        public static T invoke<P1, P2, P3, P4, P5, T>(this Func<P1, P2, P3, P4, P5, T> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5) {
            var f = Interlocked.CompareExchange(ref func, null, null);

            return (null != f) ? f(p1, p2, p3, p4, p5) : default(T);
        }

        public static T invoke<P1, P2, P3, P4, P5, P6, T>(this Func<P1, P2, P3, P4, P5, P6, T> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6) {
            var f = Interlocked.CompareExchange(ref func, null, null);

            return (null != f) ? f(p1, p2, p3, p4, p5, p6) : default(T);
        }

        public static T invoke<P1, P2, P3, P4, P5, P6, P7, T>(this Func<P1, P2, P3, P4, P5, P6, P7, T> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7) {
            var f = Interlocked.CompareExchange(ref func, null, null);

            return (null != f) ? f(p1, p2, p3, p4, p5, p6, p7) : default(T);
        }

        public static T invoke<P1, P2, P3, P4, P5, P6, P7, P8, T>(this Func<P1, P2, P3, P4, P5, P6, P7, P8, T> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7, P8 p8) {
            var f = Interlocked.CompareExchange(ref func, null, null);

            return (null != f) ? f(p1, p2, p3, p4, p5, p6, p7, p8) : default(T);
        }

        public static T invoke<P1, P2, P3, P4, P5, P6, P7, P8, P9, T>(this Func<P1, P2, P3, P4, P5, P6, P7, P8, P9, T> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7, P8 p8, P9 p9) {
            var f = Interlocked.CompareExchange(ref func, null, null);

            // Nothing here catches exceptions from f, so a failing call never falls back to
            // default(T).
            return (null != f) ? f(p1, p2, p3, p4, p5, p6, p7, p8, p9) : default(T);
        }

        public static T invoke<P1, P2, P3, P4, P5, P6, P7, P8, P9, P10, T>(this Func<P1, P2, P3, P4, P5, P6, P7, P8, P9, P10, T> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7, P8 p8, P9 p9, P10 p10) {
            var f = Interlocked.CompareExchange(ref func, null, null);

            // This ten-argument form is the largest Func overload; more arguments need a new
            // overload.
            return (null != f) ? f(p1, p2, p3, p4, p5, p6, p7, p8, p9, p10) : default(T);
        }
        #endregion
    }
}
