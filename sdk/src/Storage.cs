/*
 * Routes storage events from unmanaged code to managed listeners. The constructor runs initialize
 * through its locked path and throws if that fails. registerCallbacks then passes
 * storage_register_callback one delegate per numeric event id, and each delegate lives in an
 * instance field of this object. When an event fires, the matching static handler receives a
 * handle and two raw words, wparam and lparam. It looks up the listener set for that handle in the
 * shared StorageListeners singleton, converts the words into managed values, and calls each
 * listener; the product-info and rollback handlers also write listener answers back into the
 * memory lparam points to.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace sdk
{
    public partial class Storage : SingletonSamplerBase<Storage>
    {
        /// <summary>
        /// Field initializers, including every listener delegate declared below, run before this
        /// constructor body, so all delegate fields already exist when initialize is reached.
        /// </summary>
        public Storage()
        {
            // Passing true selects the locked path. A false result aborts construction with a
            // plain Exception that carries no message, so no reference to a half-initialized
            // instance is returned from new.
            if (!initialize(true))
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// The locked flag goes to _la.access together with the two-argument overload; that overload
        /// does the actual registration.
        /// </summary>
        public void registerCallback(int id, LPLISTENER_FUNC func, bool locked = false)
        {
            // This overload performs no handle check of its own; an invalid handle is filtered
            // only by the guard inside the two-argument overload once _la.access runs it.
            _la.access(registerCallback, id, func, locked);
        }

        /// <summary>
        /// Registers a single delegate under an id chosen by the caller. This method keeps no
        /// reference to func, so the caller must keep func referenced for as long as unmanaged code
        /// may invoke it; a delegate that the garbage collector reclaims cannot be called back
        /// safely.
        /// </summary>
        public void registerCallback(int id, LPLISTENER_FUNC func)
        {
            // Without a valid handle the call is dropped silently: nothing is registered and no
            // error or return value tells the caller.
            if (HasValidHandle)
            {
                storage_register_callback(_handle, id, func);
            }
        }

        /// <summary>
        /// The locked flag goes to _la.access together with the parameterless overload below.
        /// </summary>
        public void registerCallbacks(bool locked = false)
        {
            _la.access(registerCallbacks, locked);
        }

        /// <summary>
        /// Registers the fixed table of delegate fields under ids 0 through 47. Every delegate
        /// passed is a field of this instance, so each stays referenced for as long as the Storage
        /// object itself is alive.
        /// </summary>
        public void registerCallbacks()
        {
            // The handle is checked once for the whole table, so either every id below is
            // registered or none is.
            if (HasValidHandle)
            {
                // Each call passes its id explicitly, so the order of these calls does not decide
                // which id a delegate receives; ids 0 to 3 go to the connect, disconnect, open and
                // close handlers.
                storage_register_callback(_handle, 0, _onConnected);
                storage_register_callback(_handle, 1, _onDisconnected);
                storage_register_callback(_handle, 2, _onOpened);
                storage_register_callback(_handle, 3, _onClosed);
                storage_register_callback(_handle, 4, _onRecordedDateLoaded);
                storage_register_callback(_handle, 5, _onRecordedHourLoaded);
                storage_register_callback(_handle, 6, _onRecordedTimeLoaded);
                storage_register_callback(_handle, 7, _onReceivedClipDataScope);
                storage_register_callback(_handle, 8, _onReceivedClipDataScopeEnd);
                storage_register_callback(_handle, 9, _onScopeListLoaded);
                storage_register_callback(_handle, 10, _onSpotListLoaded);
                storage_register_callback(_handle, 11, _onReceivedEventLogList);
                storage_register_callback(_handle, 12, _onReceivedEventLog);
                storage_register_callback(_handle, 13, _onReceviedTextInList);
                storage_register_callback(_handle, 14, _onReceivedTextIn);
                storage_register_callback(_handle, 15, _onReceivedGPSList);
                storage_register_callback(_handle, 16, _onReceivedGPS);
                storage_register_callback(_handle, 17, _onFrameLoaded);
                storage_register_callback(_handle, 18, _onNoFrameLoaded);
                storage_register_callback(_handle, 19, _onEndOfPlay);
                storage_register_callback(_handle, 20, _onPlaySpeedChanged);
                storage_register_callback(_handle, 21, _onReceivedClipCopyScopeList);
                // Id 22 is not registered here but two lines further down, and 31 comes right
                // after it; because the id is explicit, 22 still pairs with _onClipCopyCanceled
                // and 31 with _onClipCopyFailed whatever their position.
                storage_register_callback(_handle, 23, _onClipCopySizeMeasured);
                storage_register_callback(_handle, 24, _onReceivedClipCopySize);
                storage_register_callback(_handle, 25, _onReceivedClipCopy);
                storage_register_callback(_handle, 22, _onClipCopyCanceled);
                storage_register_callback(_handle, 31, _onClipCopyFailed);
                storage_register_callback(_handle, 26, _onReceivedDeviceList);
                storage_register_callback(_handle, 27, _onReceivedDeviceInfo);
                storage_register_callback(_handle, 28, _onReceivedClipPasswordUsed);
                storage_register_callback(_handle, 29, _onReceivedWrongPasswordUsedToOpenClip);
                storage_register_callback(_handle, 30, _onReceivedLog);
                storage_register_callback(_handle, 32, _onReceivedContextBasedClipCopyScopeList);
                storage_register_callback(_handle, 33, _onContextBasedClipCopySizeMeasured);
                storage_register_callback(_handle, 34, _onReceivedContextBasedClipCopySize);
                // The same applies here: 37 is registered before 35 and 36, and each id still maps
                // to the delegate named on its own line.
                storage_register_callback(_handle, 37, _onReceivedContextBasedClipCopy);
                storage_register_callback(_handle, 35, _onContextBasedClipCopyCanceled);
                storage_register_callback(_handle, 36, _onContextBasedClipCopyFailed);
                storage_register_callback(_handle, 38, _onProductInfoMissing);
                storage_register_callback(_handle, 39, _onRecordedTimeExLoaded);
                storage_register_callback(_handle, 40, _onEventLogListExLoaded);
                storage_register_callback(_handle, 41, _onEventLogExLoaded);
                storage_register_callback(_handle, 42, _onTextInListExLoaded);
                storage_register_callback(_handle, 43, _onTextInExLoaded);
                storage_register_callback(_handle, 44, _onReceivedPlayerCommandBegun);
                storage_register_callback(_handle, 45, _onReceivedPlayerCommandEnded);
                storage_register_callback(_handle, 46, _onReceivedPlayerError);
                // The delegate fields declared after _onRequiredRollbackInfo are not passed in
                // this method; attaching any of them takes a separate registerCallback call with
                // an explicit id.
                storage_register_callback(_handle, 47, _onRequiredRollbackInfo);
            }
        }

        /// <summary>
        /// The leading true is passed to _la.access along with the unlocked initialize; the
        /// constructor relies on the returned bool to decide whether to throw.
        /// </summary>
        public bool initialize(bool locked = false)
        {
            return _la.access<bool>(true, initialize, locked);
        }

        #region listeners
        /// <summary>
        /// Each field wraps one static handler from the region below and is created once per
        /// Storage instance. Holding the delegates in fields, and not as temporaries, keeps them
        /// reachable while unmanaged code holds pointers to them.
        /// </summary>
        private LPLISTENER_FUNC _onConnected = new LPLISTENER_FUNC(sdk.Storage.OnConnected);
        private LPLISTENER_FUNC _onDisconnected = new LPLISTENER_FUNC(sdk.Storage.OnDisconnected);
        private LPLISTENER_FUNC _onOpened = new LPLISTENER_FUNC(sdk.Storage.OnOpened);
        private LPLISTENER_FUNC _onClosed = new LPLISTENER_FUNC(sdk.Storage.OnClosed);
        private LPLISTENER_FUNC _onRecordedDateLoaded = new LPLISTENER_FUNC(sdk.Storage.OnRecordedDateLoaded);
        private LPLISTENER_FUNC _onRecordedHourLoaded = new LPLISTENER_FUNC(sdk.Storage.OnRecordedHourLoaded);
        private LPLISTENER_FUNC _onRecordedTimeLoaded = new LPLISTENER_FUNC(sdk.Storage.OnRecordedTimeLoaded);
        private LPLISTENER_FUNC _onReceivedClipDataScope = new LPLISTENER_FUNC(sdk.Storage.OnReceivedClipDataScope);
        private LPLISTENER_FUNC _onReceivedClipDataScopeEnd = new LPLISTENER_FUNC(sdk.Storage.OnReceivedClipDataScopeEnd);
        private LPLISTENER_FUNC _onScopeListLoaded = new LPLISTENER_FUNC(sdk.Storage.OnScopeListLoaded);
        private LPLISTENER_FUNC _onSpotListLoaded = new LPLISTENER_FUNC(sdk.Storage.OnSpotListLoaded);
        private LPLISTENER_FUNC _onReceivedEventLogList = new LPLISTENER_FUNC(sdk.Storage.OnReceivedEventLogList);
        private LPLISTENER_FUNC _onReceivedEventLog = new LPLISTENER_FUNC(sdk.Storage.OnReceivedEventLog);
        private LPLISTENER_FUNC _onReceviedTextInList = new LPLISTENER_FUNC(sdk.Storage.OnReceviedTextInList);
        private LPLISTENER_FUNC _onReceivedTextIn = new LPLISTENER_FUNC(sdk.Storage.OnReceivedTextIn);
        private LPLISTENER_FUNC _onReceivedGPSList = new LPLISTENER_FUNC(sdk.Storage.OnReceivedGPSList);
        private LPLISTENER_FUNC _onReceivedGPS = new LPLISTENER_FUNC(sdk.Storage.OnReceivedGPS);
        private LPLISTENER_FUNC _onFrameLoaded = new LPLISTENER_FUNC(sdk.Storage.OnFrameLoaded);
        private LPLISTENER_FUNC _onNoFrameLoaded = new LPLISTENER_FUNC(sdk.Storage.OnNoFrameLoaded);
        private LPLISTENER_FUNC _onEndOfPlay = new LPLISTENER_FUNC(sdk.Storage.OnEndOfPlay);
        private LPLISTENER_FUNC _onPlaySpeedChanged = new LPLISTENER_FUNC(sdk.Storage.OnPlaySpeedChanged);
        private LPLISTENER_FUNC _onReceivedDeviceList = new LPLISTENER_FUNC(sdk.Storage.OnReceivedDeviceList);
        private LPLISTENER_FUNC _onReceivedDeviceInfo = new LPLISTENER_FUNC(sdk.Storage.OnReceivedDeviceInfo);
        private LPLISTENER_FUNC _onReceivedClipCopyScopeList = new LPLISTENER_FUNC(sdk.Storage.OnReceivedClipCopyScopeList);
        private LPLISTENER_FUNC _onClipCopyCanceled = new LPLISTENER_FUNC(sdk.Storage.OnClipCopyCanceled);
        private LPLISTENER_FUNC _onClipCopySizeMeasured = new LPLISTENER_FUNC(sdk.Storage.OnClipCopySizeMeasured);
        private LPLISTENER_FUNC _onReceivedClipCopySize = new LPLISTENER_FUNC(sdk.Storage.OnReceivedClipCopySize);
        private LPLISTENER_FUNC _onReceivedClipCopy = new LPLISTENER_FUNC(sdk.Storage.OnReceivedClipCopy);
        private LPLISTENER_FUNC _onClipCopyFailed = new LPLISTENER_FUNC(sdk.Storage.OnClipCopyFailed);
        private LPLISTENER_FUNC _onReceivedContextBasedClipCopyScopeList = new LPLISTENER_FUNC(sdk.Storage.OnReceivedContextBasedClipCopyScopeList);
        private LPLISTENER_FUNC _onContextBasedClipCopyCanceled = new LPLISTENER_FUNC(sdk.Storage.OnContextBasedClipCopyCanceled);
        private LPLISTENER_FUNC _onContextBasedClipCopySizeMeasured = new LPLISTENER_FUNC(sdk.Storage.OnContextBasedClipCopySizeMeasured);
        private LPLISTENER_FUNC _onReceivedContextBasedClipCopySize = new LPLISTENER_FUNC(sdk.Storage.OnReceivedContextBasedClipCopySize);
        private LPLISTENER_FUNC _onReceivedContextBasedClipCopy = new LPLISTENER_FUNC(sdk.Storage.OnReceivedContextBasedClipCopy);
        private LPLISTENER_FUNC _onContextBasedClipCopyFailed = new LPLISTENER_FUNC(sdk.Storage.OnContextBasedClipCopyFailed);
        private LPLISTENER_FUNC _onReceivedClipPasswordUsed = new LPLISTENER_FUNC(sdk.Storage.OnReceivedClipPasswordUsed);
        private LPLISTENER_FUNC _onReceivedWrongPasswordUsedToOpenClip = new LPLISTENER_FUNC(sdk.Storage.OnReceivedWrongPasswordUsedToOpenClip);
        private LPLISTENER_FUNC _onReceivedLog = new LPLISTENER_FUNC(sdk.Storage.OnReceivedLog);
        private LPLISTENER_FUNC _onProductInfoMissing = new LPLISTENER_FUNC(sdk.Storage.OnProductInfoMissing);
        private LPLISTENER_FUNC _onRecordedTimeExLoaded = new LPLISTENER_FUNC(sdk.Storage.OnRecordedTimeExLoaded);
        private LPLISTENER_FUNC _onEventLogListExLoaded = new LPLISTENER_FUNC(sdk.Storage.OnEventLogListExLoaded);
        private LPLISTENER_FUNC _onEventLogExLoaded = new LPLISTENER_FUNC(sdk.Storage.OnEventLogExLoaded);
        private LPLISTENER_FUNC _onTextInListExLoaded = new LPLISTENER_FUNC(sdk.Storage.OnTextInListExLoaded);
        private LPLISTENER_FUNC _onTextInExLoaded = new LPLISTENER_FUNC(sdk.Storage.OnTextInExLoaded);
        private LPLISTENER_FUNC _onReceivedPlayerCommandBegun = new LPLISTENER_FUNC(sdk.Storage.OnReceivedPlayerCommandBegun);
        private LPLISTENER_FUNC _onReceivedPlayerCommandEnded = new LPLISTENER_FUNC(sdk.Storage.OnReceivedPlayerCommandEnded);
        private LPLISTENER_FUNC _onReceivedPlayerError = new LPLISTENER_FUNC(sdk.Storage.OnReceivedPlayerError);
        private LPLISTENER_FUNC _onRequiredRollbackInfo = new LPLISTENER_FUNC(sdk.Storage.OnRequiredRollbackInfo);
        private LPLISTENER_FUNC _onReceivedClipCopyProgress = new LPLISTENER_FUNC(sdk.Storage.OnReceivedClipCopyProgress);
        private LPLISTENER_FUNC _onReceivedClipCopyEx = new LPLISTENER_FUNC(sdk.Storage.OnReceivedClipCopyEx);
        private LPLISTENER_FUNC _onReceivedClipCopySizeEx = new LPLISTENER_FUNC(sdk.Storage.OnReceivedClipCopySizeEx);
        private LPLISTENER_FUNC _onFrameSpotLoadingBegun = new LPLISTENER_FUNC(sdk.Storage.OnFrameSpotLoadingBegun);
        private LPLISTENER_FUNC _onFrameSpotLoaded = new LPLISTENER_FUNC(sdk.Storage.OnFrameSpotLoaded);
        private LPLISTENER_FUNC _onFrameSpotLoadingEnded = new LPLISTENER_FUNC(sdk.Storage.OnFrameSpotLoadingEnded);
        private LPLISTENER_FUNC _onFrameLoadingBegun = new LPLISTENER_FUNC(sdk.Storage.OnFrameLoadingBegun);
        private LPLISTENER_FUNC _onFrameLoadedByFrameLoader = new LPLISTENER_FUNC(sdk.Storage.OnFrameLoadedByFrameLoader);
        private LPLISTENER_FUNC _onFrameLoadingEnded = new LPLISTENER_FUNC(sdk.Storage.OnFrameLoadingEnded);
        private LPLISTENER_FUNC _onSerializedFrameLoaded = new LPLISTENER_FUNC(sdk.Storage.OnSerializedFrameLoaded);
        private LPLISTENER_FUNC _onScopeListLoadingBegun = new LPLISTENER_FUNC(sdk.Storage.OnScopeListLoadingBegun);
        private LPLISTENER_FUNC _onScopeListLoadingEnded = new LPLISTENER_FUNC(sdk.Storage.OnScopeListLoadingEnded);
        private LPLISTENER_FUNC _onScopeListLoadingCanceled = new LPLISTENER_FUNC(sdk.Storage.OnScopeListLoadingCanceled);
        private LPLISTENER_FUNC _onScopeListLoadingFailed = new LPLISTENER_FUNC(sdk.Storage.OnScopeListLoadingFailed);
        private LPLISTENER_FUNC _onClipCopySectionStarted = new LPLISTENER_FUNC(sdk.Storage.OnClipCopySectionStarted);
        private LPLISTENER_FUNC _onClipCopySectionFinished = new LPLISTENER_FUNC(sdk.Storage.OnClipCopySectionFinished);

        #endregion

        #region callback functions

        /// <summary>
        /// Nearly every handler below follows this shape: fetch the listener set for the handle, do
        /// nothing if it is null, otherwise call each listener in turn. HashSet enumeration order
        /// is unspecified, so no handler can rely on which listener runs first.
        /// </summary>
        public static void OnConnected(int handle, UIntPtr wparam, IntPtr lparam)
        {
            // The set is enumerated directly. A listener that adds or removes listeners for this
            // handle during the call makes the foreach throw InvalidOperationException, and an
            // exception thrown by any listener stops the listeners after it.
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            // A null set means nothing is registered for this handle. The event is dropped, and
            // lparam is not read at all.
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageConnected();
                }
            }
        }

        public static void OnDisconnected(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageDisconnected();
                }
            }
        }

        public static void OnOpened(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageOpened();
                }
            }
        }

        public static void OnClosed(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageClosed();
                }
            }
        }

        /// <summary>
        /// lparam is converted into a list of Time values through PARAM_DATELIST, but only when at
        /// least one listener exists.
        /// </summary>
        public static void OnRecordedDateLoaded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                // The list is built once, before the loop, so every listener receives the same
                // List instance; a change one listener makes to it is visible to each listener
                // called after it.
                List<Time> dates = (List<Time>)PARAM_DATELIST.from(lparam);
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageRecordedDateLoaded(dates);
                }
            }
        }

        public static void OnRecordedHourLoaded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                // As with the date list, PARAMS_TIMEHOURLIST builds one shared list before the
                // loop, and all listeners receive that same instance.
                List<StorageTimeHour> times = (List<StorageTimeHour>)PARAMS_TIMEHOURLIST.from(lparam);
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageRecordedHourLoaded(times);
                }
            }
        }

        /// <summary>
        /// lparam is ignored here; listeners get only the notification and must fetch any details
        /// elsewhere.
        /// </summary>
        public static void OnRecordedTimeLoaded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageRecordedTimeLoaded();
                }
            }
        }

        public static void OnReceivedClipDataScope(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                // One Scope object is built from lparam and then handed to every listener, so all
                // of them see the same instance.
                Scope scope = (Scope)SCOPE.from(lparam);
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedClipDataScope(scope);
                }
            }
        }

        /// <summary>
        /// Carries no payload; wparam and lparam are both ignored.
        /// </summary>
        public static void OnReceivedClipDataScopeEnd(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedClipDataScopeEnd();
                }
            }
        }

        public static void OnScopeListLoaded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                // SCOPE_LIST turns lparam into one list shared by every listener;
                // OnReceivedClipCopyScopeList uses the same conversion.
                List<Scope> scopes = (List<Scope>)SCOPE_LIST.from(lparam);
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageScopeListLoaded(scopes);
                }
            }
        }

        public static void OnSpotListLoaded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                // SPOT_LIST builds one list of Spot values before the loop; all listeners share
                // it.
                List<Spot> spots = (List<Spot>)SPOT_LIST.from(lparam);
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageSpotListLoaded(spots);
                }
            }
        }

        /// <summary>
        /// The event log, text-in, GPS and device handlers from here on pass no payload; wparam and
        /// lparam are not read.
        /// </summary>
        public static void OnReceivedEventLogList(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedEventLogList();
                }
            }
        }

        public static void OnReceivedEventLog(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedEventLog();
                }
            }
        }

        public static void OnReceviedTextInList(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedTextInList();
                }
            }
        }

        public static void OnReceivedTextIn(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedTextIn();
                }
            }
        }

        public static void OnReceivedGPSList(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedGPSList();
                }
            }
        }

        public static void OnReceivedGPS(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedGPS();
                }
            }
        }

        public static void OnFrameLoaded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    // Unlike the list handlers, lparam is converted inside the loop. Each listener
                    // gets a FrameElement built from its own FRAME.from result, so no two
                    // listeners share one FrameElement object. With three listeners, lparam is
                    // read three times and three FrameElement objects are created.
                    FRAME frame = FRAME.from(lparam);
                    FrameElement duplicated = new FrameElement(ref frame);
                    listener.onStorageFrameLoaded(duplicated);
                }
            }
        }

        /// <summary>
        /// A notification with no payload; lparam is not read.
        /// </summary>
        public static void OnNoFrameLoaded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageNoFrameLoaded();
                }
            }
        }

        public static void OnEndOfPlay(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageEndOfPlay();
                }
            }
        }

        public static void OnPlaySpeedChanged(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            // speed is computed before the null check, so lparam is converted even when nobody
            // listens. IntPtr.ToInt32 throws OverflowException in a 64-bit process when the value
            // does not fit in 32 bits; a small value such as 2 passes through unchanged.
            int speed = lparam.ToInt32();
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStoragePlaySpeedChanged(speed);
                }
            }
        }
        
        public static void OnReceivedDeviceList(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedDeviceList();
                }
            }
        }

        public static void OnReceivedDeviceInfo(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedDeviceInfo();
                }
            }
        }

        public static void OnReceivedClipCopyScopeList(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                // Same SCOPE_LIST conversion as OnScopeListLoaded, delivered to a different
                // listener method; again one list instance is shared by all listeners.
                List<Scope> scopes = (List<Scope>)SCOPE_LIST.from(lparam);
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedClipCopyScopeList(scopes);
                }
            }
        }

        public static void OnClipCopyCanceled(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageClipCopyCanceled();
                }
            }
        }

        public static void OnClipCopySizeMeasured(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageClipCopySizeMeasured();
                }
            }
        }

        public static void OnReceivedClipCopySize(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                // PARAMS_CLIPCOPYSIZE builds one ClipCopySize from lparam, and every listener
                // receives that same object.
                ClipCopySize copySize = (ClipCopySize)PARAMS_CLIPCOPYSIZE.from(lparam);
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedClipCopySize(copySize);
                }
            }
        }

        public static void OnReceivedClipCopy(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                // PARAMS_CLIPCOPY builds a single ClipCopyData that every listener shares.
                ClipCopyData data = (ClipCopyData)PARAMS_CLIPCOPY.from(lparam);
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedClipCopy(data);
                }
            }
        }

        public static void OnClipCopyFailed(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                // The error details are converted once from lparam; all listeners receive the same
                // ClipCopyErrorInfo object.
                ClipCopyErrorInfo info = (ClipCopyErrorInfo)CLIP_COPY_ERROR_INFO.from(lparam);
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageClipCopyFailed(info);
                }
            }
        }

        /// <summary>
        /// The context-based handlers below mirror the plain clip-copy handlers but also read
        /// wparam and pass it first to each listener as taskId.
        /// </summary>
        public static void OnReceivedContextBasedClipCopyScopeList(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                // wparam is narrowed to uint and then reinterpreted as int. In the default
                // unchecked context, 5 stays 5 while 0xFFFFFFFF becomes -1.
                int taskId = (int)(uint)wparam;
                List<Scope> scopes = (List<Scope>)SCOPE_LIST.from(lparam);
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedContextClipCopyScopeList(taskId, scopes);
                }
            }
        }

        public static void OnContextBasedClipCopyCanceled(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                // Same wparam conversion as in OnReceivedContextBasedClipCopyScopeList; this event
                // carries no lparam payload.
                int taskId = (int)(uint)wparam;
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageContextBasedClipCopyCanceled(taskId);
                }
            }
        }

        public static void OnContextBasedClipCopySizeMeasured(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                // Again only the task id is delivered; lparam is ignored.
                int taskId = (int)(uint)wparam;
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageContextBasedClipCopySizeMeasured(taskId);
                }
            }
        }

        public static void OnReceivedContextBasedClipCopySize(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                int taskId = (int)(uint)wparam;
                // Both words are used: wparam gives the task id and lparam the size record, which
                // is built once and shared by all listeners.
                ClipCopySize copySize = (ClipCopySize)PARAMS_CLIPCOPYSIZE.from(lparam);
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedContextBasedClipCopySize(taskId, copySize);
                }
            }
        }

        public static void OnReceivedContextBasedClipCopy(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                int taskId = (int)(uint)wparam;
                // taskId and one shared ClipCopyData are passed together to each listener.
                ClipCopyData data = (ClipCopyData)PARAMS_CLIPCOPY.from(lparam);
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedContextBasedClipCopy(taskId, data);
                }
            }
        }

        public static void OnContextBasedClipCopyFailed(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                int taskId = (int)(uint)wparam;
                // The error record is converted once from lparam and paired with taskId for every
                // listener.
                ClipCopyErrorInfo info = (ClipCopyErrorInfo)CLIP_COPY_ERROR_INFO.from(lparam);
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageContextBasedClipCopyFailed(taskId,info);
                }
            }
        }

        /// <summary>
        /// The two password notifications carry no payload; wparam and lparam are not read.
        /// </summary>
        public static void OnReceivedClipPasswordUsed(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedClipPasswordUsed();
                }
            }
        }

        public static void OnReceivedWrongPasswordUsedToOpenClip(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedWrongPasswordUsedToOpenClip();
                }
            }
        }

        public static void OnReceivedLog(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                // PARAMS_LOG builds one Log object from lparam; every listener receives that same
                // instance.
                Log log = (Log)PARAMS_LOG.from(lparam);
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedLog(log);
                }
            }
        }

        /// <summary>
        /// lparam points to memory that listeners may change. Only its first byte is read and
        /// written here.
        /// </summary>
        public static void OnProductInfoMissing(int handle, UIntPtr wparam, [In] [Out] IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                // Any nonzero byte reads as true; only a zero byte reads as false.
                bool accept = (Marshal.ReadByte(lparam) != 0);/* BOOL */
                // original tracks the value last written to or read from that memory, so a byte is
                // written only when a listener actually flips the value.
                bool original = accept;
                foreach (IStorageListener listener in listeners)
                {
                    // Each listener sees the value left by the previous one, not the value first
                    // read from lparam.
                    listener.onStorageProductInfoMissing(ref accept);
                    // Trace: the byte starts at 0. Listener A sets accept to true, so 1 is written
                    // and original becomes true. Listener B leaves it true, so nothing is written.
                    // Listener C sets it false, so 0 is written. The final byte is the last
                    // listener's decision, and since enumeration order is unspecified, so is which
                    // listener that is.
                    if (accept != original)
                    {
                        Marshal.WriteByte(lparam, (Byte)(accept ? 1 : 0));
                        original = accept;
                    }
                }
            }
        }

        /// <summary>
        /// The extended time, event log and text-in notifications below pass no payload; lparam is
        /// not read.
        /// </summary>
        public static void OnRecordedTimeExLoaded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageRecordedTimeExLoaded();
                }
            }
        }

        public static void OnEventLogListExLoaded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageEventLogListExLoaded();
                }
            }
        }

        public static void OnEventLogExLoaded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageEventLogExLoaded();
                }
            }
        }

        public static void OnTextInListExLoaded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageTextInListExLoaded();
                }
            }
        }

        public static void OnTextInExLoaded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageTextInExLoaded();
                }
            }
        }

        public static void OnReceivedPlayerCommandBegun(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    // Converted inside the loop, which gives the same value on every iteration.
                    // The cast to STORAGE_PLAYBACK_CMD does not check that the number names a
                    // defined member, so an unknown code reaches listeners unchanged.
                    int cmd = (int)(uint)wparam;/* STORAGE_PLAYBACK_CMD */
                    listener.onStorageReceivedPlayerCommandBegun((STORAGE_PLAYBACK_CMD)cmd);
                }
            }
        }

        public static void OnReceivedPlayerCommandEnded(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    // Same conversion as in OnReceivedPlayerCommandBegun, with the same unchecked
                    // enum cast.
                    int cmd = (int)(uint)wparam;/* STORAGE_PLAYBACK_CMD */
                    listener.onStorageReceivedPlayerCommandEnded((STORAGE_PLAYBACK_CMD)cmd);
                }
            }
        }

        public static void OnReceivedPlayerError(int handle, UIntPtr wparam, IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            // error is read before the null check, with the same ToInt32 overflow rule as
            // OnPlaySpeedChanged; the PLAY_ERROR cast does not check that the value is a defined
            // member.
            int error = lparam.ToInt32();/* PLAY_ERROR */
            if (listeners != null)
            {
                foreach (IStorageListener listener in listeners)
                {
                    listener.onStorageReceivedPlayerError((PLAY_ERROR)error);
                }
            }
        }

        /// <summary>
        /// Here listeners supply data back through lparam instead of receiving data from it.
        /// </summary>
        public static void OnRequiredRollbackInfo(int handle, UIntPtr wparam, [In] [Out] IntPtr lparam)
        {
            HashSet<IStorageListener> listeners = Singleton<StorageListeners>.get().listeners(handle);
            if (listeners == null)
            {
                // With no listeners nothing is written, so the memory at lparam keeps whatever it
                // already held.
                return;
            }
            foreach (IStorageListener listener in listeners)
            {
                // A fresh RollbackInfo is created for each listener, so values set by one listener
                // do not carry over into the next.
                RollbackInfo info = new RollbackInfo();
                listener.onStorageRequiredRollbackInfo(info);
                if (info != null)
                {
                    // The managed object is converted to the ROLLBACK_INFO layout before it is
                    // copied into unmanaged memory.
                    ROLLBACK_INFO native = (ROLLBACK_INFO)info;/* ROLLBACK_INFO */
                    IntPtr ptr = lparam;
                    // fDeleteOld is false, so nothing the target memory previously pointed to is
                    // freed first. Every listener's result overwrites the same memory, so with
                    // several listeners the last one enumerated wins, even if it left every field
                    // at its default value.
                    Marshal.StructureToPtr(native, ptr, false);
                }
            }
        }
        #endregion
    }
}
