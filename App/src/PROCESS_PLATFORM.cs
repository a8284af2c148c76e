namespace solnevo
{
    /// <summary>
    /// Values of Environment_.ProcessPlatform (1 for a 64-bit process, 0 otherwise).
    /// X86 is the 32-bit process, where saving video is limited in its channel count.
    /// </summary>
    public struct PROCESS_PLATFORM
    {
        public const int X86 = 0;
    }
}
