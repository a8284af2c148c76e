using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// When a clip expires and the internal and external servers that tell the time.
    /// Native layout: TIME64 _time; STRING_VL _internalServer; uint16_t _internalPort;
    /// STRING_VL _externalServer; uint16_t _externalPort.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CLIP_TIME_EXPIRATION_INFO
    {
        public TIME64 _time;
        public STRING_VL _internalServer;
        public ushort _internalPort;
        public STRING_VL _externalServer;
        public ushort _externalPort;

        public CLIP_TIME_EXPIRATION_INFO(TIME64 time, STRING_VL internalServer, ushort internalPort, STRING_VL externalServer, ushort externalPort)
        {
            _time = time;
            _internalServer = internalServer;
            _internalPort = internalPort;
            _externalServer = externalServer;
            _externalPort = externalPort;
        }
    }
}
