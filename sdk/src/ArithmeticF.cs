/*
 * Implements IArithmetic_<float> as a singleton, with each member applying the matching float
 * operator directly.
 */
namespace sdk {
  public class ArithmeticF : Singleton<ArithmeticF>, IArithmetic_<float> {
    public float Add(float l, float r) {
      return l + r;
    }
    public float Subtract(float l, float r) {
      return l - r;
    }
    public float Multiply(float l, float r) {
      return l * r;
    }
    public float Divide(float l, float r) {
      // No zero check: 1f/0f gives positive infinity and 0f/0f gives NaN.
      return l / r;
    }
    public bool LesserThanOrEqualTo(float l, float r) {
      return l <= r;
    }
    public bool LesserThan(float l, float r) {
      return l < r;
    }
    public bool GreaterThanOrEqualTo(float l, float r) {
      return l >= r;
    }
    public bool GreaterThan(float l, float r) {
      return l > r;
    }
    public bool EqualTo(float l, float r) {
      return l == r;
    }
    public bool NotEqualTo(float l, float r) {
      // Written as a negated ==, so a NaN operand yields true here while every other comparison
      // yields false.
      return !(l == r);
    }
    public ArithmeticF()
      : base() {
    }
  }
}
