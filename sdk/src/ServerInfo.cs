/*
 * Wraps a server address and port, converts implicitly to and from the SERVER_INFO structure,
 * checks that both parts are set, and formats them as address:port.
 */
using System;

namespace sdk
{
    public class ServerInfo : ICloneable
    {
        #region Field

        private ushort _port     = 0;

        private string _address = "";

        #endregion

        #region Constructor and Deconstructor

        public ServerInfo() { }

        public ServerInfo(string address, ushort port)
        {
            _address = address;
            _port    = port  ;
        }

        public ServerInfo(SERVER_INFO p) : this(p._address, p._port) { }

        #endregion

        #region Public Method

        /// <summary>
        /// Port 0 makes the value invalid even when an address is set. Because ushort cannot go
        /// below zero, only positive ports pass.
        /// </summary>
        public bool valid()
        {
            return !_address.isNullOrEmpty() && _port > 0;
        }

        #endregion

        #region Operator Overloading

        public static implicit operator ServerInfo(SERVER_INFO p)
        {
            return new ServerInfo(p);
        }

        public static implicit operator SERVER_INFO(ServerInfo obj)
        {
            return new SERVER_INFO(obj._address, obj._port);
        }

        #endregion

        #region Interface Implementation (ICloneable)

        public object Clone()
        {
            return new ServerInfo(((string)_address).clone(), _port);
        }

        #endregion

        #region ToString

        public override string ToString()
        {
            // For address "host" and port 8080 this yields "host:8080", with no brackets added.
            return string.Format("{0}:{1}", _address, _port);
        }

        #endregion
    }
}
