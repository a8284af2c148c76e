/*
 * Text-in payload header carrying a data pointer.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAMW_TEXTINDATA
    {
        /// unsigned int
        public uint _cameras;
        /// <summary>
        /// With Pack = 1 this byte puts _length at offset 5 and _lpData at offset 9.
        /// </summary>
        public byte _typeofTransaction;

        /// unsigned int
        public uint _length;

        /// void*
        public System.IntPtr _lpData;
    }
}
