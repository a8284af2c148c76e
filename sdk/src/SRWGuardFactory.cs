/*
 * The first construction installs a function that creates a ScopedSRWLock, passing on the caller's
 * write flag.
 */
using System.Threading;

namespace sdk {
public class SRWGuardFactory : GuardFactoryBase<ReaderWriterLockSlim, ScopedSRWLock> {
    public SRWGuardFactory() {
        Interlocked.CompareExchange(ref _fn, (ReaderWriterLockSlim l, bool write) => new ScopedSRWLock(l, write), null);
    }
}
}
