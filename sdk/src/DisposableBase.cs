using System;
using System.Threading;

namespace sdk {
/// <summary>
/// Dispose pattern plus the reader/writer lock of the object (Lock) and the access wrapper bound
/// to it (_la, also reached as _lockableAccess), like SRWLockable. Both are made on first
/// use, so the many short-lived scoped guards deriving from here pay nothing for them. The lock
/// allows recursion: locked wrappers may call members that take Lock again.
/// </summary>
public class DisposableBase : IDisposable {
    public DisposableBase() {
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Runs once: managed cleanup only when disposing (not from a finalizer), unmanaged always.
    /// </summary>
    public void Dispose(bool disposing) {
        if (!_disposed) {
            if (disposing)
                onDisposingManaged(disposing);
            onDisposingUnmanaged(disposing);
            _disposed = true;
        }
    }

    protected virtual void onDisposingManaged(bool disposing) {
    }
    protected virtual void onDisposingUnmanaged(bool disposing) {
    }

    public bool IsDisposed { get { return _disposed; } }

    public ReaderWriterLockSlim Lock {
        get { return LazyInitializer.EnsureInitialized(ref _lock, () => new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion)); }
    }

    protected LockableAccess<DisposableBase, ReaderWriterLockSlim, ScopedSRWLock, SRWGuardFactory> _lockableAccess {
        get { return LazyInitializer.EnsureInitialized(ref _access, () => new LockableAccess<DisposableBase, ReaderWriterLockSlim, ScopedSRWLock, SRWGuardFactory>(this, Lock)); }
    }
    protected LockableAccess<DisposableBase, ReaderWriterLockSlim, ScopedSRWLock, SRWGuardFactory> _la { get { return _lockableAccess; } }

    /// <summary>
    /// The monitor object for lock(...) and ScopedLock: the same object as Lock.
    /// </summary>
    protected object _syncRoot { get { return Lock; } }

    private volatile bool _disposed;
    private ReaderWriterLockSlim _lock;
    private LockableAccess<DisposableBase, ReaderWriterLockSlim, ScopedSRWLock, SRWGuardFactory> _access;
}
}
