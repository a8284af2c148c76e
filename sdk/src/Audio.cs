/*
 * Wraps a native audio module through P/Invoke, keeping two pieces of shared state: the module
 * handle from audio_initialize and the channel from audio_connect. Each constructor initializes
 * the handle and throws if none is obtained; the window-taking constructors also run startup.
 * Callers then register callbacks, connect, and use mic, speaker and channel calls on the stored
 * handle and channel. Public calls take Lock and do nothing (returning false) unless the
 * base-class checks HasValidHandle or IsReady hold. Teardown goes through disconnect, cleanup or
 * finalizeImpl, or through the reset override, which disconnects, waits, cleans up and finalizes
 * in that order.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

using sdk;

namespace sdk {
  [ComVisible(false)]
  public class Audio : SamplerBase {
    #region DLL_IMPORTERS
    [DllImport("taldetecAudioWin64.dll")]
    protected static extern void audio_registerCallback(int hAudio, AUDIO_CALLBACK ntype, LPLISTENER_FUNC lpFunc);
    [DllImport("taldetecAudioWin64.dll", CallingConvention = CallingConvention.StdCall)]
    protected static extern int audio_initialize();
    [DllImport("taldetecAudioWin64.dll")]
    protected static extern void audio_finalize(int hAudio);
    [DllImport("taldetecAudioWin64.dll", CallingConvention=CallingConvention.StdCall)]
    protected static extern void audio_startup(int hAudio, int nMaxChannels, IntPtr hwndMain);
    [DllImport("taldetecAudioWin64.dll")]
    protected static extern void audio_cleanup(int hAudio);
    /// <summary>
    /// Returns a channel number that connectImpl validates with Valid.Channel; the four strings are
    /// marshalled as LPTStr, and the flag tells the native side whether userPassword is encrypted.
    /// </summary>
    [DllImport("taldetecAudioWin64.dll")]
    protected static extern int audio_connect(int hAudio, [MarshalAs(UnmanagedType.LPTStr)]string siteName, [MarshalAs(UnmanagedType.LPTStr)]string siteAddress, [MarshalAs(UnmanagedType.LPTStr)]string userName, [MarshalAs(UnmanagedType.LPTStr)]string userPassword, int port, bool isPasswordEncrypted, IntPtr attachment);
    [DllImport("taldetecAudioWin64.dll")]
    protected static extern void audio_disconnect(int hAudio, int channel);
    [DllImport("taldetecAudioWin64.dll")]
    protected static extern bool audio_isConnecting(int hAudio, int channel);
    [DllImport("taldetecAudioWin64.dll")]
    protected static extern bool audio_isConnected(int hAudio, int channel);
    [DllImport("taldetecAudioWin64.dll")]
    protected static extern bool audio_enableMic(int hAudio, int channel);
    [DllImport("taldetecAudioWin64.dll")]
    protected static extern bool audio_disableMic(int hAudio, int channel);
    [DllImport("taldetecAudioWin64.dll")]
    protected static extern bool audio_enableSpeaker(int hAudio, int channel);
    [DllImport("taldetecAudioWin64.dll")]
    protected static extern bool audio_disableSpeaker(int hAudio, int channel);
    [DllImport("taldetecAudioWin64.dll")]
    protected static extern bool audio_setAudioChannel(int hAudio, int channel, int audio_channel);
    [DllImport("taldetecAudioWin64.dll")]
    protected static extern bool audio_getProductInfo(int hWatch, int channel, int queryType, IntPtr target, UInt32 targetSize);
    #endregion
    #region CONSTRUCTORS

    /// <summary>
    /// Initializes only, without calling startup, so the caller must run startup before connecting
    /// if the module needs it.
    /// </summary>
    public Audio()
      : base() {
      if (!initialize()) {
        throw new Exception();
      }
    }

    /// <summary>
    /// hwnd goes to audio_startup as the owner window.
    /// </summary>
    public Audio(IntPtr hwnd)
      : base() {
      if (!initialize()) {
        throw new Exception();
      }
      // Without an explicit limit, startup is asked for two channels.
      startup(2, hwnd);
    }

    public Audio(IntPtr hwnd, int max_channel)
      : base() {
      if (!initialize()) {
        throw new Exception();
      }
      startup(max_channel, hwnd);
    }

    #endregion
    #region PUBLICS
    /// <summary>
    /// Returns false without calling native code once disposed; on failure _handle keeps any
    /// earlier value, so a repeat call cannot lose a valid handle.
    /// </summary>
    public bool initialize() {
      bool ret = false;
      lock (Lock) {
        if (!IsDisposed) {
          int hAudio = audio_initialize();
          // Assignment inside the condition: ret takes the validity result and the handle is
          // stored only when valid.
          if (ret = Valid.Handle(hAudio)) {
            _handle = hAudio;
          }
        }
      }
      return ret;
    }

    /// <summary>
    /// Releases the handle without disconnecting or calling audio_cleanup, unlike resetImpl, which
    /// does both first.
    /// </summary>
    public void finalizeImpl() {
      lock (Lock) {
        if (HasValidHandle) {
          audio_finalize(_handle);
          _handle = Const.INVALID_HANDLE;
        }
      }
    }

    /// <summary>
    /// Silently does nothing without a handle, and reports no result, so a failed initialize goes
    /// unnoticed here.
    /// </summary>
    public void startup(int max_channel, IntPtr hOwnerWnd) {
      lock (Lock) {
        if (HasValidHandle) {
          audio_startup(_handle, max_channel, hOwnerWnd);
        }
      }
    }

    /// <summary>
    /// Clears _handle so that later calls, including reset, skip the native handle; audio_finalize
    /// is not called on this path.
    /// </summary>
    virtual public void cleanup() {
      lock (Lock) {
        if (HasValidHandle) {
          audio_cleanup(_handle);
          _handle = Const.INVALID_HANDLE;
        }
      }
    }

    /// <summary>
    /// The caller must keep lpFunc referenced for as long as the native module may call it, as
    /// AudioWrapper does with its delegate fields.
    /// </summary>
    public void registerCallback(AUDIO_CALLBACK ntype, LPLISTENER_FUNC lpFunc) {
      lock (Lock) {
        if (HasValidHandle) {
          audio_registerCallback(_handle, ntype, lpFunc);
        }
      }
    }

    /// <summary>
    /// On failure the previous _channel is kept, so IsReady may still refer to an older connection.
    /// </summary>
    public bool connect(string siteName, string siteAddress, string userName, string userPassword, int port) {
      bool ret = false;
      lock (Lock) {
        ret = connectImpl(siteName, siteAddress, userName, userPassword, port);
      }
      return ret;
    }

    /// <summary>
    /// Takes no lock, so callers must already hold Lock.
    /// </summary>
    protected bool connectImpl(string siteName, string siteAddress, string userName, string userPassword, int port) {
      bool ret = false;
      if (HasValidHandle) {
        int ch = audio_connect(_handle, siteName, siteAddress, userName, userPassword, port, false, IntPtr.Zero);
        if (ret = Valid.Channel(ch)) {
          _channel = ch;
        }
      }
      return ret;
    }

    /// <summary>
    /// Returns at once; _channel keeps its value until the ON_DISCONNECTED callback or a waiting
    /// disconnect clears it.
    /// </summary>
    virtual public void disconnect() {
      lock (Lock) {
        disconnectImpl(false);
      }
    }

    public void disconnectAndWait() {
      lock (Lock) {
        disconnectImpl(true);
      }
    }

    /// <summary>
    /// With wait false only the request is sent; with wait true _channel is cleared once the native
    /// side reports the channel closed. Does nothing when not ready.
    /// </summary>
    protected void disconnectImpl(bool wait) {
      if (IsReady) {
        audio_disconnect(_handle, _channel);
        if (wait) {
          // Spins while holding Lock, so any other thread that needs Lock waits until the channel
          // closes.
          while (audio_isConnected(_handle, _channel)) {
            Thread.Yield();
          }
          _channel = Const.INVALID_CHANNEL;
        }
      }
    }

    /// <summary>
    /// A false result can mean either not ready or the native answer, and callers cannot tell
    /// which.
    /// </summary>
    virtual public bool isConnecting() {
      bool ret = false;
      lock (Lock) {
        if (IsReady) {
          ret = audio_isConnecting(_handle, _channel);
        }
      }
      return ret;
    }

    virtual public bool isConnected() {
      bool ret = false;
      lock (Lock) {
        if (IsReady) {
          ret = audio_isConnected(_handle, _channel);
        }
      }
      return ret;
    }

    /// <summary>
    /// Unlike enableMicImpl, this takes Lock, so it must not be called from a path that already
    /// holds it on another thread waiting here.
    /// </summary>
    virtual public bool enableMic() {
      bool ret = false;
      lock (Lock) {
        if (IsReady) {
          ret = audio_enableMic(_handle, _channel);
        }
      }
      return ret;
    }

    /// <summary>
    /// Takes no lock; used from paths that already hold Lock.
    /// </summary>
    public bool enableMicImpl() {
      bool ret = false;
      if (IsReady) {
        ret = audio_enableMic(_handle, _channel);
      }
      return ret;
    }

    virtual public bool disableMic() {
      bool ret = false;
      lock (Lock) {
        if (IsReady) {
          ret = audio_disableMic(_handle, _channel);
        }
      }
      return ret;
    }

    virtual public bool enableSpeaker() {
      bool ret = false;
      lock (Lock) {
        if (IsReady) {
          ret = audio_enableSpeaker(_handle, _channel);
        }
      }
      return ret;
    }

    virtual public bool disableSpeaker() {
      bool ret = false;
      lock (Lock) {
        if (IsReady) {
          ret = audio_disableSpeaker(_handle, _channel);
        }
      }
      return ret;
    }

    /// <summary>
    /// audio_channel is passed through unchanged; AudioWrapper supplies a 0-based index, for
    /// example audio number 3 becomes 2.
    /// </summary>
    public bool setAudioChannel(int audio_channel) {
      bool ret = false;
      lock (Lock) {
        if (IsReady) {
          ret = audio_setAudioChannel(_handle, _channel, audio_channel);
        }
      }
      return ret;
    }

    /// <summary>
    /// target must be unmanaged memory of at least targetSize bytes; it is left untouched and false
    /// is returned when not ready.
    /// </summary>
    public bool getProductInfo(int queryType, IntPtr target, UInt32 targetSize) {
      bool ret = false;
      lock (Lock) {
        if (IsReady) {
          ret = audio_getProductInfo(_handle, _channel, queryType, target, targetSize);
        }
      }
      return ret;
    }
    #endregion
    #region PROTECTED_METHODS
    protected void resetImpl() {
      // Waits for the disconnect before cleanup and finalize, because the channel must be closed
      // before the handle is released.
      disconnectImpl(true);
      // If cleanup() ran earlier it already cleared _handle, so this block is skipped and
      // audio_finalize is not called for that handle.
      if (HasValidHandle) {
        audio_cleanup(_handle);
        audio_finalize(_handle);
        _handle = Const.INVALID_HANDLE;
      }
    }
    /// <summary>
    /// Runs resetImpl without taking Lock, so callers of reset must provide any locking they need.
    /// </summary>
    protected override void reset() {
      resetImpl();
    }
    #endregion
  }
}
