using System.Threading;

namespace sdk {
/// <summary>
/// A process-wide singleton whose members are guarded through _la by its own reader/writer lock
/// (Lock).
/// </summary>
public class SharedSection<T> : Singleton<T> where T : SharedSection<T>, new() {
    public SharedSection() {
        _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        _la = new LockableAccess<T, ReaderWriterLockSlim, ScopedSRWLock, SRWGuardFactory>(this as T, _lock);
    }

    public ReaderWriterLockSlim Lock { get { return _lock; } }

    protected LockableAccess<T, ReaderWriterLockSlim, ScopedSRWLock, SRWGuardFactory> _la;
    private ReaderWriterLockSlim _lock;
}
}
