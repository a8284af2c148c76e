/*
 * Camera and size fields followed by an inline 4352-element character array.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    public struct PARAMW_PTZG2PRESET
    {
        public uint _camera;
        public uint _size;

        [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 4352)]
        public char[] _szPresetLabel;
    }
}
