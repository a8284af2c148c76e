/*
 * Extensions for WPF DispatcherObject: one returns the dispatcher thread's managed ID, or -1 if
 * any link is null; the other wraps the object in ScopedDispatcher.
 */
using System.Windows.Threading;

namespace solnevo
{
    public static class DispatcherObjectExtension
    {
        public static int managedThreadId<T>(this T obj) where T : DispatcherObject
        {
            return obj?.Dispatcher?.Thread?.ManagedThreadId ?? -1;
        }		
        
		public static ScopedDispatcher<T> guardDispatcher<T>(this T obj) where T : System.Windows.Threading.DispatcherObject
        {
            return new ScopedDispatcher<T>(obj);
        }
    }
}
