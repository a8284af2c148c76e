/*
 * Manages one pinned byte array as a pool and hands out byte ranges inside it.
 * initialize_pinned_heap_pool allocates and pins the array and returns its address, GCHandle and
 * record. The caller passes that handle and the pool size to secure_continuous_in_pool to reserve
 * a range first-fit, or to find_largest_continuous_in_pool to measure the largest free range, and
 * ends with finalize_pinned_heap_pool. Reservations are kept in _pool_ptrs as start address to
 * length under _pool_lock, and both initialize and finalize empty that map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;


namespace sdk {
    public class HeapPool : AllocationRecord {
        #region Constant



        public struct ALLOC_STRAGEGY {
            public const long UNIT = 0L; //FF: Fixed-Size
            public const long FIND_SPACE = 1L; //BF: Best-Fit, WF: Worst-Fit
            public const long DEFAULT_STRATEGY = UNIT;
            public const long DEFAULT_UNIT_SIZE = 1024;
        }
        #endregion

        #region Property
        /// <summary>
        /// Maps each reserved start address to its byte length; the search methods sort its keys to
        /// walk the pool in address order.
        /// </summary>
        protected Dictionary<IntPtr, long> _pool_ptrs;
        protected long _alloc_strategy;
        protected long _alloc_unit_size;
        protected long _end_offset;
        protected long _end;
        /// <summary>
        /// Guards _pool_ptrs; it is created with NoRecursion, so a thread that already holds it
        /// must not take it again.
        /// </summary>
        protected ReaderWriterLockSlim _pool_lock;
        #endregion

        #region Constructor & Destructor
        public HeapPool() {
            init(ALLOC_STRAGEGY.DEFAULT_STRATEGY, ALLOC_STRAGEGY.DEFAULT_UNIT_SIZE);
        }

        public HeapPool(long allocStrategy) {
            init(allocStrategy, ALLOC_STRAGEGY.DEFAULT_UNIT_SIZE);
        }

        public HeapPool(long allocStrategy, long unitSize) {
            init(allocStrategy, unitSize);
        }

        private void init(long strategy, long unitSize) {
            _pool_lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
            _pool_ptrs = new Dictionary<IntPtr, long>();

            _alloc_strategy = strategy;
            _alloc_unit_size = unitSize;
        }
        #endregion

        #region Method
        public IntPtr initialize_pinned_heap_pool(long size, out GCHandle handle, out AllocationRecord record) {
            using (var guard = new ScopedSRWLock(_pool_lock)) {
                _pool_ptrs.Clear();
            }

            IntPtr ptr = IntPtr.Zero;
            PinnedAllocationRecord info = new PinnedAllocationRecord();
            handle = new GCHandle();

            // Any exception during allocation or pinning, such as one from a negative size, is
            // swallowed: IntPtr.Zero is returned and record still receives the new record.
            try {
                if (null != info) {
                    info._bytes = new byte[size];
                    handle = GCHandle.Alloc(info._bytes, GCHandleType.Pinned);

                    if (handle.IsAllocated) {
                        info._handle = handle;
                        info._type = AllocationRecord.AllocationType.Pinned;
                        // 85000 bytes is the runtime's large object heap threshold; only buffers
                        // at or above it add GC memory pressure here.
                        info._LOH = (size >= 85000L);
                        info._size = size;

                        ptr = handle.AddrOfPinnedObject();

                        if (info._LOH) {
                            GC.AddMemoryPressure(size);
                        }
                    }
                }
            } catch (Exception) {
            } finally {
                if (null != info) {
                    record = info;
                } else {
                    record = null;
                }
            }

            return ptr;
        }

        public void finalize_pinned_heap_pool(ref AllocationRecord record, long size, GCHandle handle) {
            finalize_pinned_heap_pool(ref record, size, handle, false);
        }

        public void finalize_pinned_heap_pool(ref AllocationRecord record, long size, GCHandle handle, bool wait) {
            using (var guard = new ScopedLock(_pool_lock)) {
                _pool_ptrs.Clear();
            }

            // Freeing the buffer is left to the record's Dispose; the map is cleared first so no
            // reservation outlives the pool.
            if (null != record)
                record.Dispose();
        }

        /// <summary>
        /// Reserves size bytes at the lowest-addressed gap that fits and returns its start, or
        /// IntPtr.Zero when nothing fits or handle is not allocated. Example with pool start B,
        /// pool_size 100, blocks at B+10 (20 bytes) and B+50 (10 bytes), size 15: the gap B..B+10
        /// is 10, too small, so cursor moves to B+30; the gap to B+50 is 20, so B+30 is returned
        /// and recorded.
        /// </summary>
        public IntPtr secure_continuous_in_pool(long size, GCHandle handle, long pool_size) {
            IntPtr secured = IntPtr.Zero;

            using (var guard = new ScopedLock(_pool_lock)) {
                if (handle.IsAllocated) {
                    IntPtr begin = handle.AddrOfPinnedObject();
                    // IntPtr.Zero marks that no block has been passed yet, which relies on a
                    // pinned address never being zero.
                    IntPtr cursor = IntPtr.Zero;
                    IntPtr end = (IntPtr)((long)begin + pool_size);
                    List<IntPtr> ptrs = new List<IntPtr>(_pool_ptrs.Keys);

                    ptrs.Sort((x, y) => ((long)x).CompareTo((long)y));

                    if (0 == ptrs.Count) {
                        if (size <= pool_size)
                            secured = begin;
                    } else {
                        foreach (IntPtr ptr in ptrs) {
                            long space = 0;

                            // Gap between the previous block's end and this block's start; blocks
                            // that touch give no gap.
                            if (!cursor.Equals(IntPtr.Zero) && (long)cursor < (long)ptr) {
                                space = (long)ptr - (long)cursor;
                                if (size <= space) {
                                    secured = cursor;
                                    break;
                                }
                            }

                            long allocated;

                            if (_pool_ptrs.TryGetValue(ptr, out allocated)) {
                                if (cursor.Equals(IntPtr.Zero)) {
                                    space = (long)ptr - (long)begin;
                                    if (size <= space) {
                                        secured = begin;
                                        break;
                                    }
                                }

                                cursor = (IntPtr)((long)ptr + allocated);
                            }
                        }

                        // The tail gap, from the last block's end to the pool's end, is tried only
                        // when no earlier gap fitted.
                        if (secured.Equals(IntPtr.Zero) && !cursor.Equals(IntPtr.Zero) && size <= ((long)end - (long)cursor))
                            secured = cursor;
                    }

                    if (!secured.Equals(IntPtr.Zero) && 0 < size) {
                        // A size of 0 adds no entry, since it occupies no space in the pool.
                        _pool_ptrs.Add(secured, size);
                    }
                }
            }

            return secured;
        }

        /// <summary>
        /// Returns the start of the largest free gap and writes its length to size without
        /// reserving it. When handle is not allocated, size is unchanged and IntPtr.Zero is
        /// returned. With the layout above, the gap between blocks is 20 at B+30 and the tail from
        /// B+60 is 40, so B+60 and 40 are returned.
        /// </summary>
        public IntPtr find_largest_continuous_in_pool(GCHandle handle, ref long size, long pool_size) {
            IntPtr secured = IntPtr.Zero;

            using (var guard = new ScopedLock(_pool_lock)) {
                if (handle.IsAllocated) {
                    IntPtr begin = handle.AddrOfPinnedObject();
                    IntPtr cursor = IntPtr.Zero;
                    IntPtr end = (IntPtr)((long)begin + pool_size);
                    List<IntPtr> ptrs = new List<IntPtr>(_pool_ptrs.Keys);

                    ptrs.Sort((x, y) => ((long)x).CompareTo((long)y));

                    long space = 0;

                    foreach (IntPtr ptr in ptrs) {
                        if (!cursor.Equals(IntPtr.Zero) && (long)cursor < (long)ptr) {
                            // Strict comparisons keep the lower-addressed gap when two gaps are
                            // equal.
                            if (0 == space) {
                                space = (long)ptr - (long)cursor;
                                secured = cursor;
                            } else if (space < ((long)ptr - (long)cursor)) {
                                space = (long)ptr - (long)cursor;
                                secured = cursor;
                            }
                        }

                        long allocated;

                        if (_pool_ptrs.TryGetValue(ptr, out allocated)) {
                            cursor = (IntPtr)((long)ptr + allocated);
                        }
                    }

                    // With no reservations, the whole pool from begin to end is the candidate.
                    if (cursor.Equals(IntPtr.Zero))
                        cursor = begin;

                    if (((long)end - (long)cursor) > space) {
                        space = (long)end - (long)cursor;
                        secured = cursor;
                    }

                    size = space;
                }
            }

            return secured;
        }
        #endregion
    }
}
