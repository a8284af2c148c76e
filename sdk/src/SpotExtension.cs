/*
 * Adds a null-safe validity check for Spot that returns false on null.
 */
namespace sdk
{
    public static class SpotExtension
    {
        #region Extension Methods

        public static bool valid(this Spot spot)
        {
            return spot?.Valid == true;
        }

        #endregion
    }
}
