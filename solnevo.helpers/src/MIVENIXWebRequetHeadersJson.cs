/*
 * HTTP request headers that add Authorization and Refresh values to whatever header set the base
 * class supplies.
 */
using sdk;
using System.Collections.Generic;

namespace solnevo
{
    public class MIVENIXWebRequetHeadersJson : HttpRequetHeadersJson
    {
        public string Authorization = "";
        public string Refresh = "";

        public MIVENIXWebRequetHeadersJson(string auth, string refresh) : base()
        {
            Authorization= auth;
            Refresh= refresh;
        }

        public override Dictionary<string, string> toStringKeyValues()
        {
            // The base entries are gathered first. The keys come from nameof, so renaming either
            // field changes the header name that is sent.
            return base.toStringKeyValues()
                .add(nameof(Authorization), Authorization)
                .add(nameof(Refresh), Refresh);
        }
    }
}
