/*
 * Argument modes for a PTZ command: step, repeat, or unknown (-1).
 */
namespace sdk
{
    public struct PTZ_ARG
    {
        public const int UNKNOWN = -1;
        public const int STEP = 0;
        public const int REPEAT = 1;
    }
}
