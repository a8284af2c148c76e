using System;
using sdk;
using System.Net.Http;

namespace solnevo
{
    public class MIVENIXWebLogger : WebLogger<MIVENIXWebClient>
    {
        public MIVENIXWebLogger(string? url = null, Action? onDone = null) : base(url, onDone) 
        { 
        }
        public override bool fetchPublicKey()
        { 
            return (_client as MIVENIXWebClient)?.getPubKey() == true && !sdk.Singleton<WebClientSharedSection>.get().PublicKeyRSA.empty(); 
        }

        public override bool fetchAppVersion(string version)
        {
            return (_client as MIVENIXWebClient)?.getAppVersion() == true;
        }

        public override bool send(Json log)
        {
            var result = ((_client as MIVENIXWebClient)?.sendHistory(log, true)) == true;
            if(result == false)
                Invoker.invoke(_fnOnSendFailure);
            return result;            
        }
    }
}
