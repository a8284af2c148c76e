/*
 * Holds the video analytics settings: a detection flag, a detector type and the full path of the
 * idle sampler library. The path is fixed at construction by joining the current path of the
 * Environment_ singleton with the library file name.
 */
using System;

using sdk;

using System.IO;


namespace solnevo
{
    public partial class Preference
    {
        public class VideoAnalyticsCategory
        {
            #region member

            protected int _useDetection;

            #region detector

            protected int _detectorType;

            #endregion detector

            protected string _idleSamplerPath = "";

            public static readonly string IDLE_SAMPLER = "PKIdleCsSampler.dll";

            #endregion member
            #region constructor

            public VideoAnalyticsCategory()
            {
                // Requires the Environment_ singleton to be usable whenever this category is
                // constructed; for a current path P the result is Path.Combine(P, IDLE_SAMPLER).
                _idleSamplerPath = Path.Combine(Singleton<Environment_>.get().CurrentPath, IDLE_SAMPLER);
            }

            #endregion constructor
            #region property

            public bool UseDetection
            {
                get
                {
                    return BOOLExtension.toBool(ref _useDetection);
                }
                set
                {
                    // Setting true in a 32-bit process stores false, so UseDetection reads back
                    // true only in a 64-bit process.
                    BOOLExtension.set(ref _useDetection, value && Environment.Is64BitProcess);
                }
            }

            public Int32 DetectorType
            {
                get
                {
                    // The getter reads the field directly, while the setter goes through
                    // InterlockedExtension.exchange.
                    return _detectorType;
                }
                set
                {
                    InterlockedExtension.exchange(ref _detectorType, value);
                }
            }

            public string IdleSamplerPath
            {
                // Read-only, so the path stays as the constructor built it.
                get { return _idleSamplerPath; }
            }

            #endregion property
        }
    }
}
