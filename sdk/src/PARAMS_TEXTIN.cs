/*
 * One text-in record, packed with no padding: a transaction type byte, a camera field at offset 1,
 * a data size, an ANSI string and a SPOT.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAMS_TEXTIN
    {

        /// UINT->unsigned int
        public byte _transactionType;

        /// UINT->unsigned int
        public uint _recordCameras;

        /// UINT->unsigned int
        public uint _dataSize;

        /// char*
        [MarshalAs(UnmanagedType.LPStr)]
        public string _data;

        /// PARAM_SPOT->PARAM_SPOT
        public SPOT _spot;
    }
}
