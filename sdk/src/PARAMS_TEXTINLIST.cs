/*
 * A count followed by an array of PARAMS_TEXTIN entries, with Pack = 1.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAMS_TEXTINLIST
    {
        /// UINT->unsigned int
        public uint _count;

        /// PARAM_TEXTIN*
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)]
        public PARAMS_TEXTIN[] _textIn;
    }
}
