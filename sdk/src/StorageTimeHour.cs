/*
 * Turns a TIMEHOUR struct's per-hour flags into a list of Time values plus a segment id, and back
 * again. A null struct or an empty flag array gives a null list and a segment id of
 * UInt32.MaxValue.
 */
using System;
using System.Collections.Generic;

namespace sdk {
	public class StorageTimeHour {
		private const System.Int32 HOURS_PER_DAY = 24;

		private List<Time> _hours;
		private System.UInt32 _segmentId = UInt32.MaxValue;

		public StorageTimeHour(TIMEHOUR? param) {
			this._hours = param?._hours?.Length > 0 ? new List<Time>() : null;
			if (_hours != null) {
				// Adds one Time for each set flag, built from its index. Flags set at 2 and 5 give
				// two entries, and converting back sets slots 2 and 5 again.
				param.Value._hours.for_((list, index) => {
					if (list[index]) {
						this._hours.Add(new Time(0, 0, 0, index));
					}
				});
			}
			this._segmentId = param.HasValue ? param.Value._segmentId : UInt32.MaxValue;
		}

		public System.UInt32 SegmentId => _segmentId;
		public List<Time> Hours => _hours;

		public static implicit operator StorageTimeHour(TIMEHOUR p) => new StorageTimeHour(p);
		
		public static implicit operator TIMEHOUR(StorageTimeHour o) {
			var param = TIMEHOUR.create();
			if (o != null) {
				// With no hours, the default struct is returned and the segment id is not copied.
				if (o._hours?.Count > 0) {
					var hours = new Boolean[HOURS_PER_DAY];
					o._hours.foreach_(time => {
						// Hours outside 0 to 23 are dropped rather than indexing past the 24-slot
						// array.
						if (INDEX.valid(time.Hour, HOURS_PER_DAY)) {
							hours[time.Hour] = true;
						}
					});
					param._hours = hours;
					param._segmentId = o._segmentId;
				}
			}
			return param;
		}
	}
}
