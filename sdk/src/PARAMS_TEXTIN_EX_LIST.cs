/*
 * A count followed by an array of PARAMS_TEXTIN_EX entries, packed with no padding.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAMS_TEXTIN_EX_LIST
    {
        /// UINT->unsigned int
        public uint _count;

        /// PARAM_TEXTIN_EX*
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)]
        public PARAMS_TEXTIN_EX[] _textIn;
    }
}
