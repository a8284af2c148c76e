using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Camera and spot to return to (native: SPOT then int, 32 bytes with padding).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ROLLBACK_INFO
    {
        public SPOT _spot;
        public int _cameraIndex;

        public ROLLBACK_INFO(SPOT spot, int cameraIndex)
        {
            _spot = spot;
            _cameraIndex = cameraIndex;
        }

        public static ROLLBACK_INFO create()
        {
            return new ROLLBACK_INFO(SPOT.create(), -1);
        }
    }
}
