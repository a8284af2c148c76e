using System;
using System.Collections.Generic;

namespace sdk {
/// <summary>
/// Builds a Dictionary in one expression:
/// FluentDict&lt;K, V&gt;.create().from().array(keys)._foreach((dict, k, v) => dict.Add(k, v), k => makeValue(k)).get().
/// </summary>
public class FluentDict<K, V> {
    public static FluentDict<K, V> create() {
        return new FluentDict<K, V>();
    }
    public FluentDict<K, V> from() {
        return this;
    }
    public FluentDict<K, V> array(IEnumerable<K> keys) {
        _keys = keys;
        return this;
    }
    /// <summary>
    /// For each key k: fn(dictionary, k, fnValue(k)).
    /// </summary>
    public FluentDict<K, V> _foreach(Action<Dictionary<K, V>, K, V> fn, Func<K, V> fnValue) {
        if (_keys != null)
            foreach (K k in _keys)
                fn(_dict, k, fnValue(k));
        return this;
    }
    public Dictionary<K, V> get() {
        return _dict;
    }

    private IEnumerable<K> _keys;
    private readonly Dictionary<K, V> _dict = new Dictionary<K, V>();
}
}
