using sdk;

namespace solnevo
{
    /// <summary>URI schemes of the arguments the program is started with.</summary>
    public struct APP_ARG
    {
        public const string URI_IMAGE_TESTER_MB_OC = "pkimagetester";
    }

    /// <summary>Names of the privacy keeper library's levels.</summary>
    public static class PKLib
    {
        /// <summary>Profile levels of events (ERROR is always written).</summary>
        public struct EVENT_LEVEL
        {
            public const int ERROR = Profile.LEVEL.NA;
        }
    }
}
