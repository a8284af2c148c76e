/*
 * Wraps a clip's expiry time, an export time and two lists of server entries, internal and
 * external, and converts them to and from the native CLIP_TIME_EXPIRATION_INFO_EX struct. Reading
 * from the struct copies the time and builds one ServerInfo per native entry. Writing builds the
 * struct from the expiry time and both server lists, each as a pointer plus a count. The export
 * time lives only on the managed side and is used to derive ValidRange and ValidPeriod.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace sdk {
	public class ClipTimeExpirationInfoEx : ICloneable {
		
		private Time _time = new Time();
		private List<ServerInfo> _internal = new List<ServerInfo>();
		private List<ServerInfo> _external = new List<ServerInfo>();
		private Time _exportTime = new Time();
		
		public ClipTimeExpirationInfoEx() {
		}
		
		/// <summary>
		/// Stores the given lists and times as they are, without copying them; exportTime may be
		/// left null here.
		/// </summary>
		public ClipTimeExpirationInfoEx(Time time, List<ServerInfo> internal_, List<ServerInfo> external_, Time exportTime = null) {
			_time = time;
			_internal = internal_;
			_external = external_;
			_exportTime = exportTime;
		}
		
		/// <summary>
		/// Chains to the default constructor first, so both lists start empty and the export time
		/// is a fresh Time before the native data is read.
		/// </summary>
		public ClipTimeExpirationInfoEx(CLIP_TIME_EXPIRATION_INFO_EX p) : this() {
			_time = p._time;
			// A list is filled only when its native pointer is valid and its length is above zero,
			// so an empty or invalid side stays an empty list.
			if (p._internal._content.valid() && p._internal._length > 0) {
				p._internal._content.toList(p._internal._length.toInt32(), _internal, si => new ServerInfo(si));
			}
			if (p._external._content.valid() && p._external._length > 0) {
				p._external._content.toList(p._external._length.toInt32(), _external, si => new ServerInfo(si));
			}
		}
		
		public Boolean valid() {
			// Empty lists pass, so the result depends only on the time and on each server entry
			// that is present.
			return _time.valid() && !_internal.Any(info => info.valid()==false) && !_external.Any(info => info.valid()==false);
		}
		
		public CLIP_TIME_EXPIRATION_INFO_EX to_PARAM() {
			CLIP_TIME_EXPIRATION_INFO_EX o = CLIP_TIME_EXPIRATION_INFO_EX.create();
			o._time = _time;
			o._internal._content = _internal.toPointer(obj => (SERVER_INFO)obj);
			// The count is taken from the same list that was just turned into a pointer, so
			// content and length stay in step.
			o._internal._length = _internal.count().toUInt32();
			o._external._content = _external.toPointer(obj => (SERVER_INFO)obj);
			o._external._length = _external.count().toUInt32();
			return o;
		}

		public override String ToString() {
			StringBuilder sb = new StringBuilder()
				.AppendLine()
				.AppendLine($"- Time : {(_time??new Time()).ToString()}");
			sb.AppendLine("- Internal Servers");
			_internal?.ForEach(si => sb.AppendLine(si?.ToString()??""));
			sb.AppendLine("- External Servers");
			_external?.ForEach(si => sb.AppendLine(si?.ToString()??""));
			return sb.ToString();
		}

		public Object Clone() {
			return new ClipTimeExpirationInfoEx(
				_time.clone(), 
				_internal.clone(), 
				_external.clone(), 
				_exportTime?.clone()
			);
		}
		
		public static implicit operator ClipTimeExpirationInfoEx(CLIP_TIME_EXPIRATION_INFO_EX p) { 
			return new ClipTimeExpirationInfoEx(p);
		}
		public static implicit operator CLIP_TIME_EXPIRATION_INFO_EX(ClipTimeExpirationInfoEx obj) {
			return obj.to_PARAM();
		}
		
		public Time ExpiringTime {
			get { return _time; }
			set { _time = value; }
		}
		public Time ExportTime {
			get { return _exportTime; }
			set { _exportTime = value; }
		}
		
		public Scope ValidRange => new Scope(_exportTime, _time);
		/// <summary>
		/// Subtracts the export time from the expiry time as TIME64 values, so the result is
		/// negative when the export time is the later of the two.
		/// </summary>
		public TimeSpan ValidPeriod => (TimeSpan)((TIME64)_time - (TIME64)_exportTime);
	}
}
