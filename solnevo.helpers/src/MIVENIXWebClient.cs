/*
 * Talks to the MIVENIX server with hybrid encryption and routes its replies into the shared
 * WebClientSharedSection singleton. getPubKey and getAppVersion POST unencrypted requests.
 * sendHistory AES-encrypts its payload and RSA-wraps the AES key info with the server's public
 * key. onReceivedResult reads each reply synchronously and decrypts an "enc_packet" with the same
 * AES key and IV. It then dispatches by API code to a handler that stores the key, versions or new
 * auth token in the singleton. Later requests read that state, so the public key must be fetched
 * before history is sent encrypted.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Net;
using sdk;

// enum
using Api = solnevo.OCSAPI;
using EF = solnevo.OCSAPI.ERROR;
// json
using MIVENIXHistoryRequestResultJson		= solnevo.MIVENIXHistoryRequestResultJson;
using MIVENIXWebRequetHeadersJson			= solnevo.MIVENIXWebRequetHeadersJson;
using EncryptedRequestArgumentJson		= solnevo.EncryptedRequestArgumentJson;
using MIVENIXAppVersionRequestResultJson	= solnevo.MIVENIXAppVersionRequestResultJson;
using MIVENIXPublicKeyRequestResultJson		= solnevo.MIVENIXPublicKeyRequestResultJson;
// basic
using CollectionExtension	= sdk.CollectionExtension;
using GeneralExtension		= sdk.GeneralExtension;
using ArrayExtension		= sdk.ArrayExtension;
using MathExtension			= sdk.MathExtension;
using Profile				= sdk.Profile;

namespace solnevo
{
	/// <summary>
	/// MIVENIX 서버 WebClient
	/// </summary>
	public class MIVENIXWebClient: WebClient
	{
		// params
		string Auth    => Singleton<WebClientSharedSection>.get().Auth;
		/// <summary>
		/// Both tokens are read from the singleton on every access, so a token replaced by
		/// onResponseHistory shows up in the next request's headers.
		/// </summary>
		string Refresh => Singleton<WebClientSharedSection>.get().Refresh;

		// client id
		public string Serial
		{
			get => _serial;
			set => _serial = value;
		}

		private byte[] _auth, _refresh, _public, _private;
		private string _serial = "";

		// constructors
		public MIVENIXWebClient(string url):base(url, 5000)
		{
		}

		// constructors
		public MIVENIXWebClient():this((string)null)
		{
		}

		// API implementation
		protected override void addRequestHeaders(HttpRequestHeaders headers)
		{
			if(headers != null)
			{
				headers.Add("Authorization", string.Format("Bearer {0}", Auth));
				headers.Add("Refresh", Refresh);
			}
		}

		public override bool send(int api, string args="", JObject header = null, int method = (int)Method.POST, int media = (int)Media.JSON)
		{
			// The numeric code is turned into its path text, and the code is also passed on as the
			// last argument.
			return send(new OCSAPI(api).ToString(), args, header, method, media, api);
		}

		public override bool onReceivedResult(HttpResponseMessage response, int api = -1)
		{
			bool handled = false;

			if(response != null)
			{
				Profile.printWeb(-1, "MIVENIXWebClient - request {0} response status : {1}", Api.create(api).ToString() ?? "", response.StatusCode.ToString());

				handled = response?.IsSuccessStatusCode ?? false;
				// Blocks the calling thread until the whole body is read; the body is needed in
				// both branches below.
				Task<string> task = response.Content.ReadAsStringAsync();
				task.Wait();
				string jstext = task.Result;
				if(handled)
				{
					JObject json_info = (JObject)JsonConvert.DeserializeObject(jstext, Json.SerializeSetting);

					// A reply without a non-empty "enc_packet" is handled as plain JSON; otherwise
					// the decrypted UTF-8 text replaces jstext before dispatch.
					if(json_info != null && json_info.ContainsKey("enc_packet"))
					{
						string enc_packet = (string)json_info["enc_packet"];
						if(!enc_packet.isNullOrEmpty())
						{
							WebClientSharedSection web_config = Singleton<WebClientSharedSection>.get();
							string json = CryptoExtension.decryptAES256(enc_packet, web_config.PrivateKeyAes256, web_config.PrivateIVAes256).utf8BytesToString();
							Profile.printWeb(3, "MIVENIXWebClient.onReceivedResult json: {0}", json);
							jstext = json;
						}
					}

					// Codes with no case here still count as handled when the status was a
					// success.
					switch(api)
					{
					case Api.GET_APP_VERSION:
						onResponseGetAppVersion(jstext);
						break;
					case Api.GET_PUBLIC_KEY:
						onResponseGetPublicKey(jstext);
						break;
					case Api.HISTORY:
						onResponseHistory(jstext);
						break;
					};
				}
				else
				{
					string error_content = "";
					if (response.StatusCode == HttpStatusCode.Unauthorized)
					{
						JObject json_info = (JObject)JsonConvert.DeserializeObject(jstext, Json.SerializeSetting);
						// Only a 401 whose body has "result_jwt" false and an "error" field is
						// inspected, and only a valid REFRESH_INVALID error is copied into
						// error_content; everything else logs an empty string.
						if (json_info != null && json_info.ContainsKey("result_jwt") && !(bool)json_info["result_jwt"] && json_info.ContainsKey("error"))
						{
							string error = (string)json_info["error"];
							EF error_type = (EF)error;
							if(error_type.Valid)
							{
								switch (error_type)
								{
								case EF.REFRESH_INVALID: 
									error_content = error;
									break;
								};
							}
						}
					}
					Profile.printWeb(-1, "error content : {0}", error_content);
				}
			}

			return handled;
		}

		public bool getAppVersion()
		{
			bool handled = false;

			if(!GeneralExtension.isNullOrEmpty(BaseURL))
			{
				var api = Api.GET_APP_VERSION;
				// Sent with a null body and freshly built headers. With no BaseURL, nothing is
				// sent and false is returned.
				var req = new HttpPostRequestJson(string.Format("{0}{1}", BaseURL, new OCSAPI(api).ToString()), null, Headers);
				handled = sendByPost(req, api);
			}

			return handled;
		}

		public bool getPubKey()
		{
			bool handled = false;

			if(!GeneralExtension.isNullOrEmpty(BaseURL))
			{
				var api = Api.GET_PUBLIC_KEY;
				var req = new HttpPostRequestJson(string.Format("{0}{1}", BaseURL, new OCSAPI(api).ToString()), null, Headers);
				handled = sendByPost(req, api);
			}

			return handled;
		}

		public bool sendHistory(Json arg, bool encrypt = true)
		{
			bool handled = false;

			// Without a public key, or with encrypt false, the history is sent in plain form.
			if (encrypt && Singleton<WebClientSharedSection>.get().PublicKeyRSA != null)
			{
				var json = arg.toJsonString();
				arg = encryptParam(json);
			}

			// encryptParam returns null for an empty JSON string, and then no request is made and
			// false is returned.
			if (!GeneralExtension.isNullOrEmpty(BaseURL) && arg != null)
			{
				var api = Api.HISTORY;
				
				// POST
				var req = new HttpPostRequestJson(string.Format("{0}{1}", BaseURL, new OCSAPI(api).ToString()), arg, Headers);
				handled = sendByPost(req, api);
			}

			return handled;
		}

		public EncryptedRequestArgumentJson encryptParam(string param)
		{
			EncryptedRequestArgumentJson info = null;
			var config = Singleton<WebClientSharedSection>.get();
			if (config != null && !GeneralExtension.isNullOrEmpty(param))
			{
				info = new EncryptedRequestArgumentJson();
				info.enc_packet = CryptoExtension.encryptAES256(param, config.PrivateKeyAes256, config.PrivateIVAes256).toBase64();
				// The AES key info is serialized to JSON and RSA-encrypted with the server key.
				// OAEP padding is used unless the option's not_use_oaep flag is set, and the
				// option itself is sent as enc_opt.
				info.enc_key = CryptoExtension.encryptRSA(config.PrivateKeyInfo.toJsonString(), config.PublicKeyRSA, !config.RSAEncryptionOption.not_use_oaep).toBase64();
                info.enc_opt = config.RSAEncryptionOption;
			}
			return info;
		}


		/*
		 *	private methods
		 */ 
		protected void onResponseGetAppVersion(MIVENIXAppVersionRequestResultJson json)
		{
			Profile.printWeb(-1, "MIVENIXWebCllient.onResponseGetAppVersion - {0}", json?.toJsonString() ?? "");

			if(json!=null && json.result)
			{
				WebClientSharedSection config = Singleton<WebClientSharedSection>.get();
				// A result without a version object stores null for both values.
				config.RemoteAppVersion = json.version?.PrivacyKeeper;
				config.RemoteBundleVersion = json.version?.Bundle;
			}
		}

		protected void onResponseGetPublicKey(MIVENIXPublicKeyRequestResultJson json)
		{
			Profile.printWeb(-1, "MIVENIXWebCllient.onResponseGetPublicKey - {0}", json?.toJsonString() ?? "");

			if(json != null && json.result)
			{
				WebClientSharedSection config = Singleton<WebClientSharedSection>.get();
				// Storing the key text's UTF-8 bytes is what enables encryption in sendHistory
				// from then on.
				config.PublicKeyRSA = StringEncoding.stringToUTF8Bytes(json.key);
			}
		}

		protected void onResponseHistory(MIVENIXHistoryRequestResultJson json)
		{
			Profile.printWeb(-1, "MIVENIXWebCllient.onResponseHistory - {0}", json?.toJsonString() ?? "");

			if(json != null && json.result)
			{
				WebClientSharedSection config = Singleton<WebClientSharedSection>.get();
				if(config!=null)
				{
					// The returned token becomes the Bearer value for every later request.
					config.Auth = json.auth;
				}
			}
		}

		/* properties */
		private MIVENIXWebRequetHeadersJson Headers => new MIVENIXWebRequetHeadersJson( string.Format("Bearer {0}", Auth), Refresh);
	}
}
