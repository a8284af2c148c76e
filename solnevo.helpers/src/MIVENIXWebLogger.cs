/*
 * Adapts the generic web logger to MIVENIXWebClient by casting its client in each override. When
 * the client is not that type, every operation returns false and the serial is only passed to the
 * base.
 */
using Newtonsoft.Json.Linq;
using System;
using sdk;

// basic
using MIVENIXWebClient = solnevo.MIVENIXWebClient;

namespace solnevo
{
	public class MIVENIXWebLogger: WebLogger<MIVENIXWebClient>
	{
		// constructor / destructor
		public MIVENIXWebLogger(string url = null, Action onDone = null) : base(url, onDone){}


		// operations
		// set machine number
		public override WebLogger setSerialNumber(string serial)
		{
			var client = this._client as MIVENIXWebClient;
			if(client != null)
				client.Serial = serial;

			return base.setSerialNumber(serial);
		}

		// the key counts only when the service handed out a non-empty one
		public override bool fetchPublicKey()
		{
			// Both the request must be handled and the singleton must then hold a non-empty public
			// key.
			return ((this._client as MIVENIXWebClient)?.getPubKey() ?? false) && !sdk.Singleton<WebClientSharedSection>.get().PublicKeyRSA.empty();
		}
		public override bool fetchAppVersion(string version = null)
		{
			return (this._client as MIVENIXWebClient)?.getAppVersion() ?? false;
		}
		public override bool send(Json log)
		{
			var client = this._client as MIVENIXWebClient;
			// History logs are always asked to be encrypted, and a failure invokes the failure
			// callback before false is returned.
			bool handled = client?.sendHistory(log, true) ?? false;
			if(!handled)
				sdk.Invoker.invoke(this._fnOnSendFailure);

			return handled;
		}
	}
}
