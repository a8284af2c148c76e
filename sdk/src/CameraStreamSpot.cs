/*
 * Identifies a camera spot by camera, stream and spot, adding the stream number to what CameraSpot
 * holds. Ordering and equality first defer to the CameraSpot part and then use the stream id to
 * break ties, and the operators are built on CompareTo and Equals. Ordering requires both sides to
 * be non-null and Valid, while equality accepts any input.
 */
using System;

namespace sdk
{
	#region CameraStreamSpot
	public class CameraStreamSpot : CameraSpot, IComparable<CameraStreamSpot>, IComparable, IEquatable<CameraStreamSpot>
	{
		public static readonly CameraSpot Invalid = new CameraStreamSpot();

		/// <summary>
		/// Stays -1 for the default constructor, which is how Invalid is built; the two-argument
		/// constructor sets 0 instead.
		/// </summary>
		protected int _streamId = -1;
				
		public CameraStreamSpot()
		{}
		public CameraStreamSpot(int camera, Spot spot)
            : base(camera, spot)
		{
			_streamId = 0;
		}
		public CameraStreamSpot(int camera, int streamId, Spot spot)
			: base(camera, spot)
		{
			_streamId = streamId;
		}		

		public int StreamId 
		{
			get { return _streamId; }
		}

		public int CompareTo(CameraStreamSpot other)
		{
			int result = 0;
			if ((object)other != null)
			{
				// Comparing when either side is not Valid throws instead of returning an order.
				if (Valid && other.Valid)
				{
					result = base.CompareTo((CameraSpot)other);
					if (result == 0)
					{
						// Stream ids only break ties. For example, streams 2 and 5 on the same
						// camera and spot give -1.
						result =
							_streamId < other._streamId ? -1 :
							_streamId > other._streamId ?  1 : 0;
					}
				}
				else
					throw new ArgumentException();
			}
			else
				throw new ArgumentNullException();
			return result;
		}

		public int CompareTo(object other)
		{
			// A null argument reaches the ArgumentNullException above, and an argument of any
			// other type fails the cast.
			return CompareTo((CameraStreamSpot)other);
		}

		public bool Equals(CameraStreamSpot other)
		{
			bool result = false;
			if ((object)other != null)
			{
				result =
					base.Equals((CameraSpot)other) &&
					_streamId == other._streamId;
			}
			return result;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as CameraStreamSpot);
		}

		public override int GetHashCode()
		{
			Hash result = Hash.combine(0, _camera);
			result = result.combine(_streamId);
			result = result.combine(_spot);
			return (int)result;
		}

		#region operators
		public static bool operator <(CameraStreamSpot lhs, CameraStreamSpot rhs)
		{
			if ((object)lhs == null || (object)rhs == null)
				throw new ArgumentNullException();
			return lhs.CompareTo(rhs) == -1;
		}
		public static bool operator >(CameraStreamSpot lhs, CameraStreamSpot rhs)
		{
			if ((object)lhs == null || (object)rhs == null)
				throw new ArgumentNullException();
			return lhs.CompareTo(rhs) == 1;
		}
		public static bool operator >=(CameraStreamSpot lhs, CameraStreamSpot rhs)
		{
			// Built on <, so null operands still throw here.
			return !(lhs < rhs);
		}
		public static bool operator <=(CameraStreamSpot lhs, CameraStreamSpot rhs)
		{
			return !(lhs > rhs);
		}
		/// <summary>
		/// Two nulls are equal, and a null compared with a non-null is not.
		/// </summary>
		public static bool operator ==(CameraStreamSpot lhs, CameraStreamSpot rhs)
		{
			bool result = false;
			if ((object)lhs != null && (object)rhs != null)
				result = lhs.Equals(rhs);
			else
				result = (object)lhs == null && (object)rhs == null;
			return result;
		}
		public static bool operator !=(CameraStreamSpot lhs, CameraStreamSpot rhs)
		{
			return !(lhs == rhs);
		}
		#endregion

		public override string ToString()
		{
			// Pads to fixed widths, so camera 7 with stream 1 prints "007(01)" followed by the
			// spot.
			return String.Format("{0:D03}({1:D02}){2}", Camera, StreamId, Spot);
		}

		public bool Valid 
		{
			get { return validCamera(_camera) && STREAM.valid(_streamId) && valid(_spot); }
		}
	}
	#endregion	

}
