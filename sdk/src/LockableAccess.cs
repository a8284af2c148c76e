/*
 * Runs a caller's delegate, optionally while holding a lock object through ScopedLock, so separate
 * call sites can serialize work on shared state. The lock object is either private to the instance
 * or passed in, which lets several instances share one lock. Each access overload forwards its
 * arguments unchanged and, where there is one, returns the delegate's result.
 */
using System;

namespace sdk {
    /// <summary>
    /// Make lockable property.
    /// </summary>
    /// <typeparam name="T">Type.</typeparam>
    public class LockableAccess<T> {
        private System.Object _lock;
        private T _obj;

        public LockableAccess(T obj) {
            _obj = obj;
            _lock = new System.Object();
        }

        public LockableAccess(T obj, System.Object syncObj) {
            _obj = obj;
            _lock = syncObj;
        }

        public void access(Action func, bool lockThis) {
            // The guard is disposed when the using block ends, even if func throws; with lockThis
            // false, the caller must provide any needed exclusion itself.
            if (lockThis) {
                using (var guard = new ScopedLock(_lock)) {
                    func.Invoke();
                }
            } else
                func.Invoke();
        }

        public void access<A>(Action<A> func, A arg, bool lockThis) {
            if (lockThis) {
                using (var guard = new ScopedLock(_lock)) {
                    func.Invoke(arg);
                }
            } else
                func.Invoke(arg);
        }

        public void access<A1, A2>(Action<A1, A2> func, A1 arg1, A2 arg2, bool lockThis) {
            if (lockThis) {
                using (var guard = new ScopedLock(_lock)) {
                    func.Invoke(arg1, arg2);
                }
            } else
                func.Invoke(arg1, arg2);
        }

        public R access<R>(Func<R> func, R def, bool lockThis) {
            // ret is reassigned on both branches, so the result is always func's return value; if
            // func throws, the exception propagates and def is not returned.
            var ret = def;

            if (lockThis) {
                using (var guard = new ScopedLock(_lock)) {
                    ret = func.Invoke();
                }
            } else
                ret = func.Invoke();
            
            return ret;
        }

        public R access<A, R>(Func<A, R> func, A arg, R def, bool lockThis) {
            var ret = def;

            if (lockThis) {
                using (var guard = new ScopedLock(_lock)) {
                    ret = func.Invoke(arg);
                }
            } else
                ret = func.Invoke(arg);

            return ret;
        }

        public R access<A1, A2, R>(Func<A1, A2, R> func, A1 arg1, A2 arg2, R def, bool lockThis) {
            var ret = def;

            if (lockThis) {
                using (var guard = new ScopedLock(_lock)) {
                    ret = func.Invoke(arg1, arg2);
                }
            } else
                ret = func.Invoke(arg1, arg2);

            return ret;
        }

        public R access<A1, A2, A3, R>(Func<A1, A2, A3, R> func, A1 arg1, A2 arg2, A3 arg3, R def, bool lockThis) {
            var ret = def;

            if (lockThis) {
                using (var guard = new ScopedLock(_lock)) {
                    ret = func.Invoke(arg1, arg2, arg3);
                }
            } else
                ret = func.Invoke(arg1, arg2, arg3);

            return ret;
        }

        public R access<A1, A2, A3, A4, R>(Func<A1, A2, A3, A4, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, R def, bool lockThis) {
            // A null func throws NullReferenceException on Invoke in either branch; inside the
            // lock, the using block still disposes the guard.
            var ret = def;

            if (lockThis) {
                using (var guard = new ScopedLock(_lock)) {
                    ret = func.Invoke(arg1, arg2, arg3, arg4);
                }
            } else
                ret = func.Invoke(arg1, arg2, arg3, arg4);

            return ret;
        }
    }
}
