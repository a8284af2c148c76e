namespace solnevo
{
	/// <summary>
	/// A request to a web service: the full url, the body and the headers.
	/// </summary>
	public class HttpRequestJson : Json
	{
		public string url = "";
		public Json body;
		public HttpRequetHeadersJson headers;

		public HttpRequestJson(string url, Json body, HttpRequetHeadersJson headers)
		{
			this.url = url;
			this.body = body;
			this.headers = headers;
		}
	}
}
