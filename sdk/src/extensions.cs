/*
 * Adds extension methods used across the SDK. They include a null-tolerant validity check for
 * Time, string and ICloneable copying, and equality helpers that tolerate null. There are also
 * bool toggles, atomic exchange and read wrappers over Interlocked for numeric and IntPtr
 * variables, and atomic replacement of class references. The ref-based helpers act on the caller's
 * own variable, so they must be called on fields or locals, not on temporaries. Atomicity holds
 * only if every thread touching that variable goes through these or other Interlocked calls.
 */
#region add using.
using System;
using System.Collections.Generic;
using System.Threading;

#endregion

namespace sdk {
/// <summary>
/// extensions.
/// </summary>
#region TimeExtension.
public static class TimeExtension
{
    /// <summary>
    /// See if a time value is valid.
    /// </summary>
    /// <param name="time">a time value.</param>
    /// \return a time value is valid.
    public static bool valid(this Time time)
    {
        // A null Time yields false through the null-conditional and coalesce operators, so callers
        // need no separate null check.
        return time?.Valid ?? false;
    }
}
#endregion

#region General.
public static class GeneralExtension
{
    public static bool isNullOrEmpty(this string str)
    {
        return string.IsNullOrEmpty(str);
    }

    public static bool isNullOrWhiteSpace(this string str)
    {
        return string.IsNullOrWhiteSpace(str);
    }

    /// <summary>
    /// Copies a non-empty string through a fresh char array, so the result is a new instance with
    /// equal content. An empty string returns "" and null returns null.
    /// </summary>
    public static string clone(this string str)
    {
        string cloned = null;

        if (!string.IsNullOrEmpty(str))
        {
            char[] buffer = new char[str.Length];

            str.CopyTo(0, buffer, 0, buffer.Length);
            cloned = new string(buffer);
        }
        else if (str != null && str.Length == 0)
        {
            cloned = "";
        }

        return cloned;
    }

    /// <summary>
    /// Returns null for a null object. Otherwise it returns Clone() cast to T, which throws
    /// InvalidCastException if Clone returns some other type.
    /// </summary>
    public static T clone<T>(this T obj, T def = null) where T : class, ICloneable
    {
        return (obj != null) ? (T)obj.Clone() : (T)null;
    }

    public static T clone<T>(this T obj, T? def = null) where T : struct, ICloneable
    {
        return (T)obj.Clone();
    }

    public static bool equals<T>(this T obj, T other) where T : class, IEquatable<T>
    {
        // Two nulls compare equal, and exactly one null compares unequal without calling Equals.
        return (obj != null) ? (other != null && obj.Equals(other)) : other == null;
    }

    public static bool equals<T>(this ref T obj, T? other) where T : struct, IEquatable<T>
    {
        // When other.has() is false the result is false without comparing. Otherwise the nullable
        // is unwrapped and compared by value.
        if (!other.has()) return false;

        return obj.Equals((T)other);
    }

    public static bool toggle(this bool value)
    {
        // The assignment changes only the by-value copy, so the caller's bool is untouched and
        // only the negation is returned. Use toggleRef to flip the variable itself.
        return value = !value;
    }

    public static ref bool toggleRef(this ref bool value)
    {
        // Flips the caller's variable in place and returns a reference to it, so the result can be
        // assigned through or toggled again.
        value = !value;
        return ref value;
    }
}
#endregion

#region Interlocked.
public static class InterlockedExtension
{
    public static int exchange(this ref int target, int value)
    {
        return Interlocked.Exchange(ref target, value);
    }

    public static float exchange(this ref float target, float value)
    {
        return Interlocked.Exchange(ref target, value);
    }

    public static double exchange(this ref double target, double value)
    {
        return Interlocked.Exchange(ref target, value);
    }

    public static long exchange(this ref long target, long value)
    {
        return Interlocked.Exchange(ref target, value);
    }

    public static IntPtr exchange(this ref IntPtr target, IntPtr value)
    {
        return Interlocked.Exchange(ref target, value);
    }

    /// <summary>
    /// Stores value only when target equals comparand and returns the original either way. A caller
    /// knows the store happened when the result equals comparand.
    /// </summary>
    public static int exchange(this ref int target, int value, int comparand)
    {
        return Interlocked.CompareExchange(ref target, value, comparand);
    }

    public static float exchange(this ref float target, float value, float comparand)
    {
        return Interlocked.CompareExchange(ref target, value, comparand);
    }

    public static double exchange(this ref double target, double value, double comparand)
    {
        return Interlocked.CompareExchange(ref target, value, comparand);
    }

    public static long exchange(this ref long target, long value, long comparand)
    {
        return Interlocked.CompareExchange(ref target, value, comparand);
    }

    public static IntPtr exchange(this ref IntPtr target, IntPtr value, IntPtr comparand)
    {
        return Interlocked.CompareExchange(ref target, value, comparand);
    }

    public static int read(this ref int target)
    {
        // Compare-exchanging 0 with 0 reads atomically without changing anything. If target is 7
        // the comparison fails, nothing is stored and 7 is returned. If target is 0 it writes 0
        // back and returns 0.
        return target.exchange(0, 0);
    }

    public static float read(this ref float target)
    {
        return target.exchange(0, 0);
    }

    public static double read(this ref double target)
    {
        return target.exchange(0, 0);
    }

    public static long read(this ref long target)
    {
        // For long this also gives a read that cannot tear on 32-bit processes, where a plain
        // 64-bit load is not atomic.
        return target.exchange(0, 0);
    }

    public static IntPtr read(this ref IntPtr target)
    {
        return target.exchange(IntPtr.Zero, IntPtr.Zero);
    }

    public static uint exchange(this ref uint target, uint value)
    {
        // The exchange runs atomically on target itself.
        return System.Threading.Interlocked.Exchange(ref target, value);
    }

    public static ulong exchange(this ref ulong target, ulong value)
    {
        return System.Threading.Interlocked.Exchange(ref target, value);
    }

    public static uint exchange(this ref uint target, uint value, uint comparand)
    {
        return System.Threading.Interlocked.CompareExchange(ref target, value, comparand);
    }

    public static ulong exchange(this ref ulong target, ulong value, ulong comparand)
    {
        return System.Threading.Interlocked.CompareExchange(ref target, value, comparand);
    }

    public static uint read(this ref uint target)
    {
        return target.exchange(0, 0);
    }

    public static ulong read(this ref ulong target)
    {
        return target.exchange(0, 0);
    }
}
#endregion

#region Reference.
public static class Reference
{
    public static T nullify<T>(ref T instance) where T : class
    {
        // Atomically clears the reference and returns its previous value. When several threads
        // race, only one receives the non-null instance and the rest get null.
        return Interlocked.Exchange(ref instance, (T)null);
    }

    public static T swap<T>(ref T lhs, T rhs) where T : class
    {
        // Stores rhs and returns the prior reference. The ! only silences the nullable warning, so
        // the result can still be null.
        return Interlocked.Exchange(ref lhs, rhs)!;
    }
}
#endregion
}
