namespace sdk
{
    /// <summary>
    /// A colour as the packed 32-bit value the native side takes (COLOR's own packing).
    /// </summary>
    public class NativeColor
    {
        private uint _value;

        public NativeColor(Color color)
        {
            // A null colour throws from Color's uint conversion.
            _value = (uint)color;
        }

        public uint Value
        {
            get { return _value; }
        }
    }
}
