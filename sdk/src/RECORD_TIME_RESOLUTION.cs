namespace sdk
{
    /// <summary>
    /// Time resolution asked of storage_loadRecTimes (passed as int).
    /// </summary>
    public enum RECORD_TIME_RESOLUTION
    {
        SECOND = 0,
        MINUTE,
        HOUR,
        DAY,
    }
}
