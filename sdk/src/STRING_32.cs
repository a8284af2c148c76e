using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// A fixed string of 32 UTF-16 characters, terminator included.
    /// Native layout: uint16_t _value[32].
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct STRING_32
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string _value;
    }
}
