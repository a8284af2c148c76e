using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace sdk {
/// <summary>
/// Native memory helpers. Buffers made here come from GCHandleManager (pinned) and go back
/// through free(). Element runs are laid out back to back, Marshal.SizeOf(T) bytes each.
/// </summary>
public static class PointerExtension {
    public static bool valid(IntPtr p) {
        return p != IntPtr.Zero;
    }

    public static ulong toUInt64(IntPtr p) {
        return (ulong)p.ToInt64();
    }

    public static int size(Type t) {
        return Marshal.SizeOf(t);
    }

    public static IntPtr offset(ref IntPtr p, long n) {
        p = new IntPtr(p.ToInt64() + n);
        return p;
    }

    public static T read<T>(IntPtr p) where T : struct {
        return Marshal.PtrToStructure<T>(p);
    }

    /// <summary>
    /// A new buffer holding a copy of the length bytes at src; IntPtr.Zero when there is nothing
    /// to copy.
    /// </summary>
    public static IntPtr copy(IntPtr src, int length) {
        IntPtr dst = IntPtr.Zero;
        if (valid(src) && length > 0) {
            dst = GCHandleManager.get().allocate_pinned(length);
            if (valid(dst)) {
                unsafe { Buffer.MemoryCopy(src.ToPointer(), dst.ToPointer(), length, length); }
            }
        }
        return dst;
    }

    /// <summary>
    /// Gives a buffer made here back; p becomes IntPtr.Zero when that succeeds.
    /// </summary>
    public static bool free(ref IntPtr p) {
        return GCHandleManager.get().free_allocation(ref p);
    }

    /// <summary>
    /// Makes room for count elements, each set to fnCreate(); p and the result point to it.
    /// </summary>
    public static IntPtr alloc<T>(ref IntPtr p, int count, Func<T> fnCreate) where T : struct {
        p = IntPtr.Zero;
        if (count > 0) {
            int sz = Marshal.SizeOf<T>();
            p = GCHandleManager.get().allocate_pinned(sz * count);
            if (valid(p)) {
                for (int i = 0; i < count; i++)
                    Marshal.StructureToPtr(fnCreate(), p + i * sz, false);
            }
        }
        return p;
    }

    /// <summary>
    /// Calls fn with a copy of each of the count elements at p.
    /// </summary>
    public static void for_<T>(IntPtr p, int count, Action<T> fn) where T : struct {
        int sz = Marshal.SizeOf<T>();
        for (int i = 0; i < count; i++)
            fn(Marshal.PtrToStructure<T>(p + i * sz));
    }

    /// <summary>
    /// A new native run of the list's elements converted by fn; IntPtr.Zero for a null or empty
    /// list.
    /// </summary>
    public static IntPtr toPointer<T, W>(List<W> list, Func<W, T> fn) where T : struct {
        IntPtr p = IntPtr.Zero;
        int count = list?.Count ?? 0;
        if (count > 0) {
            int sz = Marshal.SizeOf<T>();
            p = GCHandleManager.get().allocate_pinned(sz * count);
            if (valid(p)) {
                for (int i = 0; i < count; i++)
                    Marshal.StructureToPtr(fn(list[i]), p + i * sz, false);
            }
        }
        return p;
    }

    /// <summary>
    /// Appends the count native elements at p, converted by fn, to list and returns it.
    /// </summary>
    public static IList<W> from<T, W>(IList<W> list, IntPtr p, int count, Func<T, W> fn) where T : struct {
        for_<T>(p, count, (T e) => list.Add(fn(e)));
        return list;
    }

    public static List<ServerInfo> toList(this IntPtr p, int count, List<ServerInfo> list, Func<SERVER_INFO, ServerInfo> fn) {
        from<SERVER_INFO, ServerInfo>(list, p, count, fn);
        return list;
    }
}

public static class IntPtrExtension {
    public static bool valid(this IntPtr p) {
        return PointerExtension.valid(p);
    }
}

public static class ServerListExtension {
    /// <summary>
    /// A new native run of SERVER_INFO-like elements made from the list (see PointerExtension.toPointer).
    /// </summary>
    public static IntPtr toPointer<T>(this List<ServerInfo> list, Func<ServerInfo, T> fn) where T : struct {
        return PointerExtension.toPointer<T, ServerInfo>(list, fn);
    }
}
}
