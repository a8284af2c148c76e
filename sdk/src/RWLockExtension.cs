using System;
using System.Threading;

namespace sdk {
/// <summary>
/// l.guard(...) takes l for the scope of a using block. Callers name the flag either writeLock
/// (true: exclusive) or shared (true: shared); the shared form is generic only so that a call with
/// a plain positional flag always picks the writeLock form.
/// </summary>
public static class RWLockExtension {
    public static ScopedSRWLock guard(this ReaderWriterLockSlim l, bool writeLock = false, Func<bool> fnBreak = null) {
        return new ScopedSRWLock(l, writeLock, fnBreak);
    }
    public static ScopedSRWLock guard<L>(this L l, bool shared, Func<bool> fnBreak = null) where L : ReaderWriterLockSlim {
        return new ScopedSRWLock(l, !shared, fnBreak);
    }
}
}
