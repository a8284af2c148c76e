/*
 * An immutable min/max pair built on Tuple. Valid is true when Min does not exceed Max, so the
 * default (0, 0) for int is valid but (5, 3) is not.
 */
using System;

namespace sdk {
public class MinMax<T> : Tuple<T, T> where T : struct, IComparable<T> {
    #region Constructors
    public MinMax()
        : base(default(T), default(T)) {
    }
    public MinMax(T min, T max) : base(min, max) {
    }
    #endregion Constructors
    #region Instance Properties
    public T Min { get { return base.Item1; } }
    public T Max { get { return base.Item2; } }
    public bool Valid { get { return this.Min.CompareTo(this.Max) <= 0; } }
    #endregion Instance Properties
}
}
