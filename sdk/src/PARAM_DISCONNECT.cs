/*
 * Disconnect notice: a uint reason, then a raw pointer at offset 4.
 */
using System.Runtime.InteropServices;

namespace sdk
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PARAM_DISCONNECT
    {
        /// UINT->unsigned int
        public uint _reason;
        public System.IntPtr _attachment;
    }
}
