/*
 * Declares an empty loader class whose constructor does no work.
 */
#region ---- Using ----

using sdk;

#endregion

namespace solnevo
{
    public class ScopeLoader
    {
        #region ---- Constructors & Destructor ----

        public ScopeLoader()
        {
        }

        #endregion
    }
}
