using System;
using System.Runtime.InteropServices;

namespace solnevo {
	/// <summary>
	/// Pack = 1 leaves no padding, so the struct occupies exactly 14 bytes in field order; changing
	/// field types or order changes that layout.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SimpleFrameInfo {
		public Byte  _frameType;	// frame type (sdk.h#Frame_Type_xxx)
		public Byte  _hostCamera;	// host-camera
		/// <summary>
		/// Example: 10:30:15 packs as 15 | (30 &lt;&lt; 12) | (10 &lt;&lt; 24) = 0x0A01E00F.
		/// </summary>
		public UInt32 _tmTime;		// time	(= tm.tm_sec | (tm.tm_min << 12) | (tm.tm_hour << 24))
		public UInt32 _tmTick;		// time tick (millisec)
		public UInt32 _segmentId;	// segment id

		public SimpleFrameInfo(Byte frameType, Byte camera, UInt32 time, UInt32 tick, UInt32 seg) {
			_frameType = frameType;
			_hostCamera = camera;
			_tmTime = time;
			_tmTick = tick;
			_segmentId = seg;
		}
	}
}
