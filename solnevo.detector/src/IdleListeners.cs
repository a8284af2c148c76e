using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using sdk;

namespace solnevo
{
	/// <summary>
	/// Process-wide registry of the listeners to the idle sampler's callbacks, keyed like
	/// StorageListeners (the detectors use key 0), guarded by a reader-writer lock.
	/// </summary>
	[ComVisible(false)]
	public class IdleListeners : Singleton<IdleListeners>
	{
		private LockableAccess<IdleListeners, ReaderWriterLockSlim, ScopedSRWLock, SRWGuardFactory> _la;
		private Dictionary<int, HashSet<IIdleListener>> _listeners;
		private ReaderWriterLockSlim _srwLock;

		public IdleListeners()
		{
			_listeners = new Dictionary<int, HashSet<IIdleListener>>();
			_srwLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
			_la = new LockableAccess<IdleListeners, ReaderWriterLockSlim, ScopedSRWLock, SRWGuardFactory>(this, _srwLock);
		}

		public void subscribe(int key, IIdleListener listener)
		{
			_la.access(true, (int k, IIdleListener l) =>
			{
				if (!_listeners.TryGetValue(k, out var set))
				{
					_listeners[k] = set = new HashSet<IIdleListener>();
				}
				set.Add(l);
			}, key, listener, true);
		}

		public void unsubscribe(int key, IIdleListener listener)
		{
			_la.access(true, (int k, IIdleListener l) => { _listeners.GetValueOrDefault(k)?.Remove(l); }, key, listener, true);
		}

		/// <summary>
		/// A copy of the key's listeners (empty for an unknown key), so callers may iterate it while
		/// others subscribe.
		/// </summary>
		public List<IIdleListener> listeners(int key)
		{
			return _la.access((int k) => new List<IIdleListener>(_listeners.GetValueOrDefault(k) ?? new HashSet<IIdleListener>()), key, true);
		}
	}
}
