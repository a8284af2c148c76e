using Newtonsoft.Json.Linq;
using System;

// basic
using BTypeWebClient = solnevo.BTypeWebClient;

namespace solnevo
{
	public class BTypeWebLogger: WebLogger<BTypeWebClient>
	{
		// constructor / destructor
		public BTypeWebLogger(string url = null, Action onDone = null) : base(url, onDone){}


		// operations
		public override WebLogger setAccessToken(string token)
		{
			var client = this._client as BTypeWebClient;
			if (client != null)
				client.XAccessToken = token;
			
			return base.setAccessToken(token);
		}

		public override bool fetchPublicKey()
		{
			return (this._client as BTypeWebClient)?.getPubKey() ?? false;
		}
		public override bool fetchAppVersion(string version = null)
		{
			return (this._client as BTypeWebClient)?.getAppVersion(version) ?? false;
		}
		public override bool send(Json log)
		{
			var client = this._client as BTypeWebClient;
			bool handled = client?.sendHistory(log) ?? false;
			if(!handled)
				sdk.Invoker.invoke(this._fnOnSendFailure);

			return handled;
		}
	}
}
