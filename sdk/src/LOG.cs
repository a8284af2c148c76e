namespace sdk
{
    /// <summary>
    /// Message levels for the Profile.print* calls, on Profile.LEVEL's scale: a message passes when
    /// its level is at or below its category's threshold. I is the information level. LEVEL.OFF
    /// marks a message that is never written.
    /// </summary>
    public struct LOG
    {
        public const int I = Profile.LEVEL.L1;

        public struct LEVEL
        {
            public const int ERR = Profile.LEVEL.L0;
            public const int INF = Profile.LEVEL.L1;
            public const int OFF = int.MaxValue;
        }
    }
}
