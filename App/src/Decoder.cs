using System;
using System.Runtime.InteropServices;

using sdk;

namespace solnevo
{
    /// <summary>
    /// A video decoder of the decoder library (PKDecoder.dll): one native decoder per instance.
    /// decompress_v2 decodes one frame into the caller's picture buffer (I420: Y, then U, then V, each
    /// plane tightly packed), sized by pictureBufLen.
    /// </summary>
    public class Decoder : DisposableBase
    {
        public const string DLL = "PKDecoder.dll";

        // int decoder_create(void): a handle, -1 on failure
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int decoder_create();

        // void decoder_destroy(int h)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern void decoder_destroy(int h);

        // bool decoder_decompress_v2(int h, PARAMD_DECODERS_V2 *in, PARAMD_DECODERS_RESULT *out)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool decoder_decompress_v2(int h, ref PARAMD_DECODERS_V2 param, ref PARAMD_DECODERS_RESULT result);

        // int decoder_pictureBufLen(int width, int height, int components): I420 for 0 components
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int decoder_pictureBufLen(int width, int height, int components);

        private int _handle;

        public Decoder()
        {
            _handle = decoder_create();
        }

        /// <summary>False when the frame could not be decoded (or the decoder is gone).</summary>
        public bool decompress_v2(ref PARAMD_DECODERS_V2 param, ref PARAMD_DECODERS_RESULT result)
        {
            return !IsDisposed && _handle >= 0 && decoder_decompress_v2(_handle, ref param, ref result);
        }

        /// <summary>Bytes of a width x height picture: I420 for 0 components, else components bytes a pixel.</summary>
        public static int pictureBufLen(int width, int height, int components)
        {
            return decoder_pictureBufLen(width, height, components);
        }

        protected override void onDisposingUnmanaged(bool disposing)
        {
            if (_handle >= 0)
            {
                decoder_destroy(_handle);
                _handle = -1;
            }
        }
    }
}
