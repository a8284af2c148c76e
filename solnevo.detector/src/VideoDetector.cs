using System;
using System.Collections.Generic;

using sdk;

namespace solnevo
{
	/// <summary>
	/// What a detector found for one detection id: the boxes of its objects, normalized to the frame.
	/// </summary>
	public interface IVideoDetectionStatus
	{
		List<RectF> DetectedROIs { get; }
	}

	/// <summary>
	/// One object a detector found: its box, normalized to the frame.
	/// </summary>
	public interface IVideoDetectedObject
	{
		RectF ROI { get; }
	}

	/// <summary>
	/// Base of the detectors: the engine's version and the status of each detection id. Subclasses
	/// fill the statuses; access under the lock goes through the inherited _la.
	/// </summary>
	public class VideoDetector : DisposableBase
	{
		protected string _version = "";
		protected Dictionary<int, IVideoDetectionStatus> _status = new Dictionary<int, IVideoDetectionStatus>();

		public VideoDetector()
		{
		}

		/// <summary>
		/// Hands one decoded frame at the spot to the detector; true when it was taken.
		/// </summary>
		public virtual bool detect(DecodedResult dr, Spot spot)
		{
			return false;
		}
	}
}
