/*
 * Extension methods for lists, dictionaries and sequences, most of which do nothing on a null
 * collection and return the collection they were given so calls chain. List helpers check indices
 * with INDEX before reading or writing. Dictionary helpers come in paired class and struct
 * overloads, the struct ones taking nullable keys or values. Larger operations are built from
 * smaller ones: the source-taking addRange feeds the index-based addRange, in_ forwards to
 * contains and containsValue, dictionary clone runs through forKeys, and whole-sequence add and
 * remove loop over the single-element versions via foreach_. Unread def parameters of differing
 * types keep class and struct overloads apart, since constraints alone do not.
 */
namespace sdk
{
  using System;

  using System.Linq;
  using System.Collections.Generic;

  using System.Collections;

  using sdk.algo;

  /// <summary>
  /// Find it more ergonomic than naming with Java conventions.
  /// ex. .subrange(i, j) than .substring(i, j) ... 20161029
  /// </summary>
  public static partial class CollectionExtension
  {
  } // class CollectionExtension.

  public static partial class CollectionExtension
  {
    /// <summary>
    /// Gets the element at idx of the list, or def if idx is out of range.
    /// </summary>
    public static T at<T>(this IList<T> ilist, int idx, T def = default(T))
    {
      return ilist != null && INDEX.valid(idx, ilist.Count) ? ilist.ElementAt(idx) : def;
    }
    /// <summary>
    /// Writes only when idx passes INDEX.valid for the current Count; any other index, or a null
    /// list, is silently ignored and the list never grows. def is not read.
    /// </summary>
    public static IList<T> setAt<T>(this IList<T> ilist, int idx, T elem, T def = default(T))
    {
      if (ilist != null && INDEX.valid(idx, ilist.Count)) ilist[idx] = elem;
      return ilist;
    }
    /// <summary>
    /// ForEach with index.
    /// </summary>
    public static IList<T> for_<T>(this IList<T> ilist, Action<IList<T>, int> action)
    {
      // action receives the list and the index, so it can read neighbours or write list[i] in
      // place; Count is re-read on each pass.
      if (ilist != null) for (var i = 0; i < ilist.Count; i++) action.invoke(ilist, i);
      return ilist;
    }
    /// <summary>
    /// Calls action with each index from bidx to eidx inclusive, only when INDEX.validRange accepts
    /// that range for the list's count; the elements themselves are not passed.
    /// </summary>
    public static IList<T> forIndex<T>(this IList<T> ilist, int bidx, int eidx, Action<int> action)
    {
      if (ilist != null && INDEX.validRange(bidx, eidx, CollectionExtension.count<T>(ilist))) for (var i = bidx; i <= eidx; i++) action.invoke(i);
      return ilist;
    }
    /// <summary>
    /// ForEach as a LINQ-style method.
    /// </summary>
    public static IList<T> for_<T>(this IList<T> ilist, Action<T> action)
    {
      if (ilist != null) for (var i = 0; i < ilist.Count; i++) action.invoke(ilist[i]);
      return ilist;
    }
    /// <summary>
    /// Partial ForEach.
    /// </summary>
    public static IList<T> for_<T>(this IList<T> ilist, int bidx, int eidx, Action<T> action)
    {
      // Both ends must pass INDEX.valid and be ordered; the range is inclusive, so on a
      // five-element list (1, 3) visits items 1, 2 and 3, while (3, 1) visits none.
      if (ilist != null && INDEX.valid(bidx, ilist.Count) && INDEX.valid(eidx, ilist.Count) && bidx <= eidx) for (var i = bidx; i <= eidx; i++) action.invoke(ilist[i]);
      return ilist;
    }
    /// <summary>
    /// Overwrites each existing slot with a fresh fnInit() result, one call per slot; the count
    /// stays the same, so an empty list stays empty.
    /// </summary>
    public static IList<T> init<T>(this IList<T> ilist, Func<T> fnInit = null)
    {
      ilist.for_((list, idx) => list[idx] = fnInit.invoke());
      return ilist;
    }
    public static IList<T> initByIndex<T>(this IList<T> ilist, Func<int, T> fnInit = null)
    {
      ilist.for_((list, idx) => list[idx] = fnInit.invoke(idx));
      return ilist;
    }
    /// <summary>
    /// Adds the elements for the indices bidx..eidx, taken from source,
    /// or created by fnCreate where source has no element at the index.
    /// </summary>
    public static IList<T> addRange<T>(this IList<T> ilist, IList<T> source, int bidx, int eidx, Func<int, T> fnCreate = null)
    {
      // A null source counts as zero elements, so every value then comes from fnCreate. With
      // source [a, b, c], bidx 1 and eidx 4, the list gains b, c, fnCreate(3) and fnCreate(4).
      return ilist.addRange(bidx, eidx,
        (idx) =>
        !INDEX.valid(idx, source?.Count ?? 0) ? fnCreate.invoke(idx) : source[idx]);
    }
    public static IList<T> addRange<T>(this IList<T> ilist, int count, Func<int, T> fnCreate = null)
    {
      // A count of 3 becomes indices 0..2; a count of 0 gives eidx -1, which fails bidx <= eidx,
      // so nothing is added.
      return ilist.addRange(0, count - 1, fnCreate);
    }
    public static IList<T> addRange<T>(this IList<T> ilist, int bidx, int eidx, Func<int, T> fnCreate = null)
    {
      // Elements are appended at the end in index order; bidx and eidx only number the fnCreate
      // calls and need not match positions already in the list. A reversed range adds nothing.
      if (ilist != null && INDEX.valid(bidx) && INDEX.valid(eidx) && bidx <= eidx)
        for (var i = bidx; i <= eidx; i++) ilist.Add(fnCreate.invoke(i));
      return ilist;
    }
  } // class CollectionExtension.

  public static partial class CollectionExtension
  {
    public static T lowerBound<T, K>(this IEnumerable<T> ienum, K value, Func<T, K> fnKeySelect)
      where K : IComparable<K>
    {
      // The search itself is BinarySearch.lowerBound, comparing value with the key fnKeySelect
      // takes from each element; only the second item of its tuple is returned.
      return BinarySearch.lowerBound<T, K>(ienum, value, fnKeySelect).Item2;
    }
  } // class CollectionExtension.

  public static partial class CollectionExtension
  {
    public static V at<K, V>(this IDictionary<K, V> idict, K key) where K : class
    {
      // A null dictionary or key gives default(V); an absent key reaches the indexer, which for
      // Dictionary throws KeyNotFoundException.
      return idict == null || key == null ? default(V) : idict[key];
    }
    public static V at<K, V>(this IDictionary<K, V> idict, K? key) where K : struct
    {
      return idict == null || key == null ? default(V) : idict[key.Value];
    }
    public static IDictionary<K, V> setAt<K, V>(this IDictionary<K, V> idict, K key, V value) where K : class
    {
      if (idict != null && key != null) idict[key] = value;
      return idict;
    }
    public static IDictionary<K, V> setAt<K, V>(this IDictionary<K, V> idict, K? key, V value) where K : struct
    {
      if (idict != null && key != null) idict[key.Value] = value;
      return idict;
    }
    /// <summary>
    /// fnPred, when given, decides whether the key is added; Add rejects a key already present, so
    /// adding one key twice fails instead of overwriting as setAt does.
    /// </summary>
    public static IDictionary<K, V> add<K, V>(this IDictionary<K, V> idict, K key, V value, Func<K, bool> fnPred = null) where K : class
    {
      if (key != null && (fnPred?.invoke(key) ?? true)) idict.Add(key, value);
      return idict;
    }
    public static IDictionary<K, V> add<K, V>(this IDictionary<K, V> idict, K? key, V value, Func<K?, bool> fnPred = null) where K : struct
    {
      if (key != null && (fnPred?.invoke(key) ?? true)) idict.Add(key.Value, value);
      return idict;
    }
    /// <summary>
    /// Remove of an absent key returns false, which is discarded here.
    /// </summary>
    public static IDictionary<K, V> remove<K, V>(this IDictionary<K, V> idict, K key, Func<K, bool> fnPred = null) where K : class
    {
      if (key != null && (fnPred?.invoke(key) ?? true)) idict.Remove(key);
      return idict;
    }
    public static IDictionary<K, V> remove<K, V>(this IDictionary<K, V> idict, K? key, Func<K?, bool> fnPred = null) where K : struct
    {
      if (key != null && (fnPred?.invoke(key) ?? true)) idict.Remove(key.Value);
      return idict;
    }
    /// <summary>
    /// Key-first form of add that returns the key so it can continue through a chain.
    /// </summary>
    public static K addTo<K, V>(this K key, IDictionary<K, V> idict, V value, Func<K, bool> fnPred = null) where K : class
    {
      add(idict, key, value, fnPred);
      return key;
    }
    /// <summary>
    /// The K? predicate type matches the struct add overload, to which key converts implicitly.
    /// </summary>
    public static K addTo<K, V>(this K key, IDictionary<K, V> idict, V value, Func<K?, bool> fnPred = null) where K : struct
    {
      add(idict, key, value, fnPred);
      return key;
    }
    public static K removeFrom<K, V>(this K key, IDictionary<K, V> idict, Func<K, bool> fnPred = null) where K : class
    {
      remove(idict, key, fnPred);
      return key;
    }
    public static K removeFrom<K, V>(this K key, IDictionary<K, V> idict, Func<K?, bool> fnPred = null) where K : struct
    {
      remove(idict, key, fnPred);
      return key;
    }
    public static bool contains<K, V>(this IDictionary<K, V> idict, K key) where K : class
    {
      // A null key or dictionary is reported as absent instead of reaching ContainsKey.
      return key == null ? false : idict?.ContainsKey(key) ?? false;
    }
    public static bool contains<K, V>(this IDictionary<K, V> idict, K? key) where K : struct
    {
      return key == null ? false : idict?.ContainsKey(key.Value) ?? false;
    }
    public static bool containsValue<K, V>(this IDictionary<K, V> idict, V value) where V : class
    {
      // Scans Values linearly through the sequence contains further down, using default equality;
      // a null value is never found.
      return value != null && (idict?.Values?.contains(value) ?? false);
    }
    public static bool containsValue<K, V>(this IDictionary<K, V> idict, V? value) where V : struct
    {
      return value != null && (idict?.Values?.contains(value.Value) ?? false);
    }
    public static bool contains<K, V>(this IDictionary<K, V> idict, K key, V value) where K : class where V : class
    {
      // A present key compares its stored value with Equals, where a stored null matches only a
      // null value; a missing key gives false.
      return idict.contains(key) ? idict.at(key)?.Equals(value) ?? value == null : false;
    }
    public static bool contains<K, V>(this IDictionary<K, V> idict, K? key, V? value) where K : struct where V : struct
    {
      // Here a null value never matches, even when the key is present.
      return idict.contains(key) && value != null ? idict.at(key).Equals(value.Value) : false;
    }
    public static bool contains<K, V>(this IDictionary<K, V> idict, K key, V? value) where K : class where V : struct
    {
      return idict.contains(key) && value != null ? idict.at(key).Equals(value.Value) : false;
    }
    public static bool contains<K, V>(this IDictionary<K, V> idict, K? key, V value) where K : struct where V : class
    {
      return idict.contains(key) ? idict.at(key)?.Equals(value) ?? value == null : false;
    }
    /// <summary>
    /// The in_ overloads flip the receiver: the key, value or pair asks whether it is in idict,
    /// forwarding to contains or containsValue.
    /// </summary>
    public static bool in_<K, V>(this K key, IDictionary<K, V> idict, K def = null) where K : class
    {
      return idict.contains(key);
    }
    public static bool in_<K, V>(this K key, IDictionary<K, V> idict, K? def = null) where K : struct
    {
      return idict.contains(key);
    }
    public static bool in_<K, V>(this V value, IDictionary<K, V> idict, V def = null) where V : class
    {
      return idict.containsValue(value);
    }
    public static bool in_<K, V>(this V value, IDictionary<K, V> idict, V? def = null) where V : struct
    {
      return idict.containsValue(value);
    }
    public static bool in_<K,V>(this Tuple<K, V> kv, IDictionary<K, V> idict, K kdef = null, V vdef = null)
      where K : class where V : class
    {
      return kv == null ? false : idict.contains(kv.Item1, kv.Item2);
    }
    public static bool in_<K, V>(this Tuple<K, V> kv, IDictionary<K, V> idict, K? kdef = null, V? vdef = null)
      where K : struct where V : struct
    {
      return kv == null ? false : idict.contains(kv.Item1, kv.Item2);
    }
    public static bool in_<K, V>(this Tuple<K, V> kv, IDictionary<K, V> idict, K kdef = null, V? vdef = null)
      where K : class where V : struct
    {
      return kv == null ? false : idict.contains(kv.Item1, kv.Item2);
    }
    public static bool in_<K, V>(this Tuple<K, V> kv, IDictionary<K, V> idict, K? kdef = null, V vdef = null)
      where K : struct where V : class
    {
      return kv == null ? false : idict.contains(kv.Item1, kv.Item2);
    }
    public static bool in_<K, V>(this KeyValuePair<K,V> kv, IDictionary<K, V> idict, K kdef = null, V vdef = null)
      where K : class where V : class
    {
      // KeyValuePair is a struct, so no null check precedes the key and value test.
      return idict.contains(kv.Key, kv.Value);
    }
    public static bool in_<K, V>(this KeyValuePair<K, V> kv, IDictionary<K, V> idict, K? kdef = null, V? vdef = null)
      where K : struct where V : struct
    {
      return idict.contains(kv.Key, kv.Value);
    }
    public static bool in_<K, V>(this KeyValuePair<K, V> kv, IDictionary<K, V> idict, K kdef = null, V? vdef = null)
      where K : class where V : struct
    {
      return idict.contains(kv.Key, kv.Value);
    }
    public static bool in_<K, V>(this KeyValuePair<K, V> kv, IDictionary<K, V> idict, K? kdef = null, V vdef = null)
      where K : struct where V : class
    {
      return idict.contains(kv.Key, kv.Value);
    }
    public static bool anyKey<K,V>(this IDictionary<K, V> idict, Func<K, bool> fnPred = null)
    {
      // Keys.Any is handed fnPred as given, or called without one when fnPred is null.
      return fnPred == null ? idict.Keys.Any() : idict.Keys.Any(fnPred);
    }
    public static bool anyValue<K, V>(this IDictionary<K, V> idict, Func<V, bool> fnPred = null)
    {
      return fnPred == null ? idict.Values.Any() : idict.Values.Any(fnPred);
    }
    /// <summary>
    /// Each key goes to fn when fnPred is absent or accepts it; a null fn means nothing is called.
    /// fn must not add or remove entries of idict, because a Dictionary enumerator throws once its
    /// dictionary changes.
    /// </summary>
    public static IDictionary<K, V> forKeys<K, V>(this IDictionary<K, V> idict, Action<K> fn = null, Func<K, bool> fnPred = null)
    {
      if (idict != null) foreach (var kvp in idict)
        if (fn != null) if (fnPred?.invoke(kvp.Key) ?? true) fn(kvp.Key);
      return idict;
    }
    public static IDictionary<K, V> forValues<K, V>(this IDictionary<K, V> idict, Action<V> fn = null, Func<V, bool> fnPred = null)
    {
      if (idict != null) foreach (var kvp in idict)
          if (fn != null) if ((fnPred?.invoke(kvp.Value) ?? true)) fn(kvp.Value);
      return idict;
    }
    public static IDictionary<K, V> disposeValues<K, V>(this IDictionary<K, V> idict, Func<V?, bool> fnPred = null)
      where V : struct, IDisposable
    {
      // Disposes each value fnPred accepts but leaves the entries in the dictionary; the predicate
      // sees the value as V?.
      if (idict != null) foreach (var kvp in idict)
          if ((fnPred?.invoke(kvp.Value) ?? true)) kvp.Value.Dispose();
      return idict;
    }
    public static IDictionary<K, V> disposeValues<K, V>(this IDictionary<K, V> idict, Func<V, bool> fnPred = null)
      where V : class, IDisposable
    {
      if (idict != null) foreach (var kvp in idict)
          if ((fnPred?.invoke(kvp.Value) ?? true)) kvp.Value?.Dispose();
      return idict;
    }
    public static K findFirstKey<K, V>(this IDictionary<K, V> idict, Func<K, bool> fnPred)
    {
      // When nothing matches, FirstOrDefault gives default(K), which cannot be told apart from a
      // stored default key.
      return (idict?.Keys == null) ? default(K) : idict.Keys.FirstOrDefault(fnPred);
    }
    public static V findFirstValue<K, V>(this IDictionary<K, V> idict, Func<V, bool> fnPred)
    {
      return (idict?.Values == null) ? default(V) : idict.Values.FirstOrDefault(fnPred);
    }
    /// <summary>
    /// Copies every entry of src into dst.
    /// </summary>
    public static IDictionary<K, V> clone<K, V>(this IDictionary<K, V> src, IDictionary<K, V> dst, V? d = null) where V : struct
    {
      // dst must not already hold any of src's keys, because Add rejects duplicates, and must not
      // be src itself, since forKeys enumerates src while Add would change it.
      src.forKeys<K, V>((k) => dst.Add(k, src[k]));
      return dst;
    }
    public static IDictionary<K, V> clone<K, V>(this IDictionary<K, V> src, IDictionary<K, V> dst) where V : class, ICloneable
    {
      src.forKeys<K, V>((k) => dst.Add(k, src[k]?.Clone() as V));
      return dst;
    }
  } // class CollectionExtension.

  public static partial class CollectionExtension
  {
    public static int lastIndex<T>(this IEnumerable<T> ienum)
    {
      // A null or empty sequence gives -1; Count() walks the whole sequence when it is not a
      // collection.
      return (ienum?.Count() ?? 0) - 1;
    }
    public static IEnumerator<T> etor<T>(this IEnumerable<T> ienum)
    {
      return ienum?.GetEnumerator();
    }
    public static IEnumerator<T> begin<T>(this IEnumerable<T> ienum) { return ienum.etor(); }
    public static IEnumerator<T> end<T>(this IEnumerable<T> ienum)
    {
      // Advances with next until it reports false, so the returned enumerator sits beyond the last
      // element.
      var etor = ienum.etor();
      while (etor.next()) ; // continue
      return etor;
    }
    public static T atIndex<T>(this IEnumerable<T> ienum, int idx)
    {
      // ElementAtOrDefault gives default(T) for a negative or too-large index.
      return ienum.ElementAtOrDefault(idx);
    }
    public static T first<T>(this IEnumerable<T> ienum)
    {
      return ienum.atIndex(0);
    }
    public static T last<T>(this IEnumerable<T> ienum)
    {
      // An empty sequence gives index -1, so last returns default(T); the sequence is enumerated
      // once to count and again to fetch.
      return ienum.atIndex(ienum.Count() - 1);
    }
    public static int findFirstIndexOf<T>(this IEnumerable<T> ienum, T elem, T def = null)
      where T : class, IEquatable<T>
    {
      // idx counts elements as the enumerator advances and stops at the first match. Reaching the
      // last index without a match resets it to -1. For [a, b, c], searching b breaks at 1, while
      // searching z reaches idx 2, equal to lastIndex 2, and returns -1. A match on the last
      // element breaks before the reset, so its index is kept. An empty sequence returns -1.
      var idx = -1;
      var etor = ienum.etor();
      while (etor.next())
      {
        idx++;
        if (elem.equals(etor.Current)) break;
        if (idx == ienum.lastIndex()) idx = -1;
      }
      return idx;
    }
    public static int findFirstIndexOf<T>(this IEnumerable<T> ienum, T elem, T? def = null)
      where T : struct, IEquatable<T>
    {
      var idx = -1;
      var etor = ienum.etor();
      while (etor.next())
      {
        idx++;
        if (elem.equals(etor.Current)) break;
        if (idx == ienum.lastIndex()) idx = -1;
      }
      return idx;
    }
    public static bool contains<T>(this IEnumerable<T> ienum, T e, T def = null) where T : class
    {
      // A null element is never contained, and a null sequence gives false.
      return e != null && (ienum?.Contains(e) ?? false);
    }
    public static bool contains<T>(this IEnumerable<T> ienum, T e, T? def = null) where T : struct
    {
      // Value types cannot be null, so only the sequence needs a check.
      return ienum?.Contains(e) ?? false;
    }
    public static bool in_<T>(this T e, IEnumerable<T> ienum, T def = null) where T : class
    {
      return ienum.contains(e);
    }
    public static bool in_<T>(this T e, IEnumerable<T> ienum, T? def = null) where T : struct
    {
      return ienum.contains(e);
    }
    public static IEnumerable<T> foreach_<T>(this IEnumerable<T> ienum, Action<T> action = null)
    {
      if (ienum != null) foreach (var elem in ienum) action.invoke(elem);
      return ienum;
    }
    public static IEnumerable<T> foreach_<T>(this IEnumerable<T> ienum, Func<T, bool> fn = null, Action<T> fnOnBreak = null)
    {
      // Visits elements while fn returns true; at the first false, fnOnBreak receives that element
      // and the loop stops. A lambda whose body yields a bool binds here rather than to the Action
      // overload, so such a body ends the loop when it returns false.
      if (ienum != null) foreach (var e in ienum)
          if (!(fn?.invoke(e) ?? true)) { fnOnBreak?.invoke(e); break; }
      return ienum;
    }
  } // class CollectionExtension.

  public static partial class CollectionExtension
  {
    /// <summary>
    /// count and empty treat a null collection as holding zero elements.
    /// </summary>
    public static int count<T>(this ICollection<T> icol) { return ((icol == null) ? 0 : icol.Count); }
    public static bool empty<T>(this ICollection<T> icol) { return ((icol?.Count ?? 0) == 0); }
    public static ICollection<T> add<T>(this ICollection<T> icol, T elem, Func<T, bool> pred = null)
    {
      // pred runs before the null check, so it is called even when icol is null; duplicates are
      // left to icol's own Add.
      if ((pred?.invoke(elem) ?? true) && icol != null) icol.Add(elem);
      return icol;
    }
    public static ICollection<T> add<T>(this ICollection<T> icol, IEnumerable<T> ienum, Func<T, bool> pred = null)
    {
      // Each element is tested by pred on its own; a null ienum adds nothing.
      ienum.foreach_((elem) => add<T>(icol, elem, pred));
      return icol;
    }
    public static ICollection<T> remove<T>(this ICollection<T> icol, T elem, Func<T, bool> pred = null)
    {
      // Remove's result is discarded, so removing an absent element changes nothing.
      if ((pred?.invoke(elem) ?? true) && icol != null) icol.Remove(elem);
      return icol;
    }
    public static ICollection<T> remove<T>(this ICollection<T> icol, IEnumerable<T> ienum, Func<T, bool> pred = null)
    {
      ienum.foreach_((elem) => remove(icol, elem, pred));
      return icol;
    }
    /// <summary>
    /// The element-first forms of add and remove return their receiver so it can keep flowing
    /// through a chain.
    /// </summary>
    public static T addTo<T>(this T elem, ICollection<T> icol, Func<T, bool> pred = null)
    {
      icol.add(elem, pred);
      return elem;
    }
    public static IEnumerable<T> addTo<T>(this IEnumerable<T> ienum, ICollection<T> icol, Func<T, bool> pred = null)
    {
      icol.add(ienum, pred);
      return ienum;
    }
    public static T removeFrom<T>(this T elem, ICollection<T> icol, Func<T, bool> pred = null)
    {
      icol.remove(elem, pred);
      return elem;
    }
    public static IEnumerable<T> removeFrom<T>(this IEnumerable<T> ienum, ICollection<T> icol, Func<T, bool> pred = null)
    {
      icol.remove(ienum, pred);
      return ienum;
    }
    public static ICollection<T> clear<T>(this ICollection<T> icol)
    {
      icol?.Clear();
      return icol;
    }
    /// <summary>
    /// Weak Type specification :
    /// {
    ///   dst type T added as a new list.
    ///   T must be a type which supports the clone method.
    ///   
    ///   01/23/2014
    /// }
    /// </summary>
    public static IList<T> clone<T>(this IEnumerable<T> src, IList<T> dst, T def = null) where T : class, ICloneable
    {
      // Clones are appended after what dst already holds; a null dst skips the work and is
      // returned as null.
      if (dst != null) src.foreach_((e) => dst.add(e.clone()));
      return dst;
    }
    /// <summary>
    /// Strong Type Specification :
    /// will be entered the value type as a new list.
    /// and doesn't involve the clone method step.
    /// </summary>
    public static IList<T> clone<T>(this IEnumerable<T> src, IList<T> dst, T? def = null) where T : struct, ICloneable
    {
      if (dst != null) src.foreach_((e) => dst.add(e));
      return dst;
    }
    /// <summary>
    /// Create and add value to dict object.
    /// For each key k of ienum matching fnPred : idict[k] = fnCreateValue(k).
    ///   01/15/2014
    /// </summary>
    public static IDictionary<K, V> transform<K, V>(this IEnumerable<K> ienum, Func<K, V> fnCreateValue, IDictionary<K, V> idict, Func<K, bool> fnPred = null, K def = null)
      where K : class
    {
      // fnCreateValue runs for each accepted key before setAt checks it, so it is called even for
      // a null key whose result is then dropped; a key repeated in ienum is recomputed and
      // overwritten.
      ienum.foreach_((k) =>
      { if (fnPred?.invoke(k) ?? true) idict.setAt(k, fnCreateValue.invoke(k)); });
      return idict;
    }
    public static IDictionary<K, V> transform<K, V>(this IEnumerable<K> ienum, Func<K, V> fnCreateValue, IDictionary<K, V> idict, Func<K, bool> fnPred = null, K? def = null)
      where K : struct
    {
      ienum.foreach_((k) =>
      { if (fnPred?.invoke(k) ?? true) idict.setAt(k, fnCreateValue.invoke(k)); });
      return idict;
    }
    /// <summary>
    /// Add T2 element to icol which is performed via the transform function, fnConv from T1 element,
    /// If the match condition exists, that is under fnPred.
    /// 
    /// Replace method to transform.
    ///   01/15/2014
    /// </summary>
    public static ICollection<T2> transform<T1, T2>(this IEnumerable<T1> ienum, ICollection<T2> icol
      , Func<T1, T2> fnConv, Func<T1, bool> fnPred = null)
    {
      // fnPred is tested on the source element, not on the converted one, and results are added in
      // ienum order.
      ienum.foreach_((elem) => { if (fnPred?.invoke(elem) ?? true) icol.add(fnConv(elem)); });
      return icol;
    }
    /// <summary>
    ///   01/13/2014
    /// </summary>
    public static IList<T> toList<K, V, T>(this IDictionary<K, V> idict, Func<KeyValuePair<K, V>, T> fnKVConv, IList<T> ilist)
    {
      // Entries are converted in the dictionary's enumeration order and appended after anything
      // ilist already holds.
      idict.foreach_((kv) => ilist.add(fnKVConv(kv)));
      return ilist;
    }
    /// <summary>
    /// ex.
    /// '2'.in_("123"). 
    /// </summary>
    public static bool in_(this char e, string ienum)
    {
      // A string enumerates its chars, so this uses the struct in_ over IEnumerable<char>.
      return e.in_<char>(ienum);
    }
  } // class CollectionExtension.

  public static partial class CollectionExtension
  {
    public static T[] init<T>(this T[] ilist, Func<T> fnInit = null)
    {
      // Arrays implement IList<T>, so the same array is filled in place and cast back; its length
      // never changes.
      return init(ilist as IList<T>, fnInit) as T[];
    }
  } // class CollectionExtension.

  public static partial class CollectionExtension
  {
    public static bool unordered_equals<E>(this ISet<E> col1, ISet<E> col2)
    {
      // Counts must match, then each element of col1 needs some element of col2 that Equals it, so
      // element order plays no part. Matching calls Equals directly rather than either set's
      // comparer, in a nested scan over both sets.
      return count(col1) == count(col2)
        && col1.All(e1 => col2.Any(e2 => e2.Equals(e1)));
    }
  } // class CollectionExtension.
} // namespace sdk.
