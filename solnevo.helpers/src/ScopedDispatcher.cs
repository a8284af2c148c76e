/*
 * Suspends processing on a WPF object's dispatcher for the lifetime of a disposable scope, and
 * resumes it on dispose. DisableProcessing must be called on that dispatcher's thread. While
 * processing is suspended, nested pumping such as DispatcherPump.doEvents throws. A null object
 * suspends nothing.
 */
using sdk;
using System.Windows.Threading;
namespace solnevo {
	//--------------------------------------------------------------------------------------------
	public class ScopedDispatcher<T>: DisposableBase where T : DispatcherObject {
		//----------------------------------------------------------------------
		public ScopedDispatcher(T obj) {
			this._object = obj;
			this._suspend = null;
			if(_object != null) _suspend = _object.Dispatcher.DisableProcessing();
		}
		protected override void onDisposingManaged(bool disposing) {
			if(_object != null) {
				if(_suspend.HasValue) _suspend.Value.Dispose();
				// Clearing _object makes a second dispose skip the resume.
				_object = null;
			}
			base.onDisposingManaged(disposing);
		}
		//----------------------------------------------------------------------
		private T _object;
		private DispatcherProcessingDisabled? _suspend;
	}
	//--------------------------------------------------------------------------------------------
}
