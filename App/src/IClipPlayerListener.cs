using sdk;

namespace solnevo
{
    /// <summary>
    /// Playback events of a clip, forwarded by Clip to its player (ClipPlayer).
    /// </summary>
    public interface IClipPlayerListener
    {
        void onPlayerCommandBegin(STORAGE_PLAYBACK_CMD cmd);
        void onPlayerCommandEnd(STORAGE_PLAYBACK_CMD cmd);
        void onPlayerEndOfPlay();
        void onPlayerError(PLAY_ERROR ec);
        void onPlayerFrameLoaded(FrameElement frame);
        void onPlayerNoFrameLoaded();
        void onPlayerRequireRollbackInfo(RollbackInfo rb);
        void onPlayerSpeedChanged(int speed);
    }
}
