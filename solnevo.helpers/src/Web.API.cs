namespace Web
{
	/// <summary>
	/// A web service API id. Subclasses (BTYPE, OCSAPI) map the id to its path in ToString() when this
	/// base gives an empty string.
	/// </summary>
	public class API
	{
		protected int _value;

		public API(int value)
		{
			_value = value;
		}

		public override string ToString()
		{
			return "";
		}
	}
}
