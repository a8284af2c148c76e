namespace sdk
{
    /// <summary>
    /// Index checks for zero-based positions; INVALID marks no position.
    /// </summary>
    public static class INDEX
    {
        public const int INVALID = -1;

        public static bool valid(this int idx)
        {
            return idx >= 0;
        }

        /// <summary>
        /// True for 0 &lt;= idx &lt; count.
        /// </summary>
        public static bool valid(this int idx, int count)
        {
            return idx >= 0 && idx < count;
        }

        /// <summary>
        /// True for begin &lt;= idx &lt;= end, both ends included.
        /// </summary>
        public static bool valid(int idx, int begin, int end)
        {
            return begin <= idx && idx <= end;
        }

        /// <summary>
        /// True when both ends lie in 0..count-1 and begin does not pass end.
        /// </summary>
        public static bool validRange(int begin, int end, int count)
        {
            return valid(begin, count) && valid(end, count) && begin <= end;
        }
    }

    /// <summary>
    /// Camera (channel) indices are zero-based and fit a byte; 0xFF is the byte form of INVALID.
    /// </summary>
    public static class CAMERA
    {
        public const int INVALID = -1;

        public static bool valid(int camera)
        {
            return INDEX.valid(camera, byte.MaxValue);
        }
    }

    /// <summary>
    /// Stream ids of a camera are zero-based and fit a byte like camera indices.
    /// </summary>
    public static class STREAM
    {
        public static bool valid(int streamId)
        {
            return INDEX.valid(streamId, byte.MaxValue);
        }
    }
}
