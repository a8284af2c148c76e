/*
 * Callbacks for a client with watch, search, audio and admin connections, each of which reports
 * connect and disconnect with an int reason. It also reports frame, status, playback, speaker,
 * microphone and alarm-out events. Native data arrives as raw IntPtr values that the
 * implementation must read itself.
 */
using System;

namespace sdk
{
    public interface TaldetecClientListener
    {
        void watch_onConnected();
        void watch_onDisconnected(int reason);
        /// <summary>
        /// Watch frame and status callbacks carry one pointer, while the search frame and date
        /// callbacks carry a channel pointer as well.
        /// </summary>
        void watch_onFrameLoaded(IntPtr frameInfo);
        void watch_onStatusLoaded(IntPtr status);

        void search_onConnected();
        void search_onDisconnected(int reason);

        void search_onFrameLoaded(IntPtr ptrChannel, IntPtr ptrFrameInfo);
        void search_onNoFrameLoaded(IntPtr wParam, IntPtr lParam);
        void search_onEndOfPlay(IntPtr wParam, IntPtr lParam);

        void search_onRecordedDateLoaded(IntPtr ptrChannel, IntPtr ptrDateInfo);
        void search_onSearchRecordedTimeRecLoaded(IntPtr ptrChannel, IntPtr ptrTimeMinInfo);
        void search_playbackStopped();
        void search_playbackRequested();
        void backToLive();
        void search_onPlayspeedChanged(int speed);
        /// <summary>
        /// The only member that returns a value; all the rest are void notifications.
        /// </summary>
        DateTime lastGoToTime();

        void audio_onConnected();
        void audio_onDisconnected(int reason);

        void audio_onSpeakerOpened();
        void audio_onSpeakerClosed();

        void audio_onMicOpened();
        void audio_onMicClosed();

        void audio_onSpeakerChanged();

        void admin_onConnected();
        void admin_onDisconnected(int reason);
        void admin_onAlarmOutStatusChanged(int index, ADMIN_ALARM_OUT_STATUS newStatus);

        void switchMode(uint mode, bool stopPlayback);
    }
}
