/*
 * A uint count and a raw pointer, the same fields as PARAM_SPOTS, with no layout attributes.
 */
namespace sdk
{
    public struct SPOTS
    {
        public uint _count;

        public System.IntPtr _spots;
    }
}
