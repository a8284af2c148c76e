using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json.Linq;
using sdk;

namespace solnevo
{
	/// <summary>
	/// Base of the web service clients (BTypeWebClient, MIVENIXWebClient) over System.Net.Http.HttpClient.
	/// Requests are sent synchronously; the subclass reads the response in onReceivedResult.
	/// A request that can't reach the service returns false.
	/// </summary>
	public abstract class WebClient
	{
		public enum Method { POST, GET }
		public enum Media { JSON }

		private readonly string _url;
		private readonly HttpClient _http;

		// constructors
		public WebClient(string url, int timeoutMs)
		{
			_url = url ?? "";
			_http = new HttpClient() { Timeout = System.TimeSpan.FromMilliseconds(timeoutMs) };
		}

		// the url as the setting gives it, and the same ending with '/' for "{BaseURL}{api}"
		public string BaseURLRaw => _url;
		public string BaseURL => _url.isNullOrEmpty() || _url.EndsWith("/") ? _url : _url + "/";

		// API implementation
		protected virtual void addRequestHeaders(HttpRequestHeaders headers)
		{
		}

		public abstract bool send(int api, string args = "", JObject header = null, int method = (int)Method.POST, int media = (int)Media.JSON);

		public abstract bool onReceivedResult(HttpResponseMessage response, int api = -1);

		// sends args to BaseURL + apiPath with the client's headers and the given ones
		public bool send(string apiPath, string args, JObject header, int method, int media, int api)
		{
			var request = new HttpRequestMessage(method == (int)Method.GET ? HttpMethod.Get : HttpMethod.Post, string.Format("{0}{1}", BaseURL, apiPath));
			if (method != (int)Method.GET)
				request.Content = new StringContent(args ?? "", Encoding.UTF8, mediaType(media));
			addRequestHeaders(request.Headers);
			if (header != null)
			{
				foreach (var item in header)
					request.Headers.TryAddWithoutValidation(item.Key, item.Value?.ToString() ?? "");
			}
			return request_(request, api);
		}

		public bool sendByPost(HttpPostRequestJson req, int api)
		{
			var request = new HttpRequestMessage(HttpMethod.Post, req.url);
			request.Content = new StringContent(req.body?.toJsonString() ?? "", Encoding.UTF8, mediaType((int)Media.JSON));
			addHeaders(request.Headers, req.headers);
			return request_(request, api);
		}

		public bool sendByGet(HttpGetRequestJson req, int api)
		{
			var request = new HttpRequestMessage(HttpMethod.Get, req.url);
			addHeaders(request.Headers, req.headers);
			return request_(request, api);
		}


		/*
		 *	private methods
		 */
		private static string mediaType(int media)
		{
			return "application/json";
		}

		private static void addHeaders(HttpRequestHeaders headers, HttpRequetHeadersJson json)
		{
			if (json != null)
			{
				foreach (KeyValuePair<string, string> item in json.toStringKeyValues())
					headers.TryAddWithoutValidation(item.Key, item.Value ?? "");
			}
		}

		private bool request_(HttpRequestMessage request, int api)
		{
			bool handled = false;
			try
			{
				using (request)
				using (HttpResponseMessage response = _http.Send(request))
				{
					handled = onReceivedResult(response, api);
				}
			}
			catch (Exception e)
			{
				Profile.printWeb(-1, "WebClient - request {0} failed : {1}", request.RequestUri?.ToString() ?? "", e.Message);
			}
			return handled;
		}
	}
}
