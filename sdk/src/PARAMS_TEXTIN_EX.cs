/*
 * Extended text-in record in which the single camera field of PARAMS_TEXTIN becomes an int array
 * with a separate length. The data size, ANSI string and SPOT keep their form, and with Pack = 1
 * the array pointer sits at offset 1.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAMS_TEXTIN_EX
    {
        /// UINT->unsigned int
        public byte _transactionType;

        /// int*
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4)]
        public int[] _recordCameras;

        /// int
        public int _recordCamerasLen;

        /// UINT->unsigned int
        public uint _dataSize;

        /// char*
        [MarshalAs(UnmanagedType.LPStr)]
        public string _data;

        /// PARAM_SPOT->PARAM_SPOT
        public SPOT _spot;
    }
}
