using System.Collections.Generic;
using sdk;

namespace solnevo
{
    /// <summary>
    /// Playback and scope events of a clip, forwarded by Clip to its video saver (VideoSaver).
    /// </summary>
    public interface IVideoSaverListener
    {
        void onCommandBegin(STORAGE_PLAYBACK_CMD cmd);
        void onCommandEnd(STORAGE_PLAYBACK_CMD cmd);
        void onEndOfPlay();
        void onNoFrameLoaded();
        void onScopeListLoaded(List<Scope> scopes);
        void onSerializedFrameLoaded(BinaryFrame bf);
        void onSpeedChanged(int speed);
    }
}
