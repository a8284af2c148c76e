/*
 * One GPS record: a size, an ANSI null-terminated string marshaled to a .NET string, and a SPOT,
 * with no padding between them.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAMS_GPSDATA
    {
        /// UINT->unsigned int
        public uint _dataSize;

        /// char*
        [MarshalAs(UnmanagedType.LPStr)]
        public string _data;

        /// PARAM_SPOT->PARAM_SPOT
        public SPOT _spot;
    }
}
