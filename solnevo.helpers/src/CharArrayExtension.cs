namespace solnevo
{
	/// <summary>
	/// The text of a fixed native char buffer (the reverse of sdk.StringEncoding.toCharArray).
	/// </summary>
	public static class CharArrayExtension
	{
		// up to the first '\0'; a null buffer gives ""
		public static string toString(this char[] buf)
		{
			if (buf == null)
				return "";
			int n = System.Array.IndexOf(buf, '\0');
			return new string(buf, 0, n < 0 ? buf.Length : n);
		}
	}
}
