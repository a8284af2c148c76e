namespace sdk
{
    /// <summary>
    /// Invalid markers shared by the native wrappers. Handles and channels the libraries hand out
    /// are non-negative; -1 marks none.
    /// </summary>
    public static class Const
    {
        public const int INVALID_HANDLE = -1;
        public const int INVALID_CHANNEL = -1;
        public const int INVALID_CAMERA = CAMERA.INVALID;

        public static class Network
        {
            /// <summary>
            /// Byte size of the text buffers of the product queries (MAC address, software build and
            /// version), terminator included.
            /// </summary>
            public const int MAX_MAC_ADDRESS = 32;
        }
    }

    public static class Valid
    {
        public static bool Handle(int handle)
        {
            return handle > Const.INVALID_HANDLE;
        }

        public static bool Channel(int channel)
        {
            return channel > Const.INVALID_CHANNEL;
        }
    }
}
