/*
 * Wraps a native watch library as a singleton that holds one native handle and one connection
 * channel, forwarding both to each exported function it calls. The constructor gets the handle
 * through initialize, and connect stores the channel that the connection-level calls need. Most
 * public methods take this.Lock, check HasValidHandle or IsReady, call the matching native export
 * and return its result, or false when the check fails. buildProductInfo caches device facts in
 * _productInfo, and getStreamSet relies on that cache. Teardown runs through disconnect, cleanup
 * and finalize, and reset releases the handle before the base reset.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;



namespace sdk {
////////////////////////////////////////////////////////////////////////////

[ComVisible(false)]
public class Watch : SingletonSamplerBase<Watch> {

////////////////////////////////////////////////////////////////////////////

[DllImport("taldetecWatchWin64.dll")]
protected static extern void
        watch_registerCallback
            (int hWatch, WATCH_CALLBACK ntype, LPLISTENER_FUNC lpFunc)
            ;

/// <summary>
/// Returns the native handle that initialize stores after Valid.Handle accepts it. Only this import
/// and watch_startup name StdCall explicitly; every other import here uses the DllImport default.
/// </summary>
[DllImport("taldetecWatchWin64.dll", CallingConvention=CallingConvention.StdCall)]
protected static extern
int watch_initialize ();

/// <summary>
/// Releases the handle. The finalize wrapper marks _handle invalid afterwards, so later
/// handle-guarded calls skip the native side.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
protected static extern
void watch_finalize (int hWatch);

/// <summary>
/// nMaxChannels is passed through unchanged from startup's argument.
/// </summary>
[DllImport("taldetecWatchWin64.dll", CallingConvention=CallingConvention.StdCall)]
protected static extern
void watch_startup (int hWatch, int nMaxChannels);

/// <summary>
/// Undoes watch_startup. It does not release the handle; watch_finalize does that.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
protected static extern
void watch_cleanup (int hWatch);

/// <summary>
/// Returns a channel number, which connect keeps only if Valid.Channel accepts it. The strings are
/// marshalled as LPTStr. connect always passes false for isPasswordEncrypted and IntPtr.Zero for
/// attachment.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
protected static extern
int watch_connect (
  int hWatch,
  [MarshalAs(UnmanagedType.LPTStr)]string siteName,
  [MarshalAs(UnmanagedType.LPTStr)]string siteAddress,
  [MarshalAs(UnmanagedType.LPTStr)]string userName,
  [MarshalAs(UnmanagedType.LPTStr)]string userPassword,
  int port,
  bool isPasswordEncrypted,
  IntPtr attachment);

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_reconnect (
  int hWatch,
  [MarshalAs(UnmanagedType.LPTStr)]string siteName,
  [MarshalAs(UnmanagedType.LPTStr)]string siteAddress,
  [MarshalAs(UnmanagedType.LPTStr)]string userName,
  [MarshalAs(UnmanagedType.LPTStr)]string userPassword,
  int port, short channel, IntPtr attachment);

/// <summary>
/// Starts tearing down the link on the given channel. The wrapper can optionally wait for the
/// connected checks to turn false.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
protected static extern
void watch_disconnect (int hWatch, int channel);

/// <summary>
/// The U1 return attributes on these imports read a one-byte bool, not the default four-byte Win32
/// BOOL.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_isConnecting (int hWatch, int channel);

/// <summary>
/// disconnect(true) polls this, or the IDR variant, until it reports false.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_isConnected (int hWatch, int channel);

////////////////////////////////////////////////////////////////////////////

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_setCameraList (
  int hWatch, int channel,
  [MarshalAs(UnmanagedType.LPArray)]byte[] cameras, int length);

/// <summary>
/// Called by setCameraList with a ChannelSet's byte conversion. The plain watch_setCameraList gets
/// one 0 or 1 byte per camera from setCameraListBools.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_setCameraList_v2 (
  int hWatch, int channel,
  [MarshalAs(UnmanagedType.LPArray)]byte[] cameras, int length);

////////////////////////////////////////////////////////////////////////////

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_setStreamSet (
  int hWatch, int channel,
  [MarshalAs(UnmanagedType.LPArray)]byte[] streams, int length);

/// <summary>
/// Fills the caller's array with up to length bytes. getStreamSet sizes that array from the cached
/// camera count.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_getStreamSet (
  int hWatch, int channel,
  [MarshalAs(UnmanagedType.LPArray)]byte[] streams, int length);

/// <summary>
/// One length describes both arrays. setStreamSet takes it from the stream array, so the key-frame
/// array is expected to be at least as long.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_setKeyFrameStreamSet (int hWatch, int channel,
  [MarshalAs(UnmanagedType.LPArray)]byte[] streams,
  [MarshalAs(UnmanagedType.LPArray)]byte[] keyframes,
  int length);

/// <summary>
/// sendRequestCheck only forwards handle and channel, and this import returns nothing to check.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
protected static extern
void watch_sendRequestCheck (int hWatch, int channel);

////////////////////////////////////////////////////////////////////////////

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_startupAudio (int maxChannel, IntPtr hwnd);

/// <summary>
/// The audio startup and cleanup pair takes no watch handle. Their wrappers therefore check only
/// IsDisposed, not the handle or the channel.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
protected static extern
void watch_cleanupAudio ();

////////////////////////////////////////////////////////////////////////////

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_setAudioList (
  int hWatch, int channel,
  [MarshalAs(UnmanagedType.LPArray)]byte[] audios, int length);

/// <summary>
/// Receives a ChannelSet's byte form from setAudioList(ChannelSet).
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_setAudioList_v2 (
  int hWatch, int channel,
  [MarshalAs(UnmanagedType.LPArray)]byte[] audios, int length);

/// <summary>
/// deviceId is passed straight through from requestDeviceAudioOutOpen. The open and close requests
/// take the same three arguments.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_requestDeviceAudioOutOpen (
  int hWatch, int channel, int deviceId);

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_requestDeviceAudioOutClose (
  int hWatch, int channel, int deviceId);

///////////////////////////////////////////////////////////////////////////

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_enableMic (
  int hWatch, int channel, bool enable, int camera);

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_disableSpeaker (
  int hWatch, int channel, int camera);

/// <summary>
/// Takes the frame description by reference. playAudioFrame builds it by converting a FrameElement.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_playAudioFrame (
  int hWatch, int channel,
  ref PARAMWS_FRAMEINFO frameInfo);

/// <summary>
/// The pointer is passed through as given. The caller owns whatever it points to.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_sendCapturedAudio (int hWatch, int channel,
  IntPtr capturedAudio, int camera);

/// <summary>
/// The buffer length travels separately. sendRawAudio takes it from audioData.Length.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_sendRawAudio (int hWatch, int channel,
  int deviceId,
  [MarshalAs(UnmanagedType.LPArray)]byte[] audioData,
  int audioDataLength);

////////////////////////////////////////////////////////////////////////////

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_getUsePTZ (
  int hWatch, int channel, int camera);

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
int watch_getUsePTZEx (
  int hWatch, int channel, int camera);

/// <summary>
/// Like the other per-camera PTZ queries, this takes handle, channel and camera number.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_needPtzAdvancedMenu (
  int hWatch, int channel, int camera);

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_needPtzPreset (
  int hWatch, int channel, int camera);

/// <summary>
/// Writes into caller-supplied memory at lpPreset. No wrapper in this class calls it.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_getPtzPreset (
  int hWatch, int channel, IntPtr lpPreset);

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_getPtzPresetIDR (
  int hWatch, int channel, IntPtr lpPreset);

/// <summary>
/// getStatus passes the caller's pointer here unchanged, so the caller supplies a buffer the native
/// side can fill.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_getStatus (
  int hWatch, int channel, IntPtr lpStatus);

/// <summary>
/// Returns an int count directly rather than a U1 bool.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
protected static extern
int watch_getCountAlarmOut (int hWatch, int channel);

/// <summary>
/// Returns a native pointer. Nothing here converts or releases it.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
protected static extern
IntPtr watch_getCameraTitleIDR (int hWatch, int channel, int camera);

////////////////////////////////////////////////////////////////////////////

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_setColor (
  int hWatch, int channel, int camera, int type, int value);

/// <summary>
/// Reads a PARAMW_PTZCOMMAND block that setPtz builds in pinned memory.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_setPtz (
  int hWatch, int channel, IntPtr lpCommand);

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_setPtzPreset (
  int hWatch, int channel, int camera, IntPtr presets);

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_setPtzPresetIDR (
  int hWatch, int channel, int camera, IntPtr presets);

/// <summary>
/// Switches one alarm output. alarmid and fdevon come straight from setAlarmOut.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_setAlarmOut (
  int hWatch, int channel, int alarmid, bool fdevon);

////////////////////////////////////////////////////////////////////////////

[DllImport("taldetecWatchWin64.dll")]
protected static extern
int watch_checkAuthority (
  int hWatch, int channel);

/// <summary>
/// Takes one authority index and returns a bool. watch_checkAuthority instead returns a whole mask
/// that the callers test bit by bit.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_checkG2Authority (
  int hWatch, int channel, int authority);

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_isAuthorityCovertView (
  int hWatch, int channel);

//////////////////////////////////////////////////////////////////////////

[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_isConnectedIDR (
  int hWatch, int channel);

/// <summary>
/// Writes at most targetSize bytes of the queried item into target. buildProductInfo calls it once
/// per field with a shared scratch buffer.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_getProductInfo (
  int hWatch, int channel, int queryType,
  IntPtr target, uint targetSize);

/// <summary>
/// Fills the caller's PARAMW_MULTISTREAMINFO for one camera and stream id.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
[return: MarshalAs(UnmanagedType.U1)]
protected static extern
bool watch_getMultiStreamInfo (
  int hWatch, int channel,
  int camera, int streamId, 
  ref PARAMW_MULTISTREAMINFO msi);

/// <summary>
/// The static getFrameDataOffset wrapper calls this with handle 0 and channel -1.
/// </summary>
[DllImport("taldetecWatchWin64.dll")]
protected static extern
int watch_getFrameDataOffset (
  int hWatch, int channel, IntPtr videoData);

////////////////////////////////////////////////////////////////////////////


public Watch ()
{
  // Created before initialize, so ProductInfo and getStreamSet have an object to read before
  // buildProductInfo runs.
  _productInfo = new ProductInfo();

  // A failed initialize, because the object is disposed or the handle is invalid, aborts
  // construction with a plain Exception.
  if (!initialize()) {
    throw new System.Exception();
  }
}

public bool
initialize ()
{
  bool rc = false;

  // Passes true to the lock. initialize, finalize, connect, resetChannel and buildProductInfo do
  // this, and disconnect does when it waits.
  using (new ScopedSRWLock(this.Lock, true)) {
    if (IsDisposed == false) {
      int tempHandle = watch_initialize();

      // The handle is stored only when Valid.Handle accepts it. On failure _handle keeps its
      // previous value and false is returned.
      if ((rc = Valid.Handle(tempHandle))) {
        _handle = tempHandle;
      }
    }
  }

  return rc;
}

public void
finalize ()
{
  using (new ScopedSRWLock(this.Lock, true)) {

    // Setting the handle to INVALID_HANDLE makes a second finalize call, and the later
    // handle-guarded calls, do nothing.
    if (HasValidHandle) {
      watch_finalize(_handle);
      _handle = Const.INVALID_HANDLE;
    }
  }
}

public void
startup (int max_channel)
{
  using (new ScopedSRWLock(this.Lock)) {
    if (HasValidHandle) {

      // Silently does nothing when no valid handle is held.
      watch_startup(_handle, max_channel);
    }
  }
}

public void
cleanup ()
{
  using (new ScopedSRWLock(this.Lock)) {
    if (HasValidHandle) {

      // The handle stays valid after cleanup. Only finalize invalidates it.
      watch_cleanup(_handle);
    }
  }
}

public bool
startupAudio (int maxChannel, IntPtr hwnd)
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {
    // The audio calls use IsDisposed as their guard because the native audio functions take no
    // handle.
    if (IsDisposed == false) {

      rc = watch_startupAudio(maxChannel, hwnd);
    }
  }

  return rc;
}

public void
cleanupAudio ()
{
  using (new ScopedSRWLock(this.Lock)) {
    if (IsDisposed == false) {

      watch_cleanupAudio();
    }
  }
}

/// <summary>
///   <para>Registers the Callback-Address so that the library can give him back a message</para>
/// </summary>
/// <param name="ntypes">
///   <para>Callback message type.You can refer to WCALLBACK_xxxx for information</para>
/// </param>
/// <param name="lpFunc">
///   <para>Callback function that receives the messages.</para>
/// </param>
public void
registerCallback (WATCH_CALLBACK ntypes, LPLISTENER_FUNC lpFunc)
{
  using (new ScopedSRWLock(this.Lock)) {
    if (HasValidHandle) {

      // Registration needs only a valid handle, not a channel, so it can be done before connect.
      // Without a handle the call is skipped silently.
      watch_registerCallback(_handle, ntypes, lpFunc);
    }
  }
}

/// <summary>
///  Connecting to the DVR.
/// </summary>
/// <param name="siteName">
///  <para>Enter the name of the site to connect.</para></param>
/// <param name="siteAddress">
///  <para>If you entered nothing to siteName, enter an IP where DVR is active.</para></param>
/// <param name="userName">User name</param>
/// <param name="userPassword">Password</param>
/// <param name="port">Port</param>
public bool
connect (string siteName, string siteAddress,
         string userName, string userPassword, int port)
{
  bool rc = false;

  // Locked with true, since the method replaces _channel.
  using (new ScopedSRWLock(this.Lock, true)) {

    if (HasValidHandle) {

      // Returns the new channel, or a value that Valid.Channel rejects.
      int tempChannel = watch_connect(_handle, siteName, siteAddress,
        userName, userPassword, port,
        false, IntPtr.Zero);

      // On failure _channel is left as it was, so an earlier channel stays in use.
      if ((rc = Valid.Channel(tempChannel))) {
        _channel = tempChannel;
      }
    }
  }

  return rc;
}

/// <summary>
///  <para>Disconnects from the DVR without waiting.</para></summary>
public void
disconnect ()
{
  // Without waiting, _channel keeps its value. Only the waiting path and resetChannel clear it.
  disconnect(false);
}

public void
disconnect (bool wait)
{
  // The wait flag also picks the lock mode, so only the waiting path passes true.
  using (new ScopedSRWLock(this.Lock, wait)) {

    if (IsReady) {

      // Issued before the wait, so the connected checks that follow see the link being torn down.
      watch_disconnect(_handle, _channel);

      if (wait) {

        Func<int, int, bool> check = null;
        bool idrConnec = false;

        // The wait uses the same kind of check that reports the link as up at this moment: the IDR
        // check if it is true, otherwise the plain connected check.
        if ((idrConnec = watch_isConnectedIDR(_handle, _channel))) {
          check = (int h, int c) => { return watch_isConnectedIDR(h, c); };
        } else {
          check = (int h, int c) => { return watch_isConnected(h, c); };
        }

        // Timeout in milliseconds: 10 * 1000 = 10000, which is ten seconds.
        int timeout = 10 * 1000;

        // wait disconnection

        YieldK.create(() => (!check(_handle, _channel)), true, timeout);

        // Cleared after the wait call without looking at its outcome.
        _channel = Const.INVALID_CHANNEL;
      }
    }
  }
}

public void
sendRequestCheck ()
{
  using (new ScopedSRWLock(this.Lock)) {

    if (IsReady) {

      watch_sendRequestCheck(_handle, _channel);

    }
  }
}

public void
setCameraListBools (bool [] cameras)
{
  using (new ScopedSRWLock(this.Lock)) {
    if (IsReady) {

      // Each bool becomes one byte. For example {true, false, true} is sent as {1, 0, 1} with
      // length 3, and a null array is sent as null with length 0.
      watch_setCameraList(_handle, _channel,
        cameras != null ? cameras.Select(a => (byte)(a ? 1 : 0 )).ToArray() : null,
        cameras != null ? cameras.Length : 0);

    }
  }
}

public void
setCameraList (ChannelSet chs)
{
  using (new ScopedSRWLock(this.Lock)) {
    if (IsReady) {

      // Uses ChannelSet's implicit conversion to byte[].
      byte [] src = null;

      if (chs != null) {
        src = chs;
      } else {
        src = null;
      }

      // The length passed is chs.Count, not the converted array's Length. A null set gives a null
      // array and length 0.
      int src_len = chs != null ? chs.Count : 0;

      watch_setCameraList_v2(_handle, _channel, src, src_len);

    }
  }
}

public bool
setStreamSet (ChannelStreamSet css)
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {

    if (IsReady) {

      // Implicit conversion. When it yields null, the length sent is 0.
      byte [] css_bytes = css;

      rc = watch_setStreamSet(_handle, _channel,
        css_bytes, css_bytes != null ? css_bytes.Length : 0);
    }
  }

  return rc;
}

public bool
setStreamSet (ChannelStreamSet css, ChannelStreamSet kcss)
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {

    if (IsReady) {

      byte [] css_bytes = css;
      byte [] kcss_bytes = kcss;

      // The length comes from the stream array alone. The key-frame array is passed with that same
      // length.
      rc = watch_setKeyFrameStreamSet(_handle, _channel,
        css_bytes, kcss_bytes, css_bytes != null ? css_bytes.Length : 0);
    }
  }

  return rc;
}


public ChannelStreamSet
getStreamSet ()
{
  ChannelStreamSet rc = null;

  using (new ScopedSRWLock(this.Lock)) {

    if (IsReady) {

      // Read from the cache that buildProductInfo fills. Until that has run, the count reflects
      // whatever the fresh ProductInfo holds.
      byte cam_count = _productInfo.Device.CameraCount;

      // With a count of 0, no native call is made and the method returns null. It also returns
      // null when not ready or when the native call fails.
      if (cam_count > 0) {

        // One byte per camera. For example, a count of 4 gives a 4-byte array that the native side
        // fills.
        byte [] camera_stream = new byte [cam_count];

        if (watch_getStreamSet(_handle, _channel,
            camera_stream, camera_stream.Length))
        {
          rc = new ChannelStreamSet(camera_stream);
        }
      }
    }
  }

  return rc;
}

public void
setAudioList (ChannelSet chs)
{
  using (new ScopedSRWLock(this.Lock)) {

    // The conversion happens before the IsReady check, so it runs even when nothing is sent.
    byte [] bytes = chs;

    // Here the length is the converted array's Length, whereas setCameraList uses chs.Count.
    int bytes_len = bytes != null ? bytes.Length : 0;

    // A ChannelSet gives camera numbers: the _v2 list form, as in setCameraList.
    if (IsReady) watch_setAudioList_v2(_handle, _channel, bytes, bytes_len);
  }
}

public void
setAudioList (byte [] audios, int length)
{
  using (new ScopedSRWLock(this.Lock)) {

    // The lock is taken here because setAudioListImpl takes none.
    setAudioListImpl(audios, length);
  }
}

/// <summary>
/// Does no locking of its own. A caller reaching it directly relies on already holding this.Lock.
/// </summary>
public void
setAudioListImpl (byte [] audios, int length)
{
  if (IsReady) {
    // One on/off byte per camera (AudioWrapper's lists): the plain form, as in setCameraListBools.
    watch_setAudioList(_handle, _channel, audios, length);
  }
}

public bool
requestDeviceAudioOutOpen (int deviceId)
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {

    if (IsReady) {
      // Forwards deviceId and returns the native bool, or false when not ready.
      rc = watch_requestDeviceAudioOutOpen(_handle, _channel, deviceId);
    }
  }

  return rc;
}

public bool
requestDeviceAudioOutClose (int deviceId)
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {

    if (IsReady) {
      rc = watch_requestDeviceAudioOutClose(_handle, _channel, deviceId);
    }
  }

  return rc;
}

public bool
enableMic (bool enable, int camera)
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {
    if (IsReady) {
      // Same call as enableMicImpl, but made under the lock.
      rc = watch_enableMic(_handle, _channel, enable, camera);
    }
  }

  return rc;
}

/// <summary>
/// Like setAudioListImpl, this reads _handle and _channel without taking this.Lock.
/// </summary>
public bool
enableMicImpl (bool enable, int camera)
{
  bool rc = false;

  if (IsReady) {
    rc = watch_enableMic(_handle, _channel, enable, camera);
  }

  return rc;
}

public bool
disableSpeaker (int camera)
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {
    if (IsReady) {
      // Returns false without calling native code when not ready.
      rc = watch_disableSpeaker(_handle, _channel, camera);
    }
  }

  return rc;
}

public bool
playAudioFrame (FrameElement frame)
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {

    // Only audio frames are passed on to the native player. Any other frame type returns false.
    if (IsReady && frame.FrameType == sdk.FRAME_TYPE.WIS_AUDIO) {

      // Converts the FrameElement to the native frame struct. frame must be non-null here, because
      // FrameType was already read from it.
      PARAMWS_FRAMEINFO frameElem = frame;

      rc = watch_playAudioFrame(_handle, _channel, ref frameElem);
    }
  }

  return rc;
}

public bool
sendCapturedAudio (IntPtr capturedAudio, int camera)
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {

    if (IsReady) {
      // The pointer is forwarded as given, under the lock.
      rc = watch_sendCapturedAudio(_handle, _channel, capturedAudio, camera);
    }
  }

  return rc;
}

public bool
sendRawAudio (int deviceId, byte [] audioData)
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {

    if (IsReady) {

      // audioData must not be null, because its Length is read here.
      rc = watch_sendRawAudio(_handle, _channel, deviceId, audioData,
             audioData.Length);

    }

  }

  return rc;
}

public void
setPtz (int command, int camera, int argument)
{
  using (new ScopedSRWLock(this.Lock)) {

    if (IsReady) {

      // Note the order: the struct takes camera, command, argument, while the method takes
      // command, camera, argument. Each value is cast to ushort, so for example 65537 becomes 1.
      PARAMW_PTZCOMMAND para =
        new PARAMW_PTZCOMMAND(
          (ushort) camera,
          (ushort) command,
          (ushort) argument);

      // Requests a pinned block of para._dwSize bytes to hold the struct for the native call.
      IntPtr ptr = Singleton<GCHandleManager>.
        getInstance().allocate_pinned(para._dwSize);

      // If allocation fails, the command is not sent and nothing reports it.
      if (ptr != IntPtr.Zero) {

        // fDeleteOld is true, so the existing contents of the block are released as if it already
        // held this struct type.
        Marshal.StructureToPtr(para, ptr, true);

        // The native bool result is ignored, because setPtz returns void.
        watch_setPtz(_handle, _channel, ptr);

        // The block is freed after the native call returns. A failed free is only logged, and the
        // method carries on.
        if (Singleton<GCHandleManager>.getInstance().free_allocation(ref ptr) == false) {
          Profile.printProtocol("PTZ param deallocation failed");
        }
      }
    }
  }
}

public bool
needPtzPreset (int camera)
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {

    if (IsReady) {
      // Forwards the camera number and returns the native answer, or false when not ready.
      rc = watch_needPtzPreset(_handle, _channel, camera);
    }
  }

  return rc;
}

public bool
setAlarmOut (int alarmId, bool isOn)
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {

    if (IsReady) {

      // Returns the native result, or false when not ready.
      rc = watch_setAlarmOut(_handle, _channel, alarmId, isOn);

    }
  }

  return rc;
}

public bool
isConnected ()
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {
    if (IsReady) {
      // Reports the plain connected state. disconnect may instead poll the IDR variant.
      rc = watch_isConnected(_handle, _channel);
    }
  }

  return rc;
}

public bool
isConnecting ()
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {
    if (IsReady) {
      // Returns false when not ready, the same value as "not connecting".
      rc = watch_isConnecting(_handle, _channel);
    }
  }

  return rc;
}

public bool
getUsePTZ (int camera)
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {

    if (IsReady) {
      // Forwards the camera number and returns the native answer, or false when not ready.
      rc = watch_getUsePTZ(_handle, _channel, camera);
    }
  }

  return rc;
}

public bool
getStatus (IntPtr status)
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {

    if (IsReady) {
      // status must point to memory the native side can fill. It is passed through unchanged.
      rc = watch_getStatus(_handle, _channel, status);
    }
  }

  return rc;
}

public void
resetProductInfo ()
{
  using (new ScopedSRWLock(this.Lock)) {
    if (IsReady) {
      // Replaces the cached object. Anything read from ProductInfo beforehand keeps the old values
      // until buildProductInfo fills the new one.
      _productInfo = new ProductInfo();
    }
  }
}

public bool
resetChannel (int channel)
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock, true)) {
    if (IsReady) {
      // Clears only a matching channel. For example, with _channel 3, resetChannel(4) returns
      // false and leaves 3, while resetChannel(3) returns true and clears it.
      if ((rc = _channel == channel)) {
        _channel = Const.INVALID_CHANNEL;
      }
    }
  }

  return rc;
}

public void
buildProductInfo ()
{
  // Locked with true while the cached product fields are rewritten.
  using (new ScopedSRWLock(this.Lock, true)) {
    if (IsReady) {

      // One 1024-byte scratch buffer is reused for every query. Each query overwrites it, so each
      // value has to be read out before the next call. The return values of watch_getProductInfo
      // are not checked, so a query that fails leaves whatever the previous query wrote.
      IntPtr p = Marshal.AllocHGlobal(1024);

      /// General

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_PRODUCTID, p, sizeof(int));
      // The int read here is reinterpreted as uint.
      _productInfo.General.ProductId = (uint) Marshal.ReadInt32(p);

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_SWBUILD, p, Const.Network.MAX_MAC_ADDRESS);
      // The string is read up to the first zero byte, so the native side must terminate it inside
      // the size it was given.
      _productInfo.General.SwBuild = Marshal.PtrToStringAnsi(p);

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_SWVER, p, Const.Network.MAX_MAC_ADDRESS);
      // Read the same way as SwBuild, up to the first zero byte.
      _productInfo.General.SwVersion = Marshal.PtrToStringAnsi(p);

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_PORT_UNIFIEDMODE, p, sizeof(byte));
      // This flag compares the byte with BOOL.TRUE exactly, while the other flags go through
      // BOOL.IsTrue.
      _productInfo.General.PortUnified =
        Marshal.ReadByte(p) == (byte) BOOL.TRUE;

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_AUDIO, p, sizeof(byte));
      _productInfo.General.WatchAudio =
        BOOL.IsTrue(Marshal.ReadByte(p));

      /// Network
      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_NET_ADMIN_CONNECTABLE, p, sizeof(byte));
      // Flags that use BOOL.IsTrue accept whatever that helper treats as true, not only BOOL.TRUE.
      _productInfo.Network.AdminConnectable =
        BOOL.IsTrue(Marshal.ReadByte(p));

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_NET_WATCH_CONNECTABLE, p, sizeof(byte));
      _productInfo.Network.WatchConnectable =
        BOOL.IsTrue(Marshal.ReadByte(p));

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_NET_SEARCH_CONNECTABLE, p, sizeof(byte));
      _productInfo.Network.SearchConnectable =
        BOOL.IsTrue(Marshal.ReadByte(p));

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_NET_AUDIO_CONNECTABLE, p, sizeof(byte));
      _productInfo.Network.AudioConnectable =
        BOOL.IsTrue(Marshal.ReadByte(p));

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_NET_ADMIN_PORT, p, sizeof(ushort));
      // Ports come back as 16-bit values and are read as Int16, then cast to ushort. That keeps
      // ports above 32767, for example 0xC350 becomes 50000 rather than a negative number.
      _productInfo.Network.AdminPort =
        (ushort) Marshal.ReadInt16(p);

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_NET_WATCH_PORT, p, sizeof(ushort));
      _productInfo.Network.WatchPort =
        (ushort) Marshal.ReadInt16(p);

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_NET_SEARCH_PORT, p, sizeof(ushort));
      _productInfo.Network.SearchPort =
        (ushort) Marshal.ReadInt16(p);

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_NET_AUDIO_PORT, p, sizeof(ushort));
      _productInfo.Network.AudioPort =
        (ushort) Marshal.ReadInt16(p);

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_MACADDRESS, p, Const.Network.MAX_MAC_ADDRESS);
      // The MAC address arrives as an ANSI string in the same scratch buffer.
      _productInfo.Network.MacAddress = Marshal.PtrToStringAnsi(p);

      /// Product

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_NUM_CHANNEL, p, sizeof(byte));
      // CameraCount is a byte, so at most 255 cameras can be recorded here. getStreamSet uses it
      // as the length of its array.
      _productInfo.Device.CameraCount = Marshal.ReadByte(p);

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_NUM_ALARMIN, p, sizeof(byte));
      // The alarm and audio counts are single bytes, read the same way as CameraCount.
      _productInfo.Device.AlarmInCount = Marshal.ReadByte(p);

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_NUM_ALARMOUT, p, sizeof(byte));
      _productInfo.Device.AlarmOutCount = Marshal.ReadByte(p);

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_NUM_AUDIOIN, p, sizeof(byte));
      _productInfo.Device.AudioInCount = Marshal.ReadByte(p);

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_NUM_AUDIOOUT, p, sizeof(byte));
      _productInfo.Device.AudioOutCount = Marshal.ReadByte(p);

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_NUM_STREAMCOUNT, p, sizeof(byte));
      // Stream count, read as one byte.
      _productInfo.Device.StreamCount = Marshal.ReadByte(p);

      watch_getProductInfo(_handle, _channel,
        WPROD_QUERY.WPROD_INFO_SUPPORT_REQ_KEYFRAME, p, sizeof(byte));
      // The last query. The buffer is released right after it.
      _productInfo.Device.SupportReqKeyFrame =
        BOOL.IsTrue(Marshal.ReadByte(p));

      // The buffer is freed only on this path. If any read above throws, the allocation is not
      // released.
      Marshal.FreeHGlobal(p);
    }
  }
}

public bool
multiStreamInfo (int camera, int streamId, ref PARAMW_MULTISTREAMINFO msi)
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {
    if (IsReady) {
      // Fills msi by reference. On false its contents depend on what the native call wrote.
      rc = watch_getMultiStreamInfo(_handle, _channel, camera, streamId, ref msi);
    }
  }

  return rc;
}

public bool
hasAuthorityForCovertView ()
{
  bool rc = false;

  using (new ScopedSRWLock(this.Lock)) {
    if (IsReady) {
      // Passes the Handle and Channel properties rather than the fields.
      rc = watch_isAuthorityCovertView(Handle, Channel);
    }
  }

  return rc;
}

public bool
hasAuthorityForPTZ ()
{
  bool rc = false;
  using (new ScopedSRWLock(this.Lock)) {
    if (IsReady) {
      // The authority word is a bit mask. Each hasAuthorityFor method tests a single bit from
      // AUTH_INDEX.
      rc = (watch_checkAuthority(Handle, Channel) & AUTH_INDEX.AUTHORITY_PTZ) != 0;
    }
  }
  return rc;
}

public bool
hasAuthorityForColorControl ()
{
  bool rc = false;
  using (new ScopedSRWLock(this.Lock)) {
    if (IsReady) {
      // Same mask test as hasAuthorityForPTZ, with the color-control bit.
      rc = (watch_checkAuthority(Handle, Channel) & AUTH_INDEX.AUTHORITY_COLORCONTROL) != 0;
    }
  }
  return rc;
}

public bool
hasAuthorityForAlarmOutControl ()
{
  bool rc = false;
  using (new ScopedSRWLock(this.Lock)) {
    if (IsReady) {
      // Same mask test, with the alarm-out bit.
      rc = (watch_checkAuthority(Handle, Channel) & AUTH_INDEX.AUTHORITY_ALARMOUT) != 0;
    }
  }
  return rc;
}

public bool
hasAuthorityForSearch ()
{
  bool rc = false;
  using (new ScopedSRWLock(this.Lock)) {
    if (IsReady) {
      // Same mask test, with the search bit.
      rc = (watch_checkAuthority(Handle, Channel) & AUTH_INDEX.AUTHORITY_SEARCH) != 0;
    }
  }
  return rc;
}

public bool
hasAuthorityForRemoteAudio ()
{
  bool rc = false;
  using (new ScopedSRWLock(this.Lock)) {
    if (IsReady) {
      // The G2 check returns the answer directly, so no mask is applied.
      rc = watch_checkG2Authority(Handle, Channel,
        (int)AUTH_G2_INDEX.AUTH_G2_INDEX_REMOTEAUDIO_INFO);
    }
  }
  return rc;
}

public static int
getFrameDataOffset (IntPtr videoData)
{
  // Static and lock-free. It passes handle 0 and channel -1 instead of this instance's values, so
  // it can be called without a Watch instance or a connection.
  return watch_getFrameDataOffset(0, -1, videoData);
}

/// <summary>
/// Reseting current wrapper object to the initial state.
/// After calling this method, current WATCH object must be reuseable
/// with the same sequences like constructing.
/// </summary>
protected void
resetImpl ()
{
  // Runs cleanup before finalize, the reverse of the initialize-then-startup order. It takes no
  // lock and leaves _handle unchanged.
  if (HasValidHandle) {

    watch_cleanup(_handle);
    watch_finalize(_handle);
  }
}

protected override void reset ()
{
  // The native handle is released first, then the base reset runs.
  resetImpl();
  base.reset();
}

/// <summary>
/// Returns the cached object that buildProductInfo fills and resetProductInfo replaces.
/// </summary>
public ProductInfo ProductInfo {
  get { return _productInfo; }
}

/////////////////////////////////////////////////////////////////////////////

private ProductInfo _productInfo;

/////////////////////////////////////////////////////////////////////////////

} // 'class Watch'

////////////////////////////////////////////////////////////////////////////
} // 'namespace sdk'
