using System;
using sdk;

namespace solnevo
{
    /// <summary>
    /// A named privacy object of one camera (channel), with its mask colour and reversed-masking
    /// flag. Its masks live in the data context (Core) under the channel and the name; an object
    /// is identified by channel and name, the way PrivacyContext finds it (objectIndex).
    /// The hash is kept from the last updateHash, so an object used as a dictionary key stays
    /// findable while it is edited; updateHash after the edit.
    /// </summary>
    public class PrivacyObject : IEquatable<PrivacyObject>, ICloneable
    {
        private string _name;
        private Color _color;
        private int _channel;
        private bool _reversed;
        private int _hash;

        public PrivacyObject(string name, Color color, int channel, bool reversed)
        {
            _name = name;
            _color = color;
            _channel = channel;
            _reversed = reversed;
            updateHash();
        }

        public string Name { get => _name; set => _name = value; }
        public Color Color { get => _color; set => _color = value; }
        public int Channel { get => _channel; set => _channel = value; }
        public bool Reversed { get => _reversed; set => _reversed = value; }

        public void updateHash() => _hash = HashCode.Combine(_channel, _name);

        public PrivacyObject clone() => new PrivacyObject(_name, _color?.Clone() as Color, _channel, _reversed);
        public object Clone() => clone();

        public bool Equals(PrivacyObject other) => other != null && (ReferenceEquals(this, other) || (_channel == other._channel && _name == other._name));
        public override bool Equals(object obj) => Equals(obj as PrivacyObject);
        public override int GetHashCode() => _hash;

        public override string ToString() => $"{_channel}:{_name}";
    }

    public static class PrivacyObjectEquality
    {
        /// <summary>
        /// Null-safe: two nulls are equal, a null and an object are not.
        /// </summary>
        public static bool equals(this PrivacyObject obj, PrivacyObject other) => obj?.Equals(other) ?? other == null;
    }

    /// <summary>
    /// The objects before and after an edit in ObjectWindow.
    /// </summary>
    public class PrivacyObjectUpdateEventArgs : EventArgs
    {
        public PrivacyObjectUpdateEventArgs(PrivacyObject old, PrivacyObject @new)
        {
            Old = old;
            New = @new;
        }

        public PrivacyObject Old { get; }
        public PrivacyObject New { get; }
    }

    public delegate void PrivacyObjectUpdateEventHandler(object sender, PrivacyObjectUpdateEventArgs e);
}
