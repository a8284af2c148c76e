/*
 * Recorded device entry: two ints, two 64-bit values, then a NAME_LENGTH inline name at offset 24,
 * since const fields take no space in the layout.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RECORDED_DEVICE_INFO
    {
        public const int NAME_LENGTH = 256;
        public int _index;
        
        public int _usage;
       
        public long _begin;
       
        public long _end;
        
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NAME_LENGTH)]
        public string _productName;
    }
}
