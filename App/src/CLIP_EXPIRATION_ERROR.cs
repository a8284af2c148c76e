namespace solnevo
{
    /// <summary>ClipExpirationChecker's own code for an expired clip (the same value as TIME_EXPIRATION_ERROR's).</summary>
    public enum CLIP_EXPIRATION_ERROR
    {
        OVER_THE_EXPIRING_TIME = TIME_EXPIRATION_ERROR.OVER_THE_EXPIRING_TIME,
    }

    /// <summary>How the expiry alert shows (an AlertBox mode).</summary>
    public struct EXPIRE_MSG_COL
    {
        public const int INFORM_OVER_TIMELIMIT = AlertBox.MODE.TIME_OUT;
    }

    /// <summary>The licence alert's message (a StringTable id).</summary>
    public struct WindowName
    {
        public const int WN_DEVICE_LICENSE_TIMEOUT = STR.APP_SHUTDOWN_DUE_TO_LICENSE;
    }

    /// <summary>How the licence alert shows (an AlertBox mode).</summary>
    public struct SayType
    {
        public const int ST_YESNO = AlertBox.MODE.TIME_OUT;
    }
}
