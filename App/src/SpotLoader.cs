/*
 * Declares an empty loader class with a constructor doing nothing.
 */
#region ---- Using ----

using sdk;

#endregion

namespace solnevo
{
    public class SpotLoader
    {
        #region ---- Constructors & Destructor ----

        public SpotLoader()
        {
        }

        #endregion
    }
}
