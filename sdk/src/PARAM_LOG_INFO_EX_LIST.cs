/*
 * A count followed by an array of PARAMS_LOGINFO_EX entries, laid out with Pack = 1.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential,Pack = 1)]
    public struct PARAM_LOG_INFO_EX_LIST
    {
        /// int
        public uint _count;

        /// PARAM_LOG_INFO_EX*
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Struct)]
        public PARAMS_LOGINFO_EX[] _logInfo;
    }
}
