/*
 * JSON record of a web service endpoint: its port and its IP as text.
 */
using System.Net.WebSockets;
using sdk;

namespace solnevo
{
    public class MIVENIXWebServiceInfoJson : Json<MIVENIXWebServiceInfoJson>
    {
        public int port;
        public string ip = "";
    }
}
