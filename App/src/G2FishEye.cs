using System;
using System.Runtime.InteropServices;

using sdk;

namespace solnevo
{
    /// <summary>
    /// A fisheye dewarping context of the G2FishEye library (G2FishEye.dll). Every call gives a
    /// status (G2FishEyeDefs.STATUS).
    /// </summary>
    public class G2FishEye : DisposableBase
    {
        public const string DLL = "G2FishEye.dll";

        // int G2FishEye_create(void): a handle, -1 on failure; void G2FishEye_destroy(int h)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int G2FishEye_create();
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern void G2FishEye_destroy(int h);
        // int G2FishEye_open(int h), _close(int h), _update(int h), _render(int h, bool update)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int G2FishEye_open(int h);
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int G2FishEye_close(int h);
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int G2FishEye_update(int h);
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int G2FishEye_render(int h, [MarshalAs(UnmanagedType.U1)] bool update);
        // int G2FishEye_setPicture(int h, const G2FISHEYE_PICTURE *in, const G2FISHEYE_PICTURE *out, int format)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int G2FishEye_setPicture(int h, ref G2FishEyePicture inPic, ref G2FishEyePicture outPic, int format);
        // int G2FishEye_setPosition(int h, int pane, double *pan, double *tilt, double *zoom, int coord)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int G2FishEye_setPosition(int h, int pane, ref double pan, ref double tilt, ref double zoom, int coord);
        // int G2FishEye_getPosition(int h, int pane, double *pan, double *tilt, double *zoom)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int G2FishEye_getPosition(int h, int pane, ref double pan, ref double tilt, ref double zoom);
        // int G2FishEye_setViewMode(int h, int view), _getViewMode(int h, int *view), _setFilter(int h, int filter), _setMountType(int h, int mount)
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int G2FishEye_setViewMode(int h, int view);
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int G2FishEye_getViewMode(int h, ref int view);
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int G2FishEye_setFilter(int h, int filter);
        [DllImport(DLL, CallingConvention = CallingConvention.StdCall)]
        protected static extern int G2FishEye_setMountType(int h, int mount);

        private int _handle;

        public G2FishEye()
        {
            _handle = G2FishEye_create();
        }

        public int open() { return G2FishEye_open(_handle); }
        public int close() { return G2FishEye_close(_handle); }
        public int update() { return G2FishEye_update(_handle); }
        public int render(bool update) { return G2FishEye_render(_handle, update); }
        public int setPicture(ref G2FishEyePicture inPic, ref G2FishEyePicture outPic, int format) { return G2FishEye_setPicture(_handle, ref inPic, ref outPic, format); }
        public int setPosition(int pane, ref double pan, ref double tilt, ref double zoom, int coord) { return G2FishEye_setPosition(_handle, pane, ref pan, ref tilt, ref zoom, coord); }
        public int getPosition(int pane, ref double pan, ref double tilt, ref double zoom) { return G2FishEye_getPosition(_handle, pane, ref pan, ref tilt, ref zoom); }
        public int setViewMode(int view) { return G2FishEye_setViewMode(_handle, view); }
        public int getViewMode(ref int view) { return G2FishEye_getViewMode(_handle, ref view); }
        public int setFilter(int filter) { return G2FishEye_setFilter(_handle, filter); }
        public int setMountType(int mount) { return G2FishEye_setMountType(_handle, mount); }

        protected override void onDisposingUnmanaged(bool disposing)
        {
            if (_handle >= 0)
            {
                G2FishEye_destroy(_handle);
                _handle = -1;
            }
        }
    }

    /// <summary>
    /// A picture the fisheye context reads or writes: four planes and their line sizes, the size,
    /// and a signature (the frame's raw data) that tells pictures apart.
    /// Native layout (G2FISHEYE_PICTURE): void *data[4]; int32_t lineSize[4]; int32_t width, height;
    /// void *signature; int32_t signatureLen.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct G2FishEyePicture
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public IntPtr[] _data;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] _lineSize;
        public int _width;
        public int _height;
        public IntPtr _signature;
        public int _signatureLen;

        public static G2FishEyePicture create()
        {
            G2FishEyePicture p = new G2FishEyePicture();
            p._data = new IntPtr[4];
            p._lineSize = new int[4];
            return p;
        }

        public void reset()
        {
            _data = new IntPtr[4];
            _lineSize = new int[4];
            _width = _height = 0;
            _signature = IntPtr.Zero;
            _signatureLen = 0;
        }
    }

    /// <summary>
    /// The G2FishEye library's values. (sdk.G2FishEyeDefs is a namespace of other names for the
    /// sdk's own use; DewarpContext and the panes use these.)
    /// </summary>
    public static class G2FishEyeDefs
    {
        public struct STATUS
        {
            /// <summary>Errors are negative.</summary>
            public static bool IS_NOT_ERROR(int status) { return status >= 0; }
        }

        /// <summary>Pixel formats of the pictures; COMP_ARGB is ARGB's bytes a pixel (Decoder.pictureBufLen).</summary>
        public struct FourCC
        {
            public const int I420 = 0x30323449;
            public const int ARGB = 0x42475241;
            public const int COMP_ARGB = 4;
        }

        public struct MOUNT_TYPE
        {
            public const int FIXED_WALLMOUNT = 0;
            public const int FIXED_CETERMOUNT = 1;
        }

        public struct VIEW_MODE
        {
            public const int VIEW_ePTZ = 0;
            public const int VIEW_QUAD = 1;
            public const int VIEW_CYLINDER = 2;
        }

        public struct FISHEYE_FILTER
        {
            public const int FILTER2 = 2;
        }
    }

    /// <summary>The dewarp views by DewarpContext's names (the same values as G2FishEyeDefs.VIEW_MODE).</summary>
    public struct VIEW
    {
        public const int VE_EPTZ = G2FishEyeDefs.VIEW_MODE.VIEW_ePTZ;
        public const int QUAD_PANORAMA = G2FishEyeDefs.VIEW_MODE.VIEW_QUAD;
        public const int PERIPHERAL_PANORAMA = G2FishEyeDefs.VIEW_MODE.VIEW_CYLINDER;
    }

    /// <summary>Plane indices of a picture (sdk.Picture.data/lineSize).</summary>
    public struct PIC_PLANE
    {
        public const int Y = 0;
        public const int U = 1;
        public const int v = 2;
        public const int A = 3;
    }
}
