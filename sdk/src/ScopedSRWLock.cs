using System;
using System.Threading;

namespace sdk {
/// <summary>
/// Holds a reader/writer lock from construction until Dispose: shared (read) by default,
/// exclusive when write is true. With fnBreak the lock is tried in short spins and the wait ends
/// without the lock once fnBreak() returns true; Lock.IsWriteLockHeld / IsReadLockHeld then
/// tell whether it was taken.
/// </summary>
public class ScopedSRWLock : ScopedLockBase<ReaderWriterLockSlim> {
    public ScopedSRWLock(ReaderWriterLockSlim l)
        : this(l, false, null) {
    }
    public ScopedSRWLock(ReaderWriterLockSlim l, bool write)
        : this(l, write, null) {
    }
    public ScopedSRWLock(ReaderWriterLockSlim l, bool write, Func<bool> fnBreak)
        : base(l, write) {
        _write = write;
        if (fnBreak == null) {
            if (write) l.EnterWriteLock(); else l.EnterReadLock();
            _held = true;
        } else {
            while (!(_held = write ? l.TryEnterWriteLock(SPIN_TIMEOUT.DEFAULT) : l.TryEnterReadLock(SPIN_TIMEOUT.DEFAULT)) && !fnBreak()) {
            }
        }
    }

    protected override void onDisposingManaged(bool disposing) {
        if (_held) {
            if (_write) _lock.ExitWriteLock(); else _lock.ExitReadLock();
            _held = false;
        }
        base.onDisposingManaged(disposing);
    }

    private readonly bool _write;
    private bool _held;
}
}
