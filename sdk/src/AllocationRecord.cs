using System;
using System.Runtime.InteropServices;

namespace sdk {
/// <summary>
/// One memory block handed out by GCHandleManager (or HeapPool): where it is, how big, and how it
/// was made. Disposing releases the block and the GC memory pressure added for a large one (_LOH).
/// </summary>
public class AllocationRecord : DisposableBase {
    public enum AllocationType {
        INVALID,
        Pinned,
        Global,
        CoTask,
    }

    public AllocationRecord() {
    }

    /// <summary>
    /// An empty record (INVALID, no block).
    /// </summary>
    public static AllocationRecord create() {
        return new AllocationRecord();
    }

    protected void set(AllocationType type, IntPtr ptr, long size) {
        _type = type;
        _ptr = ptr;
        _size = size;
        _LOH = size >= 85000L;  // large object heap threshold
    }

    protected void releasePressure() {
        if (_LOH) {
            GC.RemoveMemoryPressure(_size);
            _LOH = false;
        }
    }

    public IntPtr Ptr { get { return _ptr; } }
    public AllocationType Type { get { return _type; } }

    public AllocationType _type = AllocationType.INVALID;
    public bool _LOH;
    public long _size;
    protected IntPtr _ptr = IntPtr.Zero;
}

/// <summary>
/// A managed byte array pinned by a GCHandle.
/// </summary>
public class PinnedAllocationRecord : AllocationRecord {
    public PinnedAllocationRecord() {
    }
    public PinnedAllocationRecord(long size) {
        _bytes = new byte[size];
        _handle = GCHandle.Alloc(_bytes, GCHandleType.Pinned);
        set(AllocationType.Pinned, _handle.AddrOfPinnedObject(), size);
    }

    protected override void onDisposingUnmanaged(bool disposing) {
        if (_handle.IsAllocated)
            _handle.Free();
        _bytes = null;
        releasePressure();
    }

    public byte[] _bytes;
    public GCHandle _handle;
}

/// <summary>
/// A block from Marshal.AllocHGlobal.
/// </summary>
public class GlobalAllocationRecord : AllocationRecord {
    public GlobalAllocationRecord(long size) {
        set(AllocationType.Global, Marshal.AllocHGlobal(new IntPtr(size)), size);
    }

    protected override void onDisposingUnmanaged(bool disposing) {
        if (_ptr != IntPtr.Zero) {
            Marshal.FreeHGlobal(_ptr);
            _ptr = IntPtr.Zero;
        }
        releasePressure();
    }
}

/// <summary>
/// A block from Marshal.AllocCoTaskMem.
/// </summary>
public class CoTaskAllocationRecord : AllocationRecord {
    public CoTaskAllocationRecord(long size) {
        set(AllocationType.CoTask, Marshal.AllocCoTaskMem(checked((int)size)), size);
    }

    protected override void onDisposingUnmanaged(bool disposing) {
        if (_ptr != IntPtr.Zero) {
            Marshal.FreeCoTaskMem(_ptr);
            _ptr = IntPtr.Zero;
        }
        releasePressure();
    }
}
}
