/*
 * Turns small integer resource indexes into cached WPF resources. SafeBrushMap narrows
 * sdk.SafeDictionary to packed-RGB keys and Brush values. ObjectWindow.changeColor uses it in
 * three steps: it checks contains, adds a brush with set when the key is absent, then reads the
 * brush back with get. RES_BRUSH, RES_URI, RES_IMAGE and RES_COLOR each wrap one Int32 and convert
 * implicitly to and from Int32. Each also converts to a Brush, Uri, BitmapImage or Color by
 * looking up the matching dictionary of the ResourceMap singleton, and gives null or the type's
 * default when the index is absent. RES_FONT keeps only the index with a range check, and RES_URI
 * also maps each index to its image file name.
 */
using System;
using static System.String;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Markup;
using System.Windows.Media.Effects;
using System.Windows.Resources;

namespace solnevo
{
    /// <summary>
    /// Brush cache keyed by packed RGB value. The named get and set default to unlocked, while the
    /// indexer always passes locked.
    /// </summary>
    public class SafeBrushMap : sdk.SafeDictionary<UInt32, Brush>
    {
        /// <summary>
        /// Forwards to the generic base get with the caller's lock flag. ObjectWindow.changeColor
        /// reads with it only after contains or set for the same key, so the key is present there.
        /// </summary>
        public Brush get(UInt32 key, Boolean locked = false)
        {
            return base.get<UInt32, Brush>(key, locked);
		}

        /// <summary>
        /// Forwards key and brush to the generic base set with the caller's lock flag. changeColor
        /// calls it only when contains reports the key absent, so that path creates one brush per
        /// packed RGB value.
        /// </summary>
        public void set(UInt32 key, Brush value, Boolean locked = false)
        {
            base.set<UInt32, Brush>(key, value, locked);
        }

        /// <summary>
        /// contains takes no lock flag, unlike get and set, and forwards straight to the base
        /// check.
        /// </summary>
        public Boolean contains(UInt32 key)
		{
            return base.contains<UInt32, Brush>(key);
		}

        /// <summary>
        /// The indexer always uses locked access, unlike the named methods' default.
        /// </summary>
        public new Brush this[UInt32 key]
        {
            get { return this.get(key, true); }
            set { this.set(key, value, true); }
        }
	}

    /// <summary>
    /// A brush resource index that converts implicitly to and from Int32 and to the cached Brush.
    /// </summary>
    public struct RES_BRUSH
    {
        /// <summary>
        /// These ints are the keys the Brush conversion below looks up in ResourceMap.Brushes;
        /// INVALID marks no brush.
        /// </summary>
        public const Int32 INVALID = -1;
        public const Int32 OBJ_VIEW_ELEMENT = 0;
        public const Int32 OBJ_VIEW_ELEMENT_INVERSE = 1;

        /// <summary>
        /// The raw index; every constructor, factory and conversion reads or writes only this
        /// field.
        /// </summary>
        private Int32 _value;

        public RES_BRUSH(Int32 value)
        {
            this._value = value;
		}

        public static RES_BRUSH create()
		{
            // The default struct has _value 0, which is OBJ_VIEW_ELEMENT rather than INVALID.
            return new RES_BRUSH();
		}

        /// <summary>
        /// With the two Int32 conversions a RES_BRUSH can be built straight from a constant and
        /// passed where an int key is expected, e.g. assigning OBJ_VIEW_ELEMENT_INVERSE gives
        /// _value 1.
        /// </summary>
        public static implicit operator Int32(RES_BRUSH p)
		{
            return p._value;
		}

        /// <summary>
        /// Any Int32 converts, including values with no constant, so an index with no entry only
        /// shows up later as a null Brush.
        /// </summary>
        public static implicit operator RES_BRUSH(Int32 v)
		{
            return new RES_BRUSH(v);
		}

        /// <summary>
        /// Each conversion looks up the singleton's Brushes map again, because the struct holds
        /// only the index and caches nothing.
        /// </summary>
        public static implicit operator Brush(RES_BRUSH p)
		{
            Brush brush;
            // A missing key leaves brush null, so the conversion returns null.
            sdk.Singleton<ResourceMap>.get().Brushes.TryGetValue(p._value, out brush);
            return brush;
		}
	}

    /// <summary>
    /// An image URI index. RES_IMAGE uses the same names with the same numbers, so the two lists
    /// must be changed together.
    /// </summary>
    public struct RES_URI
    {
        /// <summary>
        /// The image indexes run without gaps from 0 to 62, and ToString below has a file name for
        /// each one.
        /// </summary>
        public const Int32 INVALID = -1;
        public const Int32 SPLASH_PNG = 0;
        public const Int32 FIRST_PNG = 1;
        public const Int32 PREV_PNG = 2;
        public const Int32 PLAY_PNG = 3;
        public const Int32 STOP_PNG = 4;
        public const Int32 NEXT_PNG = 5;
        public const Int32 LAST_PNG = 6;
        public const Int32 MASK_ADD_PNG = 7;
        public const Int32 MASK_DEL_PNG = 8;
        public const Int32 MASK_EDIT_PNG = 9;
        public const Int32 MASK_PART_PNG = 10;
        public const Int32 MASK_PART_DEL_PNG = 11;
        public const Int32 MASK_BLOCK_PNG = 12;
        public const Int32 BACK_LOGO_PNG = 13;
        public const Int32 OBJ_SELECT_OFF_PNG = 14;
        public const Int32 OBJ_SELECT_ON_PNG = 15;
        public const Int32 OBJ_SELECT_OFF_DISABLED_PNG = 16;
        public const Int32 OBJ_SELECT_ON_DISABLED_PNG = 17;
        public const Int32 OBJ_SELECT_BLINK_01_PNG = 18;
        public const Int32 OBJ_SELECT_BLINK_02_PNG = 19;
        public const Int32 OBJ_SELECT_BLINK_03_PNG = 20;
        public const Int32 OBJ_SELECT_BLINK_04_PNG = 21;
        public const Int32 CAPTION_MINIMIZE_PNG = 22;
        public const Int32 CAPTION_MAXIMIZE_PNG = 23;
        public const Int32 CAPTION_RESTORE_PNG = 24;
        public const Int32 CAPTION_CLOSE_PNG = 25;
        public const Int32 ICON_IMAGE_PNG = 26;
        public const Int32 CAPTION_BGRND_OVER_PNG = 27;
        public const Int32 CAPTION_BGRND_PRESSED_PNG = 28;
        public const Int32 QUESTION_PNG = 29;
        public const Int32 GOTO_PNG = 30;
        public const Int32 NO_SIGNAL = 31;
        public const Int32 ROBOT = 32;
        public const Int32 BODY = 33;
        public const Int32 RIGHT_HAND = 34;
        public const Int32 LEFT_HAND = 35;
        public const Int32 CLOSE_BLK = 36;
        public const Int32 MINIMIZE_BLK = 37;
        public const Int32 SYSLOG_HEADER_CLOSE = 38;
        public const Int32 SYSLOG_HEADER_MINIMIZE = 39;
        public const Int32 SYSLOG_ICON = 40;
        public const Int32 LOGO = 41;
        public const Int32 ONCLOSE = 42;
        public const Int32 ONSELECT = 43;
        public const Int32 NETWORK = 44;
        public const Int32 NETWORK_LIGHTGREY = 45;
        public const Int32 CARRIER = 46;
        public const Int32 CARRIER_LIGHTGREY = 47;
        public const Int32 DHMB_2 = 48;
        public const Int32 DHMB_2_LIGHTGREY = 49;
        public const Int32 DHMB_3 = 50;
        public const Int32 DHMB_3_LIGHTGREY = 51;
        public const Int32 WIFI_OFF = 52;
        public const Int32 WIFI_OFF_LIGHTGREY = 53;
        public const Int32 WIFI_5 = 54;
        public const Int32 WIFI_5_LIGHTGREY = 55;
        public const Int32 WIFI_6 = 56;
        public const Int32 WIFI_6_LIGHTGREY = 57;
        public const Int32 USB3_1 = 58;
        public const Int32 USB3_1_LIGHTGREY = 59;
        public const Int32 USB3_2 = 60;
        public const Int32 USB3_2_LIGHTGREY = 61;
        public const Int32 USB3_2_2x2 = 62;

        private Int32 _value;

        public RES_URI(Int32 value)
		{
            this._value = value;
		}

        public static RES_URI create()
		{
            // Unlike RES_BRUSH.create, this starts at INVALID.
            return new RES_URI(INVALID);
		}

        /// <summary>
        /// Does the same as the implicit Int32 conversion, as a named factory.
        /// </summary>
        public static RES_URI create(Int32 v)
		{
            return new RES_URI(v);
		}

        public static implicit operator Int32(RES_URI p)
		{
            return p._value;
		}

        public static implicit operator RES_URI(Int32 v)
		{
            return new RES_URI(v);
		}

        /// <summary>
        /// Like the brush conversion, this repeats the lookup in the singleton's Uris map on every
        /// use.
        /// </summary>
        public static implicit operator Uri(RES_URI p)
		{
            Uri uri;
            // A missing key yields a null Uri.
            sdk.Singleton<ResourceMap>.get().Uris.TryGetValue(p._value, out uri);
            return uri;
		}

        /// <summary>
        /// Gives the file name for the index, e.g. PLAY_PNG gives "play.png".
        /// </summary>
        public override String ToString()
		{
            // str stays empty for any index not listed in the switch, and the final return turns
            // that into an empty result.
            String str = "";
            switch (this._value)
			{
                // The file names do not follow the constant names mechanically. The OBJ_ constants
                // become "object", the CAPTION_ constants drop that prefix (CAPTION_CLOSE_PNG
                // gives "close.png"), and MASK_PART_DEL_PNG gives "mask_partdel.png", so a new
                // entry needs its name written out here.
                case SPLASH_PNG			: str = "splash"; break;
                case FIRST_PNG			: str = "first"; break;
                case PREV_PNG			: str = "prev"; break;
                case PLAY_PNG			: str = "play"; break;
                case STOP_PNG			: str = "stop"; break;
                case NEXT_PNG			: str = "next"; break;
                case LAST_PNG			: str = "last"; break;
                case MASK_ADD_PNG		: str = "mask_add"; break;
                case MASK_DEL_PNG		: str = "mask_del"; break;
                case MASK_EDIT_PNG		: str = "mask_edit"; break;
                case MASK_PART_PNG		: str = "mask_part"; break;
                case MASK_PART_DEL_PNG	: str = "mask_partdel"; break;
                case MASK_BLOCK_PNG		: str = "mask_block"; break;
                case BACK_LOGO_PNG		: str = "back_logo"; break;
                case OBJ_SELECT_OFF_PNG : str = "object_select_off"; break;
                case OBJ_SELECT_ON_PNG  : str = "object_select_on"; break;
                case OBJ_SELECT_OFF_DISABLED_PNG :  str = "object_select_off_disabled"; break;
                case OBJ_SELECT_ON_DISABLED_PNG  :  str = "object_select_on_disabled"; break;
                case OBJ_SELECT_BLINK_01_PNG  :  str = "object_select_blink_01"; break;
                case OBJ_SELECT_BLINK_02_PNG  :  str = "object_select_blink_02"; break;
                case OBJ_SELECT_BLINK_03_PNG  :  str = "object_select_blink_03"; break;
                case OBJ_SELECT_BLINK_04_PNG  :  str = "object_select_blink_04"; break;
                case CAPTION_MINIMIZE_PNG : str = "minimize"; break;
                case CAPTION_MAXIMIZE_PNG : str = "maximize"; break;
                case CAPTION_RESTORE_PNG : str = "restore"; break;
                case CAPTION_CLOSE_PNG : str = "close"; break;
                case ICON_IMAGE_PNG : str = "icon_image"; break;
                case CAPTION_BGRND_OVER_PNG : str = "caption_background_over"; break;
                case CAPTION_BGRND_PRESSED_PNG : str = "caption_background_pressed"; break;
                case QUESTION_PNG : str = "question"; break;
                case GOTO_PNG : str = "goto"; break;
                // From here on the constants have no _PNG suffix, yet ".png" is still appended,
                // e.g. NO_SIGNAL gives "no_signal.png".
                case NO_SIGNAL               : str = "no_signal"; break;
                case ROBOT                   : str = "robot"; break;
                case BODY                    : str = "body"; break;
                case RIGHT_HAND              : str = "right_hand"; break;
                case LEFT_HAND               : str = "left_hand"; break;
                case CLOSE_BLK               : str = "close_blk"; break;
                case MINIMIZE_BLK            : str = "minimize_blk"; break;
                case SYSLOG_HEADER_CLOSE     : str = "syslog_header_close"; break;
                case SYSLOG_HEADER_MINIMIZE  : str = "syslog_header_minimize"; break;
                case SYSLOG_ICON             : str = "syslog_icon"; break;
                case LOGO                    : str = "logo"; break;
                case ONCLOSE                 : str = "onclose"; break;
                case ONSELECT                : str = "onselect"; break;
                case NETWORK                 : str = "network"; break;
                case NETWORK_LIGHTGREY       : str = "network_lightgrey"; break;
                case CARRIER                 : str = "carrier"; break;
                case CARRIER_LIGHTGREY       : str = "carrier_lightgrey"; break;
                case DHMB_2                  : str = "dhmb_2"; break;
                case DHMB_2_LIGHTGREY        : str = "dhmb_2_lightgrey"; break;
                case DHMB_3                  : str = "dhmb_3"; break;
                case DHMB_3_LIGHTGREY        : str = "dhmb_3_lightgrey"; break;
                case WIFI_OFF                : str = "wifi_off"; break;
                case WIFI_OFF_LIGHTGREY      : str = "wifi_off_lightgrey"; break;
                case WIFI_5                  : str = "wifi_5"; break;
                case WIFI_5_LIGHTGREY        : str = "wifi_5_lightgrey"; break;
                case WIFI_6                  : str = "wifi_6"; break;
                case WIFI_6_LIGHTGREY        : str = "wifi_6_lightgrey"; break;
                case USB3_1                  : str = "usb3_1"; break;
                case USB3_1_LIGHTGREY        : str = "usb3_1_lightgrey"; break;
                case USB3_2                  : str = "usb3_2"; break;
                case USB3_2_LIGHTGREY        : str = "usb3_2_lightgrey"; break;
                // The highest index, 62, gives "usb3_2_2x2.png".
                case USB3_2_2x2              : str = "usb3_2_2x2"; break;
                default : break;
			}
            // An unknown index gives an empty string rather than a bare ".png".
            return IsNullOrEmpty(str) ? "" : (str + ".png");
        }
    }

    /// <summary>
    /// Index of a decoded image in the singleton's Images map. Its constants stop at NO_SIGNAL
    /// (31), so RES_URI indexes 32 to 62 have no named counterpart here, though valid still accepts
    /// them.
    /// </summary>
    public struct RES_IMAGE
    {
        public const Int32 INVALID = -1;
        public const Int32 SPLASH_PNG = 0;
        public const Int32 FIRST_PNG = 1;
        public const Int32 PREV_PNG = 2;
        public const Int32 PLAY_PNG = 3;
        public const Int32 STOP_PNG = 4;
        public const Int32 NEXT_PNG = 5;
        public const Int32 LAST_PNG = 6;
        public const Int32 MASK_ADD_PNG = 7;
        public const Int32 MASK_DEL_PNG = 8;
        public const Int32 MASK_EDIT_PNG = 9;
        public const Int32 MASK_PART_PNG = 10;
        public const Int32 MASK_PART_DEL_PNG = 11;
        public const Int32 MASK_BLOCK_PNG = 12;
        public const Int32 BACK_LOGO_PNG = 13;
        public const Int32 OBJ_SELECT_OFF_PNG = 14;
        public const Int32 OBJ_SELECT_ON_PNG = 15;
        public const Int32 OBJ_SELECT_OFF_DISABLED_PNG = 16;
        public const Int32 OBJ_SELECT_ON_DISABLED_PNG = 17;
        public const Int32 OBJ_SELECT_BLINK_01_PNG = 18;
        public const Int32 OBJ_SELECT_BLINK_02_PNG = 19;
        public const Int32 OBJ_SELECT_BLINK_03_PNG = 20;
        public const Int32 OBJ_SELECT_BLINK_04_PNG = 21;
        public const Int32 CAPTION_MINIMIZE_PNG = 22;
        public const Int32 CAPTION_MAXIMIZE_PNG = 23;
        public const Int32 CAPTION_RESTORE_PNG = 24;
        public const Int32 CAPTION_CLOSE_PNG = 25;
        public const Int32 ICON_IMAGE_PNG = 26;
        public const Int32 CAPTION_BGRND_OVER_PNG = 27;
        public const Int32 CAPTION_BGRND_PRESSED_PNG = 28;
        public const Int32 QUESTION_PNG = 29;
        public const Int32 GOTO_PNG = 30;
        public const Int32 NO_SIGNAL = 31;

        private Int32 _value;

        public RES_IMAGE(Int32 value)
		{
            this._value = value;
		}

        /// <summary>
        /// Any non-negative value passes; there is no upper bound here.
        /// </summary>
        public static Boolean valid(Int32 value)
		{
            // INVALID and every other negative value fail; for example 31 and 100 both pass, since
            // no upper bound is applied.
            return value > -1;
		}

        public static RES_IMAGE create()
		{
            // The default struct has _value 0, which is SPLASH_PNG.
            return new RES_IMAGE();
		}

        public static implicit operator Int32(RES_IMAGE p)
		{
            return p._value;
		}

        public static implicit operator RES_IMAGE(Int32 v)
		{
            return new RES_IMAGE(v);
		}

        /// <summary>
        /// An index from create() is 0, so it converts to whatever image the map holds under
        /// SPLASH_PNG, or null if there is none.
        /// </summary>
        public static implicit operator BitmapImage(RES_IMAGE p)
		{
            BitmapImage image;
            // A missing key yields a null image.
            sdk.Singleton<ResourceMap>.get().Images.TryGetValue(p._value, out image);
            return image;
		}

        /// <summary>
        /// The hash is the index itself, so equal indexes hash alike.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return _value;
        }
    }

    /// <summary>
    /// Font slot index with a range check; unlike the other structs it has no conversion to a
    /// resource object, only to and from Int32.
    /// </summary>
    public struct RES_FONT
    {
        public const Int32 INVALID = -1;
        public const Int32 TITLE = 0;
        public const Int32 TIME = 1;
        public const Int32 STATUS = 2;
        public const Int32 PROFILE = 3;
        public const Int32 FRAME_NUM = 4;
        public const Int32 WATERMARK = 5;
        /// <summary>
        /// The names ScreenPane gives the title, time and frame-number fonts.
        /// </summary>
        public const Int32 CHANNEL = TITLE;
        /// <summary>
        /// TIMESTAMP equals TIME (1) and FRAME_NUMBER equals FRAME_NUM (4), so they name existing
        /// slots and do not raise COUNT above 6.
        /// </summary>
        public const Int32 TIMESTAMP = TIME;
        public const Int32 FRAME_NUMBER = FRAME_NUM;
        /// <summary>
        /// COUNT is one past the last font and serves as the exclusive bound for valid.
        /// </summary>
        public const Int32 COUNT = 6;

        private Int32 _value;

        public RES_FONT(Int32 value)
		{
            this._value = value;
		}

        /// <summary>
        /// Starts at INVALID, so a fresh RES_FONT reports Valid as false until it is given an
        /// index.
        /// </summary>
        public static RES_FONT create()
		{
            return new RES_FONT(INVALID);
		}

        /// <summary>
        /// For example, -1 (INVALID) and 6 (COUNT) both fail, while 5 (WATERMARK) passes.
        /// </summary>
        public static Boolean valid(Int32 v)
		{
            // Valid fonts are 0 to COUNT-1, i.e. 0 to 5.
            return sdk.INDEX.valid(v, COUNT);
		}

        /// <summary>
        /// Instance form of the static check, applied to the wrapped index.
        /// </summary>
        public Boolean Valid
		{
            get
			{
                return valid(this._value);
			}
		}

        public static implicit operator RES_FONT(Int32 v)
		{
            return new RES_FONT(v);
		}

        public static implicit operator Int32(RES_FONT f)
		{
            return f._value;
		}

        /// <summary>
        /// As with RES_IMAGE, the hash is the index itself.
        /// </summary>
        public override Int32 GetHashCode()
		{
            return _value;
		}
	}

    /// <summary>
    /// Index into the singleton's Colors map. Unlike RES_FONT and RES_URI it has neither a range
    /// check nor a ToString, so a bad index shows up only in the result of the Color conversion.
    /// </summary>
    public struct RES_COLOR
    {
        public const Int32 INVALID = -1;
        public const Int32 TRANSPARENT = 0;
        public const Int32 REVERSE_CLEARING = 1;
        public const Int32 PRIVACY_ZONE = 2;
        public const Int32 OSD_FRAME_INFO = 3;
        public const Int32 SELECTED_MASK_INNER_EDGES = 4;

        private Int32 _value;

        public RES_COLOR(Int32 value)
		{
            this._value = value;
		}

        /// <summary>
        /// Starts at INVALID, like RES_URI and RES_FONT, whereas RES_BRUSH and RES_IMAGE start at
        /// 0.
        /// </summary>
        public static RES_COLOR create()
		{
            return new RES_COLOR(INVALID);
		}

        public static implicit operator Int32(RES_COLOR p)
		{
            return p._value;
		}

        public static implicit operator RES_COLOR(Int32 v)
		{
            return new RES_COLOR(v);
		}

        public static implicit operator Color(RES_COLOR p)
		{
            Color color = Colors.Black;
            // TryGetValue always assigns its out argument, so on a miss the result is the default
            // of Color rather than the Black set above.
            sdk.Singleton<ResourceMap>.get().Colors.TryGetValue(p._value, out color);
            return color;
		}
	}
}
