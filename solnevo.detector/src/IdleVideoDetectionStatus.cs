using System;
using System.Collections.Generic;

using sdk;

namespace solnevo
{
	/// <summary>
	/// The objects the idle sampler reported for one detection id of a stream; null until the
	/// first report.
	/// </summary>
	public class IdleVideoDetectionStatus : IVideoDetectionStatus
	{
		private CODEC _codec;
		private int _id;
		private List<IVideoDetectedObject> _objects;

		public IdleVideoDetectionStatus(CODEC codec, int id, List<IVideoDetectedObject> objects)
		{
			_codec = codec;
			_id = id;
			_objects = objects;
		}

		public void set(int id, List<IVideoDetectedObject> objects)
		{
			_id = id;
			_objects = objects;
		}

		public List<RectF> DetectedROIs
		{
			get { return _objects?.transform(obj => obj.ROI) ?? new List<RectF>(); }
		}
	}

	/// <summary>
	/// One object of a sampler report, with its box as RectF.
	/// </summary>
	public class IdleVideoDetectedObject : IVideoDetectedObject
	{
		private RectF _roi;

		public IdleVideoDetectedObject(IV_OBJECT obj)
		{
			_roi = obj._boundingBox;
		}

		public RectF ROI
		{
			get { return _roi; }
		}

		public static explicit operator IdleVideoDetectedObject(IV_OBJECT obj)
		{
			return new IdleVideoDetectedObject(obj);
		}
	}
}
