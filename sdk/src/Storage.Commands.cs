/*
 * Wraps a native storage library behind a partial Storage class whose methods all work on one
 * native handle kept in _handle. initialize obtains that handle and finalize releases it. Nearly
 * every other plain method does nothing unless HasValidHandle is true, returning false, zero, an
 * empty set, null or a created default. Otherwise it converts managed arguments such as Scope,
 * Spot, ChannelSet and RollbackInfo into native structs or bool arrays and returns the native
 * result. Most operations come in pairs: the overload with a locked flag hands the plain overload,
 * its arguments and the flag to _la.access. Because C# prefers the overload whose optional
 * parameters need no defaults, that overload is reached only when the flag is passed explicitly.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace sdk {
    public partial class Storage : SingletonSamplerBase<Storage> {
        public bool initialize()
        {
            bool ret = false;
            // A disposed instance never calls storage_initialize and reports false. The new handle
            // is stored only when Valid.Handle accepts it, so a rejected value leaves the previous
            // _handle in place.
            if (!IsDisposed)
            {
                int handle = storage_initialize();
                ret = Valid.Handle(handle);
                if (ret)
                    _handle = handle;
            }
            return ret; 
        }
        /// <summary>
        /// Runs finalize() through _la.access, either under the shared lock or directly as the
        /// locked flag selects; the "true" passed first is the value handed back on the default
        /// path.
        /// </summary>
        public void finalize(bool locked = false) {
            _la.access(
                true,
                finalize,
                locked);
        }
        public void finalize() {
            if (HasValidHandle) {

                // _handle is reset to Const.INVALID_HANDLE right after storage_finalize, so the
                // released value does not stay in the field. With no valid handle the method does
                // nothing.
                storage_finalize(_handle);
                _handle = Const.INVALID_HANDLE;
            }
        }
        public int getLastError(bool locked = false) {
            // default(int), which is zero, is passed first. Zero is also what the plain overload
            // returns when no handle is valid.
            return _la.access(
                default(int),
                getLastError,
                locked
            );
        }
        public int getLastError() {
            int ret = default(int);
            // Zero is returned both when there is no valid handle and when storage_getLastError
            // itself yields zero, so a caller cannot tell those cases apart from the value.
            if (HasValidHandle) {
                ret = storage_getLastError(_handle);
            }
            return ret;
        }
        public void startup(bool locked = false) {
            // startup and cleanup return nothing, so a caller gets no sign of whether a native
            // call was made.
            _la.access(
                startup,
                locked
            );
        }
        public void startup() {
            if (HasValidHandle)
                storage_startup(_handle);
        }
        public void cleanup(bool locked = false) {
            _la.access(
                cleanup,
                locked
            );
        }
        public void cleanup() {
            if (HasValidHandle) {
                storage_cleanup(_handle);
            }
        }
        public bool connect(string deviceName, bool locked = false) {
            // The explicit type arguments give the argument and result types for _la.access. true
            // is passed ahead of the method, as in open, disconnect and close.
            return _la.access<string, bool>(
                true,
                connect,
                deviceName,
                locked
            );
        }
        public bool connect(string deviceName) {
            bool ret = false;
            // A null or empty deviceName fails with no native call, as does a missing handle.
            // _deviceName is overwritten only when storage_connect succeeds, so a failed attempt
            // keeps the earlier name.
            if (HasValidHandle && !string.IsNullOrEmpty(deviceName)) {
                ret = storage_connect(_handle, deviceName);

                if(ret)
                    _deviceName = deviceName;
            }                
            return ret;
        }

        public bool disconnect(bool locked = false) {
            return _la.access<bool>(
                true,
                disconnect,
                locked);        
        }
        public bool disconnect() {
            bool ret = false;
            if (HasValidHandle) {
                ret = storage_disconnect(_handle);

                // _deviceName is cleared to String.Empty only on success. A failed disconnect, or
                // a missing handle, leaves the name as it was.
                if (ret)
                    _deviceName = String.Empty;                
            }
            return ret;
        }

        public bool isConnected(bool locked = false) {
            return _la.access(
                isConnected,
                locked);        
        }
        public bool isConnected() {
            bool ret = false;
            if (HasValidHandle) {
                // The native side is asked each time rather than relying on _deviceName.
                ret = storage_isConnected(_handle);
            }
            return ret;
        }

        public bool open(string filePath, bool locked = false) {
            return _la.access<string, bool>(
                true,
                open,
                filePath,
                locked                
            );        
        }
        public bool open(string filePath) {
            bool ret = false;
            // Unlike connect, filePath is not checked for null or empty. It is passed straight to
            // storage_open and stored in _filePath only on success.
            if (HasValidHandle) {
                ret = storage_open(_handle, filePath);

                if (ret)
                    _filePath = filePath;                
            }                

            return ret;
        }
        public bool close(bool locked = false) {
            return _la.access<bool>(
                true,
                close,
                locked
                );        
        }
        public bool close() {
            bool ret = false;

            if (HasValidHandle) {
                ret = storage_close(_handle);

                // _filePath is cleared to an empty string only when storage_close succeeds.
                if (ret)
                    _filePath = "";
            }
            return ret;
        }

        public bool isOpened(bool locked = false) {
            return _la.access(
                isOpened,
                locked
            );
        }
        public bool isOpened() {
            bool ret = false;
            if (HasValidHandle) {
                ret = storage_isOpened(_handle);
            }
            return ret;
        }


        public bool checkClipPassword(string password, bool locked = false) {
            return _la.access(
                checkClipPassword,
                password,
                locked);        
        }
        public bool checkClipPassword(string password) {
            bool ret = false;
            if (HasValidHandle) {
                // password is passed unchecked. false covers both a missing handle and a false
                // native result.
                ret = storage_checkClipPassword(_handle, password);
            }
            return ret;
        }

        public STORAGE_GENERATION getGeneration(bool locked = false) {
            // STORAGE_GENERATION.create() is passed first, matching what the plain overload
            // returns when there is no valid handle or storage_getType fails.
            return _la.access(
                STORAGE_GENERATION.create(),
                getGeneration,
                locked
            );
        }
        public STORAGE_GENERATION getGeneration() {
            STORAGE_GENERATION ret = STORAGE_GENERATION.create();
            if (HasValidHandle) {
                // ret starts as STORAGE_GENERATION.create(), and its int value seeds the ref
                // argument, so the native call receives that default on entry. ret is replaced by
                // the value written back only when storage_getType returns true; otherwise the
                // created default is returned.
                int generation = (int)ret;
                if (storage_getType(_handle, ref generation)) {
                    ret = (STORAGE_GENERATION)generation;
                }
            }
            return ret; 
        }

        public bool loadRecDates(bool locked = false) {
            return _la.access(
                loadRecDates,
                locked);               
        }
        public bool loadRecDates() {
            bool ret = false;

            if (HasValidHandle) {
                // Only the native success flag comes back through this method.
                ret = storage_loadRecDates(_handle);
            }

            return ret;
        }

        public bool loadRecHours(Scope scope, bool locked = false) {
            return _la.access(
                loadRecHours,
                scope,
                locked
                );
        }
        public bool loadRecHours(Scope scope) {
            bool ret = false;

            if(HasValidHandle) {
                // The Scope is converted into a local SCOPE struct and passed by ref. Anything the
                // native call writes into param is not copied back into scope.
                SCOPE param = scope;
                ret = storage_loadRecHours(_handle, ref param);
            }

            return ret;
        }


        public bool loadRecTimes(RECORD_TIME_RESOLUTION rts, TRACKER_DIRECTION dir, Scope scope, bool locked = false) {
            return _la.access(
                loadRecTimes,
                rts,
                dir,
                scope,
                locked);                
        }
        public bool loadRecTimes(RECORD_TIME_RESOLUTION rts, TRACKER_DIRECTION dir, Scope scope) {
            bool ret = false;
            if (HasValidHandle) {
                SCOPE param = scope;
                // rts and dir are sent as their int values, and the scope is copied into a SCOPE
                // as in loadRecHours.
                ret = storage_loadRecTimes(_handle, (int)rts, (int)dir, ref param);
            }
            return ret;
        }

        public bool loadClipDataScope(bool locked = false) {
            return _la.access(
                loadClipDataScope,
                locked);
        }
        public bool loadClipDataScope() {
            bool ret = false;
            if (HasValidHandle) {                
                ret = storage_loadClipDataScope(_handle);
            }
            return ret;
        }

        public bool loadScopeList(Time begin, Time end, bool locked = false) {
            return _la.access(
                loadScopeList,
                begin,
                end,
                locked);
        }
        public bool loadScopeList(Time begin, Time end) {
            bool ret = false;
            if (HasValidHandle) {                
                // begin and end are passed as given, with no check on their order.
                ret = storage_loadScopeList(_handle, begin, end);
            }
            return ret;
        }


        public bool loadScopeList(ChannelSet chs, Time begin, Time end, bool locked = false) {
            return _la.access(
                loadScopeList,
                chs,
                begin,
                end,
                locked);
        }
        public bool loadScopeList(ChannelSet chs, Time begin, Time end) {
            bool ret = false;
            if (HasValidHandle) {
                // param.free() runs after storage_loadScopeListEx returns and before the result is
                // returned, so param must not be used after that point.
                PARAM_CHANNEL_SET param = chs;               
                ret = storage_loadScopeListEx(_handle, ref param, begin, end);
                param.free();
            }
            return ret;
        }
        public bool loadSpotList(Time time, bool locked = false) {
            return _la.access(
                loadSpotList,
                time,
                locked);
        }
        public bool loadSpotList(Time time) {
            bool ret = false;
            if (HasValidHandle) {
                ret = storage_loadSpotList(_handle, time);
            }
            return ret;
        }
        public bool loadEventImage(int selectedIndex, bool locked = false) {
            return _la.access(
                loadEventImage,
                selectedIndex,
                locked);        
        }
        public bool loadEventImage(int selectedIndex) {
            bool ret = false;
            if (HasValidHandle) {
                // selectedIndex is passed with no range check here.
                ret = storage_loadEventImage(_handle, selectedIndex);
            }
            return ret;
        }

        public bool queryEvent(EventQueryOption opt, bool locked = false){
            return _la.access(
                queryEvent,
                opt,
                locked);        
        }
        public bool queryEvent(EventQueryOption opt){
            bool ret = false;
            if (HasValidHandle) {
                // cond is converted from opt even when opt is null, while the next flag falls back
                // to false in that case.
                EVENT_QUERY_CONDITION cond = opt;
                bool nextFlag = (opt != null ? opt.Next : false);
                ret = storage_queryEvent(_handle, ref cond, nextFlag);
            }
            return ret;
        }

        public bool queryTextIn(TextInQueryOption opt, bool locked = false) {
            return _la.access(
                queryTextIn,
                opt,
                locked);        
        }
        public bool queryTextIn(TextInQueryOption opt) {
            bool ret = false;
            if (HasValidHandle) {
                // A null opt becomes a created default TEXTIN_QUERY_CONDITION plus a false next
                // flag, so the native query still runs.
                TEXTIN_QUERY_CONDITION cond = (opt != null ? (TEXTIN_QUERY_CONDITION)opt : TEXTIN_QUERY_CONDITION.create());
                ret = storage_queryTextIn(_handle, ref cond, (opt != null ? opt.Next : false));
            }
            return ret;
        }

        public bool queryGPS(GPSDataQueryCondition opt, bool queryNext, bool locked = false) {
            return _la.access(
                queryGPS,
                opt, 
                queryNext,
                locked);
        }
        public bool queryGPS(GPSDataQueryCondition opt, bool queryNext) {
            bool ret = false;
            if (HasValidHandle) {
                // Unlike queryEvent and queryTextIn, the continuation flag comes from queryNext
                // rather than from the option, and opt is converted with no null fallback.
                GPSDATA_QUERY_CONDITION cond = opt;
                ret = storage_queryGPSData(_handle, ref cond, queryNext);
            }
            return ret;
        }


        public bool setCameraList(ChannelSet chs, RollbackInfo rbi, bool locked = false) {
            return _la.access(
                setCameraList,
                chs,
                rbi,
                locked);
        }
        public bool setCameraList(ChannelSet chs, RollbackInfo rbi) {
            bool ret = false;
            if (HasValidHandle) {
                // The ChannelSet converts to a bool array whose length is sent as the count, and a
                // null array sends a count of zero. A null rbi is replaced by
                // ROLLBACK_INFO.create(). For example, a set converted to bool[16] sends
                // chs_max_count 16.
                bool[] ps = chs;
                ROLLBACK_INFO param_rbi = (rbi != null) ? (ROLLBACK_INFO)rbi : ROLLBACK_INFO.create();
                int chs_max_count = ((ps != null) ? ps.Length : 0);
                ret = storage_setCameraList(_handle, ps, chs_max_count, ref param_rbi);
            }
            return ret;
        }

        public bool setCameraListV2(ChannelSet chs, RollbackInfo rbi, bool reload, bool locked = false) {
            return _la.access(
                setCameraListV2,
                chs,
                rbi,
                reload,
                locked);
        }
        public bool setCameraListV2(ChannelSet chs, RollbackInfo rbi, bool reload) {
            bool ret = false;
            if (HasValidHandle) {
                bool[] ps = chs;
                // Uses the same conversions as setCameraList, and also passes reload through to
                // storage_setCameraList_v2.
                ROLLBACK_INFO param_rbi = (rbi != null) ? (ROLLBACK_INFO)rbi : ROLLBACK_INFO.create();
                int chs_max_count = ((ps != null) ? ps.Length : 0);
                ret = storage_setCameraList_v2(_handle, ps, chs_max_count, ref param_rbi, reload);
            }
            return ret;
        }


        public bool setCameraAndaudioList(ChannelSet chs, ChannelSet audioChs, RollbackInfo rbi, bool locked = false) {
            return _la.access(
                setCameraAndaudioList,
                chs,
                audioChs,
                rbi,
                locked);
        }
        public bool setCameraAndaudioList(ChannelSet chs, ChannelSet audioChs, RollbackInfo rbi) {
            bool ret = false;

            // This plain overload takes Lock itself through ScopedSRWLock around the conversion
            // and the native call; no other plain overload in this class does so. The using block
            // releases the lock when it ends, including when an exception is thrown.
            using(new ScopedSRWLock(Lock))
            {
                if (HasValidHandle)
                {
                    // Video and audio sets get separate counts, each zero when its array is null.
                    // For example, bool[8] for video and bool[4] for audio send 8 and 4.
                    bool[] ps = chs;
                    bool[] ps_a = audioChs;
                    int chs_max_count = ((ps != null) ? ps.Length : 0);
                    int chs_a_max_count = ((ps_a != null) ? ps_a.Length : 0);
                    ROLLBACK_INFO param_rbi = (rbi != null) ? (ROLLBACK_INFO)rbi : ROLLBACK_INFO.create();
                    ret = storage_setCameraAndAudioList(_handle, ps, ps_a, chs_max_count, chs_a_max_count, ref param_rbi);
                }
            }
            return ret;
        }

        public bool setCameraAndaudioListV2(ChannelSet chs, ChannelSet audioChs, RollbackInfo rbi, bool reload, bool forceNoAudio, bool locked = false) {
            return _la.access(
                setCameraAndaudioListV2,
                chs,
                audioChs,
                rbi,
                reload,
                forceNoAudio,
                locked);
        }
        public bool setCameraAndaudioListV2(ChannelSet chs, ChannelSet audioChs, RollbackInfo rbi, bool reload, bool forceNoAudio) {
            bool ret = false;
            if (HasValidHandle) {
                bool [] ps = chs;
                bool[] ps_a = audioChs;
                int chs_max_count = ((ps != null) ? ps.Length : 0);
                int chs_a_max_count = ((ps_a != null) ? ps_a.Length : 0);
                ROLLBACK_INFO param_rbi = (rbi != null) ? (ROLLBACK_INFO)rbi : ROLLBACK_INFO.create();
                // reload and forceNoAudio are passed straight through. Unlike
                // setCameraAndaudioList, this overload does not take Lock.
                ret = storage_setCameraAndAudioList_v2(_handle, ps, ps_a, chs_max_count, chs_a_max_count, ref param_rbi, reload, forceNoAudio);
            }
            return ret;
        }
        public ChannelSet getCameraListV1(bool locked = false) {
            return _la.access(
                getCameraListV1,
                locked);
        }
        public ChannelSet getCameraListV1() {
            ChannelSet ret = new ChannelSet();
            if (HasValidHandle) {
                // The V1 form uses a fixed 32-entry buffer with no count exchanged. The set is
                // reset only when storage_getCameraList succeeds; otherwise an empty ChannelSet is
                // returned.
                bool[] cams = new bool[32];                
                if (storage_getCameraList(_handle, cams)) {
                    ret.reset(cams);
                }
            }
            return ret;
        }
        public ChannelSet getCameraList(bool locked = false) {
            return _la.access(
                getCameraList,
                locked);
        }
        public ChannelSet getCameraList() {
            ChannelSet ret = new ChannelSet();
            if (HasValidHandle) {
                bool[] cams = new bool[64];
                // channelMaxCount starts as the buffer size, 64, and is passed by ref. If the
                // first call fails, getLastError() reports 4 and the count after the call is above
                // 64, the buffer is reallocated at that count and the call is made once more. For
                // example, a count of 96 leads to bool[96] and a second call. Any other failure
                // returns an empty set.
                int channelMaxCount = cams.Length;
                if (!storage_getCameraListEx(_handle, cams, ref channelMaxCount)) {
                    // getLastError() here is the plain overload, called directly rather than
                    // through _la.access.
                    if(getLastError() == 4 && channelMaxCount > 64) {
                        cams = new bool[channelMaxCount];
                        if(storage_getCameraListEx(_handle, cams, ref channelMaxCount)) {
                            ret.reset(cams);
                        }
                    }
                }
                else
                    ret.reset(cams);
            }
            return ret;
        }

        public int getCameraCount(bool locked = false) {
            return _la.access(
                getCameraCount,
                locked);
        }
        public int getCameraCount() {
            int ret = default(int);
            if (HasValidHandle) {
                // Zero covers both a missing handle and a native count of zero.
                ret = storage_getCameraCount(_handle);
            }
            return ret;
        }


        public ChannelSet getChannelList(bool locked = false) {
            return _la.access(
                getChannelList,
                locked);
        }
        public ChannelSet getChannelList() {
            ChannelSet ret = new ChannelSet();
            if (HasValidHandle) {
                // Like getCameraListV1, this uses a fixed 32-entry buffer with no size exchange.
                bool[] chs = new bool[32];                
                if (storage_getChannelList(_handle, chs)) {
                  ret.reset(chs);
                }
            }
            return ret;
        }

        public int getChannelCount(bool locked = false) {
            return _la.access(
                getChannelCount,
                locked);
        }
        public int getChannelCount() {
            int ret = default(int);
            if (HasValidHandle) {
                ret = storage_getChannelCount(_handle);
            }
            return ret;
        }

        public bool supports(STORAGE_SUPPORT_TYPE st, bool locked = false) {
            return _la.access(
                supports,
                st,
                locked);
        }
        public bool supports(STORAGE_SUPPORT_TYPE st) {
            bool ret = false;
            if (HasValidHandle) {
                // The enum is sent as its int value with no check on it.
                ret = storage_isSupport(_handle, (int)st);
            }
            return ret;
        }


        public bool setCameraListEx(ChannelSet chs, RollbackInfo rbi, bool locked = false) {
            return _la.access(
                setCameraListEx,
                chs,
                rbi,
                locked);
        }
        public bool setCameraListEx(ChannelSet chs, RollbackInfo rbi) {
            bool ret = false;
            if (HasValidHandle) {
                bool[] ps = chs;
                // Here the null test is on chs rather than on the converted array. chs_max_count
                // goes by ref, so the native call may change it, but the value is not read
                // afterwards.
                int chs_max_count = ((chs != null) ? ps.Length : 0);
                ROLLBACK_INFO param_rbi = (rbi != null) ? (ROLLBACK_INFO)rbi : ROLLBACK_INFO.create();
                ret = storage_setCameraListEx(_handle, ps, ref chs_max_count, ref param_rbi);
            }            
            return ret;
        }
        public bool setCameraListExV2(ChannelSet chs, RollbackInfo rbi, bool reload, bool locked = false) {
            return _la.access(
                setCameraListExV2,
                chs,
                rbi,
                reload,
                locked);
        }
        public bool setCameraListExV2(ChannelSet chs, RollbackInfo rbi, bool reload = false) {
            bool ret = false;
            if (HasValidHandle) {
                bool[] ps = chs;
                // A three-argument call binds to this overload, not the locked one, because reload
                // is the only optional parameter here. rbi falls back to ROLLBACK_INFO.create(),
                // as in setCameraListEx.
                int chs_max_count = ((chs != null) ? ps.Length : 0);
                ROLLBACK_INFO param_rbi = (rbi != null) ? (ROLLBACK_INFO)rbi : ROLLBACK_INFO.create();
                ret = storage_setCameraListEx_v2(_handle, ps, ref chs_max_count, ref param_rbi, reload);
            }
            return ret;
        }


        public bool setCameraAndAudioListEx(ChannelSet chs, ChannelSet audioChs, RollbackInfo rbi, bool locked = false) {
            return _la.access(
                setCameraAndAudioListEx,
                chs,
                audioChs,
                rbi,
                locked);
        }
        public bool setCameraAndAudioListEx(ChannelSet chs, ChannelSet audioChs, RollbackInfo rbi) {
            bool ret = false;
            if (HasValidHandle) {
                bool[] ps = chs;
                bool[] ps_a = audioChs;
                // Both counts go by ref alongside the video and audio arrays. Each count is zero
                // when its ChannelSet is null.
                int chs_max_count = ((chs != null) ? ps.Length : 0);
                int chs_a_max_count = ((audioChs != null) ? ps_a.Length : 0);

                ROLLBACK_INFO param_rbi = (rbi != null) ? (ROLLBACK_INFO)rbi : ROLLBACK_INFO.create();
                ret = storage_setCameraAndAudioListEx(_handle, ps, ps_a, ref chs_max_count, ref chs_a_max_count, ref param_rbi);
            }
            return ret;
        }
        public bool setCameraAndAudioListExV2(ChannelSet chs, ChannelSet audioChs, RollbackInfo rbi, bool reload, bool forceNoAudio, bool locked = false) {
            return _la.access(
                setCameraAndAudioListExV2,
                chs,
                audioChs,
                rbi,
                reload,
                forceNoAudio,
                locked
                );
        }
        public bool setCameraAndAudioListExV2(ChannelSet chs, ChannelSet audioChs, RollbackInfo rbi, bool reload, bool forceNoAudio) {
            bool ret = false;
            if (HasValidHandle) {
                bool [] ps = chs;
                bool[] ps_a = audioChs;
                int chs_max_count = ((chs != null) ? ps.Length : 0);
                int chs_a_max_count = ((audioChs != null) ? ps_a.Length : 0);

                ROLLBACK_INFO param_rbi = (rbi != null) ? (ROLLBACK_INFO)rbi : ROLLBACK_INFO.create();
                // reload and forceNoAudio are passed through unchanged with the by-ref counts.
                ret = storage_setCameraAndAudioListEx_v2(_handle, ps, ps_a, ref chs_max_count, ref chs_a_max_count, ref param_rbi, reload, forceNoAudio);
            }
            return ret;
        }

        public ChannelSet getCameraListEx(bool locked = false) {
            return _la.access(
                getCameraListEx,
                locked);
        }
        public ChannelSet getCameraListEx() {
            ChannelSet ret = new ChannelSet();
            if (HasValidHandle) {
                // This repeats getCameraList step for step: the same native function, the same
                // 64-entry first try, and the same single enlarged retry when error 4 comes back
                // with a count above 64.
                bool[] cams = new bool[64];
                int channelMaxCount = cams.Length;
                if (!storage_getCameraListEx(_handle, cams, ref channelMaxCount)) {
                    if (getLastError() == 4 && channelMaxCount > 64) {
                        cams = new bool[channelMaxCount];
                        if (storage_getCameraListEx(_handle, cams, ref channelMaxCount)) {
                            ret.reset(cams);
                        }
                    }
                }
                else
                    ret.reset(cams);
            }
            return ret;            
        }

        public ChannelSet getChannelListEx(bool locked = false) {
            return _la.access(
                getChannelListEx,
                locked);
        }
        public ChannelSet getChannelListEx() {
            ChannelSet ret = new ChannelSet();
            if (HasValidHandle) {
                bool[] chs = new bool[64];
                int channelMaxCount = chs.Length;
                // Uses the same retry against storage_getChannelListEx. For example, a count of
                // 128 after a first call that fails with error 4 leads to bool[128] and one more
                // call.
                if (!storage_getChannelListEx(_handle, chs, ref channelMaxCount)) {
                    if (getLastError() == 4 && channelMaxCount > 64) {
                        chs = new bool[channelMaxCount];
                        if (storage_getChannelListEx(_handle, chs, ref channelMaxCount)) {
                            ret.reset(chs);
                        }
                    }
                }
                else
                    ret.reset(chs);
            }
            return ret;
        }

        public bool queryEventEx(EventQueryOption opt, bool locked = false) {
            return _la.access(
                queryEventEx,
                opt, 
                locked);
        }
        public bool queryEventEx(EventQueryOption opt) {
            bool ret = false;
            if (HasValidHandle) {
                bool nextFlag = (opt != null ? opt.Next : false);
                IntPtr staticInfo = IntPtr.Zero;

                // The option works out how many channel entries it converts and how many unmanaged
                // bytes they need. The native query runs only when that byte count is positive and
                // the allocation succeeds, so a null opt returns false with no native call.
                int selectedLength = (opt != null) ? opt.calcRequiredChannelLengthForConversion() : 0;
                int requiredBytes = (opt != null) ? opt.calcRequiredAllocSizeForConversion(selectedLength) : 0;
                if (requiredBytes > 0) {
                    staticInfo = Marshal.AllocHGlobal(requiredBytes);
                    if (staticInfo != IntPtr.Zero) {
                        // to_PARAM_EX builds param using the unmanaged block and takes staticInfo
                        // by ref, so the pointer held after that call is the one freed. The block
                        // is freed right after storage_queryEventEx returns, so param must not be
                        // kept past this point.
                        EVENT_QUERY_CONDITION_EX param = (opt != null) ? opt.to_PARAM_EX(ref staticInfo, selectedLength) : EVENT_QUERY_CONDITION_EX.create();
                        ret = storage_queryEventEx(_handle, ref param, nextFlag);
                        Marshal.FreeHGlobal(staticInfo);
                    }
                }
            }
            return ret;
        }

        public bool queryTextInEx(TextInQueryOption opt, bool locked = false) {
            return _la.access(
                queryTextInEx,
                opt,
                locked);
        }
        public bool queryTextInEx(TextInQueryOption opt) {
            bool ret = false;
            if (HasValidHandle) {
                // A null opt sends a created default condition and a false next flag.
                TEXTIN_QUERY_CONDITION_EX param = (opt != null) ? (TEXTIN_QUERY_CONDITION_EX)opt : TEXTIN_QUERY_CONDITION_EX.create();
                ret = storage_queryTextInEx(_handle, ref param, (opt != null ? opt.Next : false));
            }
            return ret;
        }

        public bool playback(STORAGE_PLAYBACK_CMD cmd, Spot spot, bool locked = false) {
            return _la.access(
                playback,
                cmd,
                spot,
                locked);
        }
        public bool playback(STORAGE_PLAYBACK_CMD cmd, Spot spot) {
            bool ret = false;
            if (HasValidHandle) {
                // A null spot is replaced by SPOT.create(), and cmd is sent as its int value.
                SPOT param = (spot != null) ? (SPOT)spot : SPOT.create();
                ret = storage_playback(_handle, (int)cmd, ref param);
            }
            return ret;
        }
        public bool pause(RollbackInfo rbi, bool locked = false) {
            return _la.access(
                pause,
                rbi,
                locked);
        }
        public bool pause(RollbackInfo rbi) {
            // ret comes from HasValidHandle alone. With a valid handle, storage_stop is called
            // with the rollback info, or a created default when rbi is null, and true is returned
            // without looking at any native result.
            bool ret = HasValidHandle;
            if (ret) {
                ROLLBACK_INFO param = (rbi != null) ? (ROLLBACK_INFO)rbi : ROLLBACK_INFO.create();
                storage_stop(_handle, ref param);
            }
            return ret;
        }

        /// <summary>
        /// This method has no locked overload and always runs without going through _la.access.
        /// </summary>
        public bool notifyEndOfPlay() {
            bool ret = false;
            if (HasValidHandle) {
                // Unlike pause, this returns the native result.
                ret = storage_notifyEndOfPlay(_handle);
            }
            return ret;
        }


        public Scope getPlayScope(bool locked = false) {
            return _la.access(
                getPlayScope,
                locked);
        }
        public Scope getPlayScope() {
            // Returns null rather than an empty Scope when the handle is invalid or
            // storage_getPlayScope fails, so callers must check for null. On success, a new Scope
            // is built from the SCOPE the native call filled.
            Scope ret = null;
            if (HasValidHandle) {
                SCOPE param = SCOPE.create();
                if (storage_getPlayScope(_handle, ref param)) {
                    ret = new Scope(ref param);
                }
            }
            return ret;
        }
        public bool setPlayScope(Scope scope, bool locked = false) {
            return _la.access(
                setPlayScope,
                scope,
                locked);
        }
        public bool setPlayScope(Scope scope) {
            // As in pause, true means only that the handle was valid. A null scope sends
            // SCOPE.create().
            bool ret = HasValidHandle;
            if (ret) {
                SCOPE param = (scope != null) ? (SCOPE)scope : SCOPE.create();
                storage_setPlayScope(_handle, ref param);
            }
            return ret;
        }

        public bool setPlayOption(PLAY_OPTION opt, bool on, bool locked = false) {
            return _la.access(
                setPlayOption,
                opt,
                on,
                locked
                );
        }
        public bool setPlayOption(PLAY_OPTION opt, bool on) {
            bool ret = HasValidHandle;
            if (ret) {
                // on is converted to BOOL and then to int, and the option is sent as its int
                // value. The native outcome is not part of the return value.
                storage_setPlayOption(_handle, (int)opt, (int)(BOOL)on);
            }
            return ret;
        }


        public bool moveToSpot(Spot spot, MOVE_PRECISION precision, bool forward, bool loadAdjacentFrame, uint rangeInSeconds, bool discardDuplicatedCommand, bool locked = false) {
            return _la.access(
                moveToSpot,
                spot,
                precision,
                forward,
                loadAdjacentFrame,
                rangeInSeconds,
                discardDuplicatedCommand,
                locked
                );
        }
        public bool moveToSpot(Spot spot, MOVE_PRECISION precision, bool forward, bool loadAdjacentFrame, uint rangeInSeconds, bool discardDuplicatedCommand) {
            bool ret = false;
            if (HasValidHandle) {
                // A null spot returns false with no native call. Unlike playback, no default SPOT
                // is used in its place.
                if (spot != null) {
                    SPOT param = spot;
                    ret = storage_moveToSpot(_handle, ref param, (int)precision, forward, loadAdjacentFrame, rangeInSeconds, discardDuplicatedCommand);
                }
            }
            return ret;
        }

        public bool requestClipCopyScopeList(Time begin, Time end, ChannelSet chs, bool locked = false) {
            return _la.access(
                requestClipCopyScopeList,
                begin,
                end,
                chs,
                locked
                );
        }
        public bool requestClipCopyScopeList(Time begin, Time end, ChannelSet chs) {
            bool ret = false;

            if (HasValidHandle) {
                bool[] ps = chs;
                // At least one channel entry is required: a null or empty array returns false with
                // no native call. ps.Length is sent as the count.
                if (ps != null && ps.Length > 0) {
                    ret = storage_requestClipCopyScopeList(_handle, begin, end, ps, ps.Length);
                }
            }
            return ret;
        }

        public bool requestCancelClipCopyV1(bool locked = false) {
            return _la.access(
                requestCancelClipCopyV1,
                locked);
        }
        public bool requestCancelClipCopyV1() {
            bool ret = false;
            if (HasValidHandle) {
                // The V1 form takes no wait flag. requestCancelClipCopy(bool) passes wait to
                // storage_requestCancelClipCopy_v2 instead.
                ret = storage_requestCancelClipCopy(_handle);
            }
            return ret;
        }

        public bool requestCancelClipCopy(bool wait, bool locked = false) {
            return _la.access(
                requestCancelClipCopy,
                wait,
                locked);
        }
        public bool requestCancelClipCopy(bool wait) {
            bool ret = false;
            if (HasValidHandle) {
                ret = storage_requestCancelClipCopy_v2(_handle, wait);
            }
            return ret;
        }

        public bool requestMeasureClipCopySize(Scope scope, UInt32 freeSize, string password, bool locked = false) {
            return _la.access(
                requestMeasureClipCopySize,
                scope,
                freeSize,
                password,
                locked
                );
        }
        public bool requestMeasureClipCopySize(Scope scope, UInt32 freeSize, string password) {
            bool ret = false;
            if (HasValidHandle) {
                // A null scope sends SCOPE.create(). freeSize and password are passed unchecked.
                SCOPE param = scope != null ? (SCOPE)scope : SCOPE.create();
                ret = storage_requestMeasureClipCopySize(_handle, ref param, freeSize, password);
            }
            return ret;
        }
        public bool requestClipCopySize(bool locked = false) {
            return _la.access(
                requestClipCopySize,
                locked);
        }
        public bool requestClipCopySize() {
            bool ret = false;
            if (HasValidHandle) {
                ret = storage_requestClipCopySize(_handle);
            }
            return ret;
        }
        public bool requestClipCopy(bool start, bool locked = false) {
            return _la.access(
                requestClipCopy,
                start,
                locked
                );
        }
        public bool requestClipCopy(bool start) {
            bool ret = false;
            if (HasValidHandle) {
                ret = storage_requestClipCopy(_handle, start);
            }
            return ret;
        }

        public bool setClipPlayerSource(CLIP_PLAYER_SOURCE source, CLIP_PLAYER_GENERATION gen, string path, bool locked = false) {
            return _la.access(
                setClipPlayerSource,
                source,
                gen,
                path,
                locked
                );
        }
        public bool setClipPlayerSource(CLIP_PLAYER_SOURCE source, CLIP_PLAYER_GENERATION gen, string path) {
            bool ret = false;
            if (HasValidHandle) {
                // source is passed as the enum itself, while gen is cast to int.
                ret = storage_setClipPlayerSource(_handle, source, (int)gen, path);
            }
            return ret;
        }

        public bool setExternalClipPlayerSource(CLIP_PLAYER_GENERATION gen, string path, bool locked = false) {
            return _la.access(
                setExternalClipPlayerSource,
                gen,
                path,
                locked
                );
        }
        public bool setExternalClipPlayerSource(CLIP_PLAYER_GENERATION gen, string path) {
            bool ret = false;
            if (HasValidHandle) {
                // Here gen is passed as the enum itself rather than cast to int as in
                // setClipPlayerSource.
                ret = storage_setExternalClipPlayerSource(_handle, gen, path);
            }
            return ret;
        }

        public bool loadDeviceList(bool locked = false) {
            return _la.access(
                loadDeviceList,
                locked);
        }
        public bool loadDeviceList() {
            bool ret = false;
            if (HasValidHandle) {
                ret = storage_loadDeviceList(_handle);
            }
            return ret;
        }

        public bool loadRecordedDeviceInfo(int index, bool locked = false) {
            return _la.access(
                loadRecordedDeviceInfo,
                index,
                locked);
        }
        public bool loadRecordedDeviceInfo(int index) {
            bool ret = false;
            if (HasValidHandle) {
                // This calls storage_getRecordedDeviceInfo and returns only its success flag.
                // index is not range-checked.
                ret = storage_getRecordedDeviceInfo(_handle, index);
            }
            return ret;
        }

        public bool isRecordedDevice(int index, bool locked = false) {
            return _la.access(
                isRecordedDevice,
                index,
                locked);
        }
        public bool isRecordedDevice(int index) {
            bool ret = false;
            if (HasValidHandle) {
                // false covers both a missing handle and a false native result.
                ret = storage_isRecordedDevice(_handle, index);
            }
            return ret;
        }

        public STORAGE_MODEL_INFO getStorageModelInfo(bool locked = false) {
            // STORAGE_MODEL_INFO.create() is passed first, which is the same default the plain
            // overload returns on failure.
            return _la.access(
                STORAGE_MODEL_INFO.create(),
                getStorageModelInfo,
                locked);
        }
        public STORAGE_MODEL_INFO getStorageModelInfo() {
            STORAGE_MODEL_INFO ret = STORAGE_MODEL_INFO.create();
            if (HasValidHandle) {
                // An unmanaged block the size of STORAGE_MODEL_INFO is allocated for the native
                // call to fill. It is copied into a managed struct with PtrToStructure only when
                // storage_getStorageModelInfo succeeds. The block is freed after either outcome,
                // and a failed allocation or call returns the created default.
                IntPtr pout = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(STORAGE_MODEL_INFO)));
                if (pout != IntPtr.Zero) {
                    if (storage_getStorageModelInfo(_handle, pout)) {
                        ret = (STORAGE_MODEL_INFO)Marshal.PtrToStructure(pout, typeof(STORAGE_MODEL_INFO));
                    }
                    Marshal.FreeHGlobal(pout);
                }
            }
            return ret;
        }

        public bool enableLog(LOG_LEVEL level, bool locked = false) {
            return _la.access(
                enableLog,
                level,
                locked);
        }
        public bool enableLog(LOG_LEVEL level) {
            bool ret = false;
            if (HasValidHandle) {
                // storage_enableLog yields an error code rather than a bool, and
                // STORAGE_ERROR.IS_NO_ERROR turns that code into the result. level is sent as its
                // int value.
                ret = STORAGE_ERROR.IS_NO_ERROR(storage_enableLog(_handle, (int)level));
            }
            return ret;
        }

        /// <summary>
        /// Goes through _la.access with the locked flag, in the same way as the other wrappers.
        /// </summary>
        public UInt32 checkClipUserData(String key, bool locked = false) {
            // key and the flag go along with the one-argument checkClipUserData, and the UInt32
            // from _la.access is returned unchanged.
            return _la.access(
                checkClipUserData,
                key,
                locked);
        }

    }
}
