using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Net;
using sdk;

// enum
using Api = solnevo.BTYPE;
using EF = solnevo.OCSAPI.ERROR;
// json
using BTypeAppVersionInfoJson			= solnevo.BTypeAppVersionInfoJson;
using BTypeAppVersionRequestResultJson	= solnevo.BTypeAppVersionRequestResultJson;
using BTypePublicKeyRequestResultJson	= solnevo.BTypePublicKeyRequestResultJson;
using BTypeLogSendRequestResultJson		= solnevo.BTypeLogSendRequestResultJson;
using BTypeWebRequetHeadersJson			= solnevo.BTypeWebRequetHeadersJson;
using EncryptedRequestArgumentJson		= solnevo.EncryptedRequestArgumentJson;
// basic
using CollectionExtension	= sdk.CollectionExtension;
using GeneralExtension		= sdk.GeneralExtension;
using ArrayExtension		= sdk.ArrayExtension;
using MathExtension			= sdk.MathExtension;
// profile
using Profile				= sdk.Profile;

namespace solnevo
{
	/// <summary>
	/// BType WebClient
	/// </summary>
	public class BTypeWebClient: WebClient
	{
		// client id
		string _xAccessToken = "";
		public string Serial
		{
			get => _serial;
			set => _serial = value;
		}
		public string XAccessToken
		{
			get => _xAccessToken;
			set => _xAccessToken = value;
		}

		private string _serial = "";

		// constructors
		public BTypeWebClient(string url):base(url, 5000)
		{
		}

		// constructors
		public BTypeWebClient():this((string)null)
		{
		}

		// API implementation
		protected override void addRequestHeaders(HttpRequestHeaders headers)
		{
			if(headers != null)
			{
				headers.Add("x-access-token", XAccessToken);
			}
		}

		public override bool send(int api, string args="", JObject header = null, int method = (int)Method.POST, int media = (int)Media.JSON)
		{
			return send(new BTYPE(api).ToString(), args, header, method, media, api);
		}

		public override bool onReceivedResult(HttpResponseMessage response, int api = -1)
		{
			bool handled = false;

			if(response != null)
			{
				Profile.printWeb(-1, "BTypeWebClient - request {0} response status : {1}", BTYPE.create(api).ToString() ?? "", response.StatusCode.ToString());
				handled = response?.IsSuccessStatusCode ?? false;
				Task<string> task = response.Content.ReadAsStringAsync();
				task.Wait();
				string jstext = task.Result;
				if(handled)
				{
					switch(api)
					{
					case Api.GET_APP_VERSION:
						onResponseGetAppVersion(jstext);
						break;
					case Api.GET_PUBLIC_KEY:
						onResponseGetPublicKey(jstext);
						break;
					case Api.LOG_SEND:
						onResponseLogSend(jstext);
						break;
					};

					// B Type Web Server 의 Auth 는 공개키 정보를 요청했을 때 access token 값을 sha256 화한 결과이다.
					if (api == Api.GET_PUBLIC_KEY)
					{
						string accessSHA256Hash = ArrayExtension.toHexString(CryptoExtension.hashSHA256(Encoding.UTF8.GetBytes(this.XAccessToken)));
						string localServerAuth = Singleton<WebClientSharedSection>.get().Auth.ToUpper();
						handled = accessSHA256Hash == localServerAuth;
					}
				}
				else
				{
					string error_content = "";
					if (response.StatusCode == HttpStatusCode.Unauthorized)
					{
						JObject json_info = (JObject)JsonConvert.DeserializeObject(jstext, Json.SerializeSetting);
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

		public bool getAppVersion(string version)
		{
			bool handled = false;

			if (!GeneralExtension.isNullOrEmpty(BaseURL))
			{
				var api = Api.GET_APP_VERSION;
				var args = new BTypeAppVersionInfoJson();
				args.version = version;

				var req = new HttpPostRequestJson(string.Format("{0}{1}", BaseURL, new BTYPE(api).ToString()), args, Headers);
				handled = sendByPost(req, api);
			}

			return handled;
		}

		public bool getPubKey()
		{
			bool handled = false;

			if (!GeneralExtension.isNullOrEmpty(BaseURL))
			{
				var api = Api.GET_PUBLIC_KEY;
				var req = new HttpGetRequestJson(string.Format("{0}{1}", BaseURLRaw, new BTYPE(api).ToString()), null, Headers);
				handled = sendByGet(req, api);
			}

			return handled;
		}

		public bool sendHistory(Json arg, bool encrypt = true)
		{
			bool handled = false;

			if (!GeneralExtension.isNullOrEmpty(BaseURL) && arg != null)
			{
				var api = Api.LOG_SEND;
				var req = new HttpPostRequestJson(string.Format("{0}{1}", BaseURL, new BTYPE(api).ToString()), arg, Headers);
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
				info.enc_key = CryptoExtension.encryptRSA(config.PrivateKeyInfo.toJsonString(false), config.PublicKeyRSA, !config.RSAEncryptionOption.not_use_oaep).toBase64();
                info.enc_opt = config.RSAEncryptionOption;
            }
            return info;
		}


		/*
		 *	private methods
		 */ 
		protected void onResponseGetAppVersion(BTypeAppVersionRequestResultJson json)
		{
			Profile.printWeb(-1, "BTypeWebCllient.onResponseGetAppVersion - {0}", json?.toJsonString(false) ?? "");

			if (json != null)
			{
				var config = Singleton<WebClientSharedSection>.get();
				config.RemoteAppVersion = json.latestVersion;
			}
		}

		protected void onResponseGetPublicKey(BTypePublicKeyRequestResultJson json)
		{
			Profile.printWeb(-1, "BTypeWebCllient.onResponseGetPublicKey - {0}", json?.toJsonString(false) ?? "");

			if (json != null)
			{
				var config = Singleton<WebClientSharedSection>.get();
				config.Auth = json.authKey;
			}
		}

		protected void onResponseLogSend(BTypeLogSendRequestResultJson json)
		{
			Profile.printWeb(-1, "BTypeWebCllient.onResponseSendLog - {0}", json?.toJsonString(false) ?? "");
		}

		/* properties */
		private BTypeWebRequetHeadersJson Headers => new BTypeWebRequetHeadersJson(XAccessToken);
	}
}
