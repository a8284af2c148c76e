/*
 * JSON result of the history request: a success flag plus an auth string. It converts implicitly
 * to and from JSON text through the Json base.
 */
using sdk;

namespace solnevo
{
    public class MIVENIXHistoryRequestResultJson : Json<MIVENIXHistoryRequestResultJson>
    {
        public static implicit operator string(MIVENIXHistoryRequestResultJson json)
        {
            return json.toJsonString();
        }
        public static implicit operator MIVENIXHistoryRequestResultJson(string content)
        {
            return fromJsonString(content);
        }
        public bool result;
        public string auth = "";
    }
}
