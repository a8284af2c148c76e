/*
 * Native scope list: an int count followed by a raw pointer to the entries.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAMS_DATE_SCOPE
    {
        /// int
        public int _count;

        /// PARAM_DATE_SCOPE*
        public System.IntPtr _scopes;
    }
}
