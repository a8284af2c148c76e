/*
 * The first construction installs a function that builds a ScopedLock on the given object, and the
 * write flag plays no part in it.
 */
using System;
using System.Threading;

namespace sdk {
public class LockGuardFactory : GuardFactoryBase<Object, ScopedLock> {
    public LockGuardFactory() {
        Interlocked.CompareExchange(ref _fn, (Object l, bool write) => new ScopedLock(l), null);
    }
}
}
