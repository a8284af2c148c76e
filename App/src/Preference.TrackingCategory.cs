/*
 * Declares an empty tracking category with no state and only a parameterless constructor.
 */
namespace solnevo
{

    public partial class Preference
    {
        public class TrackingCategory
        {
            #region constructor

            public TrackingCategory()
            {

            }

            #endregion constructor
        }
    }
}
