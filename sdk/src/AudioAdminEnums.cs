namespace sdk
{
    // Callback kinds of the audio and admin libraries, passed as int. Native stand-ins use the
    // values written here.

    /// <summary>
    /// Kinds registered by audio_registerCallback, numbered from 0 in this order.
    /// </summary>
    public enum AUDIO_CALLBACK
    {
        ON_CONNECTED = 0,
        ON_DISCONNECTED = 1,
        ON_SELECTED_AUDIO_CHANNEL = 2,
        ON_SPEAKER_OPENED = 3,
        ON_SPEAKER_CLOSED = 4,
        ON_MIC_OPENED = 5,
        ON_MIC_CLOSED = 6,
    }

    /// <summary>
    /// Kind given to admin_registerCallback; the code names none.
    /// </summary>
    public enum ADMIN_CALLBACK
    {
    }

    /// <summary>
    /// Status of an alarm output reported to admin_onAlarmOutStatusChanged; the code names none.
    /// </summary>
    public enum ADMIN_ALARM_OUT_STATUS
    {
    }
}
