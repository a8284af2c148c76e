/*
 * A base for scoped guards that hold a reference to a lock object of type L. Disposing the managed
 * part clears the reference, and setLock can rebind it before that.
 */
using System.Threading;

namespace sdk {
public class ScopedLockBase<L> : DisposableBase where L : class, new() {
    internal struct SPIN_TIMEOUT {
        public const int INFINITE = -1;
        public const int DEFAULT = 10;
    }

    public ScopedLockBase() {
        _lock = default(L);
    }
    public ScopedLockBase(L l) {
        _lock = l;
    }
    public ScopedLockBase(L l, bool write) {
        _lock = l;
    }

    protected override void onDisposingManaged(bool disposing) {
        _lock = default(L);
    }

    public void setLock(L l) { _lock = l; }

    public L Lock { get { return _lock; } }

    protected L _lock;
}
}
