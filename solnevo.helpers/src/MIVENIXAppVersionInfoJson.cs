/*
 * Two JSON payloads for the app version request: one carries the version details, and the other
 * wraps a result flag, an error text and an optional version record. Each type converts implicitly
 * to and from its JSON string through the base class's toJsonString and fromJsonString.
 */
using sdk;

namespace solnevo
{
    public class MIVENIXAppVersionInfoJson : Json<MIVENIXAppVersionInfoJson>
    {
        public static implicit operator string(MIVENIXAppVersionInfoJson json)
        {
            return json.toJsonString();
        }
        public static implicit operator MIVENIXAppVersionInfoJson(string content)
        {
            return fromJsonString(content);
        }
        public string Name = "";
        public string Bundle = "";
        public string PrivacyKeeper = "";
        public string WebViewer = "";
    }

    public class MIVENIXAppVersionRequestResultJson : Json<MIVENIXAppVersionRequestResultJson>
    {
        public static implicit operator string(MIVENIXAppVersionRequestResultJson json)
        {
            return json.toJsonString();
        }
        public static implicit operator MIVENIXAppVersionRequestResultJson(string content)
        {
            return fromJsonString(content);
        }

        public bool result;
        public string error = "";
        /// <summary>
        /// Nullable, so callers must check it before reading Name or Bundle.
        /// </summary>
        public MIVENIXAppVersionInfoJson? version;
    }
}
