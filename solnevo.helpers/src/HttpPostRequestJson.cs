namespace solnevo
{
	/// <summary>
	/// A POST request; the body is sent as JSON (none when null).
	/// </summary>
	public class HttpPostRequestJson : HttpRequestJson
	{
		public HttpPostRequestJson(string url, Json body, HttpRequetHeadersJson headers) : base(url, body, headers)
		{
		}
	}
}
