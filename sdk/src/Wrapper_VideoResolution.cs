/*
 * Represents a video width and height packed into one uint through DWORD, with named constants and
 * a lookup table for common sizes. Instances are built from dimensions, a Size, a Rect or a packed
 * value, and convert implicitly back to uint, Size and Rect. ToString appends the common name
 * found by the commonName extension, which looks up the packed value in CommonResolutions.
 */
using System.Text;
using System.Collections.Generic;

namespace sdk
{
    public class VideoResolution
    {
        #region Common Resolution Value Definition

        public const uint _8K          = 0x200010E0U;
        public const uint UHD_2        = 0x1E0010E0U;
        public const uint _5K          = 0x14000B40U;
        public const uint _5K_ULTRA_WIDE = 0x14000870U;
        public const uint _4K          = 0x10000870U;
        public const uint UHD_1        = 0x0F000870U;
        public const uint UWQHD        = 0x0D7005A0U;
        public const uint QSXGA        = 0x0A000800U;
        public const uint WQXGA        = 0x0A000640U;
        public const uint WQHD         = 0x0A0005A0U;
        public const uint UWHD         = 0x0A000438U;
        public const uint DCI_2K       = 0x08000438U;
        public const uint FHD          = 0x07800438U;
        public const uint XVGA_PLUS    = 0x04800360U;
        public const uint WSVGA        = 0x04000258U;
        public const uint XVGA         = 0x04000300U;
        public const uint SVGA         = 0x03200258U;
        public const uint WVGA_NTSC    = 0x035601E0U;
        public const uint WVGA         = 0x032001E0U;
        public const uint HVGA         = 0x01E00140U;
        public const uint CIF          = 0x01600120U;
        public const uint QVGA         = 0x014000F0U;
        public const uint CGA          = 0x014000C8U;

        #endregion

        #region Static Field

        /// <summary>
        /// Built from the same literal as the UHD_1 constant; VR_4K below likewise matches _4K.
        /// </summary>
        public static readonly VideoResolution VR_UHD_1 = new VideoResolution(0x0F000870U);

        public static readonly VideoResolution VR_4K    = new VideoResolution(0x10000870U);

        /// <summary>
        /// Keys are the packed constants above and values are the names ToString appends. A packed
        /// value that is absent from this table has no name.
        /// </summary>
        public static readonly Dictionary<uint, string> CommonResolutions = new Dictionary<uint, string>()
        {
            {_8K          , "8K"           },
            {UHD_2        , "UHD_2"        },
            {_5K          , "5K"           },
            {_5K_ULTRA_WIDE , "5K_ULTRA_WIDE"  },
            {_4K          , "4K"           },
            {UHD_1        , "UHD_1"        },
            {UWQHD        , "UWQHD"        },
            {QSXGA        , "QSXGA"        },
            {WQXGA        , "WQXGA"        },
            {WQHD         , "WQHD"         },
            {UWHD         , "UWHD"         },
            {DCI_2K       , "DCI_2K"       },
            {FHD          , "FHD"          },
            {XVGA_PLUS    , "XVGA_PLUS"    },
            {WSVGA        , "WSVGA"        },
            {XVGA         , "XVGA"         },
            {SVGA         , "SVGA"         },
            {WVGA_NTSC    , "WVGA_NTSC"    },
            {WVGA         , "WVGA"         },
            {HVGA         , "HVGA"         },
            {CIF          , "CIF"          },
            {QVGA         , "QVGA"         },
            {CGA          , "CGA"          }
        };

        #endregion

        #region Field

        private uint _value = 0;

        #endregion

        #region Constructor and Deconstructor

        public VideoResolution() : this(0, 0) { }

        public VideoResolution(int w, int h)
        {
            // Each dimension is clamped to the ushort range before packing; for example, a width
            // of -5 becomes 0 and a width of 70000 becomes 65535.
            _value = DWORD.Create((ushort)(w.clamp(0, 65535)), (ushort)h.clamp(0, 65535));
        }

        /// <summary>
        /// A null Size or Rect packs as 0 by 0 rather than throwing.
        /// </summary>
        public VideoResolution(Size s) : this(s?.Width ?? 0, s?.Height ?? 0) { }

        public VideoResolution(Rect r) : this(r?.Width ?? 0, r?.Height ?? 0)  { }

        /// <summary>
        /// Stores the packed value as given, without validation.
        /// </summary>
        public VideoResolution(uint value)
        {
            _value = value;
        }

        #endregion

        #region Public Property

        public Size Size
        {
            get { return new Size(Width, Height); }
        }

        public Rect Rect
        {
            get { return new Rect(0, 0, Width, Height); }
        }

        /// <summary>
        /// Read back from the packed value on each access through DWORD.GetHighPart; Height uses
        /// GetLowPart.
        /// </summary>
        public int Width
        {
            get { return DWORD.GetHighPart(_value); }
        }

        public int Height
        {
            get { return DWORD.GetLowPart(_value); }
        }

        public float AspectRatio
        {
            // Uses double division, so a Height of 0 gives infinity, or NaN when Width is also 0,
            // before the conversion to float.
            get { return ((double)Width / Height).toFloat32(); }
        }

        #endregion

        #region Operator Overloading

        public static implicit operator VideoResolution(uint value)
        {
            return new VideoResolution(value);
        }

        public static implicit operator uint(VideoResolution obj)
        {
            // A null instance converts to 0, which matches no key in CommonResolutions.
            if (obj == null)
                return 0U;
            return obj._value;
        }

        public static implicit operator VideoResolution(Size s)
        {
            return new VideoResolution(s);
        }

        public static implicit operator Size(VideoResolution obj)
        {
            // Null-conditional, so a null instance yields a null Size; the Rect conversion below
            // behaves the same way.
            return obj?.Size;
        }

        public static implicit operator VideoResolution(Rect r)
        {
            return new VideoResolution(r);
        }

        public static implicit operator Rect(VideoResolution obj)
        {
            return obj?.Rect;
        }

        #endregion

        #region ToString

        public override string ToString()
        {
            // D4 pads each dimension to four digits; for example, a width of 800 prints as 0800.
            // The name suffix is added only when commonName finds one.
            var sb = new StringBuilder(string.Format("Video Res. {0:D4} x {1:D4}", Width, Height));
            var name = this.commonName();
            if (!name.isNullOrEmpty())
                sb.AppendFormat(" ({0})", name);
            return sb.ToString();
        }

        #endregion
    }

    public static class VideoResolutionExtension
    {
        #region Extension Methods

        /// <summary>
        /// Returns null, not an empty string, when the value has no common name.
        /// </summary>
        public static string commonName(this VideoResolution vr)
        {
            string result = null;
            var map = VideoResolution.CommonResolutions;
            if (map != null)
            {
                // Uses the implicit uint conversion, so a null receiver becomes 0 and the lookup
                // finds nothing.
                var key = (uint)vr;
                if (map.contains(key))
                    result = map.at(key);
            }
            return result;
        }

        #endregion
    }
}
