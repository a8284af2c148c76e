using sdk;

namespace solnevo
{
    /// <summary>
    /// Frame loading events of a clip, forwarded by Clip to its frame loader (ClipFrameLoader).
    /// </summary>
    public interface IClipFrameLoaderListener
    {
        void OnClipFrameLoaderBegun();
        void OnClipFrameLoaderEnd();
        void OnClipFrameLoaderFrameLoaded(FrameElement fe);
    }
}
