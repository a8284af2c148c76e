using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// The model a storage was recorded by (storage_getStorageModelInfo): product id, number of
    /// cameras and the model name (UTF-8, 0-terminated, at most 63 bytes).
    /// Native layout: uint32_t _productId; int32_t _cameraCount; char _name[64].
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct STORAGE_MODEL_INFO
    {
        public uint _productId;
        public int _cameraCount;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string _name;

        public static STORAGE_MODEL_INFO create()
        {
            STORAGE_MODEL_INFO p = new STORAGE_MODEL_INFO();
            p._name = "";
            return p;
        }
    }
}
