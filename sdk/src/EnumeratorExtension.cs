using System.Collections.Generic;

namespace sdk {
public static class EnumeratorExtension {
    /// <summary>
    /// Moves to the next element; false at the end or for a null enumerator.
    /// </summary>
    public static bool next<T>(this IEnumerator<T> etor) {
        return etor?.MoveNext() ?? false;
    }
    public static T current<T>(this IEnumerator<T> etor) {
        return etor.Current;
    }
}
}
