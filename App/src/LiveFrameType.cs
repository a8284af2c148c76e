using sdk;

namespace solnevo
{
    /// <summary>
    /// Frame kinds that FrameQueue tells apart, as FRAME_TYPE values: KEY is an I frame and
    /// INTER_FLOAT an X2 frame (3); FIRST (4) is the first frame of a stream, a kind the storage
    /// does not give during playback. KEY and FIRST can start decoding.
    /// </summary>
    public static class LiveFrameType
    {
        public const FRAME_TYPE FIRST = (FRAME_TYPE)4;
        public const FRAME_TYPE KEY = FRAME_TYPE.I;
        public const FRAME_TYPE INTER_FLOAT = (FRAME_TYPE)3;
    }
}
