/*
 * Wraps a native admin library behind a singleton. The constructor calls initialize, which keeps
 * the native handle only if Valid.Handle accepts it; a failed initialize makes the constructor
 * throw. After that, startup configures the native side, connect opens a site connection and
 * stores its channel, and the status and disconnect calls act on that stored handle and channel.
 * The calls that act on the native connection take Lock and do nothing unless HasValidHandle or
 * IsReady holds, returning false where they return bool. finalize and the base reset hook share
 * one teardown that disconnects, waits, and then releases the handle.
 */
using System;
using System.Runtime.InteropServices;

using sdk;

namespace sdk {
  [ComVisible(false)]
  public class Admin : SingletonSamplerBase<Admin> {
    #region DLL_IMPORTERS
    [DllImport("taldetecAdminWin64.dll")]
    protected static extern void admin_registerCallback(int hAdmin, ADMIN_CALLBACK ntype, LPLISTENER_FUNC lpFunc);
    [DllImport("taldetecAdminWin64.dll", CallingConvention=CallingConvention.StdCall)]
    protected static extern int admin_initialize();
    [DllImport("taldetecAdminWin64.dll")]
    protected static extern void admin_finalize(int hAdmin);
    [DllImport("taldetecAdminWin64.dll")]
    protected static extern void admin_startup(int hAdmin, int nMaxChannels, int nMaxCallbackChannels, int callbackPort);
    [DllImport("taldetecAdminWin64.dll")]
    protected static extern void admin_cleanup(int hAdmin);
    [DllImport("taldetecAdminWin64.dll")]
    protected static extern int admin_connect(int hAdmin, [MarshalAs(UnmanagedType.LPTStr)]string siteName, [MarshalAs(UnmanagedType.LPTStr)]string siteAddress, [MarshalAs(UnmanagedType.LPTStr)]string userName, [MarshalAs(UnmanagedType.LPTStr)]string userPassword, int adminPort, int watchPort, bool isPasswordEncrypted, IntPtr attachment);
    [DllImport("taldetecAdminWin64.dll")]
    protected static extern void admin_disconnect(int hAdmin, int channel);
    [DllImport("taldetecAdminWin64.dll")]
    protected static extern bool admin_isConnecting(int hAdmin, int channel);
    [DllImport("taldetecAdminWin64.dll")]
    protected static extern bool admin_isConnected(int hAdmin, int channel);
    [DllImport("taldetecAdminWin64.dll")]
    protected static extern void admin_requestStatus(int hAdmin, int channel);
    [DllImport("taldetecAdminWin64.dll")]
    protected static extern void admin_getStatus(int hAdmin, int channel, IntPtr statusPtr);
    #endregion

    #region CONSTRUCTORS

    public Admin()
      : base() {
      // Any failure in initialize, whether the instance is already disposed or the native handle
      // is invalid, surfaces as a bare Exception with no message.
      if (!initialize()) {
        throw new Exception();
      }
    }
    #endregion
    #region PUBLICS
    /// <summary>
    /// Passes straight through without taking Lock or checking the stored handle, so the caller
    /// supplies hAdmin itself.
    /// </summary>
    public void registerCallback(int hAdmin, ADMIN_CALLBACK ntypes, LPLISTENER_FUNC lpFunc) {
      admin_registerCallback(hAdmin, ntypes, lpFunc);
    }

    public bool initialize() {
      bool ret = false;
      lock (Lock) {
        if (!IsDisposed) {
          // A rejected handle is not stored, so _handle keeps whatever it held before.
          int hAdmin = admin_initialize();
          ret = Valid.Handle(hAdmin);
          if (ret) {
            _handle = hAdmin;
          }
        }
      }
      return ret;
    }

    public void finalize() {
      lock (Lock) {
        resetImpl();
      }
    }

    public void startup(int nMaxChannels) {
      lock (Lock) {
        if (HasValidHandle) {
          // Fixed values are passed for the callback-channel count and the callback port; only the
          // channel limit comes from the caller.
          admin_startup(_handle, nMaxChannels, 1, 8201);
        }
      }
    }

    public void cleanup() {
      lock (Lock) {
        if (HasValidHandle) {
          admin_cleanup(_handle);
        }
      }
    }

    public bool connect(string siteName, string siteAddress, string userName, string userPassword, int adminPort, int watchPort) {
      bool ret = false;
      lock (Lock) {
        if (HasValidHandle) {
          // The password is always sent as not encrypted and no attachment pointer is given; an
          // invalid channel leaves the stored one unchanged.
          int ch = admin_connect(_handle, siteName, siteAddress, userName, userPassword, adminPort, watchPort, false, IntPtr.Zero);
          ret = Valid.Channel(ch);
          if (ret) {
            _channel = ch;
          }
        }
      }
      return ret;
    }

    public void disconnect() {
      lock (Lock) {
        if (IsReady) {
          admin_disconnect(_handle, _channel);
        }
      }
    }

    /// <summary>
    /// The hAdmin and channel arguments are not used, here as in isConnected; the stored handle and
    /// channel are queried instead.
    /// </summary>
    public bool isConnecting(int hAdmin, int channel) {
      bool ret = false;
      lock (Lock) {
        if (IsReady) {
          ret = admin_isConnecting(_handle, _channel);
        }
      }
      return ret;
    }

    public bool isConnected(int hAdmin, int channel) {
      bool ret = false;
      lock (Lock) {
        if (IsReady) {
          ret = admin_isConnected(_handle, _channel);
        }
      }
      return ret;
    }

    public void requestStatus() {
      lock (Lock) {
        if (IsReady) {
          admin_requestStatus(_handle, _channel);
        }
      }
    }

    public void getStatus(IntPtr ptrStatus) {
      lock (Lock) {
        if (IsReady) {
          // ptrStatus goes to the native call as is, so the caller owns the memory it points to.
          admin_getStatus(_handle, _channel, ptrStatus);
        }
      }
    }
    #endregion
    #region PROTECTED_METHODS
    protected void resetImpl() {
      // Runs without taking Lock itself; finalize calls it while holding Lock. The loop yields the
      // thread until the native side stops reporting the channel as connected, so this does not
      // return before then.
      if (IsReady && admin_isConnected(_handle, _channel)) {
        admin_disconnect(_handle, _channel);
        while (admin_isConnected(_handle, _channel)) {
          System.Threading.Thread.Yield();
        }
        _channel = Const.INVALID_CHANNEL;
      }
      if (HasValidHandle) {
        // _handle is reset here, so HasValidHandle is false after finalize.
        admin_finalize(_handle);
        _handle = Const.INVALID_HANDLE;
      }
    }
    protected override void reset() {
      resetImpl();
    }
    #endregion
  }
}
