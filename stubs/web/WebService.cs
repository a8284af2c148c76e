// Stands in for the two audit-log web services the program's web clients post to (solnevo.helpers):
//   BType   (BTypeWebClient):   POST version, GET getAuthKey, POST log/send
//   MIVENIX (MIVENIXWebClient): POST getappver, POST getpubkey, POST history
// It serves them on 127.0.0.1 at the base URL the clients read from the setting (Preference.WebServiceUrl
// or the clip's user data), holds an RSA key pair, hands out the public key as PEM (what
// CryptoExtension.readPemFromString parses), opens the envelope MIVENIX sends (EncryptedRequestArgumentJson:
// enc_key = RSA of {"pk","iv"} hex AES key and IV, enc_packet = AES-256-CBC/PKCS7 of the log), keeps what
// it receives in memory and answers as the clients' result types expect. It can refuse as the clients'
// error paths handle it: a service error (500), a token it does not accept (401 with result_jwt false and
// "refresh invalid") and, for BType, an auth key that is not the SHA-256 of the access token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace WebServiceStandIn
{
	/// <summary>One request as the service received it. Opened is the log inside an envelope, else the body.</summary>
	public sealed record Received(string Method, string Path, IReadOnlyDictionary<string, string> Headers, string Body, string Opened);

	public sealed class WebService : IDisposable
	{
		private readonly RSA _rsa = RSA.Create(2048);
		private readonly List<Received> _received = new List<Received>();
		private HttpListener _listener;
		private Thread _thread;

		/// <summary>Port 0 takes a free port.</summary>
		public WebService(int port = 0)
		{
			Port = port;
		}

		public int Port { get; private set; }
		/// <summary>The value for the setting the clients read.</summary>
		public string BaseUrl => string.Format("http://127.0.0.1:{0}/", Port);
		public string PublicKeyPem => _rsa.ExportSubjectPublicKeyInfoPem();

		// answers
		public string AppVersion { get; } = "1.0.0.0";
		public string BundleVersion { get; } = "1.0.0.0";
		/// <summary>When set, the only x-access-token (BType) or Bearer token (MIVENIX) accepted; history answers it as the new auth.</summary>
		public string Token { get; set; }
		/// <summary>Every request is answered 500.</summary>
		public bool Refuse { get; set; }
		/// <summary>BType getAuthKey answers a key that is not the SHA-256 of the access token.</summary>
		public bool WrongAuthKey { get; set; }

		public IReadOnlyList<Received> Requests
		{
			get { lock (_received) return _received.ToArray(); }
		}

		public WebService start()
		{
			if (Port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				Port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			_listener = new HttpListener();
			_listener.Prefixes.Add(BaseUrl);
			_listener.Start();
			_thread = new Thread(serve) { IsBackground = true, Name = "WebServiceStandIn" };
			_thread.Start();
			return this;
		}

		public void stop()
		{
			try { _listener?.Stop(); _listener?.Close(); } catch (Exception) { }
			_thread?.Join(2000);
			_listener = null;
			_thread = null;
		}

		public void Dispose()
		{
			stop();
			_rsa.Dispose();
		}

		private void serve()
		{
			var listener = _listener;
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { break; }
				try { handle(context); }
				catch (Exception e) { reply(context, 500, new JsonObject { ["error"] = e.Message }); }
			}
		}

		private void handle(HttpListenerContext context)
		{
			var request = context.Request;
			string body;
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				body = reader.ReadToEnd();
			var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string key in request.Headers.AllKeys)
				headers[key] = request.Headers[key];
			string path = request.Url.AbsolutePath;

			byte[] aesKey = null, aesIV = null;
			string opened = body;
			try
			{
				if (path.EndsWith("/history"))
					opened = open(body, out aesKey, out aesIV);
			}
			catch (Exception)
			{
				opened = null;
			}
			lock (_received)
				_received.Add(new Received(request.HttpMethod, path, headers, body, opened));

			if (opened == null)
				reply(context, 400, new JsonObject { ["error"] = "envelope can't be opened" });
			else if (Refuse)
				reply(context, 500, new JsonObject { ["error"] = "service error" });
			if (opened == null || Refuse)
				return;
			headers.TryGetValue("x-access-token", out var accessToken);
			headers.TryGetValue("Authorization", out var authorization);
			string bearer = (authorization != null && authorization.StartsWith("Bearer") ? authorization.Substring(6) : authorization ?? "").Trim();
			bool mivenix = path.EndsWith("/getappver") || path.EndsWith("/getpubkey") || path.EndsWith("/history");
			if (Token != null && (mivenix ? bearer : accessToken) != Token)
			{
				reply(context, 401, new JsonObject { ["result_jwt"] = false, ["error"] = "refresh invalid" });
				return;
			}

			if (path.EndsWith("/version") && request.HttpMethod == "POST")
				reply(context, 200, new JsonObject { ["latestVersion"] = AppVersion });
			else if (path.EndsWith("/getAuthKey") && request.HttpMethod == "GET")
			{
				string hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes((accessToken ?? "") + (WrongAuthKey ? "-" : ""))));
				reply(context, 200, new JsonObject { ["code"] = 0, ["message"] = "", ["authKey"] = hash });
			}
			else if (path.EndsWith("/log/send") && request.HttpMethod == "POST")
				reply(context, 200, new JsonObject { ["result"] = true, ["auth"] = "" });
			else if (path.EndsWith("/getappver") && request.HttpMethod == "POST")
				reply(context, 200, new JsonObject
				{
					["result"] = true,
					["error"] = "",
					["version"] = new JsonObject { ["Name"] = "stand-in", ["Bundle"] = BundleVersion, ["PrivacyKeeper"] = AppVersion, ["WebViewer"] = "" }
				});
			else if (path.EndsWith("/getpubkey") && request.HttpMethod == "POST")
				reply(context, 200, new JsonObject { ["result"] = true, ["key"] = PublicKeyPem });
			else if (path.EndsWith("/history") && request.HttpMethod == "POST")
			{
				var result = new JsonObject { ["result"] = true, ["auth"] = Token ?? bearer };
				// an envelope is answered in one, with the AES key and IV the client sent
				if (aesKey != null)
					result = new JsonObject { ["enc_packet"] = Convert.ToBase64String(aes(true, Encoding.UTF8.GetBytes(result.ToJsonString()), aesKey, aesIV)) };
				reply(context, 200, result);
			}
			else
				reply(context, 404, new JsonObject { ["error"] = "not found" });
		}

		/// <summary>
		/// Opens {enc_packet, enc_key, enc_opt}: enc_key is the RSA-encrypted {"pk","iv"} (hex), with OAEP
		/// unless enc_opt.not_use_oaep, SHA-1 OAEP when enc_opt.not_use_oaephash; enc_packet is the log,
		/// AES-256-CBC with PKCS7. A body that is no envelope comes back as it is.
		/// </summary>
		private string open(string body, out byte[] aesKey, out byte[] aesIV)
		{
			aesKey = aesIV = null;
			JsonNode json;
			try { json = JsonNode.Parse(body); } catch (JsonException) { return body; }
			if (json is not JsonObject envelope || envelope["enc_key"] == null || envelope["enc_packet"] == null)
				return body;
			bool notUseOaep = envelope["enc_opt"]?["not_use_oaep"]?.GetValue<bool>() ?? false;
			bool notUseOaepHash = envelope["enc_opt"]?["not_use_oaephash"]?.GetValue<bool>() ?? false;
			var padding = notUseOaep ? RSAEncryptionPadding.Pkcs1 : notUseOaepHash ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.OaepSHA256;
			byte[] keyInfo = _rsa.Decrypt(Convert.FromBase64String(envelope["enc_key"].GetValue<string>()), padding);
			var info = JsonNode.Parse(Encoding.UTF8.GetString(keyInfo));
			aesKey = Convert.FromHexString(info["pk"].GetValue<string>());
			aesIV = Convert.FromHexString(info["iv"].GetValue<string>());
			return Encoding.UTF8.GetString(aes(false, Convert.FromBase64String(envelope["enc_packet"].GetValue<string>()), aesKey, aesIV));
		}

		private static byte[] aes(bool encrypt, byte[] data, byte[] key, byte[] iv)
		{
			using var aes = Aes.Create();
			aes.Key = key;
			return encrypt ? aes.EncryptCbc(data, iv, PaddingMode.PKCS7) : aes.DecryptCbc(data, iv, PaddingMode.PKCS7);
		}

		private static void reply(HttpListenerContext context, int status, JsonObject json)
		{
			byte[] content = Encoding.UTF8.GetBytes(json.ToJsonString());
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = content.Length;
			context.Response.OutputStream.Write(content, 0, content.Length);
			context.Response.Close();
		}
	}
}
