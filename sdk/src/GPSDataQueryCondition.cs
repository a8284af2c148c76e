/*
 * Wraps a GPSDATA_QUERY_CONDITION struct holding a begin and end time and converts it both ways.
 * Because the struct is stored by value, the implicit conversion hands out a copy, and later
 * changes to the wrapper do not reach that copy.
 */
namespace sdk {
	public class GPSDataQueryCondition {
		
		GPSDATA_QUERY_CONDITION _value;
		
		public GPSDataQueryCondition() {
			_value = GPSDATA_QUERY_CONDITION.create();
		}
		
		public GPSDataQueryCondition(GPSDATA_QUERY_CONDITION? p) {
			_value = p??GPSDATA_QUERY_CONDITION.create();
		}
		
		public GPSDataQueryCondition(Scope scope) {
			_value = new GPSDATA_QUERY_CONDITION(
				scope.Begin.Time,
				scope.End.Time
			);
		}
		
		public GPSDataQueryCondition(Time begin, Time end) {
			_value = new GPSDATA_QUERY_CONDITION(
				begin,
				end
			);
		}

		public static implicit operator GPSDATA_QUERY_CONDITION(GPSDataQueryCondition o) {
			// A null wrapper converts to a freshly created default struct instead of throwing.
			if (o==null) {
				return GPSDATA_QUERY_CONDITION.create();
			}
			return o._value;
		}
		
		public static implicit operator GPSDataQueryCondition(GPSDATA_QUERY_CONDITION p) {
			return new GPSDataQueryCondition(p);
		}

		public Time Begin {
			get { return _value._begin; }
			set { _value._begin = value; }
		}
		
		public Time End {
			get { return _value._end; }
			set { _value._end = value; }
		}
	}
}
