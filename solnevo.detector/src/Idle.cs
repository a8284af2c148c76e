global using RECTANGLE_F = sdk.RECT_F;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using sdk;

namespace solnevo
{
	#region Idle IV Structures

	/// <summary>
	/// Codec of the stream a detection status belongs to.
	/// </summary>
	public enum CODEC
	{
		H264,
	}

	/// <summary>
	/// One cv::Mat the sampler made from a decoded picture: _row x _col pixels of 8-bit BGR at
	/// _data, rows packed (_col * 3 bytes). The sampler owns _data until clearCvMatrices.
	/// Native layout: int32_t _row; int32_t _col; uint8_t* _data.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct CV_MATRIX
	{
		public int _row;
		public int _col;
		public IntPtr _data;
	}

	/// <summary>
	/// One detected object: its type and its box normalized to the frame (0 to 1, RECTANGLE_F is
	/// sdk.RECT_F: left, top, right, bottom).
	/// Native layout: int32_t _type; float _l, _t, _r, _b.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct IV_OBJECT
	{
		public int _type;
		public RECTANGLE_F _boundingBox;
	}

	/// <summary>
	/// The objects of one report: _objectsCount entries at _objects, owned by the sampler and
	/// valid during the callback only.
	/// Native layout: int32_t _objectsCount; IV_OBJECT* _objects.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct IV_METADATA_INFO
	{
		public int _objectsCount;
		public IntPtr _objects;

		public List<IV_OBJECT> objects()
		{
			var objects = new List<IV_OBJECT>();
			for (int i = 0; i < _objectsCount; i++)
			{
				objects.Add(Marshal.PtrToStructure<IV_OBJECT>(_objects + i * Marshal.SizeOf<IV_OBJECT>()));
			}
			return objects;
		}
	}

	/// <summary>
	/// What the sampler reports for one detection request (PK_IDLE_CALLBACK_FN_ON_IV_LIVE_INFO).
	/// Native layout: IV_METADATA_INFO _metaDataInfo.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct IV_LIVE_INFO
	{
		public IV_METADATA_INFO _metaDataInfo;
	}

	#endregion

	/// <summary>
	/// The idle sampler (PKIdleCsSampler.dll): turns decoded pictures into cv matrices, takes
	/// detection requests per id and reports through the callbacks registered here, which are
	/// handed on to the IIdleListeners subscribed under key 0 in IdleListeners.
	/// </summary>
	[ComVisible(false)]
	public class Idle : SingletonSamplerBase<Idle>
	{
		public const string DLL = "PKIdleCsSampler.dll";

		/// <summary>
		/// Path of the sampler library (Preference.VideoAnalytics.IdleSamplerPath), set by the app
		/// before the first get(); when unset the library is looked up by its name.
		/// </summary>
		public static string SamplerPath;

		/// <summary>
		/// The whole frame and its four quadrants: detection ids 0 to 4.
		/// </summary>
		private const int MAX_MATRICES = 5;

		#region DLL_IMPORTERS
		[DllImport(DLL)]
		protected static extern int idle_initialize();
		[DllImport(DLL)]
		protected static extern IntPtr idle_getVersion(int hIdle);
		[DllImport(DLL)]
		protected static extern void idle_registerCallbacks(int hIdle, PK_IDLE_CALLBACK_FN_ON_IV_INFO onIVInfo, PK_IDLE_CALLBACK_FN_ON_VA_EVENT onVAEvent,
			PK_IDLE_CALLBACK_FN_ON_IV_RESULT onIVResult, PK_IDLE_CALLBACK_FN_ON_IV_LIVE_INFO onIVLiveInfo, PK_IDLE_CALLBACK_FN_ON_IV_EXCEPTION onIVException,
			PK_IDLE_CALLBACK_FN_ON_AR_EVENT onAREvent, PK_IDLE_CALLBACK_FN_ON_AR_LOG onARLog);
		[DllImport(DLL)]
		protected static extern int idle_convertToCvMatrices(int hIdle, ref PARAMD_PICTURE picture, int width, int height, [Out] CV_MATRIX[] matrices, int maxMatrices);
		[DllImport(DLL)]
		protected static extern void idle_clearCvMatrices(int hIdle);
		[DllImport(DLL)]
		protected static extern bool idle_requestDetect(int hIdle, int id, IntPtr data, uint tick, int col, int row);
		[DllImport(DLL)]
		protected static extern void idle_closeDetector(int hIdle);
		#endregion

		// Kept here so the collector leaves the delegates the native side calls.
		private PK_IDLE_CALLBACK_FN_ON_IV_INFO _fnOnIVInfo;
		private PK_IDLE_CALLBACK_FN_ON_VA_EVENT _fnOnVAEvent;
		private PK_IDLE_CALLBACK_FN_ON_IV_RESULT _fnOnIVResult;
		private PK_IDLE_CALLBACK_FN_ON_IV_LIVE_INFO _fnOnIVLiveInfo;
		private PK_IDLE_CALLBACK_FN_ON_IV_EXCEPTION _fnOnIVException;
		private PK_IDLE_CALLBACK_FN_ON_AR_EVENT _fnOnAREvent;
		private PK_IDLE_CALLBACK_FN_ON_AR_LOG _fnOnARLog;

		static Idle()
		{
			NativeLibrary.SetDllImportResolver(typeof(Idle).Assembly, (name, assembly, path) =>
				name == DLL && !String.IsNullOrEmpty(SamplerPath) ? NativeLibrary.Load(SamplerPath) : IntPtr.Zero);
		}

		public Idle() : base()
		{
			_handle = idle_initialize();
			idle_registerCallbacks(_handle,
				_fnOnIVInfo = (id, tick, info, size) => listeners().foreach_(l => l.onIdleIVInfo(id, tick, info, size)),
				_fnOnVAEvent = (id, evt) => listeners().foreach_(l => l.onIdleVAEvent(id, evt)),
				_fnOnIVResult = (id, result, size) => listeners().foreach_(l => l.onIdleIVResult(id, result, size)),
				_fnOnIVLiveInfo = onIVLiveInfo,
				_fnOnIVException = (exception) => listeners().foreach_(l => l.onIdleIVException(exception)),
				_fnOnAREvent = (id, result, size) => listeners().foreach_(l => l.onIdleAREvent(id, result, size)),
				_fnOnARLog = (id, result, size) => listeners().foreach_(l => l.onIdleARLog(id, result, size)));
		}

		public string getVersion()
		{
			return Marshal.PtrToStringAnsi(idle_getVersion(_handle));
		}

		/// <summary>
		/// The matrices for the picture of dr (id = index); the sampler keeps them until
		/// clearCvMatrices.
		/// </summary>
		public List<CV_MATRIX> convertToCvMatrices(DecodedResult dr)
		{
			PARAMD_PICTURE picture = dr.Picture;
			var matrices = new CV_MATRIX[MAX_MATRICES];
			int count = idle_convertToCvMatrices(_handle, ref picture, dr.Width, dr.Height, matrices, MAX_MATRICES);
			return matrices.Take(count).ToList();
		}

		public void clearCvMatrices()
		{
			idle_clearCvMatrices(_handle);
		}

		/// <summary>
		/// Hands a col x row BGR frame taken at spot to detection id; its objects come back through
		/// onIdleIVLiveInfo.
		/// </summary>
		public bool requestDetect(int id, IntPtr data, Spot spot, int col, int row)
		{
			return idle_requestDetect(_handle, id, data, spot.Tick, col, row);
		}

		public void closeDetector()
		{
			idle_closeDetector(_handle);
		}

		private static List<IIdleListener> listeners()
		{
			return Singleton<IdleListeners>.get().listeners(0);
		}

		private void onIVLiveInfo(int id, ref IV_LIVE_INFO ivLiveInfo)
		{
			IV_LIVE_INFO info = ivLiveInfo;
			listeners().foreach_(l => l.onIdleIVLiveInfo(id, info));
		}
	}
}
