/*
 * Extends Audio with two modes, chosen by the watch client's ProductInfo.General.WatchAudio flag:
 * unified, where audio goes through the Watch client, and standalone, where the base Audio
 * connection is used. The constructor reads that flag, starts watch audio with the camera count
 * when unified, and registers the standalone audio callbacks. Most public operations branch on
 * Unified. Unified paths take the watch client's Lock and send it a per-camera byte list with at
 * most one entry set to 1, while standalone paths call the base class. Unified microphone transmit
 * needs registerWatchAudioCallbacks first, since only the open-result callback it registers
 * re-enables transmit after enableMic.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

using sdk;

namespace sdk {
  [ComVisible(false)]
  public class AudioWrapper : Audio {
    #region SHAREDS

    /// <summary>
    /// Delegates handed to native registration are held in fields so the garbage collector keeps
    /// them alive while the native side can still call them.
    /// </summary>
    LPLISTENER_FUNC _onAudioConnected;
    LPLISTENER_FUNC _onAudioDisconnected;
    LPLISTENER_FUNC _onAudioSelectedChannel;
    LPLISTENER_FUNC _onAudiosSpeakerOpened;
    LPLISTENER_FUNC _onAudiosSpeakerClosed;
    LPLISTENER_FUNC _onAudiosMicOpened;
    LPLISTENER_FUNC _onAudiosMicClosed;

    LPLISTENER_FUNC _onAudioDataCaptured;
    LPLISTENER_FUNC _onAudioOutOpenResult;

    //region PRIVATES
    bool _unified;
    /// <summary>
    /// Null in standalone use; cleanup and disposal also set it to null.
    /// </summary>
    Watch _watchClient;
    IntPtr _windowHandle = IntPtr.Zero;
    /// <summary>
    /// 0-based; connect and changeIndex store the caller's 1-based number minus one, so 1 becomes
    /// 0.
    /// </summary>
    int _audioIndexToListen;
    //2015-03-17 added
    int _cameraNoForAudio;
    /// <summary>
    /// Holds the transmit-enabled flag and the codec info from the last successful open result;
    /// OnAudioOutOpenResult and sendAudioData access it under Lock.
    /// </summary>
    TransmissionContext _transmitCtx;

    public AudioWrapper(IntPtr windowHandle, sdk.Watch wc)
      : base(windowHandle) {
      _windowHandle = windowHandle;
      _watchClient = wc;
      updateWatchAudioStatus();
      registerCallbacks();
    }

    /// <summary>
    /// With no watch client the mode flag is left unchanged; with one, it is overwritten from the
    /// product info on each call.
    /// </summary>
    public void updateWatchAudioStatus() {
      if (_watchClient != null) {
        _unified = _watchClient.ProductInfo.General.WatchAudio;
        if (_unified) {
          _watchClient.startupAudio(_watchClient.ProductInfo.Device.CameraCount, _windowHandle);
        }
      }
    }

    public PARAMWS_AUDIOCODECINFO AudioCodecInfo {
      // Read without Lock; holds meaningful data only after an open result has reported success.
      get { return _transmitCtx._audioCodecInfo; }
    }

    /// <summary>
    /// Registers only the standalone Audio callbacks, whatever the mode.
    /// </summary>
    private void registerCallbacks() {
      _onAudioConnected = new LPLISTENER_FUNC(OnAudioConnected);
      _onAudioDisconnected = new LPLISTENER_FUNC(OnAudioDisconnected);
      _onAudioSelectedChannel = new LPLISTENER_FUNC(OnAudioSelectedChannel);
      _onAudiosSpeakerOpened = new LPLISTENER_FUNC(OnAudioSpeakerOpened);
      _onAudiosSpeakerClosed = new LPLISTENER_FUNC(OnAudioSpeakerClosed);
      _onAudiosMicOpened = new LPLISTENER_FUNC(OnAudioMicOpened);
      _onAudiosMicClosed = new LPLISTENER_FUNC(OnAudioMicClosed);

      registerCallback(AUDIO_CALLBACK.ON_CONNECTED, _onAudioConnected);
      registerCallback(AUDIO_CALLBACK.ON_DISCONNECTED, _onAudioDisconnected);
      registerCallback(AUDIO_CALLBACK.ON_SELECTED_AUDIO_CHANNEL, _onAudioSelectedChannel);
      registerCallback(AUDIO_CALLBACK.ON_SPEAKER_OPENED, _onAudiosSpeakerOpened);
      registerCallback(AUDIO_CALLBACK.ON_SPEAKER_CLOSED, _onAudiosSpeakerClosed);
      registerCallback(AUDIO_CALLBACK.ON_MIC_OPENED, _onAudiosMicOpened);
      registerCallback(AUDIO_CALLBACK.ON_MIC_CLOSED, _onAudiosMicClosed);
    }

    private void OnAudioConnected(int hModule, UIntPtr wParam, IntPtr lParam) {
      // wParam carries the connected channel number, narrowed through uint to int.
      Channel = (int)(uint)wParam.ToUInt64();
    }

    private void OnAudioDisconnected(int hModule, UIntPtr wParam, IntPtr lParam) {
      if (lParam != IntPtr.Zero) {
        PARAM_DISCONNECT param = (PARAM_DISCONNECT)Marshal.PtrToStructure(lParam, typeof(PARAM_DISCONNECT));
      }
      // The channel is invalidated whatever lParam holds.
      Channel = Const.INVALID_CHANNEL;
    }

    private void OnAudioSelectedChannel(int hModule, UIntPtr wParam, IntPtr lParam) {
      uint nChannel = (uint)wParam;
      // The selected channel in wParam is replaced by the stored listen index, so the choice made
      // at connect or changeIndex wins.
      setAudioChannel(_audioIndexToListen);
    }

    private void OnAudioSpeakerOpened(int hModule, UIntPtr wParam, IntPtr lParam) {
      // nothing to do
    }

    private void OnAudioSpeakerClosed(int hModule, UIntPtr wParam, IntPtr lParam) {
      // nothing to do
    }

    private void OnAudioMicOpened(int hModule, UIntPtr wParam, IntPtr lParam) {
      // nothing to do
    }

    private void OnAudioMicClosed(int hModule, UIntPtr wParam, IntPtr lParam) {
      // nothing to do
    }

    //2015-03-17
    #region PRIVATES_ADDED_2015-03-17
    public int CameraNoForAudio {
      set { _cameraNoForAudio = value; }
    }

    public void registerWatchAudioCallbacks() {
      if (_unified) {
        // The null checks let repeated calls register the watch callbacks only once; in standalone
        // mode nothing is registered.
        if (_onAudioDataCaptured == null || _onAudioOutOpenResult == null) {
          _onAudioDataCaptured = new LPLISTENER_FUNC(OnAudioDataCaptured);
          _onAudioOutOpenResult = new LPLISTENER_FUNC(OnAudioOutOpenResult);
          _watchClient.registerCallback(WATCH_CALLBACK.ON_AUDIO_CAPTURED, _onAudioDataCaptured);
          _watchClient.registerCallback(WATCH_CALLBACK.ON_AUDIO_OUT_OPEN_RESULT, _onAudioOutOpenResult);
        }
      }
    }

    private void OnAudioDataCaptured(int hModule, UIntPtr wParam, IntPtr lParam) {
      //for now not available
    }

    private void OnAudioOutOpenResult(int hModule, UIntPtr wParam, IntPtr lParam) {
      bool isReady = false;
      // Readiness is taken from the watch client in unified mode and from this object otherwise;
      // in a non-ready state the result is dropped.
      if (Unified) {
        lock (_watchClient.Lock) {
          isReady = _watchClient.IsReady;
        }
      } else {
        isReady = IsReady;
      }
      
      if(isReady) {
        int responseResult = (int)(uint)wParam;
        // The upper 16 bits of wParam hold the result flag, for example 0x00010000 gives 1; it
        // enables the transmit that enableMic disabled.
        bool opened = BOOL.IsTrue((int)(((uint)responseResult & 0xFFFF0000) >> 16));

        // Codec info is copied only when the open succeeded, so a failed result clears the flag
        // but keeps the earlier codec info.
        PARAMW_AUDIOINFO paramAudioInfo = (PARAMW_AUDIOINFO)Marshal.PtrToStructure(lParam, typeof(PARAMW_AUDIOINFO));

        lock (Lock) {
          _transmitCtx._enabled = opened;
          if(_transmitCtx._enabled) {
            _transmitCtx._audioCodecInfo = (PARAMWS_AUDIOCODECINFO)paramAudioInfo;
          }
        }
      }      
    }

    #endregion

    /// <summary>
    /// Stops watch audio only when unified, then always switches to standalone mode.
    /// </summary>
    public void clearWrapperInfo() {
      if (_unified) {
        _watchClient.cleanupAudio();
      }
      _unified = false;
    }

    override public void cleanup() {
      lock (Lock) {
        // Unlike clearWrapperInfo, this drops the watch client reference without calling
        // cleanupAudio on it.
        if (_unified) {
          _watchClient = null;
          _unified = false;
        }
      }
      base.cleanup();
    }

    public bool connect(string siteAddress, string userName, string userPassword, int port, int audioNumberToListen) {
      bool ret = false;
      lock (Lock) {
        // In unified mode nothing is connected: the index is stored and true is returned.
        // Standalone mode connects through connectImpl with a fixed site name and stores the index
        // only on success.
        if (ret = _unified) {
          _audioIndexToListen = audioNumberToListen - 1;
        } else {
          if (ret = connectImpl("TALDETEC_DVR_NVRs", siteAddress, userName, userPassword, port)) {
            _audioIndexToListen = audioNumberToListen - 1;
          }
        }
      }
      return ret;
    }

    override public void disconnect() {
      // Unified disconnect sends an all-zero list, muting every camera, and skips the send when
      // the client is missing or not ready; the watch connection stays open.
      if (Unified) {
        if (_watchClient != null) {
          lock (_watchClient.Lock) {
            if (_watchClient.IsReady) {
              int dCount = _watchClient.ProductInfo.Device.CameraCount;
              byte[] _audios = new byte[dCount];
              for (int i = 0; i < dCount; i++) {
                _audios[i] = 0;
              }
              _watchClient.setAudioList(_audios, dCount);
            }
          }
        }
      } else {
        disconnectImpl(false);
      }
    }

    override public bool isConnected() {
      if (!Unified) {
        return base.isConnected();
      } else {
        return _watchClient.isConnected();
      }
    }

    override public bool isConnecting() {
      if (!Unified) {
        return base.isConnecting();
      } else {
        return _watchClient.isConnecting();
      }
    }

    override public bool enableSpeaker() {
      bool ret = false;

      if (Unified) {
        lock (_watchClient.Lock) {
          if (_watchClient.IsReady) {
            int dCount = _watchClient.ProductInfo.Device.CameraCount;
            byte[] _audios = new byte[dCount];
            for (int i = 0; i < dCount; i++) {
              _audios[i] = 0;
            }
            // One-hot list: with CameraCount 4 and index 2 the list is {0,0,1,0}; an index at or
            // beyond CameraCount throws IndexOutOfRangeException.
            _audios[_audioIndexToListen] = 1;
            _watchClient.setAudioListImpl(_audios, dCount);
            ret = true;
          }
        }
      } else {
        ret = base.enableSpeaker();
      }
      return ret;
    }

    override public bool disableSpeaker() {
      bool ret = false;
      if (Unified) {
        lock (_watchClient.Lock) {
          if (_watchClient.IsReady) {
            int dCount = _watchClient.ProductInfo.Device.CameraCount;
            byte[] _audios = new byte[dCount];
            for (int i = 0; i < dCount; i++) {
              _audios[i] = 0;
            }
            // Every entry stays 0, so no camera audio is listened to.
            _watchClient.setAudioListImpl(_audios, _audios.Length);
            ret = true;
          }
        }
      } else {
        ret = base.disableSpeaker();
      }
      return ret;
    }

    override public bool enableMic() {
      bool ret = false;
      if (Unified) {
        lock (_watchClient.Lock) {
          if (_watchClient.IsReady) {
            // The flag is cleared before the request, so sendAudioData throws until
            // OnAudioOutOpenResult reports the device open.
            _transmitCtx._enabled = false;
            ret = _watchClient.requestDeviceAudioOutOpen(_cameraNoForAudio);
          }
        }
      } else {
        lock(Lock) {
          if(IsReady) {
            _transmitCtx._enabled = false;
            ret = enableMicImpl();
          }
        }
      }
      return ret;
    }

    override public bool disableMic() {
      bool ret = false;
      if (Unified) {
        lock (_watchClient.Lock) {
          if (_watchClient.IsReady) {
            // Closing does not touch _transmitCtx._enabled.
            ret = _watchClient.requestDeviceAudioOutClose(_cameraNoForAudio);
          }
        }
      } else {
        ret = base.disableMic();
      }
      return ret;
    }

    public bool changeIndex(int audio) {
      bool ret = false;
      // The index changes before the mode and readiness checks, so it is kept even when the call
      // returns false; 3 becomes 2.
      _audioIndexToListen = audio - 1;
      if (Unified) {
        lock (_watchClient.Lock) {
          if (_watchClient.IsReady) {
            int dCount = _watchClient.ProductInfo.Device.CameraCount;
            byte[] _audios = new byte[dCount];
            for (int i = 0; i < dCount; i++) {
              _audios[i] = 0;
            }
            _audios[_audioIndexToListen] = 1;
            _watchClient.setAudioListImpl(_audios, dCount);
            ret = true;
          }
        }
      } else {
        // In standalone mode the 0-based index is passed, as the selection callback does.
        ret = setAudioChannel(_audioIndexToListen);
      }
      return ret;
    }

    public bool sendAudioData(byte[] data) {
      bool ret = false;
      if (Unified) {
        bool isEnabled = false;
        lock(Lock) {
          // The flag is read under Lock, but the send itself runs outside both locks.
          isEnabled = _transmitCtx._enabled;
        }
        if(!isEnabled) {
          throw new InvalidOperationException("Audio transmit of current device is not available!");
        }

        ret = _watchClient.sendRawAudio(_audioIndexToListen, data);
      } else {
        // Standalone mode has no raw audio send and always throws.
        throw new InvalidOperationException("Error! operation to old devices those not support this feature!!");
      }
      return ret;
    }

    override protected void onDisposingManaged(bool disposing) {
      // Disposal only drops the watch client reference; the watch client itself is not cleaned up
      // here.
      _watchClient = null;
    }

    #endregion

    public bool Unified {
      set {
        // Internal code reads _unified directly in several places; this property is the locked
        // access.
        lock (Lock) {
          _unified = value;
        }
      }
      get {
        bool ret = false;
        lock (Lock) {
          ret = _unified;
        }
        return ret;
      }
    }
  }
}
