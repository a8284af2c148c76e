/*
 * Implements IArithmetic_<ushort> for values whose bits encode 16-bit floats. Each arithmetic
 * method widens both operands with common_floatB32FromB16, computes in float, and narrows the
 * result with common_floatB16FromB32.
 */
namespace sdk {
  public class ArithmeticHF : Singleton<ArithmeticHF>, IArithmetic_<ushort> {
    public ushort Add(ushort l, ushort r) {
      return sdk.Common.common_floatB16FromB32(sdk.Common.common_floatB32FromB16(l) + sdk.Common.common_floatB32FromB16(r));
    }
    public ushort Subtract(ushort l, ushort r) {
      return sdk.Common.common_floatB16FromB32(sdk.Common.common_floatB32FromB16(l) - sdk.Common.common_floatB32FromB16(r));
    }
    public ushort Multiply(ushort l, ushort r) {
      return sdk.Common.common_floatB16FromB32(sdk.Common.common_floatB32FromB16(l) * sdk.Common.common_floatB32FromB16(r));
    }
    public ushort Divide(ushort l, ushort r) {
      return sdk.Common.common_floatB16FromB32(sdk.Common.common_floatB32FromB16(l) / sdk.Common.common_floatB32FromB16(r));
    }
    public bool LesserThanOrEqualTo(ushort l, ushort r) {
      // Identical bit patterns short-circuit to true before any conversion, even where the
      // converted floats would not compare equal; otherwise the ordering comes from the float
      // comparison.
      return (l == r || (sdk.Common.common_floatB32FromB16(l) < sdk.Common.common_floatB32FromB16(r)));
    }
    public bool LesserThan(ushort l, ushort r) {
      // Differing bit patterns that convert to equal floats are neither less nor greater, so both
      // the strict and the non-strict forms return false for them.
      return (l != r && (sdk.Common.common_floatB32FromB16(l) < sdk.Common.common_floatB32FromB16(r)));
    }
    public bool GreaterThanOrEqualTo(ushort l, ushort r) {
      return (l == r || (sdk.Common.common_floatB32FromB16(l) > sdk.Common.common_floatB32FromB16(r)));
    }
    public bool GreaterThan(ushort l, ushort r) {
      return (l != r && (sdk.Common.common_floatB32FromB16(l) > sdk.Common.common_floatB32FromB16(r)));
    }
    public bool EqualTo(ushort l, ushort r) {
      // Compares raw bits, not converted values.
      return l == r;
    }
    public bool NotEqualTo(ushort l, ushort r) {
      return !(l == r);
    }
    public ArithmeticHF()
      : base() {
    }
  }
}
