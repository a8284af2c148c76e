/*
 * Named codes for this client's web API calls, plus a small error code type. OCSAPI wraps an
 * integer held by the Web.API base and converts implicitly to and from int. It gives each code a
 * text name, used only when the base class supplies none. ERROR maps between an integer and a
 * fixed error text in both directions.
 */
using Microsoft.Win32;
using sdk;

namespace solnevo
{
    public class OCSAPI : Web.API
    {
        public const int BEGIN = 0;
        public const int GET_APP_VERSION = 0;
        public const int GET_PUBLIC_KEY = 1;
        public const int HISTORY = 2;
        /// <summary>
        /// COUNT equals HISTORY, the highest code, so it acts as the last index rather than a
        /// number of entries: BEGIN through COUNT inclusive covers all three codes.
        /// </summary>
        public const int COUNT = HISTORY;

        public OCSAPI(int value) : base(value)
        {
        }
        public static OCSAPI create(int value)
        {
            return new OCSAPI(value);
        }

        public override string ToString()
        {
            var content = base.ToString();
            // The base text wins when it is present. Only when it is null or empty does the switch
            // supply a name, and an unlisted code leaves that result unchanged.
            if (content.isNullOrEmpty())
            {
                switch (_value)
                {
                    case GET_APP_VERSION: content = "getappver"; 
                        break;
                    case GET_PUBLIC_KEY: content = "getpubkey";
                        break;
                    case HISTORY: content = "history";
                        break;                    
                }
            }
                
            return content;
        }

        public static implicit operator int(OCSAPI api)
        {
            return api._value;
        }
        public static implicit operator OCSAPI(int code)
        {
            return new OCSAPI(code);
        }

        public struct ERROR
        {
            public const int INVALID = 0;
            public const int REFRESH_INVALID = 1;

            private int _value;
            public ERROR(int value)
            {
                this._value = value;
            }

            public static ERROR create()
            {
                return new ERROR(INVALID);
            }

            /// <summary>
            /// Only the exact text "refresh invalid" maps to REFRESH_INVALID. Any other string,
            /// including "invalid" or null, yields INVALID.
            /// </summary>
            public static ERROR fromString(string content)
            {
                var param = ERROR.create();
                if (content == new ERROR(REFRESH_INVALID).ToString())
                    param._value = REFRESH_INVALID;

                return param;
            }

            /// <summary>
            /// True only for codes above INVALID: REFRESH_INVALID (1) is valid, while 0 and
            /// negative codes are not.
            /// </summary>
            public bool Valid
            { 
                get 
                { 
                    return _value > INVALID;
                } 
            }
            public static implicit operator int(ERROR param)
            {
                return param._value;
            }
            public static implicit operator ERROR(int value)
            {
                return new ERROR(value);
            }
            public static implicit operator ERROR(string content)
            {
                return fromString(content);
            }

            public override string ToString()
            {
                string content = "invalid";
                if (_value == REFRESH_INVALID)
                    content = "refresh invalid";
                return content;
            }
        }
    }
}
