/*
 * Holds an event query as a time range plus a map from event key to the set of channels enabled
 * for that key. It reads and writes two native forms. EVENT_QUERY_CONDITION uses one fixed Boolean
 * array per event kind. EVENT_QUERY_CONDITION_EX uses a single flat byte block of EVT_KEY_COUNT
 * rows, each channelLength bytes long. A key gets a map entry only if at least one of its channels
 * is set. To build the EX form, call calcRequiredChannelLengthForConversion, then
 * calcRequiredAllocSizeForConversion, allocate that many bytes, and pass the buffer to
 * to_PARAM_EX.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace sdk {
	public class EventQueryOption : Dictionary<System.Int32, ChannelSet> {

		/// <summary>
		/// Number of event-key rows that are read and written; keys 0 through 9 are cast to
		/// EVT_KEY.
		/// </summary>
		private const System.Int32 EVT_KEY_COUNT = 10;

		private Time _begin = new Time();
		private Time _end = new Time();
		private System.Int32 _next = 0;
		
		public EventQueryOption() {
		}
		
		public EventQueryOption(ref EVENT_QUERY_CONDITION p) {
			_begin = p._begin;
			_end = p._end;
			addFrom(EVENT_QUERY_CONDITION_EX.EVT_KEY.ALARM_IN, p._alarmIn);
			addFrom(EVENT_QUERY_CONDITION_EX.EVT_KEY.MOTION_DETECT, p._motion);
			addFrom(EVENT_QUERY_CONDITION_EX.EVT_KEY.OBJECT_TRACKING, p._objectTracker);
			addFrom(EVENT_QUERY_CONDITION_EX.EVT_KEY.VIDEO_LOSS, p._videoLoss);
			addFrom(EVENT_QUERY_CONDITION_EX.EVT_KEY.VIDEO_BLIND, p._videoBlind);
			addFrom(EVENT_QUERY_CONDITION_EX.EVT_KEY.INPUT_TEXT, p._textIn);
			addFrom(EVENT_QUERY_CONDITION_EX.EVT_KEY.CAMERA, p._cameras);
			addFrom(EVENT_QUERY_CONDITION_EX.EVT_KEY.SYSTEM, p._system);
			addFrom(EVENT_QUERY_CONDITION_EX.EVT_KEY.VEHICLE, p._vehicle);
			addFrom(EVENT_QUERY_CONDITION_EX.EVT_KEY.NETWORK, p._network);
		}
		
		public EventQueryOption(ref EVENT_QUERY_CONDITION_EX p) {
			_begin = p._begin;
			_end = p._end;
			// The block is read row by row: with length 4, the byte for key 2, channel 1 is at
			// offset 2*4+1 = 9, and the whole block is 40 bytes.
			if (p._queryEventTypes != IntPtr.Zero && p._channelLength > 0) {
				var ptr = p._queryEventTypes;
				var length = p._channelLength;
				for (var i=0; i<EVT_KEY_COUNT; i++) {
					var arr = new Boolean[length];
					for (int j=0; j<length; j++) {
						arr[j] = Convert.ToBoolean(Marshal.ReadByte(ptr));
						ptr += Marshal.SizeOf(typeof(Byte));
					}
					addFrom((EVENT_QUERY_CONDITION_EX.EVT_KEY)i, arr);
				}
			}
		}
		
		/// <summary>
		/// All-false or null arrays are skipped. Add would throw on a repeated key, but each
		/// constructor passes each key only once.
		/// </summary>
		private void addFrom(EVENT_QUERY_CONDITION_EX.EVT_KEY key, Boolean[] arrayRef) {
			if (arrayRef != null) {
				if (arrayRef.Any(e => e)) {
					this.Add((System.Int32)key, new ChannelSet(arrayRef));
				}
			}
		}
		
		/// <summary>
		/// Copies into the struct's own array, up to the shorter of the two lengths. A key with no
		/// entry leaves that array as create() made it.
		/// </summary>
		private void addTo(EVENT_QUERY_CONDITION_EX.EVT_KEY key, Boolean[] arrayRef) {
			if (arrayRef != null) {
				ChannelSet _ = null;
				if (TryGetValue((System.Int32)key, out _)) {
					var list = (Boolean[])_;
					Array.Copy(list, arrayRef, MinMax.min(list.Length, arrayRef.Length));
				}
			}
		}
		
		public static implicit operator EVENT_QUERY_CONDITION(EventQueryOption self) {
			var o = EVENT_QUERY_CONDITION.create();
			if (self != null) {
				o._begin = self._begin;
				o._end = self._end;
				for (var i=0; i<EVT_KEY_COUNT; i++) {
					var arrayRef = null as Boolean[];
					// Maps each key index to its matching fixed array in the struct; addTo then
					// fills that array in place.
					switch ((EVENT_QUERY_CONDITION_EX.EVT_KEY)i) {
					case EVENT_QUERY_CONDITION_EX.EVT_KEY.ALARM_IN : arrayRef = o._alarmIn; break;
					case EVENT_QUERY_CONDITION_EX.EVT_KEY.MOTION_DETECT : arrayRef = o._motion; break;
					case EVENT_QUERY_CONDITION_EX.EVT_KEY.OBJECT_TRACKING : arrayRef = o._objectTracker; break;
					case EVENT_QUERY_CONDITION_EX.EVT_KEY.VIDEO_LOSS : arrayRef = o._videoLoss; break;
					case EVENT_QUERY_CONDITION_EX.EVT_KEY.VIDEO_BLIND : arrayRef = o._videoBlind; break;
					case EVENT_QUERY_CONDITION_EX.EVT_KEY.INPUT_TEXT : arrayRef = o._textIn; break;
					case EVENT_QUERY_CONDITION_EX.EVT_KEY.CAMERA : arrayRef = o._cameras; break;
					case EVENT_QUERY_CONDITION_EX.EVT_KEY.SYSTEM : arrayRef = o._system; break;
					case EVENT_QUERY_CONDITION_EX.EVT_KEY.VEHICLE : arrayRef = o._vehicle; break;
					case EVENT_QUERY_CONDITION_EX.EVT_KEY.NETWORK : arrayRef = o._network; break;
					}
					self.addTo((EVENT_QUERY_CONDITION_EX.EVT_KEY)i, arrayRef);
				}
			}
			return o;
		}

		public System.Int32 calcRequiredChannelLengthForConversion() {
			var requiredChannelLength = 0;
			if (Count > 0) {
				for (var i=0; i<EVT_KEY_COUNT; i++) {
					var _ = null as ChannelSet;
					if (TryGetValue(i, out _)) {
						// One past the highest value the set yields: a set holding 0 and 3 needs
						// length 4. The result is the maximum over all keys, or 0 when the map is
						// empty.
						var length = _.Max()+1;
						if (requiredChannelLength < length) {
							requiredChannelLength = length;
						}
					}
				}
			}
			return requiredChannelLength;
		}
		
		public System.Int32 calcRequiredAllocSizeForConversion(System.Int32 channelLength) {
			var requiredAllocSize = 0;
			if (Count > 0 && channelLength > 0) {
				var typeSize = Marshal.SizeOf(typeof(Byte));
				// One byte per channel for each of the 10 rows: a channel length of 4 needs 40
				// bytes. The result is 0 when the map is empty or the length is not positive.
				requiredAllocSize = channelLength * typeSize * EVT_KEY_COUNT;
			}
			return requiredAllocSize;
		}
		
		/// <summary>
		/// The caller keeps ownership of ptr, and the returned struct points into it, so the buffer
		/// must stay allocated while the struct is in use. If ptr is zero or channelLength is not
		/// positive, the struct from create() is returned without the times.
		/// </summary>
		public EVENT_QUERY_CONDITION_EX to_PARAM_EX(ref IntPtr ptr, System.Int32 channelLength) {
			var o = EVENT_QUERY_CONDITION_EX.create();
			if (ptr != IntPtr.Zero && channelLength > 0) {
				o._begin = _begin;
				o._end = _end;
				o._channelLength = channelLength;
				o._queryEventTypes = ptr;
				var offset = Marshal.SizeOf(typeof(Byte));
				var cursor = ptr;
				for (var i=0; i<EVT_KEY_COUNT; i++) {
					var arrayRef = null as Boolean[];
					var _ = null as ChannelSet;
					if (TryGetValue(i, out _)) {
						arrayRef = (Boolean[])_;
					}
					// Every row is written in full; a key with no entry becomes channelLength zero
					// bytes, so the block layout matches what the EX constructor reads.
					for (var j=0; j<o._channelLength; j++) {
						var b = Convert.ToByte(arrayRef?[j]??false);
						Marshal.WriteByte(cursor, b);
						cursor += offset;
					}
				}
			}
			return o;
		}
		
		public Time Begin {
			get { return _begin; }
			set { _begin = value; }
		}
		public Time End {
			get { return _end; }
			set { _end = value; }
		}
		/// <summary>
		/// Backed by an integer that is converted to and from Boolean.
		/// </summary>
		public Boolean Next {
			get { return _next.toBool(); }
			set { _next.set(value); }
		}
	}
}
