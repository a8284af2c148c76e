using System;
using System.Runtime.InteropServices;

namespace sdk
{
    /// <summary>
    /// Native entry points of taldetecStorageWin64.dll and the state the other Storage partials
    /// share. Strings and char[] buffers are UTF-16 (CharSet.Unicode / LPWStr) on every platform;
    /// bool[] arrays are one byte per element; TIME64 values go by value as their 64-bit ulong.
    /// </summary>
    public partial class Storage : SingletonSamplerBase<Storage>
    {
        #region DLL_IMPORTERS
        // lifetime
        [DllImport("taldetecStorageWin64.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern int storage_initialize();
        /// <summary>
        /// Imports without CallingConvention get DllImport's default, Winapi, which is StdCall on
        /// Windows, so they match the entries that name StdCall.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern void storage_finalize(int hStorage);
        [DllImport("taldetecStorageWin64.dll", CallingConvention=CallingConvention.StdCall)]
        protected static extern void storage_startup(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern void storage_cleanup(int hStorage);
        /// <summary>
        /// Error code for this handle, read after a false result, as readPrivacyMetaData does
        /// through getLastError.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern int storage_getLastError(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern int storage_enableLog(int hStorage, int level);
        // Storage.cs registers by plain id, Storage.ClipData.cs by (uint)CB_TYPE; both reach the one export.
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern void storage_register_callback(int hStorage, int ntype, LPLISTENER_FUNC lpFunc);
        /// <summary>
        /// Both overloads marshal a 32-bit value, so a uint id reaches the native side with the
        /// same bits as the int form.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern void storage_register_callback(int hStorage, uint ntype, LPLISTENER_FUNC lpFunc);

        // device / clip source
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_connect(int hStorage, [MarshalAs(UnmanagedType.LPWStr)]string deviceName);
        /// <summary>
        /// As with every bool result here, U1 reads a single byte. Without it the marshaller would
        /// read a four-byte BOOL whose upper bytes the native side need not set.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_disconnect(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_isConnected(int hStorage);
        /// <summary>
        /// A string path is marshalled as a null-terminated UTF-16 copy that lives only for the
        /// call, so the native side cannot keep the pointer. A null string passes a null pointer.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_open(int hStorage, [MarshalAs(UnmanagedType.LPWStr)]string filePath);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_close(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_isOpened(int hStorage);
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_checkClipPassword(int hStorage, [MarshalAs(UnmanagedType.LPWStr)]string password);
        /// <summary>
        /// generation comes back through ref as an int, the form storage_setClipPlayerSource takes;
        /// the external variant takes CLIP_PLAYER_GENERATION instead.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getType(int hStorage, ref int generation);
        /// <summary>
        /// Enum arguments pass as their underlying integer type.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_setClipPlayerSource(int hStorage, CLIP_PLAYER_SOURCE source, int generation, [MarshalAs(UnmanagedType.LPWStr)]string path);
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_setExternalClipPlayerSource(int hStorage, CLIP_PLAYER_GENERATION generation, [MarshalAs(UnmanagedType.LPWStr)]string path);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_loadDeviceList(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getRecordedDeviceInfo(int hStorage, int index);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_isRecordedDevice(int hStorage, int index);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getStorageModelInfo(int hStorage, IntPtr info);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_isSupport(int hStorage, int supportType);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_isMobileDeviceStorage(int hStorage, ref int error);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_hasGPSData(int hStorage, ref int error);
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern int storage_getTickType(int hStorage);
        /// <summary>
        /// This and storage_setInternalUseOfDecoder take no handle, so HasValidHandle has no
        /// bearing on them.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern int storage_getFrameDataOffset(IntPtr data);
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern void storage_setInternalUseOfDecoder([MarshalAs(UnmanagedType.U1)]bool enable);

        // recorded data loading and queries
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_loadRecDates(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_loadRecHours(int hStorage, ref SCOPE scope);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_loadRecTimes(int hStorage, int resolution, int direction, ref SCOPE scope);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_loadClipDataScope(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_loadScopeList(int hStorage, ulong begin, ulong end);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_loadScopeListEx(int hStorage, ref PARAM_CHANNEL_SET channels, ulong begin, ulong end);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_loadSpotList(int hStorage, ulong time);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_cancelScopeListLoading(int hStorage, [MarshalAs(UnmanagedType.U1)]bool wait);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_isScopeListLoadingStopped(int hStorage, ref int error);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_loadEventImage(int hStorage, int selectedIndex);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_queryEvent(int hStorage, ref EVENT_QUERY_CONDITION cond, [MarshalAs(UnmanagedType.U1)]bool next);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_queryEventEx(int hStorage, ref EVENT_QUERY_CONDITION_EX cond, [MarshalAs(UnmanagedType.U1)]bool next);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_queryTextIn(int hStorage, ref TEXTIN_QUERY_CONDITION cond, [MarshalAs(UnmanagedType.U1)]bool next);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_queryTextInEx(int hStorage, ref TEXTIN_QUERY_CONDITION_EX cond, [MarshalAs(UnmanagedType.U1)]bool next);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_queryGPSData(int hStorage, ref GPSDATA_QUERY_CONDITION cond, [MarshalAs(UnmanagedType.U1)]bool next);

        // camera / channel sets
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_setCameraList(int hStorage,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] cameras, int length, ref ROLLBACK_INFO rbi);
        /// <summary>
        /// The arrays are [In] only, so they are copied to native memory and nothing written there
        /// comes back. length gives the element count, because an LPArray parameter carries none.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_setCameraList_v2(int hStorage,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] cameras, int length, ref ROLLBACK_INFO rbi,
            [MarshalAs(UnmanagedType.U1)]bool reload);
        /// <summary>
        /// length is by ref here, so a value the native side writes back is visible to the caller,
        /// unlike in the plain call.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_setCameraListEx(int hStorage,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] cameras, ref int length, ref ROLLBACK_INFO rbi);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_setCameraListEx_v2(int hStorage,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] cameras, ref int length, ref ROLLBACK_INFO rbi,
            [MarshalAs(UnmanagedType.U1)]bool reload);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_setCameraAndAudioList(int hStorage,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] cameras,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] audios,
            int cameraLength, int audioLength, ref ROLLBACK_INFO rbi);
        /// <summary>
        /// The _v2 forms add reload, and here forceNoAudio, as single-byte bools like the arrays'
        /// elements.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_setCameraAndAudioList_v2(int hStorage,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] cameras,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] audios,
            int cameraLength, int audioLength, ref ROLLBACK_INFO rbi,
            [MarshalAs(UnmanagedType.U1)]bool reload, [MarshalAs(UnmanagedType.U1)]bool forceNoAudio);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_setCameraAndAudioListEx(int hStorage,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] cameras,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] audios,
            ref int cameraLength, ref int audioLength, ref ROLLBACK_INFO rbi);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_setCameraAndAudioListEx_v2(int hStorage,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] cameras,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] audios,
            ref int cameraLength, ref int audioLength, ref ROLLBACK_INFO rbi,
            [MarshalAs(UnmanagedType.U1)]bool reload, [MarshalAs(UnmanagedType.U1)]bool forceNoAudio);
        // The getters fill a caller-sized buffer (32 for the plain calls); the Ex calls take the
        // buffer length in and give the needed length back.
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getCameraList(int hStorage,
            [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] cameras);
        /// <summary>
        /// bool[] is not blittable, so the marshaller copies it both ways. Here and in the other
        /// getters, [Out] is what brings the native results back into the array.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getCameraListEx(int hStorage,
            [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] cameras, ref int length);
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern int storage_getCameraCount(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getChannelList(int hStorage,
            [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] channels);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getChannelListEx(int hStorage,
            [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] channels, ref int length);
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern int storage_getChannelCount(int hStorage);
        /// <summary>
        /// The title is written into buf as UTF-16 chars through [In, Out]. bufLen goes in as the
        /// buffer length and comes back changed, as with storage_readPrivacyMetaData.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        protected static extern void storage_getCameraTitle(int hStorage, int camera, [In, Out]char[] buf, ref uint bufLen);

        // playback
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_playback(int hStorage, int cmd, ref SPOT spot);
        /// <summary>
        /// Returns nothing; rbi is the only output.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern void storage_stop(int hStorage, ref ROLLBACK_INFO rbi);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_notifyEndOfPlay(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getPlayScope(int hStorage, ref SCOPE scope);
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern void storage_setPlayScope(int hStorage, ref SCOPE scope);
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern void storage_setPlayOption(int hStorage, int option, int on);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_moveToSpot(int hStorage, ref SPOT spot, int precision,
            [MarshalAs(UnmanagedType.U1)]bool forward, [MarshalAs(UnmanagedType.U1)]bool loadAdjacentFrame,
            uint rangeInSeconds, [MarshalAs(UnmanagedType.U1)]bool discardDuplicatedCommand);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_setPlayerLoadSerializedFrame(int hStorage, [MarshalAs(UnmanagedType.U1)]bool enable);

        // clip copy
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_requestClipCopyScopeList(int hStorage, ulong begin, ulong end,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] channels, int length);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_requestCancelClipCopy(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_requestCancelClipCopy_v2(int hStorage, [MarshalAs(UnmanagedType.U1)]bool wait);
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_requestMeasureClipCopySize(int hStorage, ref SCOPE scope, uint freeSize, [MarshalAs(UnmanagedType.LPWStr)]string password);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_requestClipCopySize(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_requestClipCopy(int hStorage, [MarshalAs(UnmanagedType.U1)]bool start);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_pauseClipCopy(int hStorage, [MarshalAs(UnmanagedType.U1)]bool wait);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_clipCopyPaused(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_resumeClipCopy(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getClipCopyMeasuredInfo(int hStorage, int section, ref SCOPE scope, ref SPOT originalBegin, ref ulong duration, ref ulong size);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getClipCopyExportSpot(int hStorage, ref SPOT spot);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getClipOriginalBeginSpot(int hStorage, ref SPOT spot);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_encryptCopyClip(int hStorage, ref CLIP_COPY_OPTION option);

        // context based clip copy
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getAvailableContext(int hStorage, ref uint id);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_destroyContext(int hStorage, uint id);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_requestContextClipCopyScopeList(int hStorage, uint id, ulong begin, ulong end,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] channels, int length);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_requestContextCancelClipCopy(int hStorage, uint id);
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_requestContextMeasureClipCopySize(int hStorage, uint id, ref SCOPE scope, uint freeSize, [MarshalAs(UnmanagedType.LPWStr)]string password);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_requestContextClipCopySize(int hStorage, uint id);

        // clip user data and site name (char[] buffers are UTF-16 output buffers)
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_checkClipUserData(int hStorage, [MarshalAs(UnmanagedType.LPWStr)]string key, ref uint length);
        /// <summary>
        /// No buffer length goes with buf, so the native side cannot see how large it is; the
        /// caller sizes it from storage_checkClipUserData. storage_getClipSiteName with
        /// storage_checkClipSiteName works the same way.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getClipUserData(int hStorage, [MarshalAs(UnmanagedType.LPWStr)]string key, [In, Out]char[] buf);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getClipUserDataByNumber(int hStorage, uint number, ref STRING_VL value);
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        protected static extern void storage_addClipUserData(int hStorage, [MarshalAs(UnmanagedType.LPWStr)]string key, [MarshalAs(UnmanagedType.LPWStr)]string value);
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern void storage_beginAddClipUserData(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern void storage_endAddClipUserData(int hStorage);
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_contextCheckClipUserData(int hStorage, uint id, [MarshalAs(UnmanagedType.LPWStr)]string key, ref uint length);
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_contextGetClipUserData(int hStorage, uint id, [MarshalAs(UnmanagedType.LPWStr)]string key, [In, Out]char[] buf);
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        protected static extern void storage_contextAddClipUserData(int hStorage, uint id, [MarshalAs(UnmanagedType.LPWStr)]string key, [MarshalAs(UnmanagedType.LPWStr)]string value);
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern void storage_contextBeginAddClipUserData(int hStorage, uint id);
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern void storage_contextEndAddClipUserData(int hStorage, uint id);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_checkClipSiteName(int hStorage, ref uint length);
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getClipSiteName(int hStorage, [In, Out]char[] buf);

        // clip properties
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getOsdWaterMark(int hStorage, ref OSD_WATER_MARK waterMark);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getServiceOsdWaterMark(int hStorage, ref OSD_WATER_MARK waterMark);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_hasClipExpirationInfo(int hStorage, ref int error);
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getClipExpirationInfo(int hStorage, [MarshalAs(UnmanagedType.LPWStr)]string password, ref CLIP_TIME_EXPIRATION_INFO_EX info, ref int error);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getPrivacyZoneInfo(int hStorage, ref PRIVACY_ZONE_INFO_ARRAY info);
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_reviseClipPassword(int hStorage, [MarshalAs(UnmanagedType.LPWStr)]string password, ref STRING_VL revised);

        // privacy meta data
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_setPrivacyMetaDataContextOem(int hStorage, int oem);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_beginWritePrivacyMetaData(int hStorage, uint unitSize);
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_appendPrivacyMetaData(int hStorage, [MarshalAs(UnmanagedType.LPWStr)]string metaData, int type);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_endWritePrivacyMetaData(int hStorage, ref int error);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_beginReadPrivacyMetaData(int hStorage, ref uint unitSize, ref int error);
        // Reads element num into buf; like storage_getCameraTitle, bufLen goes in as the buffer
        // length and comes back as the needed one, the last error telling a short buffer.
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_readPrivacyMetaData(int hStorage, int num, [In, Out]char[] buf, ref uint bufLen);

        // privacy meta data elements, header look-ups by path, meta context (Storage.MetaElements.cs)
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_beginWritePrivacyMetaElements(int hStorage, uint unitSize, ulong maxFileSize);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_cancelWritingPrivacyMetaElements(int hStorage, ref int error);
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_setPrivacyMetaContextTargetFilePath(int hStorage, [MarshalAs(UnmanagedType.LPWStr)]string path);
        // Length in UTF-16 chars of the next element, without a terminator; 0 with last error 103
        // after the last one.
        [DllImport("taldetecStorageWin64.dll")]
        protected static extern ulong storage_getPrivacyMetaElementLength(int hStorage);
        /// <summary>
        /// bufLen is by value, so unlike storage_readPrivacyMetaData no needed length comes back.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_readPrivacyMetaElement(int hStorage, [In, Out]char[] buf, uint bufLen);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_endReadPrivacyMetaData(int hStorage);
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_checkMetaDataContainingStatus(int hStorage, [MarshalAs(UnmanagedType.LPWStr)]string path, [MarshalAs(UnmanagedType.LPWStr)]string password, ref int error);
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_fetchSaltForPasswordRevision(int hStorage, [In, Out]char[] salt, uint length, ref int error);
        /// <summary>
        /// This and storage_checkMetaDataHeaderVersion take only a path and a password, with no
        /// handle argument.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_hasPrivacyMetaInfo([MarshalAs(UnmanagedType.LPWStr)]string path);
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        protected static extern int storage_checkMetaDataHeaderVersion([MarshalAs(UnmanagedType.LPWStr)]string path, [MarshalAs(UnmanagedType.LPWStr)]string password);
        // The feature lists fill a caller-sized buffer; count goes in as its length and comes back as
        // the number of features (false when they did not fit).
        [DllImport("taldetecStorageWin64.dll", CharSet=CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_checkMetaDataHeaderFeatures([MarshalAs(UnmanagedType.LPWStr)]string path, [MarshalAs(UnmanagedType.LPWStr)]string password, [In, Out]int[] features, ref int count);
        /// <summary>
        /// Takes no handle and uses the same count in-out rule as
        /// storage_checkMetaDataHeaderFeatures.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_getPrivacyMetaInfoHeaderFeatureCaps([In, Out]int[] features, ref int count);

        // frame loader (synchronous: the frames arrive through CB_LOADED_FRAME_* before it returns)
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_loadFrames(int hStorage,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] cameras, int length, ref SCOPE scope,
            [MarshalAs(UnmanagedType.U1)]bool includeData, [MarshalAs(UnmanagedType.U1)]bool spotsOnly);
        /// <summary>
        /// Because storage_loadFrames returns only after its frames arrive, pause, resume and stop
        /// can reach a running load only from another thread or from inside a CB_LOADED_FRAME_*
        /// callback.
        /// </summary>
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_pauseLoadingFrames(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_resumeLoadingFrames(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_stopLoadingFrames(int hStorage, [MarshalAs(UnmanagedType.U1)]bool wait);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_frameLoadingPaused(int hStorage);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_setFrameLoaderIncludeData(int hStorage, [MarshalAs(UnmanagedType.U1)]bool include);
        [DllImport("taldetecStorageWin64.dll")]
        [return: MarshalAs(UnmanagedType.U1)]
        protected static extern bool storage_supportsEncryptionClipCopy(int hStorage,
            [In, MarshalAs(UnmanagedType.LPArray, ArraySubType=UnmanagedType.U1)]bool[] cameras, int length);
        #endregion

        /// <summary>
        /// Set by a successful connect / open, cleared by a successful disconnect / close.
        /// </summary>
        protected string _deviceName = string.Empty;
        /// <summary>
        /// Follows the same rule as _deviceName, with open and close.
        /// </summary>
        protected string _filePath = string.Empty;

        /// <summary>
        /// Returns (element text, error) for element num of the privacy meta data opened by
        /// beginReadPrivacyMetaData; the error is 0 on success. No handle gives ("", 0).
        /// </summary>
        public Tuple<string, int> readPrivacyMetaData(int num)
        {
            // Stays ("", 0) when there is no handle, so the error alone does not tell that case
            // apart from an empty element.
            Tuple<string, int> res = new Tuple<string, int>(string.Empty, 0);
            if (HasValidHandle)
            {
                // The callback takes a buffer and returns the length from the native call together
                // with an error code.
                res = Storage.wideToString((char[] buf) =>
                {
                    // A null or empty buffer skips the native call and reports
                    // FLAG_INVALID_WIDE_CHARACTER_STRING with length 0.
                    var flag = (int)FLAG.FLAG_INVALID_WIDE_CHARACTER_STRING;
                    uint rbufLen = 0;
                    if (buf != null && buf.Length > 0)
                    {
                        // The length goes in as a count of chars, not bytes; for example, a
                        // 64-char buffer passes 64.
                        rbufLen = (uint)(buf.Length);
                        flag = 0;
                        // On failure rbufLen keeps what the native side wrote back, such as the
                        // needed length when the buffer was short, and the last error replaces 0.
                        if (!storage_readPrivacyMetaData(_handle, num, buf, ref rbufLen))
                            flag = getLastError();
                    }
                    return new Tuple<uint, int>(rbufLen, flag);
                }, 0);
            }
            return res;
        }
    }
}
