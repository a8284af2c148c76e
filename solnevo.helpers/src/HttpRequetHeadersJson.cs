namespace solnevo
{
	/// <summary>
	/// Base of the request headers; subclasses add their headers to toStringKeyValues().
	/// </summary>
	public class HttpRequetHeadersJson : Json
	{
		public HttpRequetHeadersJson() : base()
		{
		}
	}
}
