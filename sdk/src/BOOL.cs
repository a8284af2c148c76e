namespace sdk
{
    /// <summary>
    /// The native 32-bit BOOL: FALSE is 0 and any other value is true.
    /// </summary>
    public struct BOOL
    {
        public const int TRUE = 1;
        public const int FALSE = 0;

        private int _value;

        public BOOL(int value)
        {
            _value = value;
        }

        public static bool IsTrue(int value)
        {
            return value != FALSE;
        }

        public static bool IsFalse(int value)
        {
            return value == FALSE;
        }

        public static explicit operator BOOL(bool value) { return new BOOL(value ? TRUE : FALSE); }
        public static explicit operator BOOL(int value) { return new BOOL(value); }
        public static explicit operator bool(BOOL value) { return IsTrue(value._value); }
        /// <summary>
        /// The int and byte forms are normalized to TRUE or FALSE.
        /// </summary>
        public static explicit operator int(BOOL value) { return IsTrue(value._value) ? TRUE : FALSE; }
        public static explicit operator byte(BOOL value) { return (byte)(int)value; }
    }
}
