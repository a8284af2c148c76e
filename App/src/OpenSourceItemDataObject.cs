using System;

namespace sdk.helper
{
    /// <summary>
    /// One open-source licence the licence window lists: its name, its file, and the text once
    /// loaded. Items sort by name.
    /// </summary>
    public class OpenSourceItemDataObject : IComparable<OpenSourceItemDataObject>
    {
        public OpenSourceItemDataObject(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; }

        public string Path { get; }

        /// <summary>
        /// The licence text, kept after the first complete load.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// True once the whole file was read into Content.
        /// </summary>
        public bool Opened { get; set; }

        /// <summary>
        /// True for the item whose text is shown.
        /// </summary>
        public bool Selected { get; set; }

        public int CompareTo(OpenSourceItemDataObject other)
        {
            return string.Compare(Name, other?.Name, StringComparison.Ordinal);
        }
    }
}
