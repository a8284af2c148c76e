/*
 * Runs caller-supplied delegates either under a scoped guard on a shared lock object or, when the
 * caller asks, directly with no guard. LockableAccess holds a lock, a target object and a guard
 * factory. Every access overload funnels into a full form that takes a write flag; that form asks
 * the factory's delegate for a guard of type G, built from the lock and the flag, runs the
 * delegate inside a using block, and lets disposal end the guard. Lockable creates one lock and
 * one LockableAccess over it so that subclasses share both. The two closing classes fix the type
 * arguments, one for a plain Object monitor and one for a ReaderWriterLockSlim.
 */
using System;

namespace sdk
{
    /// <summary>
    /// Uses RAII (scope lock) and lambda expressions and to
    /// provide thread synchronisation based on object access.
    /// </summary>
    /// <typeparam name="T">The type containing the object</typeparam>
    /// <typeparam name="L">The type of the lock object</typeparam>
    /// <typeparam name="G">The type of the scope lock object</typeparam>
    /// <typeparam name="F">The type of the lock guard factory</typeparam>
    public class LockableAccess<T, L, G, F>
        where L : class, new()  // reference type with default constructor
        where G : ScopedLockBase<L>
        where F : GuardFactoryBase<L, G>, new() // reference type with default constructor
    {
        /// <summary>
        /// Handed to every guard the factory builds. All locked access calls on one instance
        /// therefore meet on this object, as do calls on any other instance built over the same
        /// lock, to whatever degree G enforces exclusion.
        /// </summary>
        L lock_;    // the lock object
        T obj_;     // the object being accessed
        /// <summary>
        /// Built through the new() constraint by the two constructors without a factory parameter.
        /// The two constructors that take a factory store the caller's value as it is.
        /// </summary>
        F guardFactory_;    // the scope lock factory

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="obj">The object the accessed</param>
        public LockableAccess(T obj)
        {
            obj_ = obj;
            // The lock here belongs to this instance alone, so only locked calls made through this
            // object contend on it.
            lock_ = new L();
            guardFactory_ = new F();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="obj">The object the accessed</param>
        /// <param name="syncObj">The lock object</param>
        public LockableAccess(T obj, L syncObj)
        {
            obj_ = obj;
            // Sharing a caller's lock lets several wrappers, and any code that takes syncObj
            // through its own guard, serialise against one another. Lockable uses this to make its
            // Lock property and its _la agree.
            lock_ = syncObj;
            guardFactory_ = new F();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="obj">The object the accessed</param>
        /// <param name="factory">The lock guard factory</param>
        public LockableAccess(T obj, F factory)
        {
            obj_ = obj;
            lock_ = new L();
            // A null factory is accepted here. Every call with locked true then skips its
            // delegate, as the access methods show.
            guardFactory_ = factory;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="obj">The object the accessed</param>
        /// <param name="syncObj">The lock object</param>
        /// <param name="factory">The lock guard factory</param>
        public LockableAccess(T obj, L syncObj, F factory)
        {
            obj_ = obj;
            lock_ = syncObj;
            // Both the lock and the factory come from the caller, and neither is checked for null
            // here.
            guardFactory_ = factory;
        }

        /// <summary>
        /// Shorthand that fixes write to false. The guard is therefore requested in its non-write
        /// form. The same holds for every overload below that lacks a write parameter.
        /// </summary>
        public void access(Action func, bool locked)
        {
            access(false, func, locked);
        }

        public void access(bool write, Action func, bool locked)
        {
            // With locked false, func runs directly with no synchronisation. The caller must
            // already hold the lock or need none, for example on a nested call from inside another
            // access.
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    // Unlike the other overloads, this one obtains the guard through
                    // Invoker.invoke with the factory's delegate, the lock and the write flag,
                    // rather than calling the delegate directly. The using block disposes the
                    // guard whether func returns or throws, so an exception from func still ends
                    // the guard's scope before it propagates.
                    using (G guard = Invoker.invoke(guardFactory_.fn(), lock_, write))
                    { func(); }
                }
            }
            else
                func();
        }

        /// <summary>
        /// Single-argument shorthand, forwarding with write false to the full form just below.
        /// </summary>
        public void access<A>(Action<A> func, A arg, bool locked)
        {
            access(false, func, arg, locked);
        }

        public void access<A>(bool write, Action<A> func, A arg, bool locked)
        {
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    // The guard is created before func runs and disposed after it returns. The
                    // argument itself, however, was evaluated by the caller before any locking, so
                    // reading shared state to build arg is not covered by this guard.
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { func(arg); }
                }
            }
            else
                func(arg);

        }

        /// <summary>
        /// Each arity from one to nine repeats the same pair: a shorthand that fixes write to
        /// false, then a full form that holds the guard logic.
        /// </summary>
        public void access<A1, A2>(Action<A1, A2> func, A1 arg1, A2 arg2, bool locked)
        {
            access(false, func, arg1, arg2, locked);
        }

        public void access<A1, A2>(bool write, Action<A1, A2> func, A1 arg1, A2 arg2, bool locked)
        {
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    // If building the guard throws, the exception leaves before func is called. On
                    // the locked path func therefore never runs without a guard in place.
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { func(arg1, arg2); }
                }
            }
            else
                func(arg1, arg2);
        }

        public void access<A1, A2, A3>(Action<A1, A2, A3> func, A1 arg1, A2 arg2, A3 arg3, bool locked)
        {
            access(false, func, arg1, arg2, arg3, locked);
        }

        public void access<A1, A2, A3>(bool write, Action<A1, A2, A3> func, A1 arg1, A2 arg2, A3 arg3, bool locked)
        {
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    // Arguments are passed to func in the order given. The delegate's generic
                    // parameters fix their types at compile time, so no boxing or casting happens
                    // in this wrapper.
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { func(arg1, arg2, arg3); }
                }
            }
            else
                func(arg1, arg2, arg3);
        }

        public void access<A1, A2, A3, A4>(Action<A1, A2, A3, A4> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, bool locked)
        {
            access(false, func, arg1, arg2, arg3, arg4, locked);
        }

        public void access<A1, A2, A3, A4>(bool write, Action<A1, A2, A3, A4> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, bool locked)
        {
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    // A locked call made from inside func on the same instance asks for a second
                    // guard on the same lock. Whether that nests depends on L and G, which is why
                    // inner calls normally pass locked false.
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { func(arg1, arg2, arg3, arg4); }
                }
            }
            else
                func(arg1, arg2, arg3, arg4);
        }

        public void access<A1, A2, A3, A4, A5>(Action<A1, A2, A3, A4, A5> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, bool locked)
        {
            access(false, func, arg1, arg2, arg3, arg4, arg5, locked);
        }

        public void access<A1, A2, A3, A4, A5>(bool write, Action<A1, A2, A3, A4, A5> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, bool locked)
        {
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    // The guard variable is never read inside the block. Its only job is to exist
                    // for the duration of func and then be disposed.
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { func(arg1, arg2, arg3, arg4, arg5); }
                }
            }
            else
                func(arg1, arg2, arg3, arg4, arg5);
        }

        public void access<A1, A2, A3, A4, A5, A6>(Action<A1, A2, A3, A4, A5, A6> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, bool locked)
        {
            access(false, func, arg1, arg2, arg3, arg4, arg5, arg6, locked);
        }

        public void access<A1, A2, A3, A4, A5, A6>(bool write, Action<A1, A2, A3, A4, A5, A6> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, bool locked)
        {
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    // The write flag is passed straight through to the factory's delegate. This
                    // class gives it no meaning of its own.
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { func(arg1, arg2, arg3, arg4, arg5, arg6); }
                }
            }
            else
                func(arg1, arg2, arg3, arg4, arg5, arg6);
        }

        public void access<A1, A2, A3, A4, A5, A6, A7>(Action<A1, A2, A3, A4, A5, A6, A7> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, bool locked)
        {
            access(false, func, arg1, arg2, arg3, arg4, arg5, arg6, arg7, locked);
        }

        public void access<A1, A2, A3, A4, A5, A6, A7>(bool write, Action<A1, A2, A3, A4, A5, A6, A7> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, bool locked)
        {
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    // Same pattern for seven arguments. Only the arity of func and the argument
                    // list change.
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { func(arg1, arg2, arg3, arg4, arg5, arg6, arg7); }
                }
            }
            else
                func(arg1, arg2, arg3, arg4, arg5, arg6, arg7);
        }

        public void access<A1, A2, A3, A4, A5, A6, A7, A8>(Action<A1, A2, A3, A4, A5, A6, A7, A8> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, A8 arg8, bool locked)
        {
            access(false, func, arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, locked);
        }

        public void access<A1, A2, A3, A4, A5, A6, A7, A8>(bool write, Action<A1, A2, A3, A4, A5, A6, A7, A8> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, A8 arg8, bool locked)
        {
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    // Eight-argument form. As in every full form, locked false bypasses both the
                    // factory and the lock.
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { func(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8); }
                }
            }
            else
                func(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8);
        }

        public void access<A1, A2, A3, A4, A5, A6, A7, A8, A9>(Action<A1, A2, A3, A4, A5, A6, A7, A8, A9> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, A8 arg8, A9 arg9, bool locked)
        {
            access(false, func, arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9, locked);
        }

        public void access<A1, A2, A3, A4, A5, A6, A7, A8, A9>(bool write, Action<A1, A2, A3, A4, A5, A6, A7, A8, A9> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, A8 arg8, A9 arg9, bool locked)
        {
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    // Nine arguments is the largest arity handled here. A delegate needing more
                    // must pack values into one argument, or close over them in a zero-argument
                    // lambda.
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { func(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9); }
                }
            }
            else
                func(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9);
        }

        // Functions below here

        public R access<R>(Func<R> func, bool locked)
        {
            // def is fixed to default(R), so a skipped call yields 0 for int, false for bool or
            // null for a reference type.
            return access(false, default(R), func, locked);
        }

        public R access<R>(bool write, Func<R> func, bool locked)
        {
            // Keeps the caller's write flag but still fixes def to default(R).
            return access(write, default(R), func, locked);
        }

        public R access<R>(R def, Func<R> func, bool locked)
        {
            // Lets the caller choose the value returned when func is not run. For example, def of
            // -1 with a null factory and locked true returns -1 and func is never called.
            return access(false, def, func, locked);
        }

        public R access<R>(bool write, R def, Func<R> func, bool locked)
        {
            // result starts at def and is overwritten only when func actually runs. If func
            // throws, the exception propagates and no value is returned at all, not even def.
            R result = def;
            if (locked)
            {
                // If locked is true but there is no factory, func is never called and the caller
                // gets def back unchanged. A returned def can therefore mean "not run" as well as
                // a real result.
                if (guardFactory_ != null)
                {
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { result = func(); }
                }
            }
            else
                result = func();

            // Read after the using block has ended, so the value returned was produced while the
            // guard was held but is handed back after it was released.
            return result;
        }

        /// <summary>
        /// The value-returning families mirror the Action ones. Each arity has four overloads, and
        /// three of them forward to the full form, filling in write false, def default(R), or both.
        /// </summary>
        public R access<A, R>(Func<A, R> func, A arg, bool locked)
        {
            return access(false, default(R), func, arg, locked);
        }

        public R access<A, R>(bool write, Func<A, R> func, A arg, bool locked)
        {
            return access(write, default(R), func, arg, locked);
        }

        public R access<A, R>(R def, Func<A, R> func, A arg, bool locked)
        {
            return access(false, def, func, arg, locked);
        }

        public R access<A, R>(bool write, R def, Func<A, R> func, A arg, bool locked)
        {
            // Same def-then-overwrite scheme as the zero-argument full form.
            R result = def;
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { result = func(arg); }
                }
            }
            else
                result = func(arg);

            return result;
        }

        public R access<A1, A2, R>(Func<A1, A2, R> func, A1 arg1, A2 arg2, bool locked)
        {
            return access(false, default(R), func, arg1, arg2, locked);
        }

        public R access<A1, A2, R>(bool write, Func<A1, A2, R> func, A1 arg1, A2 arg2, bool locked)
        {
            // Here the type arguments are written out explicitly. The sibling overloads leave them
            // to inference and still reach the same full form with write, def, func, both
            // arguments and locked.
            return access<A1, A2, R>(write, default(R), func, arg1, arg2, locked);
        }

        public R access<A1, A2, R>(R def, Func<A1, A2, R> func, A1 arg1, A2 arg2, bool locked)
        {
            return access(false, def, func, arg1, arg2, locked);
        }

        public R access<A1, A2, R>(bool write, R def, Func<A1, A2, R> func, A1 arg1, A2 arg2, bool locked)
        {
            // result keeps def unless func runs on one of the two paths below.
            R result = def;
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { result = func(arg1, arg2); }
                }
            }
            else
                result = func(arg1, arg2);

            return result;
        }

        public R access<A1, A2, A3, R>(Func<A1, A2, A3, R> func, A1 arg1, A2 arg2, A3 arg3, bool locked)
        {
            return access(false, default(R), func, arg1, arg2, arg3, locked);
        }

        public R access<A1, A2, A3, R>(bool write, Func<A1, A2, A3, R> func, A1 arg1, A2 arg2, A3 arg3, bool locked)
        {
            return access(write, default(R), func, arg1, arg2, arg3, locked);
        }

        public R access<A1, A2, A3, R>(R def, Func<A1, A2, A3, R> func, A1 arg1, A2 arg2, A3 arg3, bool locked)
        {
            return access(false, def, func, arg1, arg2, arg3, locked);
        }

        public R access<A1, A2, A3, R>(bool write, R def, Func<A1, A2, A3, R> func, A1 arg1, A2 arg2, A3 arg3, bool locked)
        {
            // Three-argument full form, following the same rule: def survives only when locked is
            // true and the factory is null.
            R result = def;
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { result = func(arg1, arg2, arg3); }
                }
            }
            else
                result = func(arg1, arg2, arg3);

            return result;
        }

        public R access<A1, A2, A3, A4, R>(Func<A1, A2, A3, A4, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, bool locked)
        {
            return access(false, default(R), func, arg1, arg2, arg3, arg4, locked);
        }

        public R access<A1, A2, A3, A4, R>(bool write, Func<A1, A2, A3, A4, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, bool locked)
        {
            return access(write, default(R), func, arg1, arg2, arg3, arg4, locked);
        }

        public R access<A1, A2, A3, A4, R>(R def, Func<A1, A2, A3, A4, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, bool locked)
        {
            return access(false, def, func, arg1, arg2, arg3, arg4, locked);
        }

        public R access<A1, A2, A3, A4, R>(bool write, R def, Func<A1, A2, A3, A4, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, bool locked)
        {
            // With locked false, func runs directly and its value replaces def, whatever the
            // factory is.
            R result = def;
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { result = func(arg1, arg2, arg3, arg4); }
                }
            }
            else
                result = func(arg1, arg2, arg3, arg4);

            return result;
        }

        public R access<A1, A2, A3, A4, A5, R>(Func<A1, A2, A3, A4, A5, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, bool locked)
        {
            return access(false, default(R), func, arg1, arg2, arg3, arg4, arg5, locked);
        }

        public R access<A1, A2, A3, A4, A5, R>(bool write, Func<A1, A2, A3, A4, A5, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, bool locked)
        {
            return access(write, default(R), func, arg1, arg2, arg3, arg4, arg5, locked);
        }

        public R access<A1, A2, A3, A4, A5, R>(R def, Func<A1, A2, A3, A4, A5, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, bool locked)
        {
            return access(false, def, func, arg1, arg2, arg3, arg4, arg5, locked);
        }

        public R access<A1, A2, A3, A4, A5, R>(bool write, R def, Func<A1, A2, A3, A4, A5, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, bool locked)
        {
            // Five-argument full form. The guard is created from lock_ and write exactly as in the
            // smaller forms.
            R result = def;
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { result = func(arg1, arg2, arg3, arg4, arg5); }
                }
            }
            else
                result = func(arg1, arg2, arg3, arg4, arg5);

            return result;
        }

        public R access<A1, A2, A3, A4, A5, A6, R>(Func<A1, A2, A3, A4, A5, A6, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, bool locked)
        {
            return access(false, default(R), func, arg1, arg2, arg3, arg4, arg5, arg6, locked);
        }

        public R access<A1, A2, A3, A4, A5, A6, R>(bool write, Func<A1, A2, A3, A4, A5, A6, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, bool locked)
        {
            return access(write, default(R), func, arg1, arg2, arg3, arg4, arg5, arg6, locked);
        }

        public R access<A1, A2, A3, A4, A5, A6, R>(R def, Func<A1, A2, A3, A4, A5, A6, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, bool locked)
        {
            return access(false, def, func, arg1, arg2, arg3, arg4, arg5, arg6, locked);
        }

        public R access<A1, A2, A3, A4, A5, A6, R>(bool write, R def, Func<A1, A2, A3, A4, A5, A6, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, bool locked)
        {
            // Six-argument full form, with no behaviour beyond the shared pattern.
            R result = def;
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { result = func(arg1, arg2, arg3, arg4, arg5, arg6); }
                }
            }
            else
                result = func(arg1, arg2, arg3, arg4, arg5, arg6);

            return result;
        }

        public R access<A1, A2, A3, A4, A5, A6, A7, R>(Func<A1, A2, A3, A4, A5, A6, A7, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, bool locked)
        {
            return access(false, default(R), func, arg1, arg2, arg3, arg4, arg5, arg6, arg7, locked);
        }

        public R access<A1, A2, A3, A4, A5, A6, A7, R>(bool write, Func<A1, A2, A3, A4, A5, A6, A7, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, bool locked)
        {
            return access(write, default(R), func, arg1, arg2, arg3, arg4, arg5, arg6, arg7, locked);
        }

        public R access<A1, A2, A3, A4, A5, A6, A7, R>(R def, Func<A1, A2, A3, A4, A5, A6, A7, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, bool locked)
        {
            return access(false, def, func, arg1, arg2, arg3, arg4, arg5, arg6, arg7, locked);
        }

        public R access<A1, A2, A3, A4, A5, A6, A7, R>(bool write, R def, Func<A1, A2, A3, A4, A5, A6, A7, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, bool locked)
        {
            // Seven-argument full form. The returned value is copied into result inside the
            // guarded block.
            R result = def;
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { result = func(arg1, arg2, arg3, arg4, arg5, arg6, arg7); }
                }
            }
            else
                result = func(arg1, arg2, arg3, arg4, arg5, arg6, arg7);

            return result;
        }

        public R access<A1, A2, A3, A4, A5, A6, A7, A8, R>(Func<A1, A2, A3, A4, A5, A6, A7, A8, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, A8 arg8, bool locked)
        {
            return access(false, default(R), func, arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, locked);
        }

        public R access<A1, A2, A3, A4, A5, A6, A7, A8, R>(bool write, Func<A1, A2, A3, A4, A5, A6, A7, A8, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, A8 arg8, bool locked)
        {
            return access(write, default(R), func, arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, locked);
        }

        public R access<A1, A2, A3, A4, A5, A6, A7, A8, R>(R def, Func<A1, A2, A3, A4, A5, A6, A7, A8, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, A8 arg8, bool locked)
        {
            return access(false, def, func, arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, locked);
        }

        public R access<A1, A2, A3, A4, A5, A6, A7, A8, R>(bool write, R def, Func<A1, A2, A3, A4, A5, A6, A7, A8, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, A8 arg8, bool locked)
        {
            // Eight-argument full form.
            R result = def;
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { result = func(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8); }
                }
            }
            else
                result = func(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8);

            return result;
        }

        public R access<A1, A2, A3, A4, A5, A6, A7, A8, A9, R>(Func<A1, A2, A3, A4, A5, A6, A7, A8, A9, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, A8 arg8, A9 arg9, bool locked)
        {
            return access(false, default(R), func, arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9, locked);
        }

        public R access<A1, A2, A3, A4, A5, A6, A7, A8, A9, R>(bool write, Func<A1, A2, A3, A4, A5, A6, A7, A8, A9, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, A8 arg8, A9 arg9, bool locked)
        {
            return access(write, default(R), func, arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9, locked);
        }

        public R access<A1, A2, A3, A4, A5, A6, A7, A8, A9, R>(R def, Func<A1, A2, A3, A4, A5, A6, A7, A8, A9, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, A8 arg8, A9 arg9, bool locked)
        {
            return access(false, def, func, arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9, locked);
        }

        public R access<A1, A2, A3, A4, A5, A6, A7, A8, A9, R>(bool write, R def, Func<A1, A2, A3, A4, A5, A6, A7, A8, A9, R> func, A1 arg1, A2 arg2, A3 arg3, A4 arg4, A5 arg5, A6 arg6, A7 arg7, A8 arg8, A9 arg9, bool locked)
        {
            // Nine-argument full form, the largest arity offered for value-returning delegates.
            R result = def;
            if (locked)
            {
                if (guardFactory_ != null)
                {
                    using (G guard = guardFactory_.fn()(lock_, write))
                    { result = func(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9); }
                }
            }
            else
                result = func(arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8, arg9);

            return result;
        }
    }

    /// <summary>
    /// Base class for lockable objects.
    /// </summary>
    /// <typeparam name="T">The type of object</typeparam>
    /// <typeparam name="L">The type of lock</typeparam>
    /// <typeparam name="G">The type of scoped lock</typeparam>
    /// <typeparam name="F">The type scoped lock factory</typeparam>
    public class Lockable<T, L, G, F> 
        where T : Lockable<T, L, G, F> // delegate type is this
        where L: class, new()   //reference type with default constructor
        where G: ScopedLockBase<L>
        where F: GuardFactoryBase<L,G>, new() // reference type with default constructor
    {
        /// <summary>
        /// _lock is created once here and shared with _la below. The Lock property returns that same
        /// object, so code that locks Lock directly contends with every _la.access call on this
        /// instance.
        /// </summary>
        protected L _lock;
        /// <summary>
        /// Built in the constructor with this instance as its object and _lock as its lock.
        /// Subclasses call _la.access so that every guarded member uses the same lock and guard
        /// type.
        /// </summary>
        protected LockableAccess<T, L, G, F> _la;

        public Lockable()
        {
            // This must be assigned before _la is built, or _la would be handed a null lock.
            _lock = new L();
            // this as T gives this instance typed as T. When a class names itself as T, as
            // Lockable and SRWLockable do, the result is this same instance. A subclass naming
            // some other T would store null as the object.
            _la = new LockableAccess<T, L, G, F>(this as T, _lock);
        }

        /// <summary>
        /// Exposing the raw lock lets callers take it across several _la.access calls with locked
        /// false, making a sequence atomic.
        /// </summary>
        public L Lock
        {
            // Returns whatever _lock currently holds. A subclass can reassign the protected field,
            // but _la keeps the object it was built with, and after such a reassignment the two
            // would no longer match.
            get
            {
                return _lock;
            }
        }
    }

    /// <summary>
    /// Conventional lockable class - uses mutex based synchronisation
    /// </summary>
    public class Lockable : Lockable<Lockable, Object, ScopedLock, LockGuardFactory>
    {
        /// <summary>
        /// With Object as L, each instance locks on its own fresh plain object. ScopedLock and
        /// LockGuardFactory determine how guards are taken on it and what the write flag means.
        /// </summary>
        public Lockable()
        {
        }
    }

    /// <summary>
    /// Alternative lockable class - uses reader/writer lock (SRW) based synchronisation
    /// </summary>
    public class SRWLockable : Lockable<SRWLockable, System.Threading.ReaderWriterLockSlim, ScopedSRWLock, SRWGuardFactory>
    {
        /// <summary>
        /// Each instance owns its own ReaderWriterLockSlim, which has separate read and write
        /// modes. The access overloads pass ScopedSRWLock only the write flag to say which kind of
        /// access is wanted.
        /// </summary>
        public SRWLockable()
        {
        }
    }
}
