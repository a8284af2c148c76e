/*
 * Concrete-type front ends for the interface-level helpers of CollectionExtension, plus two
 * equality checks. Most methods cast a List or Dictionary to IList, ICollection or IDictionary,
 * call the matching helper and cast its result back. Those helpers return the collection they were
 * given, or the new one passed in, so the cast recovers that same object and calls chain on the
 * concrete type. The def and defKey parameters are never read. Their types differ between the
 * class-constrained and struct-constrained overloads, which lets both share a name, because
 * constraints alone do not make C# signatures distinct.
 */
namespace sdk
{
  using System;

  using System.Linq;
  using System.Collections.Generic;

  using System.Collections;

  public static partial class CollectionExtension
  {
    /// <summary>
    /// Both sides are sorted by key before comparing, so insertion order does not matter;
    /// KeyValuePair equality then checks each key and value with default Equals. Two null
    /// dictionaries count as equal.
    /// </summary>
    public static bool equals<K, V>(this IDictionary<K, V> idict, IDictionary<K, V> other)
    {
      return idict != null ? idict.OrderBy<KeyValuePair<K, V>, K>(kvp => kvp.Key)
        .SequenceEqual<KeyValuePair<K, V>>(other.OrderBy<KeyValuePair<K, V>, K>(kvp => kvp.Key))
      : other == null;
    }
    public static bool equals<T>(this IList<T> ilist, IList<T> other) { return (ilist != null) ? ilist.SequenceEqual<T>(other) : other == null; }
    /// <summary>
    /// These wrappers go through the ICollection overloads, so fnPred gates each element and a null
    /// list comes back as null.
    /// </summary>
    public static List<T> add<T>(this List<T> list, T elem, Func<T, bool> fnPred = null) { return add(list as ICollection<T>, elem, fnPred) as List<T>; }
    public static List<T> remove<T>(this List<T> list, T elem, Func<T, bool> fnPred = null) { return remove(list as ICollection<T>, elem, fnPred) as List<T>; }
    public static List<T> add<T>(this List<T> list, IEnumerable<T> ienum, Func<T, bool> fnPred = null) { return add(list as ICollection<T>, ienum, fnPred) as List<T>; }
    public static List<T> remove<T>(this List<T> list, IEnumerable<T> ienum, Func<T, bool> fnPred = null) { return remove(list as ICollection<T>, ienum, fnPred) as List<T>; }
    public static List<T> addTo<T>(this List<T> list, ICollection<T> icol, Func<T, bool> pred = null) { return addTo(list as IEnumerable<T>, icol, pred) as List<T>; }
    public static List<T> removeFrom<T>(this List<T> list, ICollection<T> icol, Func<T, bool> pred = null) { return removeFrom(list as IEnumerable<T>, icol, pred) as List<T>; }
    // List.setAt<T>(ix, T) :
    public static List<T> setAt<T>(this List<T> list, int idx, T elem) { return setAt(list as IList<T>, idx, elem) as List<T>; }
    /// <summary>
    /// Appends eidx - bidx + 1 elements built by fnCreate(i) for i from bidx to eidx; the indices
    /// feed fnCreate only and do not pick positions in the list.
    /// </summary>
    public static List<T> addRange<T>(this List<T> list, int bidx, int eidx, Func<int, T> fnCreate = null)
    {
      return addRange(list as IList<T>, bidx, eidx, fnCreate) as List<T>;
    }
    /// <summary>
    /// Appends count elements built from indices 0..count-1; a count of 0 or less appends nothing.
    /// </summary>
    public static List<T> addRange<T>(this List<T> list, int count, Func<int, T> fnCreate = null)
    {
      return addRange(list as IList<T>, count, fnCreate) as List<T>;
    }
    /// <summary>
    /// Copies list[bidx..eidx], both ends inclusive, into a new list through the source-taking
    /// IList addRange; indices beyond the source go to its fnCreate, which this call does not
    /// supply.
    /// </summary>
    public static List<T> subrange<T>(this List<T> list, int bidx, int eidx)
    {
      return new List<T>().addRange(list as IList<T>, bidx, eidx) as List<T>;
    }
    /// <summary>
    /// Int lists use the index itself as the default value, so (2, 4) appends 2, 3, 4 when
    /// INDEX.valid accepts both bounds; this non-generic overload wins over the generic one for
    /// List&lt;int&gt;.
    /// </summary>
    public static List<int> addRange(this List<int> list, int bidx, int eidx, Func<int, int> fnCreate = null)
    {
      return addRange(list as IList<int>, bidx, eidx, fnCreate ?? (idx => idx)) as List<int>;
    }
  } // class CollectionExtension.

  public static partial class CollectionExtension
  {
    /// <summary>
    /// Stores or overwrites value under key; a null key or null dictionary leaves the dictionary as
    /// it was.
    /// </summary>
    public static Dictionary<K, V> setAt<K, V>(this Dictionary<K, V> dict, K key, V value, K def = null) where K : class
    {
      return setAt(dict as IDictionary<K, V>, key, value) as Dictionary<K, V>;
    }
    public static Dictionary<K, V> setAt<K, V>(this Dictionary<K, V> dict, K key, V value, K? def = null) where K : struct
    {
      return setAt(dict as IDictionary<K, V>, key, value) as Dictionary<K, V>;
    }
    /// <summary>
    /// Goes through IDictionary.Add, which rejects a key already present, unlike setAt; null keys
    /// are skipped.
    /// </summary>
    public static Dictionary<K, V> add<K, V>(this Dictionary<K, V> dict, K key, V value, K def = null) where K : class
    {
      return add(dict as IDictionary<K, V>, key, value) as Dictionary<K, V>;
    }
    public static Dictionary<K, V> add<K, V>(this Dictionary<K, V> dict, K key, V value, K? def = null) where K : struct
    {
      return add(dict as IDictionary<K, V>, key, value) as Dictionary<K, V>;
    }
    public static Dictionary<K, V> remove<K, V>(this Dictionary<K, V> dict, K key, K defKey = null) where K : class
    { return remove(dict as IDictionary<K, V>, key) as Dictionary<K, V>; }
    public static Dictionary<K, V> remove<K, V>(this Dictionary<K, V> dict, K key, K? defKey = null) where K : struct
    { return remove(dict as IDictionary<K, V>, key) as Dictionary<K, V>; }
    /// <summary>
    /// Creates the values for the keys of ienum via fnCreateValue
    /// and stores them in dict, or in a new dictionary if dict is null.
    /// </summary>
    public static Dictionary<K, V> transform<K, V>(this IEnumerable<K> ienum, Func<K, V> fnCreateValue = null, Dictionary<K, V> dict = null, K def = null) where K : class
    {
      // A null dict is replaced by a new dictionary; each key gets fnCreateValue(key) through
      // setAt, so a repeated key keeps the value from its last occurrence.
      return transform(ienum, fnCreateValue, (dict ?? new Dictionary<K, V>()) as IDictionary<K, V>) as Dictionary<K, V>;
    }
    public static Dictionary<K, V> transform<K, V>(this IEnumerable<K> ienum, Func<K, V> fnCreateValue = null, Dictionary<K, V> dict = null, K? def = null) where K : struct
    {
      return transform(ienum, fnCreateValue, (dict ?? new Dictionary<K, V>()) as IDictionary<K, V>) as Dictionary<K, V>;
    }
    /// <summary>
    /// Maps the elements of src through fnConv, only those fnPred accepts when it is given, into a
    /// new list in src order.
    /// </summary>
    public static List<T2> transform<T1, T2>(this List<T1> src, Func<T1, T2> fnConv, Func<T1, bool> fnPred = null)
    { return transform(src, new List<T2>(), fnConv, fnPred) as List<T2>; }
    /// <summary>
    /// Create and gets a List<T> from specified KeyValuePair in an arbitrary way specified in fnKVCov.
    /// 
    ///   01/13/2014
    /// </summary>
    public static List<T> toList<K, V, T>(this Dictionary<K, V> src, Func<KeyValuePair<K, V>, T> fnKVConv)
    { return toList(src, fnKVConv, new List<T>()) as List<T>; }
    /// <summary>
    /// Each element's clone result is appended after anything dst already holds, or to a new list
    /// when dst is null.
    /// </summary>
    public static List<T> clone<T>(this IEnumerable<T> src, List<T> dst = null, T def = null) where T : class, ICloneable
    { return clone(src, (dst ?? new List<T>()) as IList<T>, def) as List<T>; }
    public static List<T> clone<T>(this IEnumerable<T> src, List<T> dst = null, T? def = null) where T : struct, ICloneable
    { return clone(src, (dst ?? new List<T>()) as IList<T>, def) as List<T>; }
    /// <summary>
    /// Struct values are copied as they are into a new dictionary with the same keys.
    /// </summary>
    public static Dictionary<K, V> clone<K,V>(this IDictionary<K, V> src, V? d = null) where V : struct
    {
      return clone(src, new Dictionary<K, V>()) as Dictionary<K,V>;
    }
    /// <summary>
    /// Each value becomes its Clone() result cast with as; a null value stays null, and a Clone
    /// result of another type becomes null.
    /// </summary>
    public static Dictionary<K, V> clone<K, V>(this IDictionary<K, V> src) where V : class, ICloneable
    {
      return clone(src, new Dictionary<K, V>()) as Dictionary<K, V>;
    }
  } // class CollectionExtension.
} // namespace sdk.
