using System.Collections.Generic;
using sdk;

namespace solnevo
{
    /// <summary>
    /// Spot list of a clip, forwarded by Clip to whoever asked for it (GoToWindow).
    /// </summary>
    public interface ISpotListLoaderListener
    {
        void onSpotListLoaded(List<Spot> spots);
    }
}
