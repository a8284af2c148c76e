/*
 * Native date list: a count, then a raw pointer that is not dereferenced automatically.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAMS_DATE
    {
        /// UINT->unsigned int
        public uint _length;

        /// int*
        public System.IntPtr _dates; // FISDateYYYYMMDD**
    }
}
