/*
 * A Dictionary subclass whose get, set and contains helpers run each lookup or update through a
 * LockableAccess bound to this instance and its own ReaderWriterLockSlim, both created in the
 * constructor. The helpers view the dictionary as IDictionary<T0, T1>, with type arguments
 * separate from K and V, and pass the caller's locked flag on to the access call. Overloads differ
 * by whether the key is a struct, taken as T0?, or a class.
 */
using System.Collections.Generic;
using System.Threading;

namespace sdk {
public class SafeDictionary<K, V> : Dictionary<K, V> {

    public SafeDictionary() {
        _lock = new ReaderWriterLockSlim();
        _la = new LockableAccess<SafeDictionary<K, V>, ReaderWriterLockSlim, ScopedSRWLock, SRWGuardFactory>(this, _lock);
    }

    /// <summary>
    /// T1 can only be inferred from def, so callers that omit def must name both type arguments, as
    /// in get&lt;int, long&gt;(key).
    /// </summary>
    public T1? get<T0, T1>(T0? key, bool locked = false, T1? def = null) where T0 : struct where T1 : struct {
        return _la.access(
            (T0? k) => (this as IDictionary<T0, T1>).at(k),
            key, locked);
    }
    public T1 get<T0, T1>(T0? key, bool locked = false, T1 def = null) where T0 : struct where T1 : class {
        return _la.access(
            (T0? k) => (this as IDictionary<T0, T1>).at(k),
            key, locked);
    }
    public T1? get<T0, T1>(T0 key, bool locked = false, T1? def = null) where T0 : class where T1 : struct {
        return _la.access(
            (T0 k) => (this as IDictionary<T0, T1>).at(k),
            key, locked);
    }
    public T1 get<T0, T1>(T0 key, bool locked = false, T1 def = null) where T0 : class where T1 : class {
        return _la.access(
            (T0 k) => (this as IDictionary<T0, T1>).at(k),
            key, locked);
    }

    //////////////////////////////////////

    public void set<T0, T1>(T0? key, T1 value, bool locked = false) where T0 : struct {
        // Updates pass true as the leading argument to access, which the get and contains reads do
        // not.
        _la.access(true,
            (T0? k, T1 v) => (this as IDictionary<T0, T1>).setAt(k, v),
            key, value, locked);
    }
    public void set<T0, T1>(T0 key, T1 value, bool locked = false)  where T0 : class {
        _la.access(true,
            (T0 k, T1 v) => (this as IDictionary<T0, T1>).setAt(k, v),
            key, value, locked);
    }

    //////////////////////////////////////

    public bool contains<T0, T1>(T0? key, bool locked = false) where T0 : struct {
        // T1 never appears among the parameters, so both type arguments are always given
        // explicitly.
        return _la.access(
            (T0? k) => (this as IDictionary<T0, T1>).contains(k),
            key, locked);
    }
    public bool contains<T0, T1>(T0 key, bool locked = false) where T0 : class {
        return _la.access(
            (T0 k) => (this as IDictionary<T0, T1>).contains(k),
            key, locked);
    }

    //////////////////////////////////////

    protected ReaderWriterLockSlim _lock;
    protected LockableAccess<SafeDictionary<K, V>, ReaderWriterLockSlim, ScopedSRWLock, SRWGuardFactory> _la;
}
}
