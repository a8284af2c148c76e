using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// What decompress_v2 gives back: the decode tick of the frame now in the output buffer
    /// (INVALID_DTS when none came out), how the call went and the threads the decoder used.
    /// Native layout: int64_t _dts; int32_t _result (RESULT); int32_t _threads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PARAMD_DECODERS_RESULT
    {
        public const long INVALID_DTS = -1;

        /// <summary>
        /// NONE: decoded in the call (or failed, as its return says); MULTI_THREADING: the frame
        /// was queued to the decoder threads and no picture is ready yet.
        /// </summary>
        public enum RESULT
        {
            NONE = 0,
            MULTI_THREADING = 1,
        }

        public long _dts;
        public RESULT _result;
        public int _threads;

        public static PARAMD_DECODERS_RESULT create()
        {
            PARAMD_DECODERS_RESULT p;
            p._dts = INVALID_DTS;
            p._result = RESULT.NONE;
            p._threads = 0;
            return p;
        }
    }
}
