using System.Linq;

namespace sdk {
/// <summary>
/// Runs of consecutive ints. Inside namespace sdk this Range is found before System.Range; code
/// elsewhere that imports both System and sdk must name it sdk.Range (or alias it).
/// </summary>
public static class Range {
    /// <summary>
    /// begin, begin + 1, ..., end - 1 (empty when end &lt;= begin).
    /// </summary>
    public static int[] of(int begin, int end) {
        return end > begin ? Enumerable.Range(begin, end - begin).ToArray() : new int[0];
    }
    /// <summary>
    /// 0, 1, ..., count - 1.
    /// </summary>
    public static int[] by_count(int count) {
        return by_count(0, count);
    }
    /// <summary>
    /// count ints starting at begin.
    /// </summary>
    public static int[] by_count(int begin, int count) {
        return count > 0 ? Enumerable.Range(begin, count).ToArray() : new int[0];
    }
}
}
