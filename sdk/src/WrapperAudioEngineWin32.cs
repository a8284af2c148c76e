namespace sdk
{
    /// <summary>
    /// Wave format tags of the Win32 audio engine, as WAVEFORMATEX takes them.
    /// </summary>
    public static class WrapperAudioEngineWin32
    {
        public const int WAVE_FORMAT_PCM = WAVE_FORMAT_TAG.WAVE_FORMAT_PCM;
    }
}
