using System.Collections.Generic;
using sdk;

namespace solnevo
{
	/// <summary>
	/// Base of the JSON bodies: serialized as they are by Newtonsoft.Json, with the key/value form the
	/// headers use.
	/// </summary>
	public class Json
	{
		public static Newtonsoft.Json.JsonSerializerSettings SerializeSetting { get; } = new Newtonsoft.Json.JsonSerializerSettings();

		public Json()
		{
		}

		public string toJsonString(bool indented = false)
		{
			return Newtonsoft.Json.JsonConvert.SerializeObject(this, indented ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None, SerializeSetting);
		}

		public virtual Dictionary<string, string> toStringKeyValues()
		{
			return new Dictionary<string, string>();
		}
	}

	public class Json<T> : Json where T : Json<T>
	{
		// null for empty content
		public static T fromJsonString(string content)
		{
			return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(content ?? "", SerializeSetting);
		}
	}

	// general request headers
	public class BTypeWebRequetHeadersJson: HttpRequetHeadersJson
	{
		[Newtonsoft.Json.JsonProperty(PropertyName = "x-access-token")] public string XAccessToken = "";
		public BTypeWebRequetHeadersJson(string xAccessToken)
		{
			XAccessToken = xAccessToken;
		}
		public override Dictionary<string, string> toStringKeyValues()
		{
			return base.toStringKeyValues().add("x-access-token", XAccessToken);
		}
	}


	// app version info json
	public class BTypeAppVersionInfoJson: Json<BTypeAppVersionInfoJson>
	{
		// operator
		public static implicit operator string(BTypeAppVersionInfoJson json)
		{
			return json.toJsonString();
		}
		public static implicit operator BTypeAppVersionInfoJson(string content)
		{
			return fromJsonString(content);
		}

		public string version = "";
	};


	// app version request result info json
	public class BTypeAppVersionRequestResultJson : Json<BTypeAppVersionRequestResultJson>
	{
		// operator
		public static implicit operator string(BTypeAppVersionRequestResultJson json)
		{
			return json.toJsonString();
		}
		public static implicit operator BTypeAppVersionRequestResultJson(string content)
		{
			return fromJsonString(content);
		}

		public string latestVersion = "";
	};

	// app log send info json
	public class BTypeLogSendRequestResultJson : Json<BTypeLogSendRequestResultJson>
	{
		public bool result;

		// operator
		public static implicit operator string(BTypeLogSendRequestResultJson json)
		{
			return json.toJsonString();
		}
		public static implicit operator BTypeLogSendRequestResultJson(string content)
		{
			return fromJsonString(content);
		}

		public string auth = "";
	};

	// public key request result info json
	public class BTypePublicKeyRequestResultJson: Json<BTypePublicKeyRequestResultJson>
	{
		// operator
		public static implicit operator string(BTypePublicKeyRequestResultJson json)
		{
			return json.toJsonString();
		}
		public static implicit operator BTypePublicKeyRequestResultJson(string content)
		{
			return fromJsonString(content);
		}

		public int code = -1;
		public string message = "";
		public string authKey = "";
	};


	public class ContentBodyJson: Json<ContentBodyJson>
	{
		public string proc = "append";
		public string data = "";

		public ContentBodyJson(Json dataJson = null)
		{
			this.data = dataJson?.toJsonString() ?? "";
		}
		public ContentBodyJson() : this((Json)null)
		{
		}
	}

	public class ContentBodyDataJson: Json<ContentBodyDataJson>
	{
		public string r_serial = "";
		public string info = "";

		public ContentBodyDataJson(Json infoJson = null, string serial = null)
		{
			this.info = infoJson?.toJsonString() ?? "";
			this.r_serial = serial ?? "";
		}
		public ContentBodyDataJson() : this((Json)null, "")
		{
		}
	}


	public class KeyInformationJson: Json<KeyInformationJson>
	{
		public override Dictionary<string, string> toStringKeyValues()
		{
			return base.toStringKeyValues()
				.add("pk", this.pk)
				.add("iv", this.iv);
		}
		public string pk = "";
		public string iv = "";
	}

	public class EncryptionOptionJson: Json<EncryptionOptionJson>
	{
		public bool not_use_oaep		= false;
		public bool not_use_oaephash	= false;
		public override Dictionary<string, string> toStringKeyValues()
		{
			return base.toStringKeyValues()
				.add("not_use_oaep", this.not_use_oaep.ToString())
				.add("not_use_oaephash", this.not_use_oaephash.ToString());
		}
	}

	// 암호화 전송 Web json
	public class EncryptedRequestArgumentJson: Json<EncryptedRequestArgumentJson>
	{
		public EncryptedRequestArgumentJson() { }
        public override Dictionary<string, string> toStringKeyValues()
        {
            return base.toStringKeyValues()
                .add("enc_packet", this.enc_packet)
                .add("enc_key", this.enc_key)
                .add("enc_opt", this.enc_opt?.toJsonString() ?? "");
        }

        public string enc_packet = "";
        public string enc_key = "";
        public Json enc_opt;
    }

	// 공통 헤더
	public class MIVENIXAuthJson: Json<MIVENIXAuthJson>
	{
		public string auth = "";
		public string refresh = "";
	}


	public class MIVENIXProtocolParamJson: Json<MIVENIXProtocolParamJson>
	{
		public MIVENIXWebServiceInfoJson besvr;
		public MIVENIXUserInfo usr_info;
		public MIVENIXAuthJson jwt;
	}

	public class MIVENIXUserInfo: Json<MIVENIXUserInfo>
	{
		public static implicit operator MIVENIXUserInfo(string json)
		{
			return fromJsonString(json);
		}
		public static implicit operator string(MIVENIXUserInfo info)
		{
			return info.toJsonString();
		}

		public string id = "";
	}
}
