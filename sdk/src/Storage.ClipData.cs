/*
 * Wraps a native storage handle with clip-level operations: reading and writing clip user data
 * (globally or per numbered context), clip copy requests and their pause/resume/cancel, watermark,
 * spot, expiration and privacy metadata queries, and dispatching native callbacks to registered
 * listeners. Most operations come in pairs: an overload taking a `locked` flag forwards to its
 * plain twin through `_la.access`, and the plain twin does the work. Every plain method that uses
 * `_handle` first checks `HasValidHandle` and returns a fixed fallback (empty string, 0, false,
 * null or -1) when it is not set. Variable-length strings come back either through `wideToString`,
 * which retries while the callback reports an insufficient buffer, or through a `STRING_VL` whose
 * allocator delegate hands out pinned memory. Native events arrive on the static `On...` handlers,
 * which `registerCallbacksEx` wires to the handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tuple=System.Tuple<bool, int>;
using Tuple2=System.Tuple<string, int>;

namespace sdk
{
    public partial class Storage : SingletonSamplerBase<Storage>
    {
        /// <summary>
        /// Returns the size the native side reports for the given key. It is 0 when the handle is
        /// invalid, the key is null or empty, or the native call fails, so callers cannot tell a
        /// missing key from a zero-length value.
        /// </summary>
        public uint checkClipUserData(string key)
        {
            uint res = 0;
            if (HasValidHandle && !string.IsNullOrEmpty(key) && !storage_checkClipUserData(_handle, key, ref res))
                res = 0;
            return res;
        }

        /// <summary>
        /// Forwards to the single-argument overload below through `_la.access`, passing the
        /// `locked` flag along.
        /// </summary>
        public string getClipUserData(string key, bool locked=false)
        { return _la.access(getClipUserData, key, locked: locked); }

        /// <summary>
        /// Two-step read: the native size query supplies the first buffer length, and
        /// `wideToString` allocates that many chars and runs the callback. For example, a reported
        /// size of 10 gives a 10-char buffer; "abc\0..." yields "abc". If the size query fails, ""
        /// is returned and the read is never attempted. If the reported size is 0, `wideToString`
        /// falls back to 64 chars.
        /// </summary>
        public string getClipUserData(string key)
        {
            string res = "";
            if (HasValidHandle)
            {
                uint bufLen = 0;
                if (storage_checkClipUserData(_handle, key, ref bufLen))
                {
                    // The callback reports the buffer length it was given and either 0 or the last
                    // native error when the read fails. Its Item1 is the length `wideToString`
                    // would use if it retried.
                    res = Storage.wideToString((char[] buf) =>
                    {
                        var flag = 0;
                        uint rbufLen = 0;
                        if (buf != null && buf.Length > 0)
                        {
                            rbufLen = (uint)(buf.Length);
                            if (!storage_getClipUserData(_handle, key, buf))
                                flag = getLastError();
                        }
                        return new Tuple<uint, int>(rbufLen, flag);
                    }, bufLen).Item1;
                }
            }
            return res;
        }

        /// <summary>
        /// Looks up user data by number rather than by name. The `STRING_VL` starts with a zero
        /// pointer and length, and the allocator delegate lets the native call request a pinned
        /// buffer of the size it needs. The result is "" on an invalid handle or a failed call.
        /// </summary>
        public string getClipUserData(uint key)
        {
            string res = "";
            if (HasValidHandle)
            {
                FN_BUF_ALLOC fn = (size) => { return GCHandleManager.get().allocate_pinned((int)size); };
                STRING_VL value = new STRING_VL(System.IntPtr.Zero, 0, fn);
                // The conversion to string happens inside the scoped block, while the buffer the
                // native call filled is still held.
                using (STRING_VL_EXTENSION.scoped(ref value))
                {
                    if (storage_getClipUserDataByNumber(_handle, key, ref value))
                        res = (string)value;
                }
            }
            return res;
        }

        public bool addClipUserData(string key, string value, bool locked = false) 
        { return _la.access(addClipUserData, key, value, locked: locked); }
        
        /// <summary>
        /// The result reports only that the handle was valid; the native add call's own outcome is
        /// not examined. The same holds for the begin/end and context add variants below.
        /// </summary>
        public bool addClipUserData(string key, string value) 
        {
            bool res = HasValidHandle;
            if (res)
               storage_addClipUserData(_handle, key, value);
            return res;
        }

        public bool beginAddClipUserData(bool locked = false) { return _la.access(beginAddClipUserData, locked: locked); }
        
        /// <summary>
        /// Begin, add and end are separate native calls; nothing in this class tracks or enforces
        /// an order between them.
        /// </summary>
        public bool beginAddClipUserData()
        {
            bool res = HasValidHandle;
            if (res)
                storage_beginAddClipUserData(_handle);
            return res;
        }

        public bool endAddClipUserData(bool locked = false) { return _la.access(endAddClipUserData, locked: locked); }
        
        public bool endAddClipUserData()
        {
            bool res = HasValidHandle;
            if (res)
                storage_endAddClipUserData(_handle);
            return res;
        }

        public bool requestContextClipCopyScopeList(uint id, Time begin, Time end, ChannelSet chs, bool locked = false)
        { return _la.access(requestContextClipCopyScopeList, id, begin, end, chs, locked: locked); }

        /// <summary>
        /// The `ChannelSet` converts to a `bool[]`, one flag per channel, whose length is passed
        /// alongside it. A null or empty channel array returns false without calling the native
        /// side.
        /// </summary>
        public bool requestContextClipCopyScopeList(uint id, Time begin, Time end, ChannelSet chs)
        {
            var res = false;
            if (HasValidHandle)
            {
                bool[] channels = chs;
                if (channels != null && channels.Length > 0)
                {
                    res = storage_requestContextClipCopyScopeList(_handle, id, begin, end, channels, channels.Length);
                }
            }
            return res;
        }

        public bool requestContextCancelClipCopy(uint id, bool locked = false) 
        { return _la.access(requestContextCancelClipCopy, id, locked: locked); }

        /// <summary>
        /// Unlike its neighbours, this overload takes `Lock` through a `ScopedSRWLock` around both
        /// the handle check and the native cancel. That lock is held even when `_la.access` is
        /// reached with `locked` set.
        /// </summary>
        public bool requestContextCancelClipCopy(uint id)
        {
            var res=false;
            using (new ScopedSRWLock(Lock))
            {
               if(HasValidHandle)
                   res = storage_requestContextCancelClipCopy(_handle, id);
            }
            return res;
        }

        public bool requestContextMeasureClipCopySize(uint id, Scope scope, uint freeSize, string password, bool locked = false)
        { return _la.access(requestContextMeasureClipCopySize, id, scope, freeSize, password, locked: locked); }

        /// <summary>
        /// A null scope is replaced by a default `SCOPE.create()`, so the native call always
        /// receives a scope struct by ref. `freeSize` and `password` are passed through unchanged.
        /// </summary>
        public bool requestContextMeasureClipCopySize(uint id, Scope scope, uint freeSize, string password)
        {
            var res = false;
            if (HasValidHandle)
            {
               SCOPE prm = scope ?? SCOPE.create();
               res = storage_requestContextMeasureClipCopySize(_handle, id, ref prm, freeSize, password);
            }
            return res;
        }

        public bool requestContextClipCopySize(uint id, bool locked = false)
        { return _la.access(requestContextClipCopySize, id, locked: locked); }
        
        /// <summary>
        /// Returns the native call's result, or false with no handle.
        /// </summary>
        public bool requestContextClipCopySize(uint id)
        {
           bool res = false;
            if (HasValidHandle)
            { res = storage_requestContextClipCopySize(_handle, id); }
            return res;
        }

        /// <summary>
        /// The fallback given to _la.access is UInt32.MaxValue, the same value used for failure
        /// below. Callers must treat 0xFFFFFFFF as "no context available".
        /// </summary>
        public uint getAvailableContext(bool locked = false)
        { return _la.access(UInt32.MaxValue, getAvailableContext, locked: locked); }

        /// <summary>
        /// `res` starts at `UInt32.MaxValue`, so an invalid handle returns that value without a
        /// native call. A failed native call also forces `0xFFFFFFFF`, the same number. Only a
        /// successful call leaves whatever context id the native side wrote.
        /// </summary>
        public uint getAvailableContext() 
        {
            uint res = UInt32.MaxValue;
            if (HasValidHandle && !storage_getAvailableContext(_handle, ref res))
               res = 0xFFFFFFFF;
            return res;
        }

        public bool destroyContext(uint id, bool locked = false)
        { return _la.access(destroyContext, id, locked: locked); }

        /// <summary>
        /// Returns false without a native call when the handle is invalid; otherwise returns the
        /// native result for the given context id.
        /// </summary>
        public bool destroyContext(uint id)
        {
            bool res = false;
            if (HasValidHandle)
            {
               res = storage_destroyContext(_handle, id);
            }
            return res;
        }

        public uint contextCheckClipUserData(uint id, string key, bool locked = false)
        { return _la.access(contextCheckClipUserData, id, key, locked: locked); }

        /// <summary>
        /// Context-scoped version of `checkClipUserData`. It does not reject an empty key, and it
        /// returns 0 on an invalid handle or native failure.
        /// </summary>
        public uint contextCheckClipUserData(uint id, string key)
        {
            uint res = 0;
            if (HasValidHandle && !storage_contextCheckClipUserData(_handle, id, key, ref res))
                res = 0;
            return res;
        }

        public string contextGetClipUserData(uint id, string key, bool locked = false)
        { return _la.access(contextGetClipUserData, id, key, locked: locked); }

        /// <summary>
        /// Same size-query-then-read flow as `getClipUserData(string)`, with every native call also
        /// carrying the context id.
        /// </summary>
        public string contextGetClipUserData(uint id, string key)
        {
            string res = "";
            if (HasValidHandle)
            {
                uint bufLen = 0;
                if (storage_contextCheckClipUserData(_handle, id, key, ref bufLen))
                {
                    res = Storage.wideToString((char[] buf) =>
                    {
                        var flag = 0;
                        uint rbufLen = 0;
                        if (buf != null && buf.Length > 0)
                        {
                            rbufLen = (uint)(buf.Length);
                            if (!storage_contextGetClipUserData(_handle, id, key, buf))
                                flag = getLastError();
                        }
                        return new Tuple<uint, int>(rbufLen, flag);
                    }, bufLen).Item1;
                }
            }
            return res;
        }

        public bool contextAddClipUserData(uint id, string key, string value, bool locked = false)
        { return _la.access(contextAddClipUserData, id, key, value, locked: locked); }

        /// <summary>
        /// Returns only handle validity; the native add's result is not examined.
        /// </summary>
        public bool contextAddClipUserData(uint id, string key, string value)
        {
            bool res = HasValidHandle;
            if (res)
                storage_contextAddClipUserData(_handle, id, key, value);
            return res;
        }

        public bool contextBeginAddClipUserData(uint id, bool locked = false)
        { return _la.access(contextBeginAddClipUserData, id, locked: locked); }

        public bool contextBeginAddClipUserData(uint id)
        {
            bool res = HasValidHandle;
            if (res)
                storage_contextBeginAddClipUserData(_handle, id);
            return res;
        }

        public bool contextBeginEndClipUserData(uint id, bool locked = false)
        { return _la.access(contextBeginEndClipUserData, id, locked: locked); }

        /// <summary>
        /// Ends a context's add sequence by calling `storage_contextEndAddClipUserData`. Like the
        /// other add helpers, it returns only handle validity.
        /// </summary>
        public bool contextBeginEndClipUserData(uint id)
        {
            bool res = HasValidHandle;
            if (res)
                storage_contextEndAddClipUserData(_handle, id);
            return res;
        }

        public uint checkClipSiteName(bool locked = false)
        { return _la.access(checkClipSiteName, locked: locked); }

        /// <summary>
        /// Returns the site-name length reported by the native side, or 0 on an invalid handle or
        /// failure.
        /// </summary>
        public uint checkClipSiteName()
        {
            uint res = 0;
            if (HasValidHandle && !storage_checkClipSiteName(_handle, ref res))
                res = 0;
            return res;
        }

        public string getClipSiteName(bool locked = false)
        { return _la.access(getClipSiteName, locked: locked); }

        /// <summary>
        /// Same two-step pattern as the user-data readers: the site-name size seeds the buffer, and
        /// the name is truncated at the first NUL.
        /// </summary>
        public string getClipSiteName()
        {
            string res = "";
            if (HasValidHandle)
            {
                uint bufLen = 0;
                if (storage_checkClipSiteName(_handle, ref bufLen))
                {
                    res = Storage.wideToString((char[] buf) =>
                    {
                        var flag = 0;
                        uint rbufLen = 0;
                        if (buf != null && buf.Length > 0)
                        {
                            rbufLen = (uint)(buf.Length);
                            if (!storage_getClipSiteName(_handle,buf))
                                flag = getLastError();
                        }
                        return new Tuple<uint,int>(rbufLen, flag);
                    }, bufLen).Item1;
                }
            }
            return res;
        }

        public string getCameraTitle(int camera,bool locked = false)
        { return _la.access(getCameraTitle, camera, locked: locked); }

        /// <summary>
        /// Has no size query, so `wideToString` starts with 64 chars.
        /// </summary>
        public string getCameraTitle(int camera) 
        {
            string title = "";
            if (HasValidHandle)
            {
                title = Storage.wideToString((char[] buf) =>
                {
                    // This starting flag is only returned if the buffer were null or empty, which
                    // `wideToString` never passes.
                    var flag = (int) FLAG.FLAG_INVALID_WIDE_CHARACTER_STRING;
                    uint rbufLen = 0;
                    if (buf != null && buf.Length > 0)
                    {
                        rbufLen = (uint)(buf.Length);
                        // `rbufLen` goes by ref and the native call's return value is ignored. The
                        // error code comes from `getLastError`, and whatever length the call
                        // leaves in `rbufLen` becomes the buffer size if `wideToString` retries.
                        storage_getCameraTitle(_handle, camera, buf, ref rbufLen);
                        flag = getLastError();
                    }
                    return new Tuple<uint, int>(rbufLen, flag);
                }, 64).Item1;
            }
            return title;
        }

        /// <summary>
        /// Static pass-through that needs no handle. The offset is computed natively from the raw
        /// frame pointer.
        /// </summary>
        public static int getFrameDataOffset(IntPtr data) 
        { return storage_getFrameDataOffset(data); }

        /// <summary>
        /// Static, process-wide switch forwarded straight to the native layer.
        /// </summary>
        public static void setInternalUseOfDecoder(bool enable) 
        { storage_setInternalUseOfDecoder(enable); }

        public OSDWaterMark getOSDWaterMark(bool locked = false)
        { return _la.access((OSDWaterMark)null, getOSDWaterMark, locked: locked); }

        /// <summary>
        /// Returns null when the handle is invalid or the native call fails. The text field's
        /// allocator is set inside the scoped block so the native side can size the watermark text
        /// in pinned memory before the struct is converted.
        /// </summary>
        public OSDWaterMark getOSDWaterMark() 
        {
            OSDWaterMark result = null;
            if (HasValidHandle)
            {
                OSD_WATER_MARK prm = OSD_WATER_MARK.create();
                using (OSD_WATER_MARK_EXTENSION.scoped(prm))
                {
                    prm._text._fnAlloc = (size) => { return GCHandleManager.get().allocate_pinned((int)size); };
                    if (storage_getOsdWaterMark(_handle, ref prm))
                        result = (OSDWaterMark)prm;
                }
            }
            return result;
        }

        public OSDWaterMark getServiceOSDWaterMark(bool locked = false)
        { return _la.access((OSDWaterMark)null, getServiceOSDWaterMark, locked:locked); }

        /// <summary>
        /// Same flow as `getOSDWaterMark`, but reads the service watermark through
        /// `storage_getServiceOsdWaterMark`.
        /// </summary>
        public OSDWaterMark getServiceOSDWaterMark() 
        {
            OSDWaterMark result = null;
            if (HasValidHandle)
            {
                OSD_WATER_MARK prm = OSD_WATER_MARK.create();
                using (OSD_WATER_MARK_EXTENSION.scoped(prm))
                {
                    prm._text._fnAlloc = (size) => { return GCHandleManager.get().allocate_pinned((int)size); };
                    if (storage_getServiceOsdWaterMark(_handle, ref prm))
                        result = (OSDWaterMark)prm;
                }
            }
            return result;
        }

        public Spot getClipOriginalBeginSpot(bool locked = false)
        { return _la.access((Spot)null, getClipOriginalBeginSpot, locked: locked); }

        /// <summary>
        /// Starts from a fresh `SPOT` and converts it to `Spot` only on success; otherwise returns
        /// null.
        /// </summary>
        public Spot getClipOriginalBeginSpot()
        {
            Spot res = null;
            if (HasValidHandle)
            {
                SPOT spot = SPOT.create();
                if (storage_getClipOriginalBeginSpot(_handle, ref spot))
                    res = (Spot)spot;
            }
            return res;
        }

        public Spot getClipExportSpot(bool locked = false)
        { return _la.access((Spot)null, getClipExportSpot, locked: locked); }

        /// <summary>
        /// Same as `getClipOriginalBeginSpot`, but reads the clip-copy export spot.
        /// </summary>
        public Spot getClipExportSpot()
        {
            Spot res = null;
            if (HasValidHandle)
            {
                SPOT spot = SPOT.create();
                if(storage_getClipCopyExportSpot(_handle, ref spot))
                   res = (Spot)spot;
            }
            return res;
        }

        /// <summary>
        /// Has no locked overload. The native error code is collected into a local and not
        /// returned, so callers only see the bool.
        /// </summary>
        public bool hasTimeExpirationInfo()
        {
            bool res = false;
            var err = 0;
            if (HasValidHandle)
            {
                res = storage_hasClipExpirationInfo(_handle,ref err);
            }
            return res;
        }

        /// <summary>
        /// Returns null on an invalid handle or when the native call rejects the password or fails.
        /// The native error code is not surfaced.
        /// </summary>
        public ClipTimeExpirationInfoEx getTimeExpirationInfo(string password)
        {
            ClipTimeExpirationInfoEx info = null;
            if (HasValidHandle)
            {
                CLIP_TIME_EXPIRATION_INFO_EX prm = CLIP_TIME_EXPIRATION_INFO_EX.create();
                var err = 0;
                using (var reseter = CLIP_TIME_EXPIRATION_INFO_EX_EXTENSION.scoped(ref prm))
                {
                    if (storage_getClipExpirationInfo(_handle, password, ref prm, ref err))
                        info = (ClipTimeExpirationInfoEx)prm;
                    // Hands the struct, as the native call left it, back to the scoped helper
                    // before the `using` block disposes it. This runs on both success and failure.
                    reseter.set(prm);
                }
            }
            return info;
        }

        public bool isMobileDeviceStorage(bool locked = false)
        { return _la.access(false, isMobileDeviceStorage, locked: locked); }

        /// <summary>
        /// The native error output is discarded; an invalid handle yields false.
        /// </summary>
        public bool isMobileDeviceStorage() 
        {
            bool res = false;
            if (HasValidHandle)
            {
                var err = 0;
                res = storage_isMobileDeviceStorage(_handle, ref err);
            }
            return res;
        }

        public bool hasGPSData(bool locked = false)
        { return _la.access(false, hasGPSData, locked:locked); }

        /// <summary>
        /// Same shape as `isMobileDeviceStorage`: false on an invalid handle, the native error
        /// ignored.
        /// </summary>
        public bool hasGPSData()
        {
            bool res = false;
            if (HasValidHandle)
            {
                var err = 0;
                res = storage_hasGPSData(_handle, ref err);
            }
            return res;
        }

        public int getTickType(bool locked = false)
        { return _la.access(-1, getTickType, locked: locked); }

        /// <summary>
        /// -1 marks "no handle"; any other value comes straight from the native call.
        /// </summary>
        public int getTickType()
        {
            int res = -1;
            if (HasValidHandle)
            { res = storage_getTickType(_handle); }
            return res;
        }

        public List<PrivacyZoneInfo> getPrivacyZoneInfo(bool locked = false)
        { return _la.access(getPrivacyZoneInfo, locked: locked); }

        /// <summary>
        /// Starts with an empty list, which is replaced only when the native call succeeds and the
        /// returned array reports itself `Valid`. Callers therefore get an empty list rather than
        /// null when nothing is available. There is no `HasValidHandle` check here; `_handle` is
        /// passed as is.
        /// </summary>
        public List<PrivacyZoneInfo> getPrivacyZoneInfo() 
        {
            List<PrivacyZoneInfo> infos = new List<PrivacyZoneInfo>();
            PRIVACY_ZONE_INFO_ARRAY prm = PRIVACY_ZONE_INFO_ARRAY.create();
            using (PRIVACY_ZONE_INFO_ARRAY_EXTENSION.scoped(ref prm))
            {
                if (storage_getPrivacyZoneInfo(_handle, ref prm) && prm.Valid)
                    infos = (List<PrivacyZoneInfo>)prm;
            }
            return infos;
        }

        public string reviseClipPassword(string password, bool locked = false)
        { return _la.access(reviseClipPassword, password, locked: locked); }

        /// <summary>
        /// Returns the string the native call produces for the given password through a pinned
        /// `STRING_VL`, or "" when the handle is invalid or the call fails.
        /// </summary>
        public string reviseClipPassword(string password) 
        {
            string res = "";
            if (HasValidHandle)
            {
                FN_BUF_ALLOC fn = (size) => { return GCHandleManager.get().allocate_pinned((int)size); };
                STRING_VL value = new STRING_VL(System.IntPtr.Zero, 0, fn);
                using (STRING_VL_EXTENSION.scoped(ref value))
                {
                    if (storage_reviseClipPassword(_handle, password, ref value))
                        res = (string)value;
                }
            }
            return res;
        }

        /// <summary>
        /// Shared buffer loop for native wide-string reads. The buffer size is `initialBufLength`,
        /// or 64 when that is 0. The callback fills the buffer and returns (next length, error
        /// flag), and the loop repeats while the flag equals `ERR_INSUFFICIENT_BUFFER`. Item2 of
        /// the result carries the final flag; Item1 is "" unless that flag is 0.
        /// </summary>
        public static Tuple<string, int> wideToString(Func<char[], Tuple<uint, int>> fn, uint initialBufLength)
        {
            string result = string.Empty;
            uint bufLen = 64;
            int flag = 0;
            if (initialBufLength > 0)
                bufLen = initialBufLength;
            if (bufLen > 0)
            {
                char[] buf = new char[bufLen];
                do
                {
                    // On the first pass `flag` is 0, so the buffer allocated above is used. A new
                    // buffer, sized from the callback's last reported length, is allocated only on
                    // a retry.
                    if (flag == (int)ERR.ERR_INSUFFICIENT_BUFFER)
                        buf = new char[bufLen];
                    var r = fn(buf);
                    bufLen = r.Item1;
                    flag = r.Item2;
                } while (flag == (int)ERR.ERR_INSUFFICIENT_BUFFER);
                if (flag == 0)
                {
                    // Keeps chars before the first NUL. If the buffer has no NUL, `FindIndex`
                    // gives -1 and `Take` then yields nothing, so the result is "".
                    result = new string(buf.Take(Array.FindIndex(buf, a => a.Equals('\0'))).ToArray());
                }
            }
            return new Tuple<string, int>(result, flag);
        }

        public string deviceName(bool locked = false)
        { return _la.access(deviceName, locked: locked); }

        /// <summary>
        /// Returns the stored `_deviceName` field; no native call is made.
        /// </summary>
        public string deviceName() { return this._deviceName; }

        public string filePath(bool locked = false) 
        { return _la.access(filePath, locked:locked); }

        /// <summary>
        /// Returns the stored `_filePath` field; no native call is made.
        /// </summary>
        public string filePath()
        { return this._filePath; }

        /// <summary>
        /// Property getters always pass `locked: true` to the forwarding overloads.
        /// </summary>
        public string DeviceName { get { return deviceName(true); } }
        public string FilePath { get { return filePath(true); } }
        public STORAGE_GENERATION Generation { get { return getGeneration(true); } }

        /// <summary>
        /// Readiness is exactly handle validity.
        /// </summary>
        public override bool IsReady { get { return HasValidHandle; } }

        /// <summary>
        /// Runs `storage_cleanup` before `storage_finalize` on the same handle, and only while the
        /// handle is valid. Overrides of this virtual method that skip these calls leave the native
        /// handle alive.
        /// </summary>
        protected virtual void resetImpl()
        { 
            if(HasValidHandle)
            {
                storage_cleanup(_handle);
                storage_finalize(this._handle);
            }
        }

        /// <summary>
        /// `resetImpl` runs before `base.reset`, so its `HasValidHandle` check sees the state from
        /// before the base reset.
        /// </summary>
        protected override void reset()
        {  
            resetImpl();
            base.reset(); 
        }

        /// <summary>
        /// Native callback: listeners are looked up by the native handle id, and when there are
        /// none the event is dropped. `lparam` is converted once and the same `Progress` object
        /// goes to every listener; `wparam` is not used.
        /// </summary>
        public static void OnReceivedClipCopyProgress(int handle, UIntPtr wparam, IntPtr lparam)
        {
            var liss = StorageListeners.get().listeners(handle);
            if (liss != null)
            {
                Progress progrs = (Progress)PROGRESS.from(lparam);
                foreach (var l in liss) { l.onStorageReceivedClipCopyProgress(progrs); }
            }
        }

        /// <summary>
        /// Same dispatch pattern, converting `lparam` into a `ClipCopySizeEx` shared by all
        /// listeners.
        /// </summary>
        public static void OnReceivedClipCopySizeEx(int handle, UIntPtr wparam, IntPtr lparam)
        {
            var liss = StorageListeners.get().listeners(handle);
            if (liss != null)
            {
                ClipCopySizeEx size = (ClipCopySizeEx)PARAMS_CLIPCOPYSIZE_EX.from(lparam);
                foreach (var l in liss) { l.onStorageReceivedClipCopySizeEx(size); }
            }
        }

        /// <summary>
        /// Same dispatch pattern, converting `lparam` into a `ClipCopyDataEx` shared by all
        /// listeners.
        /// </summary>
        public static void OnReceivedClipCopyEx(int handle, UIntPtr wparam, IntPtr lparam)
        {
            var liss = StorageListeners.get().listeners(handle);
            if (liss != null)
            {
                ClipCopyDataEx mov_exp = (ClipCopyDataEx)PARAMS_CLIPCOPY_EX.from(lparam);
                foreach (var l in liss) { l.onStorageReceivedClipCopyEx(mov_exp); }
            }
        }

        /// <summary>
        /// Payload-free notification: neither `wparam` nor `lparam` is read.
        /// </summary>
        public static void OnFrameSpotLoadingBegun(int handle, UIntPtr wparam, IntPtr lparam)
        {
            var liss = StorageListeners.get().listeners(handle);
            if (liss != null)
            {
                foreach (var l in liss) { l.onStorageFrameSpotLoadingBegun(); }
            }
        }

        /// <summary>
        /// Converts `lparam` into one `Spot` and passes that same object to every listener.
        /// </summary>
        public static void OnFrameSpotLoaded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            var liss = StorageListeners.get().listeners(handle);
            if (liss != null)
            {
                Spot spt = (Spot)SPOT.from(lparam);
                foreach (var l in liss) { l.onStorageFrameSpotLoaded(spt); }
            }
        }

        /// <summary>
        /// Payload-free notification marking the end of frame-spot loading.
        /// </summary>
        public static void OnFrameSpotLoadingEnded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            var liss = StorageListeners.get().listeners(handle);
            if (liss != null)
            {
                foreach (var l in liss) { l.onStorageFrameSpotLoadingEnded(); }
            }
        }

        /// <summary>
        /// Payload-free notification marking the start of frame loading.
        /// </summary>
        public static void OnFrameLoadingBegun(int handle, UIntPtr wparam, IntPtr lparam)
        {
            var liss = StorageListeners.get().listeners(handle);
            if (liss != null)
            {
                foreach (var l in liss) { l.onStorageFrameLoadingBegun(); }
            }
        }

        /// <summary>
        /// Converts `lparam` into one `FrameElement` shared by all listeners.
        /// </summary>
        public static void OnFrameLoadedByFrameLoader(int handle, UIntPtr wparam, IntPtr lparam)
        {
            var liss = StorageListeners.get().listeners(handle);
            if (liss != null)
            {
                FrameElement elem= (FrameElement)FRAME.from(lparam);
                foreach (var l in liss) { l.onStorageFrameLoadedByFrameLoader(elem); }
            }
        }

        /// <summary>
        /// Payload-free notification marking the end of frame loading.
        /// </summary>
        public static void OnFrameLoadingEnded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            var liss = StorageListeners.get().listeners(handle);
            if (liss != null)
            {
                foreach (var l in liss) { l.onStorageFrameLoadingEnded(); }
            }
        }

        /// <summary>
        /// Converts `lparam` into one `BinaryFrame` and calls each listener's
        /// `onStorageSerialziedFrameLoaded`.
        /// </summary>
        public static void OnSerializedFrameLoaded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            var liss = StorageListeners.get().listeners(handle);
            if (liss != null)
            {
                BinaryFrame binary = (BinaryFrame)PARAM_BINARY_FRAME.from(lparam);
                foreach (var l in liss) { l.onStorageSerialziedFrameLoaded(binary); }
            }
        }

        /// <summary>
        /// The four scope-list handlers from here on carry no payload and only fan the event out to
        /// each listener.
        /// </summary>
        public static void OnScopeListLoadingBegun(int handle, UIntPtr wparam, IntPtr lparam)
        {
            var liss = StorageListeners.get().listeners(handle);
            if (liss != null)
            {
                foreach (var l in liss) { l.onStorageScopeListLoadingBegun(); }
            }
        }

        public static void OnScopeListLoadingEnded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            var liss = StorageListeners.get().listeners(handle);
            if (liss != null)
            {
                foreach (var l in liss) { l.onStorageScopeListLoadingEnded(); }
            }
        }

        public static void OnScopeListLoadingCanceled(int handle, UIntPtr wparam, IntPtr lparam)
        {
            var liss = StorageListeners.get().listeners(handle);
            if (liss != null)
            {
                foreach (var l in liss) { l.onStorageScopeListLoadingCanceled(); }
            }
        }

        public static void OnScopeListLoadingFailed(int handle, UIntPtr wparam, IntPtr lparam)
        {
            var liss = StorageListeners.get().listeners(handle);
            if (liss != null)
            {
                foreach (var l in liss) { l.onStorageScopeListLoadingFailed(); }
            }
        }
       
        /// <summary>
        /// Unlike the handlers above, `lparam` is converted inside the loop, so each listener
        /// receives its own `ClipCopySection` built from the same pointer.
        /// </summary>
        public static void OnClipCopySectionStarted(int handle, UIntPtr wparam, IntPtr lparam)
        {
            var liss = StorageListeners.get().listeners(handle);
            if (liss != null)
            {
                foreach (var l in liss)
                {
                    CLIP_COPY_SECTION pr = CLIP_COPY_SECTION.from(lparam);
                    l.onStorageClipCopySectionStarted((ClipCopySection)pr);
                }
            }
        }
        
        /// <summary>
        /// Same per-listener conversion as `OnClipCopySectionStarted`, signalling the section's
        /// end.
        /// </summary>
        public static void OnClipCopySectionFinished(int handle, UIntPtr wparam, IntPtr lparam)
        {
            var liss = StorageListeners.get().listeners(handle);
            if (liss != null)
            {
                foreach (var l in liss)
                {
                    CLIP_COPY_SECTION pr = CLIP_COPY_SECTION.from(lparam);
                    l.onStorageClipCopySectionFinished((ClipCopySection)pr);
                }
            }
        }
      
        public void registerCallbacksEx(bool locked = false)
        { _la.access(registerCallbacksEx, locked: locked); }

        /// <summary>
        /// Registers all sixteen native callback kinds against the handle, each with a delegate
        /// field (the `_on...` members) matching the static `On...` handlers above. With an invalid
        /// handle nothing is registered and the call is silent.
        /// </summary>
        public void registerCallbacksEx() 
        {
            if (HasValidHandle)
            {
                storage_register_callback(_handle, (uint)CB_TYPE.CB_ASYNC_RESPONSE_CLIPCOPY_PROGRESS, _onReceivedClipCopyProgress);
                storage_register_callback(_handle, (uint)CB_TYPE.CB_ASYNC_RESPONSE_CLIPCOPY, _onReceivedClipCopyEx);
                storage_register_callback(_handle, (uint)CB_TYPE.CB_ASYNC_RESPONSE_CLIPCOPY_SIZE, _onReceivedClipCopySizeEx);
                storage_register_callback(_handle, (uint)CB_TYPE.CB_LOADED_FRAME_SPOT_BEGUN, _onFrameSpotLoadingBegun);
                storage_register_callback(_handle, (uint)CB_TYPE.CB_LOADED_FRAME_SPOT, _onFrameSpotLoaded);
                storage_register_callback(_handle, (uint)CB_TYPE.CB_LOADED_FRAME_SPOT_ENDED, _onFrameSpotLoadingEnded);
                storage_register_callback(_handle, (uint)CB_TYPE.CB_LOADED_FRAME_BEGUN, _onFrameLoadingBegun);
                storage_register_callback(_handle, (uint)CB_TYPE.CB_LOADED_FRAME_BY_FRAME_LOADER, _onFrameLoadedByFrameLoader);
                storage_register_callback(_handle, (uint)CB_TYPE.CB_LOADED_FRAME_ENDED, _onFrameLoadingEnded);
                storage_register_callback(_handle, (uint)CB_TYPE.CB_LOADED_SERIALIZED_FRAME, _onSerializedFrameLoaded);
                storage_register_callback(_handle, (uint)CB_TYPE.CB_LOADED_SCOPE_LIST_BEGUN, _onScopeListLoadingBegun);
                storage_register_callback(_handle, (uint)CB_TYPE.CB_LOADED_SCOPE_LIST_ENDED, _onScopeListLoadingEnded);
                storage_register_callback(_handle, (uint)CB_TYPE.CB_LOADED_SCOPE_LIST_CANCELED, _onScopeListLoadingCanceled);
                storage_register_callback(_handle, (uint)CB_TYPE.CB_LOADED_SCOPE_LIST_FAILED, _onScopeListLoadingFailed);
                storage_register_callback(_handle, (uint)CB_TYPE.CB_CLIPCOPY_SECTION_STARTED, _onClipCopySectionStarted);
                storage_register_callback(_handle, (uint)CB_TYPE.CB_CLIPCOPY_SECTION_FINISHED, _onClipCopySectionFinished);
            }
        }

        public bool cancelScopeListLoading(bool wait, bool locked = false) 
        { return _la.access(cancelScopeListLoading, wait, locked: locked); }

        /// <summary>
        /// `wait` is passed to the native cancel unchanged; the result is false when the handle is
        /// invalid.
        /// </summary>
        public bool cancelScopeListLoading(bool wait)
        {
            bool res = false;
            if (HasValidHandle)
            {
                res = storage_cancelScopeListLoading(_handle, wait);
            }
            return res;
        }

        public Tuple isScopeListLoadingStopped(bool locked = false) 
        { return _la.access(isScopeListLoadingStopped, locked: locked); }

        /// <summary>
        /// `Tuple` here is the file's alias for `Tuple&lt;bool, int&gt;`: stopped flag plus native
        /// error code. An invalid handle yields (false, 0).
        /// </summary>
        public Tuple isScopeListLoadingStopped() 
        {
            bool res = false;
            var err = 0;
            if (HasValidHandle)
            {
                res = storage_isScopeListLoadingStopped(_handle, ref err);
            }
            return new Tuple(res, err);
        }

        public bool setPlayerLoadSerializedFrame(bool enable, bool locked = false) 
        { return _la.access(setPlayerLoadSerializedFrame, enable, locked: locked); }

        /// <summary>
        /// Returns the native result, or false without a handle.
        /// </summary>
        public bool setPlayerLoadSerializedFrame(bool enable)
        {
            bool res = false;
            if (HasValidHandle)
            {
                res = storage_setPlayerLoadSerializedFrame(_handle, enable);
            }
            return res;
        }

        public bool pauseClipCopy(bool wait,bool locked = false) 
        { return _la.access(pauseClipCopy, wait, locked: locked); }

        /// <summary>
        /// Forwards `wait` to the native pause and returns its result, or false without a handle.
        /// </summary>
        public bool pauseClipCopy(bool wait) 
        { 
            bool res = false;
            if (HasValidHandle)
            {
                res = storage_pauseClipCopy(_handle, wait);
            }
            return res;
        }

        /// <summary>
        /// Has no locked overload; it queries the native paused state directly and returns false
        /// with no handle.
        /// </summary>
        public bool clipCopyPaused()
        {
            bool res = false;
            if (HasValidHandle)
            {
                res = storage_clipCopyPaused(_handle);
            }
            return res;
        }

        public bool resumeClipCopy(bool locked = false) 
        { return _la.access(resumeClipCopy, locked: locked); }

        /// <summary>
        /// Resumes a paused clip copy natively; returns false with no handle.
        /// </summary>
        public bool resumeClipCopy() 
        {
            bool res = false;
            if (HasValidHandle)
            {
                res = storage_resumeClipCopy(_handle);
            }
            return res;
        }

        public ClipCopyMeasuredResult getClipCopyMeasuredInfo(int section = 0, bool locked = false)
        { return _la.access(getClipCopyMeasuredInfo, section, locked: locked); }

        /// <summary>
        /// Always returns a new result object. Its `Scope`, `OriginalBeginSpot`, `Duration` and
        /// `Size` are set only when the native call succeeds for the given section index, so on
        /// failure they keep whatever `ClipCopyMeasuredResult`'s constructor gives them.
        /// </summary>
        public ClipCopyMeasuredResult getClipCopyMeasuredInfo(int section = 0)
        {
            ClipCopyMeasuredResult ccmr = new ClipCopyMeasuredResult();
            if (HasValidHandle)
            {
                SCOPE s = SCOPE.create();
                ulong duration = 0;
                ulong size = 0;
                SPOT begin = SPOT.create();
                if(storage_getClipCopyMeasuredInfo(_handle, section, ref s, ref begin, ref duration, ref size))
                {
                    ccmr.Scope = (Scope)s;
                    ccmr.OriginalBeginSpot = (Spot)begin;
                    ccmr.Duration = duration;
                    ccmr.Size = size;
                }  
            }
            return ccmr;
        }

        public bool setPrivacyMetaDataContextOem(int oem, bool locked = false)
        { return _la.access(setPrivacyMetaDataContextOem, oem, locked: locked); }

        /// <summary>
        /// Passes the `oem` value to the native side and returns its result, or false with no
        /// handle.
        /// </summary>
        public bool setPrivacyMetaDataContextOem(int oem) 
        {
            bool res = false;
            if (HasValidHandle)
            {
                res = storage_setPrivacyMetaDataContextOem(_handle, oem);
            }
            return res;
        }
        
        public bool encryptClipCopy(ClipCopyOption opt, bool locked = false)
        { return _la.access(encryptClipCopy,opt, locked: locked); }
        
        /// <summary>
        /// The option is converted with `toParam` only when the handle is valid. The native call
        /// runs inside the scoped block built on that converted struct.
        /// </summary>
        public bool encryptClipCopy(ClipCopyOption opt)
        {
            bool res=false;
            if (HasValidHandle)
            {
                CLIP_COPY_OPTION prm = opt.toParam();
                using (CLIP_COPY_OPTION_EXTENSION.scoped(prm))
                {
                    res = storage_encryptCopyClip(_handle, ref prm);
                }
            }
            return res;
        }

        public bool beginWritePrivacyMetaData(uint unitSize, bool locked = false)
        { return _la.access(beginWritePrivacyMetaData,unitSize, locked: locked); }

        /// <summary>
        /// Begins a privacy-metadata write with the given unit size; returns false with no handle.
        /// </summary>
        public bool beginWritePrivacyMetaData(uint unitSize) 
        {
            bool res = false;
            if (HasValidHandle)
            {
                res = storage_beginWritePrivacyMetaData(_handle, unitSize);
            }
            return res;
        }

        public bool appendWritePrivacyMetaData(string metaData, int type,bool locked = false)
        { return _la.access(appendWritePrivacyMetaData, metaData,type, locked: locked); }

        /// <summary>
        /// Appends one metadata string tagged with `type`; returns false with no handle.
        /// </summary>
        public bool appendWritePrivacyMetaData(string metaData, int type) 
        {
            bool res = false;
            if (HasValidHandle)
            {
                res = storage_appendPrivacyMetaData(_handle, metaData, type);
            }
            return res;
        }

        public Tuple endWritePrivacyMetaData(bool locked = false)
        { return _la.access(endWritePrivacyMetaData, locked: locked); }
        
        /// <summary>
        /// Returns (success, native error code); with no handle it returns (false, 0).
        /// </summary>
        public Tuple endWritePrivacyMetaData()
        {
            bool res = false;
            int err = 0;
            if (HasValidHandle)
            {
                res= storage_endWritePrivacyMetaData(_handle, ref err);
            }
            return new Tuple(res, err);
        }

        public Tuple<bool, uint, int> beginReadPrivacyMetaData(bool locked=false)
        { return _la.access(beginReadPrivacyMetaData, locked: locked); }

        /// <summary>
        /// The tuple carries success, the unit size reported by the native side, and the error
        /// code. All three stay false/0/0 when the handle is invalid.
        /// </summary>
        public Tuple<bool, uint, int> beginReadPrivacyMetaData() 
        {
            bool res = false;
            uint unitSize = 0;
            int err = 0;
            if (HasValidHandle)
            {
                res = storage_beginReadPrivacyMetaData(_handle, ref unitSize,ref err);
            }
            return new Tuple<bool, uint, int>(res, unitSize, err);
        }

        /// <summary>
        /// `Tuple2` is the file's alias for `Tuple&lt;string, int&gt;`. This overload forwards
        /// `num` to the plain `readPrivacyMetaData` through `_la.access`.
        /// </summary>
        public Tuple2 readPrivacyMetaData(int num, bool locked = false)
        { return _la.access(readPrivacyMetaData, num, locked: locked); }
    }
}
