using System;
using System.Collections.Generic;
using System.Linq;

namespace sdk.algo {
/// <summary>
/// Binary search over a sequence sorted ascending by fnKeySelect.
/// </summary>
public static class BinarySearch {
    /// <summary>
    /// The first element whose key is not less than value, with its index; when every key is
    /// less, the index is the element count and the element is default(T).
    /// </summary>
    public static Tuple<int, T> lowerBound<T, K>(IEnumerable<T> ienum, K value, Func<T, K> fnKeySelect)
        where K : IComparable<K> {
        IList<T> list = ienum as IList<T> ?? ienum?.ToList() ?? new List<T>();
        int lo = 0, hi = list.Count;
        while (lo < hi) {
            int mid = lo + (hi - lo) / 2;
            if (fnKeySelect(list[mid]).CompareTo(value) < 0)
                lo = mid + 1;
            else
                hi = mid;
        }
        return Tuple.Create(lo, lo < list.Count ? list[lo] : default(T));
    }
}
}
