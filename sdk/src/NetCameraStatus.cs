/*
 * Integer codes for a network camera's state, with 255 marking video loss.
 */
namespace sdk
{
    public struct NetCameraStatus
    {
        public const int VIDEOLOSS = 255;
        public const int INACTIVE = 0;
        public const int ACTIVE = 1;
        public const int NOTCONNECTED = 2;
        public const int MULTISTREAM = 3;
    }
}
