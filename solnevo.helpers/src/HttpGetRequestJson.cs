namespace solnevo
{
	/// <summary>
	/// A GET request; GET sends no body.
	/// </summary>
	public class HttpGetRequestJson : HttpRequestJson
	{
		public HttpGetRequestJson(string url, Json body, HttpRequetHeadersJson headers) : base(url, body, headers)
		{
		}
	}
}
