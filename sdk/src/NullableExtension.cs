/*
 * Extension helpers on Nullable<T>: has reports whether a value is present, and value returns it
 * or default(T), such as 0 for an empty int?.
 */
using System;

namespace sdk {

//////////////////////////////////////

// run-time nullable extensions
public static class NullableExtension {

    public static bool has<T>(this Nullable<T> nullable) where T : struct {
        return nullable != null && !(nullable is null) && nullable.HasValue;
    }

    public static T value<T>(this Nullable<T> nullable) where T : struct {
        return nullable == null || (nullable is null) || !nullable.HasValue ? default(T) : nullable.Value;
    }
}
}
