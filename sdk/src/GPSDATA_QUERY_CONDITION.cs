using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// A GPS data query (storage_queryGPSData): the scope.
    /// Native layout: uint64_t _begin; uint64_t _end (TIME64 values).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GPSDATA_QUERY_CONDITION
    {
        public ulong _begin;
        public ulong _end;

        public GPSDATA_QUERY_CONDITION(ulong begin, ulong end)
        {
            _begin = begin;
            _end = end;
        }

        public static GPSDATA_QUERY_CONDITION create()
        {
            return new GPSDATA_QUERY_CONDITION(0, 0);
        }
    }
}
