namespace solnevo
{
    /// <summary>
    /// Colour component ids as ColorComponentChangedEventArgs.Type gives them (sdk.COLOR.COMPONENT.TYPE).
    /// </summary>
    public struct COLOR_TYPE
    {
        public const int ALPHA_CHANNEL = (int)sdk.COLOR.COMPONENT.TYPE.ALPHA;
        public const int RED_CHANNEL = (int)sdk.COLOR.COMPONENT.TYPE.RED;
        public const int GREEN_CHANNEL = (int)sdk.COLOR.COMPONENT.TYPE.GREEN;
        public const int BLUE_CHANNEL = (int)sdk.COLOR.COMPONENT.TYPE.BLUE;
    }
}
