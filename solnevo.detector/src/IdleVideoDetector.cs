using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using sdk;

namespace solnevo
{
	#region Idle IV Miscellaneous

	#region Callback Delegate

	/// <summary>
	/// The StdCall convention on these delegates lets unmanaged code call back into managed
	/// handlers; each delegate mirrors one method of IIdleListener.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate void PK_IDLE_CALLBACK_FN_ON_IV_INFO(int id, uint tick, IntPtr ivInfo, ushort ivInfoSize);

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate void PK_IDLE_CALLBACK_FN_ON_VA_EVENT(int id, IntPtr vaEvent);

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate void PK_IDLE_CALLBACK_FN_ON_IV_RESULT(int id, IntPtr ivResult, uint ivResultSize);

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate void PK_IDLE_CALLBACK_FN_ON_IV_LIVE_INFO(int id, ref IV_LIVE_INFO ivLiveInfo);

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate void PK_IDLE_CALLBACK_FN_ON_IV_EXCEPTION(IntPtr exception);

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate void PK_IDLE_CALLBACK_FN_ON_AR_EVENT(int id, IntPtr ivResult, uint ivResultSize);

	[UnmanagedFunctionPointer(CallingConvention.StdCall)]
	public delegate void PK_IDLE_CALLBACK_FN_ON_AR_LOG(int id, IntPtr ivResult, uint ivResultSize);

	#endregion

	#endregion

	public interface IIdleListener
	{
		void onIdleIVInfo(int id, uint tick, IntPtr info, uint size);

		void onIdleVAEvent(int id, IntPtr evt);

		void onIdleIVResult(int id, IntPtr result, uint size);

		void onIdleIVLiveInfo(int id, IV_LIVE_INFO ivLiveInfo);

		void onIdleIVException(IntPtr exception);

		void onIdleAREvent(int id, IntPtr result, uint size);

		void onIdleARLog(int id, IntPtr result, uint size);
	}

	/// <summary>
	/// Turns decoded frames into CV matrices, submits each one for detection by index, and collects
	/// the objects reported back through the live-info callback into per-index status entries.
	/// </summary>
	public class IdleVideoDetector : VideoDetector, IIdleListener
	{
		#region Members

		private Idle _idle;

		#endregion

		#region Constructor / Destructor

		public IdleVideoDetector() : base()
		{
			// If no Idle instance is returned, _version falls back to an empty string.
			_idle = SingletonSamplerBase<Idle>.get();
			_version = _idle?.getVersion() ?? "";

			// Subscribes under key 0; onDisposingUnmanaged unsubscribes with the same key, so the
			// two must stay paired.
			Singleton<IdleListeners>.get().subscribe(0, this);
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The return value reflects only the last valid matrix submitted, so an earlier success
		/// can be reported as false if a later matrix fails.
		/// </summary>
		public override bool detect(DecodedResult dr, Spot spot)
		{
			bool detected = false;
			List<CV_MATRIX> cvMatrices = null;
			using (sdk.ElapseExtension.scoped(new Elapse(), (long elapsed) =>
			{
				Profile.printDetector(LOG.I, "cv::mat image processing took {0} msec", elapsed);
			}, true))
			{
				cvMatrices = SingletonSamplerBase<Idle>.get().convertToCvMatrices(dr);
			}
			if (!cvMatrices.empty())
			{
				int count = cvMatrices.count();
				for (int i = 0; i < count; i++)
				{
					CV_MATRIX cm = cvMatrices.at(i);
					if (cm._data.valid())
					{
						// The status entry is created before requestDetect so that a live-info
						// callback for index i can find it in _status, and it is removed again if
						// the request fails.
						_status.setAt(i, new IdleVideoDetectionStatus(CODEC.H264, i, null));
						detected = SingletonSamplerBase<Idle>.get().requestDetect(i, cm._data, spot, cm._col, cm._row);
						if (!detected)
						{
							_status.@remove(i);
						}

						Profile.printDetector(LOG.I, "Detection ID {0:D02}, {1}", i, detected ? "Success" : "Failure");
					}
				}

				// The base detection runs only when at least one matrix was produced.
				base.detect(dr, spot);
			}
			if (!cvMatrices.empty())
			{
				// Clears the Idle instance's matrices after all requests, so the data handed to
				// requestDetect is not kept past this call.
				SingletonSamplerBase<Idle>.get().clearCvMatrices();
			}

			return detected;
		}

		public void setStatus(int id, IV_LIVE_INFO info, bool locked = false)
		{
			_la.access(true, setStatus, id, info, locked);
		}

		/// <summary>
		/// Live info for an id with no status entry is dropped.
		/// </summary>
		public void setStatus(int id, IV_LIVE_INFO info)
		{
			if (_status.contains(id))
			{
				var vds = _status.at(id) as IdleVideoDetectionStatus;

				var mdi = info._metaDataInfo;
				List<IV_OBJECT> objects = mdi.objects();

				var transformed = objects.empty() ?
					objects.transform(obj => (IVideoDetectedObject)new IdleVideoDetectedObject(obj)) : new List<IVideoDetectedObject>();

				bool useWhole = true;

				objects.foreach_((obj =>
				{
					// An object is kept only if its _type equals 256 and its bounding box converts
					// to a non-null RectF.
					bool hasTarget = obj._type == 256;
					var rectF = (RectF)obj._boundingBox;
					if (hasTarget && rectF != null)
					{
						// Ids 1 to 4 are the quadrant detectors, so a box normalized to one
						// quadrant is mapped into whole-frame coordinates. For example, with id 4
						// a coordinate of 0.4 is halved to 0.2 and then shifted by 0.5 to 0.7.
						if (id > 0 && id < 5)
						{
							/// 4 ProfilerDetectors: top-left, top-right, bottom-left, and bottom-right individually	
							{
								/// scale bounding-box by half whole width/height
								rectF = new RectF(rectF * 0.5f);

								switch (id)
								{
									case 1:
										break;

									case 2:  /// top-right, shift right
										rectF.offset(0.5f, 0.0f);
										break;

									case 3:  /// bottom-left, shift down
										rectF.offset(0.0f, 0.5f);
										break;

									case 4:  /// bottom-right, shift right and down
										rectF.offset(0.5f, 0.5f);
										break;
								}
								if (rectF != null)
								{
									// Writes the mapped box back to the object so that the
									// converted object carries whole-frame coordinates.
									obj._boundingBox = (RECTANGLE_F)rectF;
								}
							}
						}

						if ((id == 0 ? useWhole : true))
						{
							/// convert from IV_OBJECT to IdleVideoDetectedObject
							transformed.add((IdleVideoDetectedObject)obj);
						}
					}
				}));

				// Replaces the status entry's object list for this id with the collected objects.
				vds.set(id, transformed);
			}
		}

		#endregion

		#region IIdleListener

		public void onIdleIVInfo(int id, uint tick, IntPtr info, uint size)
		{
		}

		public void onIdleVAEvent(int id, IntPtr evt)
		{
		}

		public void onIdleIVResult(int id, IntPtr result, uint size)
		{
		}

		/// <summary>
		/// Of all the listener callbacks, this is the only one that does any work; the others are
		/// empty.
		/// </summary>
		public void onIdleIVLiveInfo(int id, IV_LIVE_INFO ivLiveInfo)
		{
			Profile.printDetector(LOG.I, "onIdleIVLiveInfo - ID {0:D02}, Objects Count {1}", id, ivLiveInfo._metaDataInfo._objectsCount);
			// Passes locked as true so the update goes through the three-argument overload and
			// _la.access.
			setStatus(id, ivLiveInfo, true);
		}

		public void onIdleIVException(IntPtr exception)
		{
		}

		public void onIdleAREvent(int id, IntPtr result, uint size)
		{
		}

		public void onIdleARLog(int id, IntPtr result, uint size)
		{
		}

		#endregion

		#region IVideoDetector

		public List<RectF> DetectedObjectsROIs
		{
			get
			{
				List<RectF> rois = new List<RectF>();

				/// return scaled normalized ROIs to image data coordinates
				if (!_status.empty())
				{
					_status.Values.foreach_((IVideoDetectionStatus ds) =>
					{
						if (ds != null)
						{
							ds.DetectedROIs.foreach_((RectF roi) =>
							{
								// A ROI is added only if it intersects none already collected. For
								// example, if two statuses report overlapping boxes, the first one
								// seen is kept and the second is skipped.
								roi.addTo(rois, r => !rois.Any(e => e.intersects(r)));
							});
						}
					});
				}

				return rois;
			}
		}

		#endregion

		#region IDisposable Support

		/// <summary>
		/// override to dispose managed resources
		/// </summary>
		/// <param name="disposing"></param>
		protected override void onDisposingManaged(bool disposing)
		{
			base.onDisposingManaged(disposing);
		}

		protected override void onDisposingUnmanaged(bool disposing)
		{
			base.onDisposingUnmanaged(disposing);

			// Unsubscribes before closing the detector, so this object is removed from
			// IdleListeners under key 0 before the Idle instance is closed.
			Singleton<IdleListeners>.get().unsubscribe(0, this);

			_idle?.closeDetector();
		}
		#endregion
	}
}
