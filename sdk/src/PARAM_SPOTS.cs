/*
 * A count and a raw pointer, with no layout attributes.
 */
namespace sdk
{
    public struct PARAM_SPOTS
    {
        public uint _count;

        public System.IntPtr _spots;
    }
}
