/*
 * Holds one guard-creating function per closed generic type, which subclasses set.
 */
using System;

namespace sdk {
public class GuardFactoryBase<L, G> where L : class, new() where G : ScopedLockBase<L> {
    public Func<L, bool, G> fn() { return _fn; }

    protected static Func<L, bool, G> _fn;
}
}
