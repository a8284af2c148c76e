/*
 * Helpers that find indexes, join items into a string and fill lists and dictionaries from
 * enumerables, lists and sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace sdk
{
    public static class Linq_
    {
        public static int FirstIndexOf<T>(this IEnumerable<T> items, Func<T, bool> pred)
        {
            if (null == items)
                throw new ArgumentNullException();

            if (null == pred)
                throw new ArgumentNullException();

            // Enumeration stops at the first match; with no match, idx ends equal to the element
            // count, which is mapped to -1. Example: for [3, 5, 7], x > 4 gives 1, and x > 9
            // leaves idx at 3, giving -1. Count() walks the sequence again unless it is a
            // collection.
            int idx = 0;
            var etor = items.GetEnumerator();

            while(etor.MoveNext())
            {
                if(pred.Invoke(etor.Current))
                    break;

                ++idx;
            }

            return (idx >= items.Count()) ? -1 : idx;
        }

        public static IEnumerable<int> SelectIndexOf<T>(this IEnumerable<T> items, Func<T, bool> pred)
        {
            if (null == items)
                throw new ArgumentNullException();

            if (null == pred)
                throw new ArgumentNullException();

            // Collects every matching position eagerly, in ascending order; no match gives an
            // empty list.
            List<int> indexes = new List<int>();
            int idx = 0;
            var etor = items.GetEnumerator();

            while (etor.MoveNext())
            {
                if (pred.Invoke(etor.Current))
                    indexes.Add(idx);

                ++idx;
            }

            return indexes;
        }

        public static string ToAppendedString<T>(this IEnumerable<T> items, string token = null)
        {
            StringBuilder sb = new StringBuilder();
            var itor = items.etor();
            // A null or empty token, as isNullOrEmpty judges it, adds no separators; otherwise the
            // token follows each item for which the iterator differs from end().
            bool appendToken = !token.isNullOrEmpty();
            var end = items.end();

            while (itor.next())
            {
                var val = itor.current();
                sb.Append(val.ToString());

                if (appendToken && itor != end)
                {
                    sb.Append(token);
                }
            }

            return sb.ToString();
        }

        public static List<T> Add<T>(this List<T> list, int count, Func<T> ctor)
        {
            if (null != list)
            {
                // A null list or a count of zero or less leaves the list unchanged; the same list
                // is returned for chaining.
                if (0 < count)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        list.Add(ctor());
                    }
                }
            }

            return list;
        }

        public static Dictionary<K, V> ToDictionary<K, V>(this HashSet<K> set, Func<V> ctor)
        {
            Dictionary<K, V> dic = null;

            // A null set or ctor gives null rather than an empty dictionary; ctor runs once per
            // key.
            if (null != set && null != ctor)
            {
                dic = new Dictionary<K, V>();

                foreach (K key in set)
                {
                    dic.Add(key, ctor());
                }
            }

            return dic;
        }
    }
}
