/*
 * Describes a change to one color component with its old and new byte values. The component type
 * is stored as sdk.COLOR.COMPONENT.TYPE but exposed as an int.
 */
using System;

namespace solnevo
{
    public class ColorComponentChangedEventArgs : EventArgs
    {
        private sdk.COLOR.COMPONENT.TYPE _type;
        private byte _oldValue;
        private byte _newValue;

        public ColorComponentChangedEventArgs(int type = -1, byte oldValue = 0, byte newValue = 0)
        {
            // The cast has no range check, so the default -1 is stored as it is.
            _type   = (sdk.COLOR.COMPONENT.TYPE)type;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public int Type => (int)_type;
        public byte Old => _oldValue;
        public byte New => _newValue;

        public override string ToString()
        {
            // Prints the enum's name, or its number when the value has no named member.
            return $"{_type}({_oldValue} -> {_newValue})";
        }
    }
}
