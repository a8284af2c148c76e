namespace solnevo
{
    /// <summary>
    /// String ids (STR values, read through StringTable) of the messages ObjectView shows.
    /// </summary>
    public static class Lang
    {
        public static class ID
        {
            public const int DELETE_TRACKING_OBJECT = STR.REACHED_MAX_TRACKING_OBJECT_COUNT;
            public const int UNCHECK_OBJECT = STR.CANNOT_SET_OBJECT_TO_TRACK;
            public const int OK = STR.OK;
            public const int UNDO = STR.CANCEL;
        }
    }
}
