using System;

namespace sdk {
	/// <summary>
	/// A text-in query: the scope and the text-in channels, plus whether to fetch the next page of
	/// results.
	/// </summary>
	public class TextInQueryOption {

		private Time _begin = new Time();
		private Time _end = new Time();
		private ChannelSet _channels = new ChannelSet();
		private System.Int32 _next = 0;

		public TextInQueryOption() {
		}

		/// <summary>
		/// Channels past the native MAX_CHANNEL are left out.
		/// </summary>
		private static void copyTo(ChannelSet chs, Boolean[] arrayRef) {
			var list = (Boolean[])chs;
			if (list != null) {
				Array.Copy(list, arrayRef, MinMax.min(list.Length, arrayRef.Length));
			}
		}

		public static explicit operator TEXTIN_QUERY_CONDITION(TextInQueryOption self) {
			var o = TEXTIN_QUERY_CONDITION.create();
			if (self != null) {
				o._begin = self._begin;
				o._end = self._end;
				copyTo(self._channels, o._channels);
			}
			return o;
		}

		public static explicit operator TEXTIN_QUERY_CONDITION_EX(TextInQueryOption self) {
			var o = TEXTIN_QUERY_CONDITION_EX.create();
			if (self != null) {
				o._begin = self._begin;
				o._end = self._end;
				copyTo(self._channels, o._channels);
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
		/// The text-in channels to query.
		/// </summary>
		public ChannelSet Channels {
			get { return _channels; }
			set { _channels = new ChannelSet(value); }
		}
		public Boolean Next {
			get { return _next.toBool(); }
			set { _next.set(value); }
		}
	}
}
