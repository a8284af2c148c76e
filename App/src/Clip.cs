/*
 * Wraps one clip file opened through the Storage base class and caches what it reports: name,
 * path, site, camera channels and titles, privacy zones, metadata-header info, watermarks, spots
 * and mobile-storage flags. preCheck records the path that updateInternalMetaDataContext and
 * updateMetaHeaderInfo read, and update rebuilds cameras, titles and privacy zones in one pass;
 * the other refreshes are separate calls. Most operations come in pairs: a wrapper taking locked
 * that routes through _la.access, and a parameterless overload that does the work. The constructor
 * registers the clip as its own storage listener, so storage events arrive at the onStorage
 * methods, which log and pass them on to whichever optional reader, player, frame-loader, copier,
 * video-saver or spot-list listener is set.
 */
using System;
using System.Collections.Generic;
using sdk;
using System.Threading;
using System.IO;
using System.Linq;

namespace solnevo
{
    public class Clip : Storage, IStorageListener
	{
		/// <summary>
		/// Int flag read through toBool and written through set, like the other int flags here.
		/// When set, updateCameraTitles asks the storage for each title; otherwise it builds
		/// CAM-numbered titles.
		/// </summary>
		private int _useActualCamTitle;

		private string _name;
      	private string _path;
      	private string _site;
	  	private string _password = "";
      	private int _requiresPassword;

	  	private string _executable;

		private Scope _scope;
		private ChannelSet _cameras;
		/// <summary>
		/// The channels pushed to the storage by setSelected. clearCameras empties it on every
		/// updateCameras, so a camera refresh always leaves nothing selected.
		/// </summary>
		private ChannelSet _selected;
		private Dictionary<int, string> _cameraTitles;

		private int _longGoP;

		private PrivacyContext _privacyContext;

		private int _hasMetaData;
		/// <summary>
		/// Rectangles per channel, built by buildPrivacyZones. clearPrivacyZones empties this
		/// dictionary in place, so references handed out by privacyZonesMap or PrivacyZones are
		/// emptied too.
		/// </summary>
		private Dictionary<int, List<RectF>> _privacyZones;
		/// <summary>
		/// Stays unknown until updateMetaHeaderInfo runs with a non-empty path. clearMetaHeaderInfo
		/// and clearContext both put it back to unknown.
		/// </summary>
		private META_HEADER_VER _metaHeaderVer = META_HEADER_VER.unknown;
		private int _hasPrivacyZone;

		private int _opened;
		/// <summary>
		/// Live list returned by metaHeaderFeature and MetaHeaderFeatures. clearMetaHeaderInfo
		/// empties it in place, which holders of the list will see. clearContext instead swaps in a
		/// new list and leaves old holders untouched.
		/// </summary>
		private List<int> _metaHeaderFeature;
		
		/// <summary>
		/// Used by pause and by the one-argument setSelected. It is set only through
		/// setRollbackInfo and dropped by clearContext.
		/// </summary>
		private RollbackInfo _rollback;

		private OSDWaterMark _osdWaterMark;
		private OSDWaterMark _serviceOsdWaterMark;

		private Dictionary<string, string> _userData;
		private Dictionary<int, string> _numberedUserData;

		private Spot _originalBeginSpot;
		private Spot _exportSpot;
		private int _isMobileDeviceStorage;
		private int _hasGPSData;
		private ClipTimeExpirationInfoEx _timeExpirationInfo = new ClipTimeExpirationInfoEx();

		/// <summary>
		/// Listener subscribed under this.Handle. init sets it and unsubscribe drops it, so a
		/// second unsubscribe does nothing.
		/// </summary>
		private IStorageListener _listener;

		/// <summary>
		/// Optional event sinks, null until their setters run. Every callback below calls them
		/// through ?., so an unset sink is skipped.
		/// </summary>
		protected IClipReaderListener _readerListener;
		protected IClipFrameLoaderListener _frameLoaderListener;
		protected IClipPlayerListener _playerListener;
		protected IClipCopierListener _clipCopierListener;
		protected IVideoSaverListener _videoSaverListener;
		protected ISpotListLoaderListener _spotListLoaderListener;

      	public Clip()
		{
			// clear runs before init, while _privacyZones and _privacyContext are still null. The
			// null-conditional calls in the clear helpers let it pass, and clearContext seeds the
			// scope, both channel sets and the metadata fields.
			clear(true);
			registerCallbacks(true);
			registerCallbacksEx(true);
			// The clip becomes its own storage listener, so its onStorage methods receive the
			// events for its handle.
			init(this);
		}

		public void init(IStorageListener listener)
		{
			// The channel sets that clearContext created a moment earlier are replaced again here.
			// Title, zone and user-data containers are created only here, so clearUserData and
			// clearNumberedUserData rely on init having run.
			_cameras = new ChannelSet();
			_selected = new ChannelSet();
			_cameraTitles = new Dictionary<int, string>();

			_privacyZones = new Dictionary<int, List<RectF>>();
			// The PrivacyContext comes from Singleton<PrivacyContext>.get() and is bound to this
			// clip. updateCameras and setSelected later feed it channels.
			_privacyContext = Singleton<PrivacyContext>.get();
			_privacyContext.init(this);

			_userData = new Dictionary<string, string>();
			_numberedUserData = new Dictionary<int, string>();

			_timeExpirationInfo = new ClipTimeExpirationInfoEx();

			_listener = listener;

			// subscribe does nothing while _listener is null, so the listener must be assigned
			// first. startup runs after the subscription is in place.
			subscribe();
			startup(true);
		}

      	public bool update(bool locked = false) => _la.access(true, this.update, locked);
		public bool update()
		{
			// clearPrivacyContext() also resets the metadata flag set by preCheck, so HasMetaData
			// reads false after every update.
			clearCamerasInfo();
			clearPrivacyZones();
			clearPrivacyContext();

			// The && short-circuits. If updateCamerasInfo fails, updatePrivacyZones never runs,
			// and the zones stay empty from the clear above.
			bool res = this.updateCamerasInfo() && this.updatePrivacyZones();

			if(res == true)
			{
				Profile.printProtocol(-1,"Privacy Zones Exist!");
			}

			if(!res)
			{
				return false;
			}

			// Runs only after cameras and zones both refreshed. The whole update fails if it
			// returns false.
			if(!updatePrivacyContext())
			{
				return false;
			}

			return true;
		}

      	public void clear(bool locked = false) => _la.access(true, this.clear, locked);
		public void clear()
		{
			clearCamerasInfo();
			clearPrivacyZones();

			clearPrivacyContext();
			clearContext();
		}
		
		/// <summary>
		/// The leading true passed to _la.access appears on the mutating wrappers; the plain
		/// getters omit it.
		/// </summary>
		public bool preCheck(string path, bool locked = false) => _la.access<string, bool>(true, this.preCheck, path, locked);
		public bool preCheck(string path)
		{
			bool res = false;

			// A missing file leaves _path, _name and the metadata flag as they were and returns
			// false.
			if(File.Exists(path))
			{
				_path = path;
				// Takes the text after the last DirectorySeparatorChar. With "/clips/a.bin" on
				// Unix this gives "a.bin". If there is no separator, LastIndexOf returns -1, the
				// start index becomes 0, and the whole path is the name.
				_name = _path.Substring(_path.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
				bool hasMetaData = Storage.hasPrivacyMetaInfo(path);
				_hasMetaData.set(hasMetaData);

				res = true;
			}

			return res;
		}

		public bool updateInternalMetaDataContext(string password, bool locked = false) => _la.access(this.updateInternalMetaDataContext, password, locked);
		public bool updateInternalMetaDataContext(string password)
		{
			bool res = false;

			// With no path from preCheck, the metadata check is skipped and false is returned.
			// Only Item1 of the status tuple is used.
			if(string.IsNullOrEmpty(_path) == false)
			{
				res = checkMetaDataContainingStatus(_path, password).Item1;
			}

			return res;
		}

		public Tuple<bool, string> revisePassword(string password, bool locked = false) => _la.access(this.revisePassword, password, locked);
		public Tuple<bool, string> revisePassword(string password)
		{
			bool success = false;
			string res = null;

			if(password != null)
			{
				// The salt buffer holds 33 chars, with index 32 set to '\0'. On success, new
				// string(salt) copies all 33 chars, terminator included, after the password. A
				// null password or a failed fetch returns (false, null).
				char[] salt = new char[32+1];
				salt[32] = '\0';

				if((success = fetchSaltForPasswordRevision(salt).Item1) == true)
				{
					res = password + new string(salt);
				}
			}

			return new Tuple<bool, string>(success, res);
		}

		public void updateMetaHeaderInfo(string password, bool locked = false) => _la.access(true, this.updateMetaHeaderInfo, password, locked);
		public void updateMetaHeaderInfo(string password)
		{
			// With an empty path, both the version and the feature list keep their previous
			// values.
			if(string.IsNullOrEmpty(_path) == false)
			{
				_metaHeaderVer = (META_HEADER_VER)Storage.checkMetaDataHeaderVersion(_path, password);
				_metaHeaderFeature = Storage.checkMetaDataHeaderFeatures(_path, password);
			}

		}

		public void clearMetaHeaderInfo(bool locked = false) => _la.access(true, this.clearMetaHeaderInfo, locked);
		public void clearMetaHeaderInfo()
		{
			_metaHeaderVer = META_HEADER_VER.unknown;
			_metaHeaderFeature?.Clear();
		}

		public bool supportsRequiredFeatures(bool locked = false) => _la.access(this.supportsRequiredFeatures, locked);
		public bool supportsRequiredFeatures()
		{
			// True when every header feature is in PRIVACY_CAPS.FEATURE, which includes an empty
			// list. Example: features [1, 2] with only 1 supported makes Any true, so the result
			// is false.
			return _metaHeaderFeature.Any(item => !PRIVACY_CAPS.FEATURE.Contains(item)) == false;
		}

		public bool play(bool locked = false)
		{
			// Play and the frame-step and jump commands share playback with a null second
			// argument. Only the command differs between them.
			return playback(STORAGE_PLAYBACK_CMD.PLAY, null, locked);
		}

		/// <summary>
		/// Pauses playback, handing the storage the rollback info kept by setRollbackInfo.
		/// </summary>
		public bool pause(bool locked = false)
		{
			return pause(_rollback, locked);
		}

		public bool next(bool locked = false)
		{
			return playback(STORAGE_PLAYBACK_CMD.NEXT_FRM, null, locked);
		}

		public bool prev(bool locked = false)
		{
			return playback(STORAGE_PLAYBACK_CMD.PREV_FRM, null, locked);
		}

		public bool first(bool locked = false)
		{
			return playback(STORAGE_PLAYBACK_CMD.FIRST_FRM, null, locked);
		}

		public bool last(bool locked = false)
		{
			return playback(STORAGE_PLAYBACK_CMD.LAST_FRM, null, locked);
		}

		public bool move(Spot spot, bool locked = false)
		{
			// Seeks with MOVE_PRECISION.MANUAL and fixed option values. Only the spot and locked
			// come from the caller.
			return moveToSpot(spot, MOVE_PRECISION.MANUAL, true, true, 1, true, locked);
		}

		public bool copy(string target)
		{
			return false;
        }

		public bool save(string target, SaveVideoOption opt = null)
		{
			return false;
        }

		protected void subscribe()
		{
			if(_listener != null)
			{
				// The registration is keyed by this.Handle. resetImpl undoes it only while that
				// handle is still valid.
				Singleton<StorageListeners>.get().subscribe(this.Handle, _listener);
			}
		}

		protected void unsubscribe()
		{
			if(_listener != null)
			{
				Singleton<StorageListeners>.get().unsubscribe(this.Handle, _listener);
				_listener = null;
			}
		}

		protected void clearContext()
		{
			// Null strings stay null and non-empty ones become "". Until updateSite or preCheck
			// run, getters can therefore return either null or "".
			if(string.IsNullOrEmpty(_name) == false)
			{
				_name = "";
			}

			if(string.IsNullOrEmpty(_path) == false)
			{
				_path = "";
			}

			if(string.IsNullOrEmpty(_site) == false)
			{
				_site = "";
			}

			if(string.IsNullOrEmpty(_password) == false)
			{
				_password = "";
			}

			_opened.set(false);

			_scope = new Scope();

			// New sets replace the old ones rather than being cleared in place, so sets handed out
			// earlier through cameras or selected keep their contents.
			_cameras = new ChannelSet();
			_selected = new ChannelSet();

			// Privacy zones and user data are not touched here. clear handles the zones before
			// calling this.
			_rollback = null;

			_longGoP.set(false);
			_hasMetaData.set(false);
			_hasPrivacyZone.set(false);

			_requiresPassword.set(false);
			_metaHeaderVer = META_HEADER_VER.unknown;
			_metaHeaderFeature = new List<int>();
			_timeExpirationInfo = new ClipTimeExpirationInfoEx();
		}

		public bool updateSite(bool locked = false) => _la.access(this.updateSite, locked);
		public bool updateSite()
		{
			Reference.nullify(ref _site);
			_site = getClipSiteName();

			// The result reports IsReady, not whether a site name came back.
			return this.IsReady;
		}

      	public bool updateCamerasInfo(bool locked = false) => _la.access(true, this.updateCamerasInfo, locked);
		public bool updateCamerasInfo()
		{
			// The order matters: updateCameraTitles reads the _cameras that updateCameras just
			// filled. Any failure stops the chain.
			return this.updateSite() && this.updateCameras() && this.updateCameraTitles();
		}

		public bool updateCameras(bool locked = false) => _la.access(true, this.updateCameras, locked);
		public bool updateCameras()
		{
			// Both sets are emptied in place before _cameras is replaced, so outside references to
			// the old sets are also emptied.
			clearCameras();

			_cameras = getChannelListEx();

			// An empty channel list returns false, and neither the privacy context nor the shared
			// section is told.
			bool availability = !_cameras.empty();

			if(availability == true)
			{
				_privacyContext.setChannels(_cameras);

				if(Singleton<VersionInfo>.get().UseWebLog)
                {
					// A cloned list is published, so later changes to _cameras do not reach the
					// shared section.
					Singleton<WebClientSharedSection>.get().Channels = _cameras.clone().ToList();
                }
            }

			return availability;
		}

		public bool updateCameraTitles(bool locked = false) => _la.access(true, this.updateCameraTitles, locked);
		public bool updateCameraTitles()
		{
			bool succeeded = false;

			clearCameraTitles();

			// No cameras makes the result false and leaves the titles empty.
			if(succeeded = (_cameras.Count > 0))
			{
				if(_useActualCamTitle.toBool())
				{
					foreach(var cam in _cameras)
					{
						// The title is stored before the error check. On the first storage error,
						// the loop stops with entries for the cameras up to and including the
						// failing one, and returns false.
						_cameraTitles[cam] = getCameraTitle(cam);

						succeeded = STORAGE_ERROR.IS_NO_ERROR(getLastError());
						if(!succeeded) break;
					}
				}
				else
				{
					foreach(var cam in _cameras)
					{
						// D3 pads to at least three digits: channel 7 gives "CAM007" and channel
						// 1234 gives "CAM1234". This branch cannot fail.
						_cameraTitles[cam] = string.Format("CAM{0:D3}", cam);
					}
				}
			}

			return succeeded;
		}

		public void clearCamerasInfo(bool locked = false)	=> _la.access(true, this.clearCamerasInfo, locked);
		public void clearCamerasInfo()
		{
			clearCameras();
			clearCameraTitles();
		}

		public void clearCameras(bool locked = false) => _la.access(true, this.clearCameras, locked);
		public void clearCameras()
		{
			_cameras?.Clear();
			_selected?.Clear();
		}

		public void clearCameraTitles(bool locked = false) => _la.access(true, this.clearCameraTitles, locked);
		public void clearCameraTitles()
		{
			_cameraTitles?.Clear();
		}

		public bool updatePrivacyZones(bool locked = false) => _la.access(true, this.updatePrivacyZones, locked);
		public bool updatePrivacyZones()
		{
			clearPrivacyZones();
			// The dictionary is replaced, not refilled. References taken before this call keep the
			// old, already emptied instance.
			_privacyZones = buildPrivacyZones();
			// A map whose lists are all empty counts as no zones. For example, channel 1 with an
			// empty list leaves the flag false.
			bool availability = _privacyZones.Count() > 0 && _privacyZones.Any(e => e.Value.Count > 0);
			_hasPrivacyZone.set(availability);

			// The result is the storage error state after the zone query, not whether any zone
			// exists.
			return STORAGE_ERROR.IS_NO_ERROR(getLastError());
		}

		/// <summary>
		/// The clip's privacy zones by camera, from the storage; a camera listed twice gets the
		/// zones of both entries.
		/// </summary>
		private Dictionary<int, List<RectF>> buildPrivacyZones()
		{
			var zones = new Dictionary<int, List<RectF>>();
			foreach (var info in getPrivacyZoneInfo())
			{
				if (!zones.TryGetValue(info.Channel, out var rects))
				{
					zones[info.Channel] = rects = new List<RectF>();
				}
				rects.AddRange(info.Zones ?? new List<RectF>());
			}
			return zones;
		}

		public void clearPrivacyZones(bool locked = false) => _la.access(true, this.clearPrivacyZones, locked);
		public void clearPrivacyZones()
		{
			if(_privacyZones?.Count() > 0)
			{
				_privacyZones.Clear();
			}

			// The flag is reset even when the map was already empty or null.
			_hasPrivacyZone.set(false);
		}

		public bool updateOSDWaterMark(bool locked = false) => _la.access(true, this.updateOSDWaterMark, locked);
		public bool updateOSDWaterMark()
		{
			// The watermark and spot refreshes assign whatever the storage returns, then report
			// success from getLastError. The field is overwritten even on error.
			_osdWaterMark = getOSDWaterMark();
			return STORAGE_ERROR.IS_NO_ERROR(getLastError());
		}

		public void clearOSDWaterMark() => Reference.nullify(ref _osdWaterMark);

		public bool updateServiceOSDWaterMark(bool locked = false) => _la.access(true, this.updateServiceOSDWaterMark, locked);
		public bool updateServiceOSDWaterMark()
		{
			_serviceOsdWaterMark = getServiceOSDWaterMark();
			return STORAGE_ERROR.IS_NO_ERROR(getLastError());
		}

		public void clearServiceOSDWaterMark() => Reference.nullify(ref _serviceOsdWaterMark);
		public bool updateOriginalBeginSpot(bool locked = false) => _la.access(true, this.updateOriginalBeginSpot, locked);
		public bool updateOriginalBeginSpot()
		{
			_originalBeginSpot = getClipOriginalBeginSpot();
			return STORAGE_ERROR.IS_NO_ERROR(getLastError());
		}

		public void clearOriginalBeginSpot() => Reference.nullify(ref _originalBeginSpot);

		public bool updateExportSpot(bool locked = false) => _la.access(true, this.updateExportSpot, locked);
		public bool updateExportSpot()
		{
			_exportSpot = getClipExportSpot();
			return STORAGE_ERROR.IS_NO_ERROR(getLastError());
		}

		public void clearExportSpot() => Reference.nullify(ref _exportSpot);

		public bool updateMobileStorageStatus(bool locked = false) => _la.access(true, this.updateMobileStorageStatus, locked);
		public bool updateMobileStorageStatus()
		{
			// The storage's BOOL answers are kept as int flags and read back through toBool.
			_isMobileDeviceStorage = (int)(BOOL)isMobileDeviceStorage();
			_hasGPSData = (int)(BOOL)hasGPSData();

			return STORAGE_ERROR.IS_NO_ERROR(getLastError());
		}

		public bool updatePrivacyContext(bool locked = false) => _la.access(this.updatePrivacyContext, locked);
		public bool updatePrivacyContext() => true;

		public void clearPrivacyContext(bool locked = false) => _la.access(this.clearPrivacyContext, locked);
		public void clearPrivacyContext()
		{
			_hasMetaData.exchange(0);
			_privacyContext?.clear(true);
		}

		public bool updateUserData() => true;

		public void clearUserData(bool locked = false) => _la.access(true, this.clearUserData, locked);
		public void clearUserData()
		{
			_userData.clear();
		}

		public bool updateNumberedUserData()
		{
			// Only when the web log is on are the recording serial and site address read. Each is
			// published only if non-empty, so an earlier value in the shared section survives an
			// empty read. ClipFileName is always overwritten with _path.
			if (Singleton<VersionInfo>.get().UseWebLog)
            {
				string rSerial = getClipUserData((uint)NUMBERED_USER_DATA.CLIP_WEBCLIENT_RECORDING_SERIAL);
				if (!rSerial.isNullOrEmpty())
					Singleton<WebClientSharedSection>.get().RSerial = rSerial;
				string siteAddress = getClipUserData((uint)NUMBERED_USER_DATA.CLIP_WEBCLIENT_SITE_ADDRESS);
				if (!siteAddress.isNullOrEmpty())
					Singleton<WebClientSharedSection>.get().SiteAddress = siteAddress;
				Singleton<WebClientSharedSection>.get().ClipFileName = _path;
			}
			// Reports the error state left by the most recent storage call.
			return STORAGE_ERROR.IS_NO_ERROR(getLastError());
		}

		public void clearNumberedUserData(bool locked = false) => _la.access(true, this.clearNumberedUserData, locked);
		public void clearNumberedUserData()
		{
			_numberedUserData.clear();
		}

		public string name(bool locked = false) => _la.access(this.name, locked);
		public string name() => _name;

		public string path(bool locked = false) => _la.access(this.path, locked);
		public string path() => _path;

		public string site(bool locked = false) => _la.access(this.site, locked);
		public string site() => _site;

		public string password(bool locked = false) => _la.access(this.password, locked);
		public string password() => _password;

		public Scope scope(bool locked = false) => _la.access(this.scope, locked);
		public Scope scope() => _scope;
		public void setScope(Scope scope, bool locked = false) => _la.access(true, this.setScope, scope, locked);
		public void setScope(Scope scope) => _scope = scope;

		public ChannelSet cameras(bool locked = false) => _la.access(this.cameras, locked);
		public ChannelSet cameras() => _cameras;

		public ChannelSet selected(bool locked = false) => _la.access(this.selected, locked);
		public ChannelSet selected() => _selected;
		public bool setSelected(ChannelSet cameras, RollbackInfo rbi, bool locked = false) => _la.access(true, this.setSelected, cameras, rbi, locked);
		public bool setSelected(ChannelSet cameras, RollbackInfo rbi = null)
		{
			// When cameras equals the current selection under !=, nothing is sent and true is
			// returned.
			if(_selected != cameras)
			{
				var succeeded = false;
				// _selected is assigned before the storage call, so it holds the new set even when
				// setCameraListExV2 fails and false is returned.
				_selected = cameras;

				// A clip that is not open only records the selection. The storage and privacy
				// context learn of it only while opened.
				if(opened())
				{
					if(!(succeeded = setCameraListExV2(_selected, rbi)))
					{
						Profile.printProtocol(-1, "setCameraListExV2 Failed chs : {0} / rollback : {1} / reload : false", _selected?.ToString() ?? "null",
																														  _rollback?.ToString() ?? "null");
						return succeeded; 
					}
					else
					{
						// The privacy context is told only after the storage accepted the list.
						_privacyContext?.setSelected(_selected);
					}
				}
			}

			return true;
		}
		public bool setSelected(ChannelSet cameras, bool locked = false) => _la.access(true, this.setSelected, cameras, locked);
		/// <summary>
		/// Uses the rollback info from setRollbackInfo, or null if none was set.
		/// </summary>
		public bool setSelected(ChannelSet cameras) => setSelected(cameras, _rollback);

		public bool longGoP(bool locked = false) => _la.access(this.longGoP, locked);
		public bool longGoP() => _longGoP.toBool();

		public bool requiresPassword(bool locked = false) => _la.access(this.requiresPassword, locked);
		public bool requiresPassword() => _requiresPassword.toBool();

		public bool hasMetaData(bool locked = false) => _la.access(this.hasMetaData, locked);
		public bool hasMetaData() => _hasMetaData.toBool();

		public bool hasPrivacyZone(bool locked = false) => _la.access(this.hasPrivacyZone, locked);
		public bool hasPrivacyZone() => _hasPrivacyZone.toBool();

		public List<RectF> privacyZones(int camera, bool locked = false) => _la.access(this.privacyZones, camera, locked);
		/// <summary>
		/// Returns the live list for a known channel. An unknown channel or a null map gives null.
		/// </summary>
		public List<RectF> privacyZones(int camera) => (_privacyZones?.ContainsKey(camera) ?? false) == true ?
														_privacyZones[camera] :
														default;

        public Dictionary<int, List<RectF>> privacyZonesMap(bool locked = false) => _la.access(this.privacyZonesMap, locked);
		public Dictionary<int, List<RectF>> privacyZonesMap() => _privacyZones;

        public bool hasOSDWaterMark(bool locked) => _la.access(this.hasOSDWaterMark, locked);
		public bool hasOSDWaterMark() => _osdWaterMark?.Valid ?? false;

        public bool hasServiceOSDWaterMark(bool locked) => _la.access(this.hasServiceOSDWaterMark, locked);
        public bool hasServiceOSDWaterMark() => _serviceOsdWaterMark?.Valid ?? false;

        public bool opened(bool locked = false) => _la.access(this.opened, locked);
		public bool opened() => _opened.toBool();

		public void setOpened(bool value, bool locked = false) => _la.access(true, this.setOpened, value, locked);
		public void setOpened(bool value) => _opened.set(value);

		public int metaHeaderVersion(bool locked = false) => _la.access(-1, this.metaHeaderVersion, locked);
		public int metaHeaderVersion() => (int)_metaHeaderVer;
		public List<int> metaHeaderFeature(bool locked = false) => _la.access(this.metaHeaderFeature, locked);
		public List<int> metaHeaderFeature() => _metaHeaderFeature;

		public RollbackInfo rollbackInfo(bool locked = false) => _la.access(this.rollbackInfo, locked);
		public RollbackInfo rollbackInfo() => _rollback;
		public void setRollbackInfo(RollbackInfo rb, bool locked = false) => _la.access(true, this.setRollbackInfo, rb, locked);
		public void setRollbackInfo(RollbackInfo rb) => _rollback = rb;

		/// <summary>
		/// These properties call the wrappers with locked set to true. PrivacyZones,
		/// PrivacyContext, the watermarks, the spots and the flags below read fields directly
		/// without _la.
		/// </summary>
		public string Name => this.name(true);
		public string Path => this.path(true);
		public string Site => this.site(true);
		public string Password => this.password(true);
		public Scope Scope => this.scope(true);
		public ChannelSet Cameras => this.cameras(true);
		public ChannelSet Selected => this.selected(true);

		public bool LongGoP => this.longGoP(true);
		public bool HasMetaData => this.hasMetaData(true);
		public bool RequiresPassword => this.requiresPassword(true);
		public bool HasPrivacyZone => this.hasPrivacyZone(true);
		public Dictionary<int, List<RectF>> PrivacyZones => this._privacyZones;

        public PrivacyContext PrivacyContext => this._privacyContext;
		public bool IsOpened { get => this.opened(true); set => this.setOpened(value, true); }

		public int MetaHeaderVersion => this.metaHeaderVersion(true);
		public List<int> MetaHeaderFeatures => this.metaHeaderFeature(true);

		/// <summary>
		/// Checks encrypted copying against every camera in the clip, not just the selected ones.
		/// </summary>
		public bool SupportsEncryptedCopying => this.supportsEncryptionClipCopy(cameras(), true);

		public OSDWaterMark OSDWaterMark => _osdWaterMark;
		public OSDWaterMark ServiceOSDWaterMark => _serviceOsdWaterMark;

		public bool HasOSDWaterMark => this.hasOSDWaterMark(true);
        public bool HasServiceOSDWaterMark => this.hasServiceOSDWaterMark(true);

        public Spot OriginalBeginSpot => _originalBeginSpot;
		public Spot ExportSpot => _exportSpot;

		public bool IsMobileDeviceStorage => _isMobileDeviceStorage.toBool();
		public bool HasGPSData => _hasGPSData.toBool();
		public bool UseActualCameraTitle { get=>_useActualCamTitle.toBool(); set=>_useActualCamTitle.set(value); }
		public Dictionary<int, string> CameraTitles { get => _cameraTitles; set => _cameraTitles = value; }
		public ClipTimeExpirationInfoEx TimeExpirationInfo { get => _timeExpirationInfo; set => _timeExpirationInfo = value;  }

        protected override void resetImpl()
		{
			// Unsubscribing needs the handle the subscription was keyed by, so it is skipped once
			// the handle is invalid. base.resetImpl runs either way.
			if(HasValidHandle)
			{
				unsubscribe();
			}

			base.resetImpl();
        }


		public void onStorageConnected()
		{
			Profile.printProtocol(3, "onStorageConnected");
		}

		public void onStorageDisconnected()
		{
			Profile.printProtocol(3, "onStorageDisconnected");
		}

		public void onStorageRecordedDateLoaded(List<Time> dates)
		{
			Profile.printProtocol(3, "onStorageRecordedDateLoaded {0}", dates.ToAppendedString());
		}

		public void onStorageRecordedHourLoaded(List<StorageTimeHour> timeHours)
		{
			Profile.printProtocol(3, "onStorageRecordedHourLoaded {0}", timeHours.ToAppendedString());
		}

		public void onStorageRecordedTimeLoaded()
		{
			Profile.printProtocol(3, "onStorageRecordedTimeLoaded");
		}

		public void onStorageRecordedTimeExLoaded()
		{
			Profile.printProtocol(1, "onStorageRecordedTimeExLoaded");
		}

		/// <summary>
		/// The opened flag is set before the reader is notified, so OnClipOpened already sees
		/// opened true.
		/// </summary>
		public void onStorageOpened()
		{
			Profile.printProtocol(1, "onStorageOpened");
			setOpened(true);
			_readerListener?.OnClipOpened();
		}

		public void onStorageClosed()
		{
			Profile.printProtocol(1, "onStorageClosed");

			// clear resets the cached state, including the opened flag through clearContext,
			// before OnClipClosed fires. The explicit setOpened(false) repeats that reset.
			clear();
			setOpened(false);
			_readerListener?.OnClipClosed();
		}

		public void onStorageReceivedClipDataScope(Scope scope)
		{
			Profile.printProtocol(1, "onStorageReceivedClipDataScope {0}", scope.ToString());
		}

		public void onStorageReceivedClipDataScopeEnd()
		{
			Profile.printProtocol(1, "onStorageReceivedClipDataScopeEnd");
		}

		public void onStorageScopeListLoaded(List<Scope> scopes)
		{
			Profile.printProtocol(-1, "onStorageScopeListLoaded {0}", scopes.ToAppendedString(", "));
		}

		public void onStorageSpotListLoaded(List<Spot> spots)
		{
			Profile.printProtocol(1, "onStorageSpotListLoaded {0}", spots.ToAppendedString(", "));
			_spotListLoaderListener?.onSpotListLoaded(spots);
		}

		public void onStorageReceivedEventLogList()
		{
			Profile.printProtocol(1, "onStorageReceivedEventLogList");
		}

		public void onStorageReceivedEventLog()
		{
			Profile.printProtocol(1, "onStorageReceivedEventLog");
		}

		public void onStorageReceivedTextInList()
		{
			Profile.printProtocol(1, "onStorageReceivedTextInList");
		}

		public void onStorageReceivedTextIn()
		{
			Profile.printProtocol(1, "onStorageReceivedTextIn");
		}

		public void onStorageReceivedGPSList()
		{
			Profile.printProtocol(1, "onStorageReceivedGPSList");
		}

		public void onStorageReceivedGPS()
		{
			Profile.printProtocol(1, "onStorageReceivedGPS");
		}

		public void onStorageFrameLoaded(FrameElement fe)
		{
			Profile.printProtocol(1, "onStorageFrameLoaded {0}", fe.ToString());
			// Playback events reach the player listener. No-frame, end-of-play, speed and command
			// events also reach the video-saver listener.
			_playerListener?.onPlayerFrameLoaded(fe);
		}

		public void onStorageNoFrameLoaded()
		{
			Profile.printProtocol(-1, "onStorageNoFrameLoaded");
			_playerListener?.onPlayerNoFrameLoaded();
			_videoSaverListener?.onNoFrameLoaded();
		}

		public void onStorageEndOfPlay()
		{
			Profile.printProtocol(-1, "onStorageEndOfPlay");
			_playerListener?.onPlayerEndOfPlay();
			_videoSaverListener?.onEndOfPlay();
		}

		public void onStoragePlaySpeedChanged(int speed)
		{
			Profile.printProtocol(1, "onStoragePlaySpeedChanged - {0}", speed);
			_playerListener?.onPlayerSpeedChanged(speed);
			_videoSaverListener?.onSpeedChanged(speed);
		}

		public void onStorageReceivedDeviceList()
		{
			Profile.printProtocol(1, "onStorageReceivedDeviceList");
		}

		public void onStorageReceivedDeviceInfo()
		{
			Profile.printProtocol(1, "onStorageReceivedDeviceInfo");
		}

		public void onStorageReceivedClipCopyScopeList(List<Scope> scopes)
		{
			Profile.printProtocol(1, "onStorageReceivedClipCopyScopeList {0}", scopes.ToAppendedString("\n"));
			// Copy scope lists go to both the copier and the video saver. Context-based copy
			// events below are only logged.
			_clipCopierListener?.onReceivedScopeList(scopes);
			_videoSaverListener?.onScopeListLoaded(scopes);
		}

		public void onStorageClipCopyCanceled()
		{
			Profile.printProtocol(1, "onStorageClipCopyCanceled");
			_clipCopierListener?.onCanceled();
		}

		public void onStorageClipCopySizeMeasured()
		{
			Profile.printProtocol(1, "onStorageClipCopySizeMeasured");
			_clipCopierListener?.onMeasuredSize();
		}

		public void onStorageReceivedClipCopySize(ClipCopySize size)
		{
			Profile.printProtocol(1, "onStorageReceivedClipCopySize {0}", size);
			_clipCopierListener?.onReceivedSize(size);
		}

		public void onStorageReceivedClipCopy(ClipCopyData data)
		{
			Profile.printProtocol(1, "onStorageReceivedClipCopy {0}", data);
			_clipCopierListener?.onReceivedData(data);
		}

		public void onStorageClipCopyFailed(ClipCopyErrorInfo cei)
		{
			Profile.printProtocol(1, "onStorageClipCopyFailed {0}", cei);
			_clipCopierListener?.onFailed(cei);
		}

		public void onStorageReceivedContextClipCopyScopeList(int contextId, List<Scope> scopes)
		{
			Profile.printProtocol(1, "onStorageReceivedContextClipCopyScopeList {0} {1}", contextId, scopes.ToAppendedString());
		}

		public void onStorageContextBasedClipCopyCanceled(int contextId)
		{
			Profile.printProtocol(1, "onStorageContextBasedClipCopyCanceled {0}", contextId);
		}

		public void onStorageContextBasedClipCopySizeMeasured(int contextId)
		{
			Profile.printProtocol(1, "onStorageContextBasedClipCopySizeMeasured {0}", contextId);
		}

		public void onStorageReceivedContextBasedClipCopySize(int contextId, ClipCopySize size)
		{
			Profile.printProtocol(1, "onStorageReceivedContextBasedClipCopySize {0} {1}", contextId, size);
		}

		public void onStorageReceivedContextBasedClipCopy(int contextId, ClipCopyData data)
		{
			Profile.printProtocol(1, "onStorageReceivedContextBasedClipCopy {0} {1}", contextId, data);
		}

		public void onStorageContextBasedClipCopyFailed(int contextId, ClipCopyErrorInfo cei)
		{
			Profile.printProtocol(1, "onStorageContextBasedClipCopyFailed {0} {1}", contextId, cei);
		}

		public void onStorageReceivedClipPasswordUsed()
		{
			Profile.printProtocol(1, "onStorageReceivedClipPasswordUsed");
			_readerListener?.OnClipCheckPassword();
		}

		public void onStorageReceivedWrongPasswordUsedToOpenClip()
		{
			Profile.printProtocol(1, "onStorageReceivedWrongPasswordUsedToOpenClip");
			_readerListener?.OnClipCheckPasswordResultFailed();
		}

		public void onStorageReceivedLog(Log log)
		{
			Profile.printProtocol(1, "onStorageReceivedLog {0}", log);
		}

		public void onStorageProductInfoMissing(ref bool proceed)
		{
			// proceed is logged but not changed, so the storage keeps whatever value it passed in.
			Profile.printProtocol(1, "onStorageProductInfoMissing {0}", proceed);
		}

		public void onStorageEventLogListExLoaded()
		{
			Profile.printProtocol(1, "onStorageEventLogListExLoaded");
		}

		public void onStorageEventLogExLoaded()
		{
			Profile.printProtocol(1, "onStorageEventLogExLoaded");
		}

		public void onStorageTextInListExLoaded()
		{
			Profile.printProtocol(1, "onStorageTextInListExLoaded");
		}

		public void onStorageTextInExLoaded()
		{
			Profile.printProtocol(1, "onStorageTextInExLoaded");
		}

		public void onStorageReceivedPlayerCommandBegun(STORAGE_PLAYBACK_CMD cmd)
		{
			Profile.printProtocol(1, "onStorageReceivedPlayerCommandBegun {0}", cmd);
			_playerListener?.onPlayerCommandBegin(cmd);
			_videoSaverListener?.onCommandBegin(cmd);
		}

		public void onStorageReceivedPlayerCommandEnded(STORAGE_PLAYBACK_CMD cmd)
		{
			Profile.printProtocol(1, "onStorageReceivedPlayerCommandEnded {0}", cmd);
			_playerListener?.onPlayerCommandEnd(cmd);
			_videoSaverListener?.onCommandEnd(cmd);
		}

		public void onStorageReceivedPlayerError(PLAY_ERROR ec)
		{
			Profile.printProtocol(1, "onStorageReceivedPlayerError {0}", ec);
			_playerListener?.onPlayerError(ec);
		}

		public void onStorageRequiredRollbackInfo(RollbackInfo rb)
		{
			Profile.printProtocol(1, "onStorageRequiredRollbackInfo {0}", rb);
			_playerListener?.onPlayerRequireRollbackInfo(rb);
		}

		public void onStorageReceivedClipCopyProgress(Progress progress)
		{
			Profile.printProtocol(1, "onStorageReceivedClipCopyProgress {0}", progress);
			_clipCopierListener?.onReceivedProgress(progress);
		}

		public void onStorageReceivedClipCopySizeEx(ClipCopySizeEx sizeEx)
		{
			Profile.printProtocol(1, "onStorageReceivedClipCopySizeEx {0}", sizeEx);
			// The Ex size and data events reuse the copier's onReceivedSize and onReceivedData
			// names with the Ex payloads.
			_clipCopierListener?.onReceivedSize(sizeEx);
		}

		public void onStorageReceivedClipCopyEx(ClipCopyDataEx dataEx)
		{
			Profile.printProtocol(1, "onStorageReceivedClipCopyEx {0}", dataEx);
			_clipCopierListener?.onReceivedData(dataEx);
		}

		public void onStorageFrameSpotLoadingBegun()
		{
			Profile.printProtocol(1, "onStorageFrameSpotLoadingBegun");
		}

		public void onStorageFrameSpotLoaded(Spot spot)
		{
			Profile.printProtocol(1, "onStorageFrameSpotLoaded {0}", spot);
		}

		public void onStorageFrameSpotLoadingEnded()
		{
			Profile.printProtocol(1, "onStorageFrameSpotLoadingEnded");
		}

		public void onStorageFrameLoadingBegun()
		{
			Profile.printProtocol(1, "onStorageFrameLoadingBegun");
			_frameLoaderListener?.OnClipFrameLoaderBegun();
		}

		public void onStorageFrameLoadedByFrameLoader(FrameElement fe)
		{
			Profile.printProtocol(1, "onStorageFrameLoadedByFrameLoader {0}", fe);
			_frameLoaderListener?.OnClipFrameLoaderFrameLoaded(fe);
		}

		public void onStorageFrameLoadingEnded()
		{
			Profile.printProtocol(1, "onStorageFrameLoadingEnded");
			_frameLoaderListener?.OnClipFrameLoaderEnd();
		}

		public void onStorageSerialziedFrameLoaded(BinaryFrame bf)
		{
			Profile.printProtocol(1, "onStorageSerialziedFrameLoaded", bf);
			_videoSaverListener?.onSerializedFrameLoaded(bf);
		}

		public void onStorageScopeListLoadingBegun()
		{
			Profile.printProtocol(-1, "onStorageScopeListLoadingBegun");
		}

		public void onStorageScopeListLoadingEnded()
		{
			Profile.printProtocol(-1, "onStorageScopeListLoadingEnded");
		}

		public void onStorageScopeListLoadingCanceled()
		{
			Profile.printProtocol(-1, "onStorageScopeListLoadingCanceled");
		}

		public void onStorageScopeListLoadingFailed()
		{
			Profile.printProtocol(-1, "onStorageScopeListLoadingFailed");
		}

		public void onStorageClipCopySectionStarted(ClipCopySection section)
		{
			Profile.printProtocol(-1, "onStorageClipCopySectionStarted {0}", section);
			_clipCopierListener?.onSectionStarted(section);
		}

		public void onStorageClipCopySectionFinished(ClipCopySection section)
		{
			Profile.printProtocol(-1, "onStorageClipCopySectionFinished {0}", section);
			_clipCopierListener?.onSectionFinished(section);
		}


		public void setReaderListener(IClipReaderListener listener, bool locked = false) => _la.access(true, this.setReaderListener, listener, locked);
		/// <summary>
		/// Each setter swaps its listener field with Interlocked.Exchange. A callback reads the
		/// field once per ?. call, so it sees either the old listener or the new one.
		/// </summary>
		public void setReaderListener(IClipReaderListener listener) => Interlocked.Exchange(ref _readerListener, listener);

		public void setFrameLoaderListener(IClipFrameLoaderListener listener, bool locked = false) => _la.access(true, this.setFrameLoaderListener, listener, locked);
		public void setFrameLoaderListener(IClipFrameLoaderListener listener) => Interlocked.Exchange(ref _frameLoaderListener, listener);

		public void setPlayerListener(IClipPlayerListener listener, bool locked = false) => _la.access(true, this.setPlayerListener, listener, locked);
		public void setPlayerListener(IClipPlayerListener listener) => Interlocked.Exchange(ref _playerListener, listener);

		public void setClipCopierListener(IClipCopierListener listener, bool locked = false) => _la.access(true, this.setClipCopierListener, listener, locked);
		public void setClipCopierListener(IClipCopierListener listener) => Interlocked.Exchange(ref _clipCopierListener, listener);

		public void setVideoSaverListener(IVideoSaverListener listener, bool locked = false) => _la.access(true, this.setVideoSaverListener, listener, locked);
		public void setVideoSaverListener(IVideoSaverListener listener) => Interlocked.Exchange(ref _videoSaverListener, listener);

		public void setSpotListLoaderListener(ISpotListLoaderListener listener, bool locked = false) => _la.access(true, this.setSpotListLoaderListener, listener, locked);
		public void setSpotListLoaderListener(ISpotListLoaderListener listener) => Interlocked.Exchange(ref _spotListLoaderListener, listener);


		/// <summary>
		/// The getters read the fields without _la.access.
		/// </summary>
		public IClipReaderListener readerListener() => _readerListener;
		public IClipFrameLoaderListener frameLoaderListener() => _frameLoaderListener;
		public IClipPlayerListener playerListener() => _playerListener;
		public IClipCopierListener clipCopierListener() => _clipCopierListener;
		public IVideoSaverListener videoSaverListener() => _videoSaverListener;
    }
}
