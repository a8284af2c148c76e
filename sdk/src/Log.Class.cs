/*
 * Holds log text and converts it to and from PARAMS_LOG. Going to the struct encodes the text as a
 * UTF-8 pointer plus a length.
 */
using System;

namespace sdk {
	public class Log {
		private String _value;

		public Log(PARAMS_LOG? param = default) {
			_value = param?.Content;
		}

		public String Content {
			get { return _value; }
			set { _value = value; }
		}

		public static implicit operator PARAMS_LOG(Log o) {
			// A null Log gives a null tuple here, which yields the default struct from create().
			Tuple<IntPtr, int> utf8 = o?._value.stringToUTF8Ptr();
			return utf8 != null 
					? new PARAMS_LOG(utf8.Item1, utf8.Item2) : PARAMS_LOG.create();
		}

		public static implicit operator Log(PARAMS_LOG p) => new Log(p);

		public static implicit operator String(Log o) => o?.Content;
	}
}
