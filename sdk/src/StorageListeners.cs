/*
 * Keeps a process-wide registry mapping integer handles to sets of storage listeners, guarded by a
 * non-recursive reader-writer lock. Each operation has two forms. The plain one works on the
 * dictionary directly. The overload with the extra Boolean routes the call through LockableAccess
 * along with that flag. Subscribe and unsubscribe pass true to access, while the listeners lookup
 * uses a different access overload.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace sdk {
	[ComVisible(false)]
	public class StorageListeners : Singleton<StorageListeners> {
		
		private LockableAccess<StorageListeners, System.Threading.ReaderWriterLockSlim, ScopedSRWLock, SRWGuardFactory> _la;
		private Dictionary<System.Int32, HashSet<IStorageListener>> _listeners;
		private System.Threading.ReaderWriterLockSlim _srwLock;
		
		public StorageListeners() {
			_listeners = new Dictionary<System.Int32, HashSet<IStorageListener>>();
			// NoRecursion makes a nested acquire on the same thread throw, so the plain overloads
			// must be used when the lock is already held.
			_srwLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
			_la = new LockableAccess<StorageListeners, System.Threading.ReaderWriterLockSlim, ScopedSRWLock, SRWGuardFactory>(this, _srwLock);
		}
		
		public void subscribe(System.Int32 handle, IStorageListener listener, Boolean locked) => 
			_la.access(true, new Action<System.Int32, IStorageListener>(subscribe), handle, listener, locked);
		
		public void subscribe(System.Int32 handle, IStorageListener listener) {
			var _ = null as HashSet<IStorageListener>;
			if (!_listeners.TryGetValue(handle, out _)) {
				// A set is created for the handle even when the listener is null, so subscribing
				// with null just registers an empty set.
				_ = new HashSet<IStorageListener>();
				_listeners[handle] = _;
			}
			if (listener != null) {
				_.Add(listener);
			}
		}
		
		public void unsubscribe(System.Int32 handle, IStorageListener listener, Boolean locked) =>
			_la.access(true, new Action<System.Int32, IStorageListener>(unsubscribe), handle, listener, locked);

		public void unsubscribe(System.Int32 handle, IStorageListener listener) {
			var _ = null as HashSet<IStorageListener>;
			if (_listeners.TryGetValue(handle, out _)) {
				// The set stays in the dictionary even after its last listener is removed.
				_.Remove(listener);
			}
		}

		public HashSet<IStorageListener> listeners(System.Int32 handle, Boolean locked) => 
			_la.access(new Func<System.Int32, HashSet<IStorageListener>>(listeners), handle, locked);
		
		/// <summary>
		/// Returns the stored set itself, not a copy, or null when the handle was never subscribed.
		/// </summary>
		public HashSet<IStorageListener> listeners(System.Int32 handle) {
			var _ = null as HashSet<IStorageListener>;
			_listeners.TryGetValue(handle, out _);
			return _;
		}
	}
}
