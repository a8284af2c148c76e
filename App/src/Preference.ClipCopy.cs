/*
 * Holds the clip-copy settings as a nested category of Preference. Boolean options live in int
 * fields that are read and written only through sdk.BOOLExtension, and the per-clip size limit is
 * a ulong read and written through sdk.InterlockedExtension. The parameterless constructor builds
 * a default fixed path from the platform separators and applies the default size limit. The
 * two-argument constructor sets only the path and the completion popup, so the size limit keeps
 * the ulong default of zero. The four flags with ConstBOOL.True initializers start enabled under
 * either constructor.
 */
using System;
using System.IO;

namespace solnevo
{
    public partial class Preference
    {
        public class ClipCopyCategory
        {
            #region member

            /// <summary>
            /// Evaluates to 3 × 1024³ = 3,221,225,472 bytes (3 GiB) in uint arithmetic, which fits
            /// under the uint maximum of 4,294,967,295; a factor of 4 or more would overflow the
            /// constant expression and fail to compile.
            /// </summary>
            public const ulong DEFAULT_SIZE_LIMIT_FOR_ONE_CLIP = 3u * 1024u * 1024u * 1024u;

            /// <summary>
            /// Flags are kept as int rather than bool so they can be passed by ref to
            /// BOOLExtension, which does all conversion to and from bool.
            /// </summary>
            protected int _popUpMessageOnComplete = (int)sdk.ConstBOOL.True;
            protected int _displayErrorDetail = (int)sdk.ConstBOOL.True;
            protected int _displayErrorDetailOnAlertBox = (int)sdk.ConstBOOL.True;
            protected int _askPartialSaveOnCancel = (int)sdk.ConstBOOL.True;

            /// <summary>
            /// A plain public field with no interlocked access, unlike the size limit; callers may
            /// assign it directly.
            /// </summary>
            public string FixedFilePath;

            /// <summary>
            /// Only the parameterless constructor assigns this; the other constructor leaves it at
            /// zero.
            /// </summary>
            protected ulong _restrictionSizeForOneClip;

            /// <summary>
            /// These two flags have no initializer and keep the int default of 0 until set through
            /// their properties.
            /// </summary>
            protected int _supportPreview;
            protected int _mimicHavingTimeExpiration;

            /// <summary>
            /// Null until ReservedAction is assigned; callers must check before invoking.
            /// </summary>
            protected Action _reservedAction;
            
            #endregion member
            #region constructor

            public ClipCopyCategory()
            {
                char s = Path.VolumeSeparatorChar;
                char t = Path.DirectorySeparatorChar;

                // Concatenates drive letter, volume separator and directory separator; on Windows
                // this gives "C:\CCTV".
                FixedFilePath = "C" + s + t + "CCTV";

                _restrictionSizeForOneClip = DEFAULT_SIZE_LIMIT_FOR_ONE_CLIP;
            }

            public ClipCopyCategory(string fixedPath, bool popupMessageOnComplete)
            {
                FixedFilePath = fixedPath;

                PopUpMessageOnComplete = popupMessageOnComplete;
            }

            #endregion constructor
            #region property

            public bool PopUpMessageOnComplete
            {
                get
                {
                    return sdk.BOOLExtension.toBool(ref _popUpMessageOnComplete);
                }
                set
                {
                    sdk.BOOLExtension.set(ref _popUpMessageOnComplete, value);
                }
            }

            /// <summary>
            /// Exposes the per-clip limit field under a per-file name; reads and writes go through
            /// InterlockedExtension rather than plain field access.
            /// </summary>
            public ulong RestrictionSizeForOneFile
            {
                get { return sdk.InterlockedExtension.read(ref _restrictionSizeForOneClip); }
                set { sdk.InterlockedExtension.exchange(ref _restrictionSizeForOneClip, value); }
            }


            public bool DisplayErrorDetail
            {
                get
                {
                    return sdk.BOOLExtension.toBool(ref _displayErrorDetail);
                }
                set
                {
                    sdk.BOOLExtension.set(ref _displayErrorDetail, value);
                }
            }

            public bool DisplayErrorDetailOnAlertBox
            {
                get
                {
                    return sdk.BOOLExtension.toBool(ref _displayErrorDetailOnAlertBox);
                }
                set
                {
                    sdk.BOOLExtension.set(ref _displayErrorDetailOnAlertBox, value);
                }
            }

            public bool AskPartialSaveOnCancel
            {
                get
                {
                    return sdk.BOOLExtension.toBool(ref _askPartialSaveOnCancel);
                }
                set
                {
                    sdk.BOOLExtension.set(ref _askPartialSaveOnCancel, value);
                }
            }

            public bool SupportPreview
            {
                get
                {
                    return sdk.BOOLExtension.toBool(ref _supportPreview);
                }
                set
                {
                    sdk.BOOLExtension.set(ref _supportPreview, value);
                }
            }

            public bool MimicHavingTimeExpiration
            {
                get
                {
                    return sdk.BOOLExtension.toBool(ref _mimicHavingTimeExpiration);
                }
                set
                {
                    sdk.BOOLExtension.set(ref _mimicHavingTimeExpiration, value);
                }
            }

            /// <summary>
            /// Plain field access with no interlocked wrapper, so assignment simply replaces any
            /// earlier delegate.
            /// </summary>
            public Action ReservedAction
            {
                set
                {
                    _reservedAction = value;
                }
                get
                {
                    return _reservedAction;
                }
            }

            #endregion property
        } // class ClipCopyCategory
    }
}
