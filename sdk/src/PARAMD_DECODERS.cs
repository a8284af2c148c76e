using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Pack = 1 native decoder layout; the four trailing reserved bytes keep its size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAMD_DECODERS
    {
        /// unsigned int
        public uint _dwSize;

        /// void*
        public System.IntPtr _lpCompData;

        /// unsigned int*
        public System.IntPtr _lpCompSize;

        /// unsigned short
        public ushort _camId;

        /// unsigned short
        public ushort _imgFormat;

        /// void*
        public System.IntPtr _lpDecompData;

        /// unsigned short
        public ushort _imgWidth;

        /// unsigned short
        public ushort _imgHeight;

        /// unsigned char
        public byte _decoderType;

        /// unsigned char
        public byte _byFrameType;

        /// unsigned char
        public byte _byField;

        /// unsigned char
        public byte _byVolHeader;

        /// unsigned char[4]
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] _reserved;
    }
}
