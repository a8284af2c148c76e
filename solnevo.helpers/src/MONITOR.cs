namespace solnevo
{
	/// <summary>
	/// MonitorFromWindow flags.
	/// </summary>
	public enum MONITOR
	{
		DEFAULTTONEAREST = 0x00000002
	}
}
