using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// A PTZ command for watch_setPtz: its own size, then camera, command and argument.
    /// Native layout: int32_t _dwSize; uint16_t _camera; uint16_t _command; uint16_t _argument.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMW_PTZCOMMAND
    {
        public int _dwSize;
        public ushort _camera;
        public ushort _command;
        public ushort _argument;

        public PARAMW_PTZCOMMAND(ushort camera, ushort command, ushort argument)
        {
            _dwSize = Marshal.SizeOf(typeof(PARAMW_PTZCOMMAND));
            _camera = camera;
            _command = command;
            _argument = argument;
        }
    }
}
