using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// taldetec common library: spot order and 16-bit float conversion.
    /// </summary>
    [ComVisible(false)]
    public class Common
    {
        /// <summary>
        /// Orders by segment, then time, then tick: 1 when lhs comes before rhs, -1 when after, 0
        /// when equal (the sense SPOT's operators read).
        /// </summary>
        [DllImport("taldetecCommonWin64.dll")]
        public static extern int common_compareSpots(ref SPOT lhs, ref SPOT rhs);

        /// <summary>
        /// IEEE 754 binary32 to binary16 (round to nearest even) and back.
        /// </summary>
        [DllImport("taldetecCommonWin64.dll")]
        public static extern ushort common_floatB16FromB32(float value);

        [DllImport("taldetecCommonWin64.dll")]
        public static extern float common_floatB32FromB16(ushort value);
    }
}
