namespace solnevo
{
    /// <summary>
    /// A value with the text a combo box shows for it (DisplayMemberPath Description, SelectedValuePath Value).
    /// </summary>
    public class DescriptionDataObject_<T>
    {
        public DescriptionDataObject_(T value, string description)
        {
            Value = value;
            Description = description;
        }

        public T Value { get; }

        public string Description { get; }

        public override string ToString() => Description;
    }

    /// <summary>
    /// An int option value and its text, e.g. a codec id and name.
    /// </summary>
    public class DescriptionDataObject : DescriptionDataObject_<int>
    {
        public DescriptionDataObject(int value, string description) : base(value, description)
        {
        }
    }

    /// <summary>
    /// A video resolution packed as (width &lt;&lt; 16) | height, the form the save-video options use.
    /// </summary>
    public class ResolutionDataObject : DescriptionDataObject_<uint>
    {
        public ResolutionDataObject(uint value, string description) : base(value, description)
        {
        }

        public int Width => (int)(Value >> 16);

        public int Height => (int)(Value & 0xFFFF);
    }
}
