using sdk;

namespace solnevo
{
    /// <summary>
    /// Profile level of general events (MetaDataWriter's log lines).
    /// </summary>
    public struct EVENT_LEVEL
    {
        public const int GENERAL = Profile.LEVEL.L0;
    }
}
