/*
 * Pumps the calling thread's dispatcher until a break check reports true, letting pending work
 * above Background priority run meanwhile.
 */
using System;
using System.Windows.Threading;
namespace solnevo {
	public class DispatcherPump {
		//---------------------------------------------------------
		public static void doEvents(Func<bool> fnBreak = null) {
			while (!sdk.Invoker.invoke(fnBreak)) {
				var frame = new DispatcherFrame();
				// PushFrame runs a nested loop that ends only when exitFrame runs at Background
				// priority, after higher-priority pending items. Each pass then re-checks fnBreak.
				Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(exitFrame), frame);
				Dispatcher.PushFrame(frame);
			}
		}
		//---------------------------------------------------------
		public static object exitFrame(object frame) {
			((DispatcherFrame)frame).Continue = false;
			return null;
		}
		//---------------------------------------------------------
	}
}
