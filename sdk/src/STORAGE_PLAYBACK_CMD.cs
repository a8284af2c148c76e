namespace sdk
{
    /// <summary>
    /// Player command of storage_playback, reported back through the command begun/ended
    /// callbacks (ids 44, 45, wparam). Native stand-ins use these values.
    /// </summary>
    public enum STORAGE_PLAYBACK_CMD
    {
        PLAY = 0,
        PAUSE = 1,
        NEXT = 2,
        PREV = 3,
        FIRST = 4,
        LAST = 5,
        NEXT_FRM = 6,
        PREV_FRM = 7,
        FIRST_FRM = 8,
        LAST_FRM = 9,
        MOVE_TO = 10,
        ROLLBACK = 11,
    }

    /// <summary>
    /// Command kinds of a command number held as int (-1 = none).
    /// </summary>
    public static class STORAGE_PLAYBACK_CMD_EXTENSION
    {
        /// <summary>
        /// A step command delivers one frame and buffers none ahead: NEXT, PREV, FIRST and LAST, as
        /// the storage reports the four *_FRM commands.
        /// </summary>
        public static bool IsStepCommand(this int cmd)
        {
            switch ((STORAGE_PLAYBACK_CMD)cmd)
            {
                case STORAGE_PLAYBACK_CMD.NEXT:
                case STORAGE_PLAYBACK_CMD.PREV:
                case STORAGE_PLAYBACK_CMD.FIRST:
                case STORAGE_PLAYBACK_CMD.LAST:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A move command jumps to a spot: MOVE_TO and ROLLBACK.
        /// </summary>
        public static bool IsMoveCommand(this int cmd)
        {
            switch ((STORAGE_PLAYBACK_CMD)cmd)
            {
                case STORAGE_PLAYBACK_CMD.MOVE_TO:
                case STORAGE_PLAYBACK_CMD.ROLLBACK:
                    return true;
            }
            return false;
        }
    }
}
