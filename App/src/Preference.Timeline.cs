/*
 * Holds the timeline settings: a navigation flag stored as an int behind sdk.BOOLExtension and a
 * thumbnail kind read and written through sdk.InterlockedExtension. The constructor sets nothing,
 * so both fields start at the int default of 0.
 */
using System;

namespace solnevo
{
    public partial class Preference
    {
        public class TimeLineCategory
        {
            #region member

            protected int _useNavigation;
            protected int _thumbKind;

            #endregion member
            #region constructor

            public TimeLineCategory()
            {

            }

            #endregion constructor
            #region property

            public bool UseNavigation
            {
                get
                {
                    return sdk.BOOLExtension.toBool(ref _useNavigation);
                }
                set
                {
                    sdk.BOOLExtension.set(ref _useNavigation, value);
                }
            }

            /// <summary>
            /// Any Int32 is stored exactly as given; no range check is made on the thumbnail kind.
            /// </summary>
            public Int32 Thumb
            {
                get
                {
                    return sdk.InterlockedExtension.read(ref _thumbKind);
                }
                set
                {
                    sdk.InterlockedExtension.exchange(ref _thumbKind, value);
                }
            }

            #endregion property
        } // TimeLineCategory
    }
}
