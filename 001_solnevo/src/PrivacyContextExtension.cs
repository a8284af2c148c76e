namespace solnevo
{
    public static class PrivacyContextExtension
    {
        /// <summary>
        /// Returns false for a null context, so callers can test validity without a separate null
        /// check.
        /// </summary>
        public static bool valid(this PrivacyContext ctx)
        {
            return ctx?.Valid ?? false;
        }
    }
}
