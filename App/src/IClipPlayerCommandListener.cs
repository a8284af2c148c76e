namespace solnevo
{
    /// <summary>
    /// Told by ClipPlayer when its commands begin and end (after the screen has shown the result),
    /// when the camera selection took effect and when the storage reports a play error (a
    /// PLAY_ERROR value). MainWindow is the implementer.
    /// </summary>
    public interface IClipPlayerCommandListener
    {
        void onClipPlayerPlayBegin();
        void onClipPlayerPlayEnd();
        void onClipPlayerFirstBegin();
        void onClipPlayerFirstEnd();
        void onClipPlayerLastBegin();
        void onClipPlayerLastEnd();
        void onClipPlayerNextBegin();
        void onClipPlayerNextEnd();
        void onClipPlayerPrevBegin();
        void onClipPlayerPrevEnd();
        void onClipPlayerMoveBegin();
        void onClipPlayerMoveEnd();
        void onClipPlayerSetCameras();
        void onClipPlayerError(int error);
    }
}
