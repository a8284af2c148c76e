namespace sdk
{
    /// <summary>
    /// Record type of one minute of one camera, as the storage library reports it. Zero means
    /// nothing recorded (INVALID); any positive value is a record type.
    /// </summary>
    public struct RECORD_TYPE
    {
        public int _value;

        public static readonly RECORD_TYPE INVALID = new RECORD_TYPE { _value = 0 };

        public static bool Valid(int value)
        {
            return value > 0;
        }

        public static explicit operator int(RECORD_TYPE r)
        {
            return r._value;
        }

        public static explicit operator RECORD_TYPE(int value)
        {
            return new RECORD_TYPE { _value = value };
        }
    }
}
