using System.Collections.Generic;
using sdk;

namespace solnevo
{
    /// <summary>
    /// Clip copy events of a clip, forwarded by Clip to its copier (ClipCopier).
    /// </summary>
    public interface IClipCopierListener
    {
        void onReceivedScopeList(List<Scope> scopes);
        void onReceivedSize(ClipCopySize size);
        void onReceivedSize(ClipCopySizeEx size);
        void onMeasuredSize();
        void onReceivedData(ClipCopyData data);
        void onReceivedData(ClipCopyDataEx data);
        void onReceivedProgress(Progress progress);
        void onSectionStarted(ClipCopySection section);
        void onSectionFinished(ClipCopySection section);
        void onFailed(ClipCopyErrorInfo cei);
        void onCanceled();
    }
}
