/*
 * Implements IArithmetic_<int> as a singleton with plain int operators, except for Multiply and
 * Divide.
 */
namespace sdk {
  public class Arithmetic : Singleton<Arithmetic>, IArithmetic_<int> {
    public int Add(int l, int r) {
      return l + r;
    }
    public int Subtract(int l, int r) {
      return l - r;
    }
    public int Multiply(int l, int r) {
      // The product is computed in 64 bits and cast back, so in an unchecked context only the low
      // 32 bits remain: 65536 * 65536 gives 0.
      return (int)((long)l * (long)r);
    }
    public int Divide(int l, int r) {
      // Divides as doubles and rounds to nearest with Math.Round's default to-even rule: 7/2 gives
      // 4, 5/2 gives 2.
      return (int)System.Math.Round((double)l / (double)r);
    }
    public bool LesserThanOrEqualTo(int l, int r) {
      return l <= r;
    }
    public bool LesserThan(int l, int r) {
      return l < r;
    }
    public bool GreaterThanOrEqualTo(int l, int r) {
      return l >= r;
    }
    public bool GreaterThan(int l, int r) {
      return l > r;
    }
    public bool EqualTo(int l, int r) {
      return l == r;
    }
    public bool NotEqualTo(int l, int r) {
      return !(l == r);
    }
    public Arithmetic()
      : base() {
    }
  }
}
