/*
 * JSON result of the public key request, holding a success flag and the key as text. Implicit
 * operators turn it into a JSON string and back.
 */
using sdk;

namespace solnevo
{
    public class MIVENIXPublicKeyRequestResultJson : Json<MIVENIXPublicKeyRequestResultJson>
    {
        public static implicit operator string(MIVENIXPublicKeyRequestResultJson json)
        {
            return json.toJsonString();
        }
        public static implicit operator MIVENIXPublicKeyRequestResultJson(string content)
        {
            return fromJsonString(content);
        }
        public bool result;
        public string key = "";
    }
}
