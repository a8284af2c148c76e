/*
 * Holds a static list of ints, filled once from sdk.Storage.privacyMetaInfoHeaderFeatureCaps.
 */
using System.Collections.Generic;

namespace solnevo
{
    public struct PRIVACY_CAPS
    {
        public static List<int> FEATURE = sdk.Storage.privacyMetaInfoHeaderFeatureCaps();
    }
}
