namespace solnevo
{
    /// <summary>
    /// What ObjectWindow does with its object: insert a new one or update the selected one.
    /// </summary>
    public struct OBJECT_OPERATION
    {
        public const int INSERT = 0;
        public const int UPDATE = 1;

        private int _value;
        public OBJECT_OPERATION(int v) { _value = v; }
        public static implicit operator int(OBJECT_OPERATION p) { return p._value; }
        public static implicit operator OBJECT_OPERATION(int v) { return new OBJECT_OPERATION(v); }

        public bool Valid { get { return _value == INSERT || _value == UPDATE; } }
    }
}
