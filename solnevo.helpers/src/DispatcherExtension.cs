/*
 * Extension methods that run a delegate synchronously on a WPF Dispatcher at Send priority,
 * passing zero to ten arguments through to it. The Action overloads return nothing, while the Func
 * overloads hand back the delegate's result, or default(R) when nothing was run. Each overload
 * takes the same three steps: read the delegate into a local, do nothing if either the dispatcher
 * or the delegate is null, then call Dispatcher.Invoke. Invoke blocks the caller until the
 * delegate has finished on the dispatcher's thread. No state is kept between calls.
 */
using sdk;
using System;
using System.Threading;
using System.Windows.Threading;
namespace solnevo {
	public static class DispatcherExtension {
		//--------------------------------------------------------------------------------------------
		public static void send(this Dispatcher dispatcher, Action func) {
			// CompareExchange with null as both the new value and the comparand never changes
			// func: a null func gets null written over null, and any other value is left alone.
			// The call only returns the delegate's current value, so _func always equals func.
			var _func = Interlocked.CompareExchange(ref func, null, null);
			// A null dispatcher or delegate turns the call into a silent no-op instead of an
			// exception. Otherwise Invoke waits until the delegate completes. Send is the highest
			// priority, and a call made on the dispatcher's own thread runs the delegate at once.
			// An exception thrown by the delegate comes back out of Invoke to the caller.
			if(dispatcher != null && _func != null)dispatcher.Invoke(DispatcherPriority.Send, _func);
		}
		public static void send<P1>(this Dispatcher dispatcher, Action<P1> func, P1 p1) {
			var _func = Interlocked.CompareExchange(ref func, null, null);
			// p1 is passed to Invoke as an object and handed back to the delegate when it runs, so
			// a value type is boxed on the way.
			if(dispatcher != null && _func != null)dispatcher.Invoke(DispatcherPriority.Send, _func, p1);
		}
		public static void send<P1, P2>(this Dispatcher dispatcher, Action<P1, P2> func, P1 p1, P2 p2) {
			var _func = Interlocked.CompareExchange(ref func, null, null);
			// From two arguments on, p1 goes into Invoke's single arg parameter and the rest into
			// its params array. The delegate still receives them in order p1, p2.
			if(dispatcher != null && _func != null)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2);
		}
		public static void send<P1, P2, P3>(this Dispatcher dispatcher, Action<P1, P2, P3> func, P1 p1, P2 p2, P3 p3) {
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2, p3);
		}
		public static void send<P1, P2, P3, P4>(this Dispatcher dispatcher, Action<P1, P2, P3, P4> func, P1 p1, P2 p2, P3 p3, P4 p4) {
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2, p3, p4);
		}
		public static void send<P1, P2, P3, P4, P5>(this Dispatcher dispatcher, Action<P1, P2, P3, P4, P5> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5) {
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2, p3, p4, p5);
		}
		public static void send<P1, P2, P3, P4, P5, P6>(this Dispatcher dispatcher, Action<P1, P2, P3, P4, P5, P6> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6) {
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2, p3, p4, p5, p6);
		}
		public static void send<P1, P2, P3, P4, P5, P6, P7>(this Dispatcher dispatcher, Action<P1, P2, P3, P4, P5, P6, P7> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7) {
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2, p3, p4, p5, p6, p7);
		}
		public static void send<P1, P2, P3, P4, P5, P6, P7, P8>(this Dispatcher dispatcher, Action<P1, P2, P3, P4, P5, P6, P7, P8> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7, P8 p8) {
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2, p3, p4, p5, p6, p7, p8);
		}
		public static void send<P1, P2, P3, P4, P5, P6, P7, P8, P9>(this Dispatcher dispatcher, Action<P1, P2, P3, P4, P5, P6, P7, P8, P9> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7, P8 p8, P9 p9) {
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2, p3, p4, p5, p6, p7, p8, p9);
		}
		/// <summary>
		/// Ten arguments is the largest count offered; a delegate with more parameters has no
		/// overload here.
		/// </summary>
		public static void send<P1, P2, P3, P4, P5, P6, P7, P8, P9, P10>(this Dispatcher dispatcher, Action<P1, P2, P3, P4, P5, P6, P7, P8, P9, P10> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7, P8 p8, P9 p9, P10 p10) {
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2, p3, p4, p5, p6, p7, p8, p9, p10);
		}
		public static R send<R>(this Dispatcher dispatcher, Func<R> func) {
			// result starts as default(R), for example 0 for int or null for a reference type. It
			// stays that way when the dispatcher or delegate is null, so the caller cannot tell a
			// skipped call from a delegate that returned that same value.
			R result = default(R);
			var _func = Interlocked.CompareExchange(ref func, null, null);
			// Invoke returns the delegate's result typed as object, and the cast unboxes or
			// converts it back to R. For example, a Func<int> returning 5 comes back as a boxed 5
			// and leaves as int 5.
			if(dispatcher != null && _func != null)result = ((R)dispatcher.Invoke(DispatcherPriority.Send, _func));
			return result;
		}
		public static R send<P1, R>(this Dispatcher dispatcher, Func<P1, R> func, P1 p1) {
			R result = default(R);
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)result = ((R)dispatcher.Invoke(DispatcherPriority.Send, _func, p1));
			return result;
		}
		public static R send<P1, P2, R>(this Dispatcher dispatcher, Func<P1, P2, R> func, P1 p1, P2 p2) {
			R result = default(R);
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)result = ((R)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2));
			return result;
		}
		public static R send<P1, P2, P3, R>(this Dispatcher dispatcher, Func<P1, P2, P3, R> func, P1 p1, P2 p2, P3 p3) {
			R result = default(R);
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)result = ((R)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2, p3));
			return result;
		}
		public static R send<P1, P2, P3, P4, R>(this Dispatcher dispatcher, Func<P1, P2, P3, P4, R> func, P1 p1, P2 p2, P3 p3, P4 p4) {
			R result = default(R);
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)result = ((R)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2, p3, p4));
			return result;
		}
		public static R send<P1, P2, P3, P4, P5, R>(this Dispatcher dispatcher, Func<P1, P2, P3, P4, P5, R> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5) {
			R result = default(R);
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)result = ((R)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2, p3, p4, p5));
			return result;
		}
		public static R send<P1, P2, P3, P4, P5, P6, R>(this Dispatcher dispatcher, Func<P1, P2, P3, P4, P5, P6, R> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6) {
			R result = default(R);
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)result = ((R)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2, p3, p4, p5, p6));
			return result;
		}
		public static R send<P1, P2, P3, P4, P5, P6, P7, R>(this Dispatcher dispatcher, Func<P1, P2, P3, P4, P5, P6, P7, R> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7) {
			R result = default(R);
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)result = ((R)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2, p3, p4, p5, p6, p7));
			return result;
		}
		public static R send<P1, P2, P3, P4, P5, P6, P7, P8, R>(this Dispatcher dispatcher, Func<P1, P2, P3, P4, P5, P6, P7, P8, R> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7, P8 p8) {
			R result = default(R);
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)result = ((R)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2, p3, p4, p5, p6, p7, p8));
			return result;
		}
		public static R send<P1, P2, P3, P4, P5, P6, P7, P8, P9, R>(this Dispatcher dispatcher, Func<P1, P2, P3, P4, P5, P6, P7, P8, P9, R> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7, P8 p8, P9 p9) {
			R result = default(R);
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)result = ((R)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2, p3, p4, p5, p6, p7, p8, p9));
			return result;
		}
		/// <summary>
		/// Same pattern as the shorter Func overloads, with all ten arguments forwarded to the
		/// delegate in order.
		/// </summary>
		public static R send<P1, P2, P3, P4, P5, P6, P7, P8, P9, P10, R>(this Dispatcher dispatcher, Func<P1, P2, P3, P4, P5, P6, P7, P8, P9, P10, R> func, P1 p1, P2 p2, P3 p3, P4 p4, P5 p5, P6 p6, P7 p7, P8 p8, P9 p9, P10 p10) {
			R result = default(R);
			var _func = Interlocked.CompareExchange(ref func, null, null);
			if(dispatcher != null && _func != null)result = ((R)dispatcher.Invoke(DispatcherPriority.Send, _func, p1, p2, p3, p4, p5, p6, p7, p8, p9, p10));
			return result;
		}
		//--------------------------------------------------------------------------------------------
	}
}
