namespace solnevo
{
	/// <summary>
	/// The web log services; the values are VersionInfo.WebLoggerType's.
	/// </summary>
	public struct WEB_LOG_SERVICE_OP
	{
		public const int MIVENIX = 1, BTYPE = 2;

		private int _value;
		public WEB_LOG_SERVICE_OP(int value) { _value = value; }

		public static implicit operator int(WEB_LOG_SERVICE_OP param) { return param._value; }
		public static implicit operator WEB_LOG_SERVICE_OP(int value) { return new(value); }
	}
}
