/*
 * Four 16-bit fields, 8 bytes in all, with no layout attributes.
 */
namespace sdk
{
    public struct PARAMW_ONCONNECTED
    {
        public ushort _camcount;
        public ushort _alarmcnt;
        public ushort _audiocnt;
        public ushort _dummy;
    }
}
