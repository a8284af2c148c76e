namespace sdk {
/// <summary>
/// Arithmetic and comparisons on T, for the generic geometry types (Point_, Rect_, SIZE_).
/// </summary>
public interface IArithmetic_<T> {
    T Add(T l, T r);
    T Subtract(T l, T r);
    T Multiply(T l, T r);
    T Divide(T l, T r);
    bool LesserThan(T l, T r);
    bool LesserThanOrEqualTo(T l, T r);
    bool GreaterThan(T l, T r);
    bool GreaterThanOrEqualTo(T l, T r);
    bool EqualTo(T l, T r);
    bool NotEqualTo(T l, T r);
}
}
