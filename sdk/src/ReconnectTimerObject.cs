/*
 * Gates reconnect attempts. tryReconnect, whose Object parameter fits a timer-callback shape,
 * calls the owner's search_tryReconnect only while ReconnectSearch is true, and that flag starts
 * false.
 */
using System;

namespace sdk {
public class ReconnectTimerObject {

    public ReconnectTimerObject(ReconnectInterface owner) {
        _reconnectInterface = owner;
        _reconnectSearch = false;
    }

    public void tryReconnect(Object stateInfo) {
        if(_reconnectSearch) _reconnectInterface.search_tryReconnect();
    }

    public bool ReconnectSearch {
        get { return _reconnectSearch; }
        set { _reconnectSearch = value; }
    }

    private ReconnectInterface _reconnectInterface;

    private bool _reconnectSearch;
}
}
