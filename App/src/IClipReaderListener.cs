namespace solnevo
{
    /// <summary>
    /// Open, close and password events of a clip, forwarded by Clip to its reader (ClipReader).
    /// </summary>
    public interface IClipReaderListener
    {
        void OnClipOpened();
        void OnClipClosed();
        void OnClipCheckPassword();
        void OnClipCheckPasswordResultFailed();
    }
}
