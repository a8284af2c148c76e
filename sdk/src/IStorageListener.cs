/*
 * Declares the callbacks through which a storage playback client reports connection and open
 * state, recorded dates, hours and scopes, frames and spots, event log, text-in and GPS results,
 * clip copy progress and outcome, and player commands and errors. Every member returns void. An
 * implementation can only react to a call, or write back through the ref argument of
 * onStorageProductInfoMissing. Several operations arrive as a sequence of calls, so an
 * implementation must keep its own state between them.
 */
using System;
using System.Collections.Generic;
namespace sdk
{
    public interface IStorageListener
    {
        void onStorageConnected();
        void onStorageDisconnected();
        void onStorageOpened();
        void onStorageClosed();

        void onStorageRecordedDateLoaded(List<Time> dates);
        void onStorageRecordedHourLoaded(List<StorageTimeHour> timeHours);
        void onStorageRecordedTimeLoaded();
        /// <summary>
        /// Clip data scopes arrive one per call, and the sequence is closed by
        /// onStorageReceivedClipDataScopeEnd.
        /// </summary>
        void onStorageReceivedClipDataScope(Scope scope);
        void onStorageReceivedClipDataScopeEnd();

        void onStorageScopeListLoaded(List<Scope> scopes);
        void onStorageSpotListLoaded(List<Spot> spots);

        void onStorageReceivedEventLogList();
        void onStorageReceivedEventLog();
        void onStorageReceivedTextInList();
        void onStorageReceivedTextIn();
        void onStorageReceivedGPSList();
        void onStorageReceivedGPS();

        void onStorageFrameLoaded(FrameElement fe);
        void onStorageNoFrameLoaded();
        void onStorageEndOfPlay();

        void onStoragePlaySpeedChanged(int speed);

        void onStorageReceivedDeviceList();
        void onStorageReceivedDeviceInfo();

        void onStorageReceivedClipCopyScopeList(List<Scope> scopes);
        void onStorageClipCopyCanceled();
        void onStorageClipCopySizeMeasured();
        void onStorageReceivedClipCopySize(ClipCopySize size);
        void onStorageReceivedClipCopy(ClipCopyData data);
        void onStorageClipCopyFailed(ClipCopyErrorInfo cei);

        /// <summary>
        /// These six mirror the six clip copy callbacks above, each with a leading contextId so the
        /// listener can tell concurrent copies apart.
        /// </summary>
        void onStorageReceivedContextClipCopyScopeList(int contextId, List<Scope> scopes);
        void onStorageContextBasedClipCopyCanceled(int contextId);
        void onStorageContextBasedClipCopySizeMeasured(int contextId);
        void onStorageReceivedContextBasedClipCopySize(int contextId, ClipCopySize size);
        void onStorageReceivedContextBasedClipCopy(int contextId, ClipCopyData data);
        void onStorageContextBasedClipCopyFailed(int contextId, ClipCopyErrorInfo cei);

        void onStorageReceivedClipPasswordUsed();
        void onStorageReceivedWrongPasswordUsedToOpenClip();

        void onStorageReceivedLog(Log log);
        /// <summary>
        /// proceed is passed by ref, so whatever value the implementation assigns is what the
        /// caller sees after the call returns.
        /// </summary>
        void onStorageProductInfoMissing(ref bool proceed);

        void onStorageRecordedTimeExLoaded();
        void onStorageEventLogListExLoaded();
        void onStorageEventLogExLoaded();
        void onStorageTextInListExLoaded();
        void onStorageTextInExLoaded();

        void onStorageReceivedPlayerCommandBegun(STORAGE_PLAYBACK_CMD cmd);
        void onStorageReceivedPlayerCommandEnded(STORAGE_PLAYBACK_CMD cmd);

        void onStorageReceivedPlayerError(PLAY_ERROR ec);

        void onStorageRequiredRollbackInfo(RollbackInfo rb);

        void onStorageReceivedClipCopyProgress(Progress progress);
        void onStorageReceivedClipCopySizeEx(ClipCopySizeEx sizeEx);
        void onStorageReceivedClipCopyEx(ClipCopyDataEx dataEx);

        /// <summary>
        /// Spot loading and frame loading each report a begun call, then one call per loaded item,
        /// then an ended call.
        /// </summary>
        void onStorageFrameSpotLoadingBegun();
        void onStorageFrameSpotLoaded(Spot spot);
        void onStorageFrameSpotLoadingEnded();

        void onStorageFrameLoadingBegun();
        void onStorageFrameLoadedByFrameLoader(FrameElement fe);
        void onStorageFrameLoadingEnded();

        void onStorageSerialziedFrameLoaded(BinaryFrame bf);

        /// <summary>
        /// Scope list loading opens with the begun call and closes with one of the ended, canceled
        /// or failed calls.
        /// </summary>
        void onStorageScopeListLoadingBegun();
        void onStorageScopeListLoadingEnded();
        void onStorageScopeListLoadingCanceled();
        void onStorageScopeListLoadingFailed();

        void onStorageClipCopySectionStarted(ClipCopySection section);
        void onStorageClipCopySectionFinished(ClipCopySection section);
    }
}
