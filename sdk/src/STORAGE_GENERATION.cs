namespace sdk
{
    /// <summary>
    /// Generation of a storage (storage_getType). An int with named values, converting to and
    /// from int both ways. create() gives UNKNOWN (0), which storage_getType leaves in place when
    /// it fails. Native stand-ins use these values.
    /// </summary>
    public struct STORAGE_GENERATION
    {
        public const int UNKNOWN = 0;
        public const int V2 = 2;
        public const int V3 = 3;

        private int _value;

        public STORAGE_GENERATION(int value)
        {
            _value = value;
        }

        public static STORAGE_GENERATION create()
        {
            return new STORAGE_GENERATION(UNKNOWN);
        }

        public static implicit operator int(STORAGE_GENERATION g)
        {
            return g._value;
        }

        public static implicit operator STORAGE_GENERATION(int value)
        {
            return new STORAGE_GENERATION(value);
        }

        public override string ToString()
        {
            return _value.ToString();
        }
    }
}
