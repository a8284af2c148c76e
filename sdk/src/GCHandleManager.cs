/*
 * Tracks unmanaged and pinned memory blocks for interop in one shared registry keyed by each
 * block's address. The allocate methods build a pinned, global or cotask allocation record and
 * store it under its pointer. When the record reports a large-object allocation, they also add GC
 * memory pressure. The query methods look a pointer up inside a scope on one ReaderWriterLockSlim,
 * and free_allocation removes and disposes a single record inside a scope on the same lock. clear
 * disposes every record and drops the dictionary, after which lookups return their defaults;
 * Dispose and the finalizer reach it through disposeUnmanaged. Two static helpers pin a caller's
 * byte array apart from the registry.
 */
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;

namespace sdk
{
    #region GCHandle-Manager
    /// <summary>
    /// Derives from Singleton&lt;GCHandleManager&gt;; every instance member shares the one
    /// dictionary and lock declared below, and ComVisible(false) keeps the type out of COM
    /// exposure.
    /// </summary>
    [ComVisibleAttribute(false)]
    public class GCHandleManager : Singleton<GCHandleManager>, IDisposable
    {
        public GCHandleManager()
        {
            _container = new Dictionary<IntPtr, AllocationRecord>();
            // NoRecursion means a thread already holding the lock cannot enter it again, which is
            // why clear checks IsWriteLockHeld before taking it.
            _lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
            _sw = new Stopwatch();
            _disposed = false;
            _profiler = Singleton<Profile>.get();
        }
        
        /// <summary>
        /// Runs a two-argument dictionary method such as _container.Add inside a lock scope,
        /// passing !readOnly to ScopedSRWLock. The delegate is rebuilt from func.Method and bound
        /// to the current _container, so only the method of func is used, not its original target.
        /// </summary>
        protected void safe_access_container_1(IntPtr ptr, AllocationRecord record, container_fun_1<IntPtr, AllocationRecord> func, bool readOnly )
        {
            using (ScopedSRWLock bSRW = new ScopedSRWLock(_lock, !readOnly))
            {
                ((container_fun_1<IntPtr, AllocationRecord>)Delegate.CreateDelegate(typeof(container_fun_1<IntPtr, AllocationRecord>), _container, func.Method)).Invoke(ptr, record);
            }
        }

        /// <summary>
        /// Same pattern for TryGetValue-shaped calls: record starts as AllocationRecord.create()
        /// and is overwritten through the out parameter, and the call's bool result is returned,
        /// false when the key is absent.
        /// </summary>
        protected bool safe_access_container_2( IntPtr ptr, out AllocationRecord record, container_fun_2<bool, IntPtr, AllocationRecord> func, bool readOnly )
        {
            bool r = false; record = AllocationRecord.create();
            using (ScopedSRWLock bSRW = new ScopedSRWLock(_lock, !readOnly))
            {
                r = ((container_fun_2<bool, IntPtr, AllocationRecord>)Delegate.CreateDelegate(typeof(container_fun_2<bool, IntPtr, AllocationRecord>), _container, func.Method)).Invoke( ptr, out record );
            }
            return r;
        }

        #region utilities
        /// <summary>
        /// Returns 0 for a zero pointer, a cleared registry or an unknown pointer, unlike
        /// size_of_allocation, which returns -1 for the last two.
        /// </summary>
        public Int64 allocated_size(IntPtr ptr)
        {
            Int64 _out = 0;
            if (!ptr.Equals(IntPtr.Zero) && _container != null)
            {
                AllocationRecord rec;

                bool tok = safe_access_container_2(ptr,  out rec, _container.TryGetValue, true );
                if (tok)
                    _out = rec._size;
            }
            return _out;
        }
        /// <summary>
        /// For a pinned record, returns its _bytes field; for any other type, copies _size bytes
        /// from the unmanaged block into a new managed array. Null is returned when the pointer is
        /// zero or unknown, when the registry is cleared, or when the size is not positive.
        /// </summary>
        public byte[] allocated_bytes(IntPtr ptr)
        {
            byte[] _out = null;

            if (!ptr.Equals(IntPtr.Zero) && _container != null)
            {

                AllocationRecord rec;

                bool tok = safe_access_container_2(ptr, out rec, _container.TryGetValue, true );
                if (tok)
                {
                    if (rec.Type == AllocationRecord.AllocationType.Pinned)
                    {
                        PinnedAllocationRecord pinned = rec as PinnedAllocationRecord;
                        _out = pinned._bytes;
                    }
                    else 
                    {
                        int length = (int)rec._size;
                        if (length > 0)
                        {
                            try //memory exception
                            {
                                _out = new byte[length];
                            }
                            catch (Exception ex)
                            {
                                _out = null;
                                throw ex;
                            }
                            finally
                            {
                                // The copy sits in finally and runs only when the array was
                                // created; if the allocation threw, _out is null and the exception
                                // continues after this block.
                                if (_out != null)
                                {
                                    Marshal.Copy(ptr, _out, 0, length);
                                }
                            }
                        }
                    }
                }
            }
            return _out;
        }
        #endregion

        #region factory methods

        /// <summary>
        /// Returns IntPtr.Zero without allocating when size is 0 or negative. If the record
        /// constructor throws, the exception propagates and nothing is registered. Otherwise the
        /// pointer is logged and registered, and a large-object record is also reported to the GC
        /// as record._size bytes of pressure.
        /// </summary>
        public IntPtr allocate_pinned(int size)
        {
            IntPtr ptr = IntPtr.Zero;
            if (size > 0)
            {
                PinnedAllocationRecord record = null;
                try
                {
                    record = new PinnedAllocationRecord(size);
                }
                catch (Exception ex)
                {
                    record = null;
                    throw ex;
                }
                finally
                {
                    if (record != null)
                    {
                        ptr = record.Ptr;
                        Profile.printMemory(3, "pinned allocation on ptr : {0}({1} bytes)", ptr, size);
                        // Dictionary.Add throws ArgumentException if this address is already
                        // registered, so each live block must have a distinct pointer.
                        safe_access_container_1(ptr, record, _container.Add, false);
                        if (record._LOH)
                        {
                            GC.AddMemoryPressure(record._size);
                        }
                    }
                }
            }
            return ptr;
        }

        /// <summary>
        /// Same flow as allocate_pinned, using a GlobalAllocationRecord and without the log line.
        /// </summary>
        public IntPtr allocate_global(int size)
        {
            IntPtr ptr = IntPtr.Zero;
            if (size > 0)
            {
                GlobalAllocationRecord record = null;
                try
                {
                    record = new GlobalAllocationRecord(size);
                }
                catch (Exception ex)
                {
                    record = null;
                    throw ex;
                }
                finally
                {
                    if (record != null)
                    {
                        ptr = record.Ptr;
                        safe_access_container_1(ptr, record, (_container.Add), false);
                        if (record._LOH)
                        {
                            GC.AddMemoryPressure(record._size);
                        }
                    }
                }
            }
            return ptr;
        }

        /// <summary>
        /// Same flow as allocate_pinned, using a CoTaskAllocationRecord and without the log line.
        /// </summary>
        public IntPtr allocate_cotask(int size)
        {
            IntPtr ptr = IntPtr.Zero;
            if (size > 0)
            {
                CoTaskAllocationRecord record = null;
                try
                {
                    record = new CoTaskAllocationRecord(size);
                }
                catch (Exception ex)
                {
                    record = null;
                    throw ex;
                }
                finally
                {
                    if (record != null)
                    {
                        ptr = record.Ptr;
                        safe_access_container_1(ptr, record, (_container.Add), false);
                        if (record._LOH)
                        {
                            GC.AddMemoryPressure(record._size);
                        }
                    }
                }
            }
            return ptr;
        }
        #endregion

        #region allocation info methods
        /// <summary>
        /// -1 marks a pointer that is not registered, or a registry that clear has already dropped;
        /// the ref parameter is only read.
        /// </summary>
        public Int64 size_of_allocation(ref IntPtr ptr)
        {
            Int64 size = -1;
            AllocationRecord record = null;

            bool r = _container != null && safe_access_container_2(ptr, out record, _container.TryGetValue, true );
            if (r)
                size = record._size;

            return size;
        }

        /// <summary>
        /// Returns false both for a record that is not large-object and for an unknown pointer, so
        /// callers cannot tell the two apart from this result.
        /// </summary>
        public bool is_LOH(ref IntPtr ptr)
        {
            bool _out = false;
            AllocationRecord record = null;
           
            bool r = _container != null && safe_access_container_2(ptr, out record, _container.TryGetValue, true);
            if (r)
                _out = record._LOH;
         
            return _out;
        }

        /// <summary>
        /// Only pinned records yield a GCHandle; for other record types or unknown pointers the
        /// default handle is returned, whose IsAllocated is false.
        /// </summary>
        public GCHandle handle_of_allocation(ref IntPtr ptr)
        {
            GCHandle handle = new GCHandle();
            AllocationRecord record = null;
            bool r = _container != null && safe_access_container_2(ptr, out record, _container.TryGetValue, true );

            if (r)
            {
                if (record.Type == AllocationRecord.AllocationType.Pinned)
                {
                    PinnedAllocationRecord pinned = record as PinnedAllocationRecord;
                    handle = pinned._handle;
                }
            }
            return handle;
        }
        #endregion

        #region disposal methods
        /// <summary>
        /// Logs the pointer, then frees with wait_for_gc false; the results are those of
        /// imp_force_free_allocation.
        /// </summary>
        public bool free_allocation(ref IntPtr ptr)
        {
            Profile.printMemory(3, "freeing allocation on ptr : {0}", ptr);
            return imp_force_free_allocation(ref ptr, false);
        }

        public bool free_allocation(ref IntPtr ptr, bool wait_for_gc )
        {
            return imp_force_free_allocation(ref ptr, wait_for_gc );
        }

        // 먼저 retrieve 한 뒤에 리턴시킵니다 ;;;
        protected bool imp_force_free_allocation( ref IntPtr ptr, bool wait_for_gc )
        {
            // Returns true and zeroes the caller's pointer when the record was found and disposed,
            // or when clear has already dropped the registry. An unregistered pointer is logged
            // and returns false with ptr unchanged. A record whose type is INVALID or whose Ptr
            // differs from the key throws.
            bool r = false;

            if (ptr.valid())
            {
                // Lookup, removal and Dispose all happen inside one guard scope on _lock, so
                // another thread using the lock cannot look the record up partway through its
                // removal.
                using (var rw = _lock.guard(true))
                {
                    if (_container != null)
                    {
                        AllocationRecord record;
                        if (_container.TryGetValue(ptr, out record))
                        {
                            Profile.printMemory(3, "Record Exists! - {0}", record );
                            if (record._type != AllocationRecord.AllocationType.INVALID && (IntPtr)record.Ptr == ptr)
                            {
                                // Removed before Dispose, so the pointer is no longer registered
                                // even if Dispose throws.
                                _container.Remove(ptr);
                                Profile.printMemory(3, "Disposing pinned record {0}", record);
                                record.Dispose();
                                ptr = IntPtr.Zero;
                                r = true;
                            }
                            else {
                                throw new Exception(String.Format( "GCHandleManagerException : Alloc. Record {0}", record ));
                            }
                        }
                        else
                        {
                            Profile.printMemory("Record Not Exists .. ptr {0}", ptr);
                        }
                    }
                    else
                    {
                        ptr = IntPtr.Zero;
                        r = true;
                    }
                }
            }
            return r;
        }
        #endregion

        #region convenient method
        /// <summary>
        /// Pins the caller's array and returns the handle, which must later be passed to free_pin;
        /// the array is not added to the dictionary. Arrays longer than 85000 bytes, the
        /// large-object-heap threshold, add their length as memory pressure: a 100000-byte array
        /// adds 100000.
        /// </summary>
        public static GCHandle allocate_pin( byte[] data, out IntPtr ptr )
        {
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            ptr = pin.AddrOfPinnedObject();
            int length = data.Length;
            if (length > 85000 )
            {
                GC.AddMemoryPressure((Int64)length);
            }
            return pin;
        }

        /// <summary>
        /// Does nothing when the handle is not allocated. Otherwise it frees the handle and nulls
        /// the caller's array reference. It uses the same 85000-byte threshold as allocate_pin, so
        /// the pressure removed matches what was added, and with wait set it forces a collection
        /// only for large arrays.
        /// </summary>
        public static void free_pin(ref byte[] data, ref GCHandle handle, bool wait )
        {
            if (handle.IsAllocated)
            {
                handle.Free();
                int size = data.Length;
                data = null;
                if (size > 85000 )
                {
                    GC.RemoveMemoryPressure((Int64)size);
                    if (wait)
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }
                }
            }
        }
        #endregion

        #region utilities
        public void clear()
        {
            clear(false);
        }

        public void clear(bool wait )
        {
            // Under NoRecursion, EnterWriteLock would throw for a thread already holding the write
            // lock. This check lets clear run inside such a scope and release only a lock it took
            // itself.
            bool ownsLock = !_lock.IsWriteLockHeld;
            if (ownsLock)
                _lock.EnterWriteLock();
            try
            {
            if (_container != null)
            {
                if (_container.Count > 0)
                {
                    // Records are copied out and the dictionary is emptied before any Dispose
                    // runs.
                    Queue<AllocationRecord> removeQueue = new Queue<AllocationRecord>();

                    foreach (var pair in _container)
                    {
                        removeQueue.Enqueue(pair.Value);
                    }

                    if (removeQueue.Count == _container.Count)
                    {

                        _container.Clear();
                        while (removeQueue.Count > 0)
                        {
                            AllocationRecord record = removeQueue.Dequeue();
                            if (record != null)
                            {
                                record.Dispose();
                            }
                        }
                    }
                }
                // A null _container marks the registry as cleared: query methods then return
                // defaults, free_allocation returns true, and a later clear does nothing.
                _container = null;
            }
            }
            finally
            {
                if (ownsLock)
                    _lock.ExitWriteLock();
            }


            //may performance hit, plz. use only if needed
            if (wait)
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
        #endregion


        #region IDisposable implementations

        /// <summary>
        /// Logs the remaining record count, then disposes without the managed path; clear still
        /// runs because disposeUnmanaged is called on both paths.
        /// </summary>
        ~GCHandleManager()
        {
            using (ScopedSRWLock slw = new ScopedSRWLock(_lock, false))
            {
                Profile.printMemory(3, "Finalizer on GCHandleManager Element Count : {0}", _container != null ? _container.Count : 0 );
            }
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The _disposed check inside the lock scope makes the body run at most once, whichever of
        /// Dispose or the finalizer arrives first.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            using (ScopedSRWLock slw = new ScopedSRWLock(_lock, true))
            {
                if (!_disposed)
                {
                    if (disposing)
                    {
                        disposeManaged();
                    }

                    disposeUnmanaged();
                    _disposed = true;
                }
            }
        }

        protected void disposeManaged()
        {
        }

        protected void disposeUnmanaged()
        {
            clear();
        }
        #endregion

        #region local types
        /// <summary>
        /// container_fun_1 matches the shape of Dictionary.Add and container_fun_2 matches
        /// TryGetValue; these are the shapes the two safe_access_container helpers accept.
        /// </summary>
        protected delegate void container_fun_1<K, V>(K key, V value);
        protected delegate R container_fun_2<R, K, V>(K key, out V value);
        protected delegate R container_fun_3<R, K, V>(K key, V value);
        #endregion

        #region member variables
        protected Dictionary<IntPtr, AllocationRecord> _container;      //allocation records by pointer
        protected ReaderWriterLockSlim _lock;                           //read and write lock for container..
        protected bool _disposed;                                       //dispose check for this instance
        protected Stopwatch _sw;                                        //timer for tracking purpose
        protected Profile _profiler;                                    //utility for profiling stuff

        #endregion


        #region public properties
        /// <summary>
        /// Exposes the same lock that guards _container, so outside code can hold it across several
        /// calls; its NoRecursion policy still applies.
        /// </summary>
        public ReaderWriterLockSlim Lock
        {
            get { return _lock; }
        }

        public bool IsDisposed
        {
            get
            {
                bool disposed = false;
                // Reads _disposed inside a scope on the same lock that Dispose holds while setting
                // the flag.
                using (new ScopedSRWLock(_lock))
                {
                    disposed = _disposed;
                }
                return disposed;
            }
        }

        public Profile Profiler
        {
            set { _profiler = value; }
            get { return _profiler; }
        }
        #endregion

    }
    #endregion
}
