namespace solnevo
{
    /// <summary>The result of Core.checkCurrentTime.</summary>
    public enum TIME_EXPIRATION_ERROR
    {
        NO_ERROR = 0,
        /// <summary>The current time could not be read.</summary>
        CHECK_TIME = 1,
        INIT_FAILED = 2,
        OVER_THE_EXPIRING_TIME = 3,
    }
}
