using System;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

using System.Threading;
using System.Windows.Media;
using System.Collections.Generic;

namespace solnevo
{
    using sdk;
    using Color = sdk.Color;
    using Rect = sdk.Rect;
    using RectF = sdk.RectF;
    using Int32Rect = System.Windows.Int32Rect;

    public class PainterD3D9 : DisposableBase
    {
        #region Unmanaged
        public struct DLL { public const string NAME = @"PKCore.dll"; }

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperCreatePainter", CallingConvention = CallingConvention.StdCall)]
        protected static extern int privacyKeeperCreatePainter();

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperDestroyPainter", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperDestroyPainter(int pkey);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperCreateTexture", CallingConvention = CallingConvention.StdCall)]
        protected static extern int privacyKeeperCreateTexture(int pkey, ref SIZE size, [MarshalAs(UnmanagedType.U1)] bool capture,
                                                                                    [MarshalAs(UnmanagedType.U1)] ref bool outOfMemory);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperDestroyTexture", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperDestroyTexture(int pkey, int tkey);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperResetTexture", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperResetTexture(int pkey, int tkey, ref SIZE size, [MarshalAs(UnmanagedType.U1)] bool capture,
                                                                                             [MarshalAs(UnmanagedType.U1)] ref bool outOfMemory);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperDestroyInternalTextureBuffers", CallingConvention = CallingConvention.StdCall)]
        protected static extern void privacyKeeperDestroyInternalTextureBuffers(int pkey);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperDestroyAllTextures", CallingConvention = CallingConvention.StdCall)]
        protected static extern void privacyKeeperDestroyAllTextures(int pkey);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperAcquireSurface", CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr privacyKeeperAcquireSurface(int pkey, int tkey, ref int skey);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperReleaseSurface", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperReleaseSurface(int skey);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperReleaseSurfaceByRawPointer", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperReleaseSurfaceByRawPointer(System.IntPtr rawsurf);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperGetTextureSurfacePointer", CallingConvention = CallingConvention.StdCall)]
        protected static extern System.IntPtr privacyKeeperGetTextureSurfacePointer(int tkey);


        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperPainterDrawImage", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperPainterDrawImage(int pkey, int tkey, ref PARAMD_PICTURE pic,
                                                                                                        ref RECT_F dst,
                                                                                                        ref RECT_F src,
                                                                                                                int format,
                                                                              [MarshalAs(UnmanagedType.U1)] ref bool outOfMemory);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperPainterDrawTexture", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperPainterDrawTexture(int pkey, int tkeySrc, int tkeyDst,
                                                                                                ref RECT_F dst,
                                                                                                ref RECT_F src,
                                                                     [MarshalAs(UnmanagedType.U1)] bool background,
                                                                     [MarshalAs(UnmanagedType.U1)] bool overlay);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperCreateFont", CallingConvention = CallingConvention.StdCall)]
        protected static extern int privacyKeeperCreateFont(int pkey, ref FONT param);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperDestroyFont", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperDestroyFont(int pkey, int fkey);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperPainterCalcText", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperPainterCalcText(int pkey, int tkey, int fkey, [MarshalAs(UnmanagedType.LPWStr)]
            string text, ref POINT pt, [In, Out] ref RECT rect, [MarshalAs(UnmanagedType.U1)] bool singleLine);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperPainterDrawText", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperPainterDrawText(int pkey, int tkey, int fkey, [MarshalAs(UnmanagedType.LPWStr)]
            string text, ref RECT rect, ref COLOR color);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperPainterDrawRect", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperPainterDrawRect(int pkey, int tkey, ref RECT_F rectf, ref COLOR color, float lineWidth);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperPainterFillRect", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperPainterFillRect(int pkey, int tkey, ref RECT_F roi, ref RECT_F rectf, ref COLOR color);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperPainterFillRectUV", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperPainterFillRectUV(int pkey, int tkey, ref RECT_F roiUV, ref COLOR color);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperPainterClearTexture", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperPainterClearTexture(int pkey, int tkey, ref COLOR color);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperPainterMosaicRect", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperPainterMosaicRect(int pkey, int tkey, ref RECT_F roi, ref RECT_F rectf);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperPainterTextureSize", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperPainterTextureSize(int pkey, int tkey, ref SIZE size);

        [DllImport(DLL.NAME, CharSet = CharSet.Unicode, EntryPoint = "privacyKeeperPainterSaveTexture", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperPainterSaveTexture(int pkey, int tkey, int ctkey, [MarshalAs(UnmanagedType.LPWStr)] string path);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperPainterAvailableTextureMemory", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperPainterAvailableTextureMemory(int pkey, ref uint size);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperPainterDeviceReset", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperPainterDeviceReset(int pkey);

        [DllImport(DLL.NAME, EntryPoint = "privacyKeeperPainterDeviceTestCooperativeLevel", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool privacyKeeperPainterDeviceTestCooperativeLevel(int pkey, ref int phr);
        #endregion

        #region Type
        public struct FORMAT
        {
            /// <summary>
            /// These values are passed straight to the native draw call as its format argument.
            /// </summary>
            public const int INVALID = -1, YV12 = 0, ARGB = 1, COUNT = 2;

            private int _value;

            public FORMAT(int v) { _value = v; }
            public static FORMAT create() { return new FORMAT(YV12); }

            public static         implicit operator int   (FORMAT f) { return f._value; }
            public static implicit operator FORMAT(int v) { return new FORMAT(v); }

            /// <summary>
            /// Only the indices from 0 to COUNT-1 are valid; INVALID and COUNT are both rejected.
            /// </summary>
            public static bool valid(int v) { return INDEX.valid(v, COUNT); }
            public    bool Valid => valid(_value);
        }

        /// https://learn.microsoft.com/en-us/windows/win32/api/wingdi/ns-wingdi-logfonta
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
        public struct FONT : IEquatable<FONT>, ICloneable
        {
            #region WEIGHT
            // Lfweight Member
            // The weight of the font. The following values are defined.
            public struct WEIGHT
            {
                public const int INVALID = -1;
                public const int DONT_CARE = 0;
                public const int THIN = 1;
                public const int EXTRALIGHT = 2;
                public const int LIGHT = 3;
                public const int NORMAL = 4; // (Also known as "Book")
                public const int MEDIUM = 5;
                public const int SEMIBOLD = 6;
                public const int BOLD = 7;
                public const int EXTRABOLD = 8;
                public const int HEAVY = 9;
                public const int COUNT = 10;

                private int _value;
                public WEIGHT(int v) { _value = v; }
                public static WEIGHT create() { return new WEIGHT(NORMAL); }

                public static              implicit operator int(WEIGHT p) { return p._value; }
                public static implicit operator WEIGHT(int v) { return new WEIGHT(v); }

                public static bool valid(int v) { return INDEX.valid(v, COUNT); }
                public bool Valid => valid(_value);

                public bool Equals(WEIGHT q) { return _value == q._value; }
                public override bool Equals(object obj) { return obj is WEIGHT && Equals((WEIGHT)obj); }
                public override int GetHashCode() { return _value; }
                public override string ToString()
                {
                    string s = "Invalid";
                    switch (_value)
                    {
                        case DONT_CARE: s = "Don't Care"; break;
                        case THIN: s = "Thin"; break; //  Thin is defined in the Windows public headers and is called FW_THIN in the Windows INCLUDE files.
                        case EXTRALIGHT: s = "Extra Light"; break;
                        case LIGHT: s = "Light"; break;
                        case NORMAL: s = "Normal"; break; // Normal is defined in the Windows public headers and is called FW_NORMAL in the Windows INCLUDE files.
                        case MEDIUM: s = "Medium"; break;
                        case SEMIBOLD: s = "Semi Bold"; break;
                        case BOLD: s = "Bold"; break; // Bold is defined in the Windows public headers and is called FW_BOLD in the Windows INCLUDE files.
                        case EXTRABOLD: s = "Extra Bold"; break;
                        case HEAVY: s = "Heavy"; break; // Heavy is defined in the Windows public headers and is called FW_HEAVY in the Windows INCLUDE files.
                    }
                    return s;
                }
            };
            #endregion

            #region QUALITY
            // Member : Lfquality - https://learn.microsoft.com/en-us/windows/win32/api/wingdi/ns-wingdi-logfonta
            // Parameter : TTF_PRECISION_TT_ALWAYS - https://learn.microsoft.com/en-us/windows/win32/api/wingdi/nf-wingdi-createfonta
            public struct QUALITY : IEquatable<QUALITY>
            {
                public const int INVALID = -1;
                public const int DEFAULT = 0;
                public const int DRAFT = 1;
                public const int PROOF = 2;
                public const int NONANTIALIASED = 3;
                public const int ANTIALIASED = 4;
                public const int CLEARTYPE = 5;
                public const int CLEARTYPE_NATURAL = 6;
                public const int COUNT = 7;

                private int _value;
                public QUALITY(int v) { _value = v; }
                public static QUALITY create() { return new QUALITY(DEFAULT); }

                public static               implicit operator int(QUALITY p) { return p._value;}
                public static implicit operator QUALITY(int v) { return new QUALITY(v); }

                public static bool valid(int v) { return INDEX.valid(v, COUNT); }
                public bool Valid => valid(_value);

                public bool Equals(QUALITY q) { return _value == q._value; }
                public override bool Equals(object obj) { return obj is QUALITY && Equals((QUALITY)obj); }
                public override int GetHashCode() { return _value; }
                public override string ToString()
                {
                    string s = "Invalid";
                    switch (_value)
                    {
                        case DEFAULT: s = "Default"; break;
                        case DRAFT: s = "Draft"; break;
                        case PROOF: s = "Proof"; break;
                        case NONANTIALIASED: s = "Non-antialiased"; break;
                        // ANTIALIASED has no case here, so it prints as "Invalid" even though it
                        // is within range.
                        case CLEARTYPE: s = "ClearType"; break;
                        case CLEARTYPE_NATURAL: s = "ClearType Natural"; break;
                    }
                    return s;
                }
            }
            #endregion

            /// Lffacename - https://learn.microsoft.com/en-us/windows/win32/api/wingdi/ns-wingdi-logfonta
            ///              A null-terminated string that specifies the typeface name of the font. The length of this string must not exceed 32 characters, including the terminating NULL character.
            /// Height - https://learn.microsoft.com/en-us/windows/win32/api/wingdi/ns-wingdi-logfonta
            /// Value = Point size * LOGPIXELSY / 72. LOGPIXELSY is the number of pixels per logical inch along the screen height. In a system with a display device of 1018 x 768, the LOGPIXELSY value is 96, so a 12-point font would have a height of 16 pixels(-MulDiv(12, 96, 72)).
            /// Weight - https://learn.microsoft.com/en-us/windows/win32/api/wingdi/ns-wingdi-logfonta
            /// Quality - https://learn.microsoft.com/en-us/windows/win32/api/wingdi/ns-wingdi-logfonta
            ///     GDI may not fall back to font types other than TrueType - As long as the TrueType driver is installed, a TrueType font is used. This applies to all font heights. Note that bitmap fonts are still used for MM_TEXT mapping and for the System, FIXED, and OEM stock fonts.
            [MarshalAs(UnmanagedType.LPTStr)]
            public string _face;
            public int _height; // Specifies the desired height, in logical units, of the font
                                //   - If height is
                                //       > 0, font mapper transforms this value into device units and matches its absolute value against the character height of the available fonts.
                                //       < 0, font mapper transforms this value into device units and matches its absolute value against the cell height of the available fonts. Use this method to specify a font size in points. To specify a value in points, set nHeight to the negative of the size in points times the logical resolution of the display device on which the font will be shown. Specifying a negative number causes the font mapper to test only the available fonts to determine which requested fonts match. The values of the other attributes in the LOGFONT structure reflect the fonts you are specifying.
                                //       = 0, font mapper uses a default height value when it searches for a match.
                                //  - If the font mapper locates a match on the first pass, it chooses the best-fit font when there is no direct match by so that a generic font-name match is obtained. For example, if the lfFaceName member specifies the font name Times New Roman, the font mapper first searches for an exact match based on the complete set of attributes specified in the LOGFONT structure; failing this, it searches for a font-name match of Times New Roman only.
                                //  - If the desired height is not 0, the font mapper enumerates all the physical fonts to find the largest physical font that does not exceed the requested size.
                                //  - If the desired height is 0, the font mapper uses a device-specific value for the font size.

            public int _weight;  // Specifies the weight of the font in the range 0 through 1000. For example, 400 is normal and 700 is bold. If this value is zero, a default weight is used.
            public int _quality; // Specifies the output quality. The output quality defines how closely the logical-font attributes must match those of an actual physical font and is highly important

            public string Face { get => _face; set => _face = value; }
            public int Height { get => _height; set => _height = value; }
            /// <summary>
            /// Weight and Quality hold the small indices 0 through COUNT-1, not GDI's 0 to 1000
            /// values; Valid rejects anything else.
            /// </summary>
            public WEIGHT Weight { get => _weight; set => _weight = value; }
            public QUALITY Quality { get => _quality; set => _quality = value; }

            /// <summary>
            /// Only a non-empty face, a positive height and indices within WEIGHT and QUALITY range
            /// count, so create() with its empty face and zero height is never valid.
            /// </summary>
            public bool Valid => !string.IsNullOrEmpty(_face) && _height > 0 && WEIGHT.valid(_weight) && QUALITY.valid(_quality);

            /// face - https://learn.microsoft.com/en-us/windows/win32/api/wingdi/ns-wingdi-logfonta
            ///        A null-terminated string that specifies the typeface name of the font. The length of this string must not exceed 32 characters, including the terminating NULL character.
            ///
            /// height - https://learn.microsoft.com/en-us/windows/win32/api/wingdi/ns-wingdi-logfonta
            ///        The units of measure is point, not pixel. Height must be > 0.
            ///        Value = Point size * LOGPIXELSY / 72. LOGPIXELSY is the number of pixels per logical inch along the screen height. In a system with a display device of 1018 x 768, the LOGPIXELSY value is 96, so a 12-point font would have a height of 16 pixels(-MulDiv(12, 96, 72)).
            ///
            /// weight - https://learn.microsoft.com/en-us/windows/win32/api/wingdi/ns-wingdi-logfonta
            ///        The weight of the font from 0 to 1000.
            ///        There are also pre-defined enumerated values, which are described below.
            ///        FW_DONTCARE
            ///          Don't care or don't know. The default.
            ///        FW_THIN
            ///          Thin
            ///        FW_EXTRALIGHT
            ///          Extra light
            ///        FW_LIGHT
            ///          Light
            ///        FW_NORMAL
            ///          Normal
            ///        FW_MEDIUM
            ///          Medium
            ///        FW_SEMIBOLD
            ///          Semibold
            ///        FW_BOLD
            ///          Bold
            ///        FW_EXTRABOLD
            ///          Extra bold
            ///        FW_HEAVY
            ///          Heavy
            ///        Font weights that are specified by an integer from 0 through 1000. For example, 400 is normal and 700 is bold. If this value is zero, a default weight is used. The following values are defined for convenience.
            ///
            /// quality    - https://learn.microsoft.com/en-us/windows/win32/api/wingdi/ns-wingdi-logfonta
            /// p_quality  - Parameter  - Member Lfquality - https://learn.microsoft.com/en-us/windows/win32/api/wingdi/nf-wingdi-createfonta
            ///   lfQuality - https://learn.microsoft.com/en-us/windows/win32/api/wingdi/ns-wingdi-logfonta
            ///        An output quality that defines how carefully GDI must attempt to match the logical-font attributes to those of an actual physical font.
            ///   For more info and constant definitions in the header files, see Remarks
            ///   lfQuality - Remarks - https://learn.microsoft.com/en-us/windows/win32/api/wingdi/ns-wingdi-logfonta
            ///   The following are possible values for this member. In the headers, constants are defined for each one.
            ///     DEFAULT_QUALITY
            ///        Appearance of the font does not matter. Uses the default settings.
            ///     DRAFT_QUALITY
            ///        Appearance of the font is less important than when the PROOF_QUALITY value is used. For GDI raster fonts, scaling is enabled, which means that more font sizes are available, but the quality might be lower.
            ///     PROOF_QUALITY
            ///        Character quality of the font is more important than exact matching of the logical-font attributes. For GDI raster fonts, scaling is disabled and the font closest in size is chosen.
            ///     NONANTIALIASED_QUALITY
            ///        Font is never antialiased.
            ///     ANTIALIASED_QUALITY
            ///        Font is antialiased, or smoothed, if the font supports it and the size of the font is not too small or too large.
            ///     CLEARTYPE_QUALITY
            ///        If set, text is rendered (when possible) using ClearType antialiasing method.
            ///     CLEARTYPE_NATURAL_QUALITY
            ///        Scaling occurs over CLEARTYPE_QUALITY, and the scaled font attempts to look the same as the actual font.
            public FONT(string face, float height, int weight = WEIGHT.NORMAL)
                : this(face, (int)Math.Round(height), weight, QUALITY.CLEARTYPE)
            { }
            /// <summary>
            /// The face is cloned so the struct owns its copy. A null face throws before any check,
            /// unless clone accepts null.
            /// </summary>
            public FONT(string face, int height, int weight = WEIGHT.NORMAL, int quality = QUALITY.CLEARTYPE)
            {
                _face = face.clone();
                _height = height;
                _weight = weight;
                _quality = quality;
            }

            public override int GetHashCode()
            {
                // The hash uses the same four fields that Equals compares, so equal fonts share a
                // dictionary slot in _fonts.
                Hash hash = Hash.combine(0, _face);
                hash = hash.combine(_height);
                hash = hash.combine(_weight);
                hash = hash.combine(_quality);
                return (int)hash;
            }
            public bool Equals(FONT font)
            {
                return _face == font._face
                    && _height == font._height
                    && _weight == font._weight
                    && _quality == font._quality;
            }
            public override bool Equals(object obj)
            {
                return obj is FONT && Equals((FONT)obj);
            }

            public object Clone()
            {
                // The value copy already duplicates the numbers; only the string needs its own
                // copy.
                FONT clone = this;
                clone._face = _face.clone();
                return clone;
            }

            public static FONT create() { return new FONT("", 0, FONT.WEIGHT.NORMAL); }

            public override string ToString()
            {
                return string.Format("FONT {0} {1} {2} {3}", _face, _height, (WEIGHT)_weight, (QUALITY)_quality);
            }
        }

        public struct ID
        {
            public const int INVALID = -1;

            private int _value;

            public ID(int value) { _value = value; }
            public static ID create() { return new ID(INVALID); }

            public static        implicit operator int (ID p) { return p._value; }
            public static implicit operator ID(int v) { return new ID(v); }

            /// <summary>
            /// Any valid index counts, so 0 is a valid id and only negative values like INVALID are
            /// rejected.
            /// </summary>
            public static bool valid(int value) { return INDEX.valid(value); }
            public bool Valid => valid(_value);
        }
        #endregion

        Elapse _elapse;

        D3DImage _d3dImage;
        System.Windows.Controls.Image _container;

        int _initialized = 0;

        Dictionary<FONT, int> _fonts;

        /// <summary>
        /// Both flags are int so they can be set through the int helpers rather than as plain
        /// bools.
        /// </summary>
        int _updated = 0; // BackBuffer Updated - flag for OnCustomRendering to Render.
        int _staged = 0;  // BackBuffer Staged - flag for buffer update.

        System.IntPtr _backSurf = System.IntPtr.Zero;

        // NOTE: Painter Texture Id and D3D Surface Id are different. Consider them managed by PKCore.DLL
        int _id = ID.INVALID;
        /// <summary>
        /// _tid is the background texture that staging hands to the D3DImage. Resize and finalize
        /// replace it with Interlocked.Exchange.
        /// </summary>
        int _tid = ID.INVALID;
        int _lastDrawn = ID.INVALID;

        sdk.Size _size = new sdk.Size(); // Current UI Background surface size.

        protected ReaderWriterLockSlim _textureLock = new ReaderWriterLockSlim();

        protected System.Action _fnOnOutOfMemory;
        protected System.Func<bool> _fnTeardownResource;
        protected System.Func<bool> _fnRecreateResource;
        protected System.Func<bool> _fnRefresh;
        protected System.Func<System.Func<bool>, bool> _fnRebuildScreen;

		/// <summary>
		/// Set-up steps run only when the native painter is created; if that fails, _fonts stays
		/// null and every gated method returns its failure value.
		/// </summary>
		public PainterD3D9(System.Windows.Controls.Image container = null, sdk.Size size = null, System.Action fnOnOutOfMemory = null)
		{
            if (initialize())
            {
                _fnOnOutOfMemory = fnOnOutOfMemory;
                _container = container;

                // This needs a container; with a valid size and a null container, setting Source
                // throws.
                setContainerBackBuffer(size);
                _fonts = new Dictionary<FONT, int>();
            }
            _elapse = new Elapse() { category = 3 };
        }

        public bool initialize()
        {
            bool init;
            // A native key that passes validID marks the painter initialized; every other method
            // is gated on this.
            Initialized = init = (_id = privacyKeeperCreatePainter()).validID();
            return init;
        }

        /// <summary>
        /// Does nothing unless the size is valid. The handler is attached to this first D3DImage
        /// and to each later image made in resetBackgroundTexture.
        /// </summary>
        public bool setContainerBackBuffer(sdk.Size size, Func<sdk.Size, bool> fn = null)
        {
            bool ret = false;
            if (size.valid())
            {
                _container.Source = (_d3dImage = new D3DImage());

                _d3dImage.IsFrontBufferAvailableChanged += onD3DImageIsFrontBufferAvailableChanged;
                // The reset runs inside the image guard taken on the container's dispatcher, which
                // keeps image updates on that dispatcher while the texture changes.
                using (_d3dImage.guard(_container?.Dispatcher))
                {
                    ret = resetBackgroundTexture(size, false, fn);
                }
            }
            return ret;
        }

        /// <summary>
        /// Reacts only when the front buffer is lost, for example through a remote session or a
        /// device loss. It logs the cooperative-level result and then rebuilds through reset.
        /// </summary>
        private void onD3DImageIsFrontBufferAvailableChanged(object s, DependencyPropertyChangedEventArgs e)
        {
            bool newVal = (bool)e.NewValue;
            string stateString = "";
            if (newVal)
            {
                stateString = string.Format("{0}", newVal);
            }
            else
            {
                // hr is read only when the test call succeeds; otherwise the logged state string
                // stays empty.
                int hr = 0;
                if (deviceTestCooperativeLevel(ref hr))
                {
                    var e2 = (D3DERR)hr;
                    stateString = string.Format("{0} - {1}", newVal, e2.ToString());
                }
            }
            if (!newVal)
            {
                Profile.printPainter(-1, "Front Buffer Availability Changed {0}", stateString);
                if (!reset())
                {
                    Profile.printPainter(-1, "Device Reset Failed");
                }
            }
        }

        /// <summary>
        /// The rebuild callback receives deviceReset to run inside its own teardown and recreate
        /// sequence; the outcome depends on how that callback is set.
        /// </summary>
        public bool reset()
        {
            Profile.printPainter(1, "Painter Resetting");
            return Invoker.invoke(_fnRebuildScreen, deviceReset);
        }

        /// <summary>
        /// Returns ID.INVALID when the painter is not initialized or creation fails. Out of memory
        /// is reported through the callback, and an id may still be returned with it.
        /// </summary>
        public int createTexture(Size size, bool capture = false)
        {
            int tid = ID.INVALID;
            if (Initialized)
            {
                SIZE s = size;
                bool outOfMemory = false;
                tid = privacyKeeperCreateTexture(_id, ref s, capture, ref outOfMemory);
                Profile.printPainter(1, "PainterD3D9.createTexture  - Texture ID : {0:D4}, Target {1} / ForCapture:{2}", tid, size?.ToString() ?? "", capture);
                if (outOfMemory) { Invoker.invoke(_fnOnOutOfMemory); }
            }
            return tid;
        }

        public bool destroyTexture(int tid)
        {
            bool ret = false;
            if (Initialized && tid.validID())
            {
                ret = privacyKeeperDestroyTexture(_id, tid);
                Profile.printPainter(1, "PainterD3D9.destroyTexture - Texture ID : {0:D4}, Result {1}", tid, ret);
            }
            return ret;
        }

        /// <summary>
        /// Reuses an existing texture id at a new size or capture mode; out of memory is reported
        /// the same way as in createTexture.
        /// </summary>
        public bool resetTexture(int tid, Size size, bool capture = false)
        {
            bool ret = false;
            if (Initialized && tid.validID())
            {
                SIZE s = size;
                bool outOfMemory = false;
                ret = privacyKeeperResetTexture(_id, tid, ref s, capture, ref outOfMemory);
                Profile.printPainter(1, "PainterD3D9.resetTexture   - Texture ID : {0:D4}, Target {1} Result {2}", tid, size?.ToString() ?? "", ret);
                if (outOfMemory) { Invoker.invoke(_fnOnOutOfMemory); }
            }
            return ret;
        }

        /// <summary>
        /// sid receives the surface key that releaseSurface(int) needs; the returned pointer can
        /// instead be released with releaseSurface(IntPtr).
        /// </summary>
        public IntPtr acquireSurface(int tid, ref int sid)
        {
            IntPtr srp = IntPtr.Zero;
            if (Initialized && tid.validID())
            {
                srp = privacyKeeperAcquireSurface(_id, tid, ref sid);
            }
            return srp;
        }

        public bool releaseSurface(int sid)
        {
            bool ret = false;
            if (Initialized && sid.validID())
            {
                ret = privacyKeeperReleaseSurface(sid);
            }
            return ret;
        }

        public bool releaseSurface(System.IntPtr ptr)
        {
            bool ret = false;
            if (Initialized && ptr.valid())
            {
                ret = privacyKeeperReleaseSurfaceByRawPointer(ptr);
            }
            return ret;
        }
        
        /// <summary>
        /// Recreates the background texture at a new size and attaches a fresh D3DImage to the
        /// container. fn is an optional hook run once the new surface is ready.
        /// </summary>
        public bool resetBackgroundTexture(sdk.Size size, bool force = false, Func<sdk.Size, bool> fn = null)
        {
            if (_size == null)
            {
                _size = new sdk.Size();
            }
            // A null size becomes (0,0), which tears down the old background without creating a
            // new one, and _size then records the empty state.
            sdk.Size sizeNew = size ?? new sdk.Size(); // Convert null back to ((0, 0)), used by contexts for advancing their state machine and to notify the fact as well.
            // Work is done only when the size changes or force is set; an equal size with no force
            // returns false, not true.
            bool r = _size != sizeNew || force;
            if (r)
            {
                // Teardown runs only when a valid size was set before. The surface is released
                // first, then rendering is detached, then the texture is destroyed, so nothing
                // still refers to the texture when it goes.
                if (_size.valid())
                {
                    r = _backSurf.valid() ? releaseSurface(_backSurf) : true;
                    if (r)
                    {
                        System.Threading.Interlocked.Exchange(ref _backSurf, System.IntPtr.Zero);

                        _container.Source = _d3dImage = null; // Stop Rendering - FYI, _container is "Image" from WPF System.Windows.Controls.Image.

                        // Problem Here : 'privacyKeeperDestroyTexture' may hang if the resource is being used
                        r = _tid.validID() && destroyTexture(_tid);
                        if (r) { System.Threading.Interlocked.Exchange(ref _tid, ID.INVALID); }
                    }
                }

                // A new texture is created only after teardown succeeded, or when there was
                // nothing to tear down, and only for a non-empty size.
                if (r && sizeNew.valid())
                {
                    _tid = createTexture(sizeNew);

                    r = _tid.validID();
                }

                // _size is committed only on full success, so a failed attempt is retried on the
                // next call with the same size.
                if (r)
                {
                    _size = sizeNew;
                    var ptr = _tid.validID() ? acquireSurfacePointer(_tid) : System.IntPtr.Zero;
                    System.Threading.Interlocked.Exchange(ref _backSurf, ptr);

                    if (_backSurf.valid() && _tid.validID())
                    {
                        _container.Source = _d3dImage = new D3DImage(); // Start Rendering
                        _d3dImage.IsFrontBufferAvailableChanged += onD3DImageIsFrontBufferAvailableChanged;

                        // The callback runs only once a surface and a texture exist; its result
                        // becomes the return value, but the new texture and size are kept even if
                        // it fails.
                        r = fn != null ? Invoker.invoke(fn, sizeNew) : true;

                        if (!r) { Profile.printScreen(-1, "background texture reset fn failed"); }
                    }
                }

            }
            return r;
        }

        /// <summary>
        /// Static, and not gated on Initialized, so any painter's texture key can be passed.
        /// </summary>
        public static IntPtr getSurfacePointer(int tid)
        {
            return privacyKeeperGetTextureSurfacePointer(tid);
        }

        /// <summary>
        /// The surface key is thrown away, so a surface obtained this way can be released only by
        /// its raw pointer.
        /// </summary>
        public IntPtr acquireSurfacePointer(int tid)
        {
            int sid = ID.INVALID;
            return acquireSurface(tid, ref sid);
        }

        public bool destroyInternalTextureBuffers()
        {
            bool ret = false;
            if (Initialized)
            {
                privacyKeeperDestroyInternalTextureBuffers(_id);
                ret = true;
            }
            return ret;
        }

        public bool destroyAllTextures()
        {
            bool ret = false;
            if (Initialized)
            {
                privacyKeeperDestroyAllTextures(_id);
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Detaches the back buffer from the image before releasing the surface, so the image never
        /// shows a freed surface. It returns false when a surface is held but there is no image or
        /// the release fails.
        /// </summary>
        protected bool finalizeSurface()
        {
            bool ret = !_backSurf.valid();
            if (_d3dImage != null)
            {
                _d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, System.IntPtr.Zero);

                if (_backSurf.valid())
                {
                    Profile.printPainter(-1, "releasing surface");
                    var p = _backSurf;
                    ret = releaseSurface(p);
                    if (!ret)
                    {
                        Profile.printPainter(-1, "surface release failed");
                    }
                    else
                    {
                        // The pointer is cleared only after a successful release, so a failed
                        // release can still be retried.
                        _backSurf = System.IntPtr.Zero;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Teardown runs in a fixed order and each step runs only if all earlier ones succeeded:
        /// the surface, the container, the background texture, all other textures, the fonts, and
        /// the painter last. A failure leaves Initialized true so finalize can be called again.
        /// </summary>
        public bool finalize()
        {
            bool res = false;
            if (res = !Initialized)
            {
                Profile.printPainter(-1, "painter not initialized no need for finalize");
            }
            else
            {
                Profile.printPainter(-1, "finalizing painter");
                res = true;
                if (_d3dImage != null)
                {
                    // This dispatcher comes from _container, as in the other guards.
                    using (_d3dImage.guard(_container?.Dispatcher))
                    {
                        res = finalizeSurface();
                    }
                    _d3dImage = null;
                }

                if (res)
                {
                    if (_container != null)
                    {
                        _container.Source = null;
                        _container = null;
                    }
                    BackBufferUpdated = false;
                    BackBufferStaged = false;
                }

                if (res)
                {
                    if (res = !_tid.validID())
                    {
                        Profile.printPainter(-1, "background texture does not exist");
                    }
                    else
                    {
                        Profile.printPainter(-1, "background texture exists");
                        res = destroyTexture(_tid);
                        if (!res)
                        {
                            Profile.printPainter(-1, "background texture not destroyed");
                        }
                        else
                        {
                            System.Threading.Interlocked.Exchange(ref _tid, ID.INVALID);
                        }
                    }
                    // Every remaining native texture is dropped, including capture textures and
                    // any the callers have not destroyed.
                    privacyKeeperDestroyAllTextures(_id);
                }
                if (res)
                {
                    // The dictionary is detached before the fonts are destroyed, so a failed font
                    // destroy still loses its entry, and res turns false without stopping the
                    // other fonts.
                    Reference.nullify(ref _fonts)?.foreach_(kv => destroyFont(kv.Value), kv => res = false);
                    if (!res)
                    {
                        Profile.printPainter(-1, "font destroying failed");
                    }
                }
                if (res)
                {
                    // An invalid painter handle counts as success, since there is nothing to
                    // destroy.
                    if (res = !_id.validID())
                    {
                        Profile.printPainter(-1, "painter handle not valid");
                    }
                    else
                    {
                        res = privacyKeeperDestroyPainter(_id);
                        if (!res)
                        {
                            Profile.printPainter(-1, "painter destroying failed");
                        }
                    }
                }
                if (res)
                {
                    Initialized = false;
                    Profile.printPainter(-1, "successfully finalized painter");
                }
            }
            return res;
        }

        /// <summary>
        /// The default format is YV12; FORMAT.ARGB is needed for packed 32-bit pixels, as in
        /// drawBitmapToTexture.
        /// </summary>
        public bool drawImage(int tid, Picture pic, RectF src, RectF dst, int format = FORMAT.YV12)
        {
            bool ret = false;
            if (Initialized && tid.validID())
            {
                var param = (PARAMD_PICTURE)pic;
                RECT_F d = dst;
                RECT_F s = src;
                bool outOfMemory = false;
                ret = privacyKeeperPainterDrawImage(_id, tid, ref param, ref d, ref s, format, ref outOfMemory);
                if (outOfMemory) { Invoker.invoke(_fnOnOutOfMemory); }
            }
            return ret;
        }

        public bool drawTexture(int tkeySrc, int tkeyDst, RectF src, RectF dst, bool background = false, bool overlay = false)
        {
            bool ret = false;
            if (Initialized && _id.validID())
            {
                RECT_F d = dst;
                RECT_F s = src;
                ret = privacyKeeperPainterDrawTexture(_id, tkeySrc, tkeyDst, ref d, ref s, background, overlay);
            }
            return ret;
        }
        public bool calcText(int tkey, string text, sdk.Point pt, Rect rect, ref FONT font, bool singleLine = false)
        {
            bool ret = false;
            if (Initialized && _id.validID() && tkey.validID() && font.Valid)
            {
                // Text is drawn only with fonts first registered through initializeFont; an equal
                // font that is not cached makes the call return false.
                if (_fonts?.ContainsKey(font) ?? false)
                {
                    int fid = _fonts[font];
                    POINT pti = pt;
                    RECT rcTarget = rect;
                    if (ID.valid(fid))
                    {
                        ret = privacyKeeperPainterCalcText(_id, tkey, fid, text, ref pti, ref rcTarget, singleLine);
                        // The measured bounds are written back into the caller's Rect only when
                        // the native call succeeds.
                        if (ret) { rect.set(rcTarget._l, rcTarget._t, rcTarget._r, rcTarget._b); }
                    }
                }
            }
            return ret;
        }

        public bool drawText(int tkey, string text, Rect rect, ref FONT font, sdk.Color color)
        {
            bool ret = false;
            if (Initialized && _id.validID() && tkey.validID() && font.Valid)
            {
                if (_fonts?.ContainsKey(font) ?? false)
                {
                    int fid = _fonts[font];
                    RECT rc = rect;
                    COLOR c = color;
                    if (ID.valid(fid))
                    {
                        ret = privacyKeeperPainterDrawText(_id, tkey, fid, text, ref rc, ref c);
                    }
                }
            }
            return ret;
        }

        public bool drawRect(int tkey, RectF rectf, sdk.Color color, float lineWidth = 1.0f)
        {
            bool ret = false;
            if (Initialized && _id.validID())
            {
                RECT_F r = rectf;
                COLOR c = color;
                ret = privacyKeeperPainterDrawRect(_id, tkey, ref r, ref c, lineWidth);
            }
            return ret;
        }

        public bool fillRectUV(int tkey, RectF roiUV, sdk.Color color)
        {
            bool ret = false;
            if (Initialized && ID.valid(_id))
            {
                RECT_F ruv = roiUV;
                COLOR c = color;
                ret = privacyKeeperPainterFillRectUV(_id, tkey, ref ruv, ref c);
            }
            return ret;
        }

        public bool fillRect(int tkey, RectF roi, RectF rectf, sdk.Color color)
        {
            bool ret = false;
            if (Initialized && _id.validID())
            {
                RECT_F r = roi;
                RECT_F rf = rectf;
                COLOR c = color;
                ret = privacyKeeperPainterFillRect(_id, tkey, ref r, ref rf, ref c);
            }
            return ret;
        }

        public bool clearTexture(int tkey, sdk.Color color)
        {
            bool ret = false;
            if (Initialized && _id.validID())
            {
                COLOR c = color;
                ret = privacyKeeperPainterClearTexture(_id, tkey, ref c);
            }
            return ret;
        }

        public bool mosaicRect(int tkey, RectF roi, RectF rectf)
        {
            bool ret = false;
            if (Initialized && _id.validID())
            {
                RECT_F r = roi;
                RECT_F rf = rectf;
                ret = privacyKeeperPainterMosaicRect(_id, tkey, ref r, ref rf);
            }
            return ret;
        }

        /// <summary>
        /// A failed native query yields 0, the same as when the painter is not initialized.
        /// </summary>
        public uint availableTextureMemorySize()
        {
            uint size = 0;
            if (Initialized && _id.validID())
            {
                if (!privacyKeeperPainterAvailableTextureMemory(_id, ref size))
                {
                    size = 0;
                }
            }
            return size;
        }

        /// <summary>
        /// Returns null on failure, so callers must check before using the width and height.
        /// </summary>
        public Size textureSize(int tkey)
        {
            Size size = null;
            if (Initialized && _id.validID())
            {
                SIZE sz = SIZE.create();
                if (privacyKeeperPainterTextureSize(_id, tkey, ref sz))
                {
                    size = new Size(sz);
                }
            }
            return size;
        }

        /// <summary>
        /// Copies texture tkey through a temporary capture texture of the same size into a file.
        /// The save runs only when the path has a directory separator and that directory exists,
        /// and the capture texture is always destroyed afterwards.
        /// </summary>
        public bool saveTexture(int tkey, string path)
        {
            bool ret = false;
            if (Initialized && _id.validID())
            {
                SIZE size = SIZE.create();
                if (privacyKeeperPainterTextureSize(_id, tkey, ref size))
                {
                    bool outOfMemory = false;
                    int texCapture = privacyKeeperCreateTexture(_id, ref size, true, ref outOfMemory);
                    if (outOfMemory) { Invoker.invoke(_fnOnOutOfMemory); }
                    if (texCapture.validID())
                    {
                        // NOTE : GraphicsContext.S : Error from Check Overlapping SnapShot @ ScreenCapture - Destination directory doesn't exist - Invalid FilePath
                        if (path.Contains($"{Path.DirectorySeparatorChar}") && Directory.Exists(path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar))))
                        {
                            ret = privacyKeeperPainterSaveTexture(_id, tkey, texCapture, path);
                        }
                        if (!(privacyKeeperDestroyTexture(_id, texCapture)))
                        {
                            // Resource Leaking
                            Profile.printPainter(-1, "Capture Texture Destruction Failed");
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Clears the current background texture; if none exists, _tid is invalid and the native
        /// call decides the result.
        /// </summary>
        public bool clearTexture(sdk.Color color)
        {
            return clearTexture(_tid, color);
        }

        #region D3D9 : IDirect3DDevice9
        public bool deviceReset()
        {
            bool ret = false;
            if (Initialized && _id.validID())
            {
                ret = privacyKeeperPainterDeviceReset(_id);
                if (!ret)
                {
                    Profile.printPainter(-1, "Device Reset Failed");
                }
            }
            return ret;
        }

        public bool deviceTestCooperativeLevel(ref int hr)
        {
            bool ret = false;
            if (Initialized && _id.validID())
            {
                ret = privacyKeeperPainterDeviceTestCooperativeLevel(_id, ref hr);
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Hands the background texture's surface to the D3DImage, and optionally marks it all
        /// dirty, when new content was drawn. It returns true only when the surface was invalidated
        /// or the front-buffer loss path ran.
        /// </summary>
        public bool stageBackBuffer(bool invalidate = false)
        {
            bool ret = false;
            // Staging holds the texture lock for its whole span, so the background texture cannot
            // be swapped between reading _tid and handing its surface to the D3DImage.
            using (_textureLock.guard())
            {
                // Nothing is staged unless a draw has set BackBufferUpdated, so repeated calls
                // without new content return false.
                if (BackBufferUpdated)
                {
                    // Staged is cleared before the attempt, so a failure part way through leaves
                    // it false.
                    bool invalidated = BackBufferStaged = false;
                    if (_d3dImage != null)
                    {
                        using (_d3dImage.guard(_container?.Dispatcher))
                        {
                            if (_d3dImage.IsFrontBufferAvailable) // NOTE: Check with an off when debugging locally - no RDP.
                            {
                                System.IntPtr ptr = System.IntPtr.Zero;
                                if (_tid.validID())
                                {
                                    Profile.printScreen(1, "BackBuffer Texture ID to stage {0}", _tid);
                                    ptr = acquireSurfacePointer(_tid);
                                }
                                // The back buffer is set even when the pointer is zero, which
                                // detaches the image from any stale surface when the background
                                // texture is gone.
                                _d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, ptr);
                                if (ptr.valid())
                                {
                                    if (_backSurf.valid()) { releaseSurface(_backSurf); }
                                    _backSurf = ptr;
                                    // The source is reattached here because the resize and
                                    // front-buffer paths set it to null or replace the image.
                                    if (_container.Source == null) { _container.Source = _d3dImage; }
                                    if (invalidate)
                                    {
                                        // The whole surface is marked dirty, so a 1920x1080 image
                                        // gets one rectangle from (0,0) to (1920,1080) and nothing
                                        // is redrawn partially.
                                        System.Windows.Int32Rect rect = new Int32Rect(0, 0, _d3dImage.PixelWidth, _d3dImage.PixelHeight);
                                        _d3dImage.AddDirtyRect(rect);

                                        invalidated = true;
                                        Profile.printScreen(1, @"Invalidating D3DImage Surface Region : {0}", rect.ToString());
                                    }
                                }
                                else
                                {
                                    Profile.printScreen(-1, "invalid surface pointer");
                                }
                            }
                            else
                            {
                                Profile.printScreen(-1, "D3DImage Front Buffer is not available - possibly running from an RDP Connection");
                                // With no front buffer the back buffer is detached first, so the
                                // image no longer points at the surface when it is released below.
                                _d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, System.IntPtr.Zero);
                                // The surface and the D3DImage are dropped and collected, then a
                                // fresh D3DImage is attached so the control can bind a new back
                                // buffer once the front buffer returns; if the release fails, the
                                // old image stays in place.
                                if (releaseSurface(_backSurf)) // Potentially MS VisualStudio can be hanged here
                                {
                                    _backSurf = System.IntPtr.Zero;
                                    // Explicitly releases all references
                                    _container.Source = _d3dImage = null;
                                    // The collection and the wait for finalizers let the dropped
                                    // D3DImage release its hold on the surface before the
                                    // replacement is created.
                                    System.GC.Collect();
                                    System.GC.WaitForPendingFinalizers();
                                    // Recreate D3DImage

                                    _d3dImage = new D3DImage();
                                    _d3dImage.IsFrontBufferAvailableChanged += onD3DImageIsFrontBufferAvailableChanged;
                                    _container.Source = _d3dImage;
                                }

                                // Regards this as a success for resetting front buffer
                                invalidated = true;
                            }
                        }
                    }
                    // Clearing Updated only when staging succeeded keeps a failed stage pending
                    // for the next pass, while a success clears it so rendering does not loop
                    // through initializing and layout again; Staged mirrors the same result.
                    BackBufferUpdated = !invalidated; // Otherwise loop recursively : Initializing, LayoutRendered …
                    BackBufferStaged = invalidated;
                    ret = invalidated;
                }
            }
            return ret;
        }

        /// <summary>
        /// Copies the bitmap's pixels into a pinned buffer and draws them as ARGB, scaled to the
        /// whole of texture tid. The buffer is freed on every path once it has been allocated.
        /// </summary>
        public bool drawBitmapToTexture(BitmapImage image, int tid)
        {
            bool ret = false;
            if (image != null)
            {
                sdk.Rect rect = new sdk.Rect(0, 0, image.PixelWidth, image.PixelHeight);
                if (!rect.empty())
                {
                    // The stride assumes whole bytes per pixel and no row padding, so a
                    // 100-pixel-wide 32bpp image gives 100*4 = 400 bytes, and 80 rows need 32000
                    // bytes.
                    BitmapSource source = image.Format.BitsPerPixel == 32 ? (BitmapSource)image : new FormatConvertedBitmap(image, PixelFormats.Bgra32, null, 0);
                    int uStride = rect.Width * (source.Format.BitsPerPixel / 8);
                    int uPixelBufferSize = uStride * rect.Height;
                    if (uPixelBufferSize > 0)
                    {
                        IntPtr pvBits = Singleton<GCHandleManager>.get().allocate_pinned(uPixelBufferSize);
                        if (pvBits.valid())
                        {
                            try
                            {
                                source.CopyPixels(rect.toInt32Rect(), pvBits, uPixelBufferSize, uStride);
                                ret = true;
                            }
                            catch (Exception e)
                            {
                                Profile.printPainter(-1, "prepareCITexture {0} failed", e.ToString());
                            }

                            if (ret)
                            {
                                if (ret = tid.validID())
                                {
                                    Size sz = textureSize(tid);
                                    // This assumes textureSize returns a size; a null from the
                                    // native query would throw here.
                                    var to = new RectF(0, 0, sz.Width, sz.Height);
                                    var from = rect.toSingle();
                                    // Only the first plane is used, with its stride, because ARGB
                                    // is packed; the other three planes and strides are zero.
                                    Picture pic = new Picture(new IntPtr[] { pvBits, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero }, new uint[] { (uint)uStride, 0, 0, 0 });
                                    ret = drawImage(tid, pic, from, to, FORMAT.ARGB);
                                    if (!ret)
                                    {
                                        Profile.printPainter(-1, "prepareCITexture drawImage failed");
                                    }
                                }
                                else
                                {
                                    Profile.printPainter(-1, "invalid texture id");
                                }
                            }

                            Singleton<GCHandleManager>.get().free_allocation(ref pvBits);
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// A font is created natively only once for each equal FONT value; later calls with an
        /// equal value reuse the cached id. Invalid fonts are refused before any native call.
        /// </summary>
        public bool initializeFont(ref FONT font)
        {
            bool ret = false;
            if (Initialized && font.Valid && _fonts != null)
            {
                if (!_fonts.ContainsKey(font))
                {
                    int fontId = createFont(ref font);
                    if (ret = fontId.validID())
                    {
                        _fonts[font] = fontId;
                    }
                    if (ret)
                    {
                        Profile.printPainter(3, @"Font Created : FID({0}) - {1}", fontId, font);
                    }
                }
                else
                {
                    ret = _fonts[font].validID();
                }
            }
            return ret;
        }

        /// <summary>
        /// The old font is destroyed and removed before the new one is created, so a failed
        /// creation leaves neither font in the cache.
        /// </summary>
        public bool replaceFont(ref FONT oldFont, ref FONT newFont)
        {
            bool ret = false;
            if (Initialized && oldFont.Valid && _fonts != null)
            {
                if (_fonts.ContainsKey(oldFont))
                {
                    int fontId = _fonts[oldFont];
                    if (fontId.validID() && destroyFont(fontId))
                    {
                        _fonts.Remove(oldFont);

                        fontId = createFont(ref newFont);
                        if (ret = fontId.validID())
                        {
                            _fonts[newFont] = fontId;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// A font that is not cached counts as already finalized and returns true.
        /// </summary>
        public bool finalizeFont(ref FONT font)
        {
            bool ret = false;
            if (Initialized && font.Valid)
            {
                int fontId = ID.INVALID;
                // _fonts is not checked for null here, unlike in initializeFont, so this call
                // throws after finalize has cleared it.
                if (_fonts.ContainsKey(font))
                {
                    fontId = _fonts[font];
                    if (fontId.validID())
                    {
                        if (ret = destroyFont(fontId))
                        {
                            _fonts.Remove(font);
                        }
                    }
                }
                else
                {
                    ret = true;
                }
            }
            return ret;
        }

        public int createFont(ref FONT param)
        {
            if (!Initialized)
                return ID.INVALID;

            return privacyKeeperCreateFont(_id, ref param);
        }

        public bool destroyFont(int fid)
        {
            return Initialized && privacyKeeperDestroyFont(_id, fid);
        }

        protected override void onDisposingManaged(bool disposing)
        {
            finalize();
        }

        // Properties
        // NOTE: Use setter(s) appropriately
        public D3DImage BackBufferSurface { get => _d3dImage; }
        /// <summary>
        /// The setter replaces the pointer without releasing the old surface, so whoever sets it
        /// owns that release.
        /// </summary>
        public System.IntPtr BackBufferSurfacePointer
        {
            get => _backSurf; set => _backSurf = value;
        }
        public bool Initialized { get => _initialized.toBool(); set => _initialized.set(value); }
        public int BackgroundTextureId
        {
            get => _tid;
        }
        public int LastDrawnTextureId
        {
            get => _lastDrawn;
            set => _lastDrawn = value;
        }
        /// <summary>
        /// Gives an empty rectangle at (0,0,0,0) when the background texture is missing or its size
        /// is not valid.
        /// </summary>
        public Int32Rect BackgroundRect
        {
            get
            {
                Int32Rect rect = new Int32Rect();
                Size sz = textureSize(_tid);
                if (sz?.valid() == true)
                {
                    rect = new Int32Rect(0, 0, sz.Width, sz.Height);
                }
                return rect;
            }
        }
        public bool BackBufferUpdated
        {
            get => _updated.toBool(); set
            {
                _updated.set(value);
                if (value) { Profile.printPainter(1, @"BackBufferUpdated : {0}", value); }
            }
        }
        public bool BackBufferStaged
        {
            get => _staged.toBool(); set
            {
                _staged.set(value);
                Profile.printPainter(1, @"BackBufferStaged : {0}", value);
            }
        }
        public sdk.Size BackBufferSurfaceSize => _size;
        public ReaderWriterLockSlim TextureLock => _textureLock;

        public System.Action FnOnOutOfMemory { get => _fnOnOutOfMemory; set => _fnOnOutOfMemory = value; }
        public System.Func<bool> FnTeardownResource { get => _fnTeardownResource; set => _fnTeardownResource = value; }
        public System.Func<bool> FnRecreateResource { get => _fnRecreateResource; set => _fnRecreateResource = value; }
        public System.Func<bool> FnRefresh { get => _fnRefresh; set => _fnRefresh = value; }
        public System.Func<System.Func<bool>, bool> FnRebuildScreen
        {
            get => _fnRebuildScreen;
            set => _fnRebuildScreen = value;
        }
    }
}
