/*
 * Reads and writes a value-type property through caller-supplied delegates, optionally inside
 * lock(_sync); the implicit conversion reads under the lock.
 */
using System;


namespace sdk {
    public class LockableProperty<T> where T : struct {
        private Func<T> _lookup;
        private Func<T, T?> _store;
        private System.Object _sync;

        public LockableProperty(System.Object sync, Func<T> lookup) {
            _sync = sync;
            _lookup = lookup;
            _store = null;
        }

        /// <summary>
        /// The two-argument constructor leaves store unsupported, so only this one allows writes;
        /// the value that store returns is discarded.
        /// </summary>
        public LockableProperty(System.Object sync, Func<T> lookup, Func<T, T?> store) {
            _sync = sync;
            _lookup = lookup;
            _store = store;
        }

        public T lookup(bool locked) {
            T val = new T();

            // A null sync object skips the delegate and returns default(T); with a sync object but
            // no lookup delegate, NotSupportedException is thrown.
            if (null != _sync) {
                if (null != _lookup) {
                    if (locked) {
                        lock (_sync) {
                            val = _lookup();
                        }
                    } else {
                        val = _lookup();
                    }
                } else {
                    throw new NotSupportedException();
                }
            }

            return val;
        }

        public void store(T val, bool locked) {
            // A null sync object makes store do nothing, even when there is no store delegate.
            if (null != _sync) {
                if (null != _store) {
                    if (locked) {
                        lock (_sync) {
                            _store(val);
                        }
                    } else {
                        _store(val);
                    }
                } else {
                    throw new NotSupportedException();
                }
            }
        }

        public void assign(T val) {
            store(val, true);
        }

        public static implicit operator T(LockableProperty<T> l) {
            return l.lookup(true);
        }
    }
}
