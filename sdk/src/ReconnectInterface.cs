/*
 * Reconnect hooks for the search, watch and audio connections.
 */
namespace sdk
{
    public interface ReconnectInterface
    {
        void search_tryReconnect();
        void watch_tryReconnect();
        void audio_tryReconnect();
    }
}
