namespace solnevo
{
	/// <summary>
	/// A rectangle in doubles by its edges (left, top, right, bottom).
	/// </summary>
	public struct RECT_F64
	{
		public double _l;
		public double _t;
		public double _r;
		public double _b;

		public RECT_F64(double l, double t, double r, double b)
		{
			_l = l;
			_t = t;
			_r = r;
			_b = b;
		}

		public double Width => _r - _l;
		public double Height => _b - _t;
	}
}
