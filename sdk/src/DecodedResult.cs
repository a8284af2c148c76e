namespace sdk
{
    /// <summary>
    /// What one decompress_v2 call gave back (PARAMD_DECODERS_RESULT): DTS is the tick of the
    /// frame now in the output buffer, INVALID_DTS when none came out. ColorSpace and ColorRange
    /// describe that picture for scaling: the decoder writes I420 pictures in BT.601 colours with
    /// limited (video) range. Picture, Width and Height are that picture, set once the player takes it
    /// for drawing (CameraPane.scale); else an empty picture of 0 x 0.
    /// </summary>
    public class DecodedResult
    {
        public struct COLOR_SPACE { public const int BT601 = 0; }
        public struct COLOR_RANGE { public const int LIMITED = 0; }

        private PARAMD_DECODERS_RESULT _result;

        public DecodedResult(ref PARAMD_DECODERS_RESULT result)
        {
            _result = result;
            Picture = PARAMD_PICTURE.create();
        }

        public long DTS { get { return _result._dts; } }
        public int ColorSpace { get { return COLOR_SPACE.BT601; } }
        public int ColorRange { get { return COLOR_RANGE.LIMITED; } }
        public PARAMD_PICTURE Picture { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public static explicit operator PARAMD_DECODERS_RESULT(DecodedResult dr)
        {
            return dr._result;
        }
    }
}
