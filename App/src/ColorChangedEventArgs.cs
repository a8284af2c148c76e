/*
 * Carries the previous and new sdk.Color of a color change to event handlers as read-only values.
 */
using System;

namespace solnevo
{
    public class ColorChangedEventArgs : EventArgs
    {
        private sdk.Color _oldColor;
        private sdk.Color _newColor;

        public ColorChangedEventArgs(sdk.Color oldColor, sdk.Color newColor)
        {
            _oldColor = oldColor;
            _newColor = newColor;
        }

        public sdk.Color Old => _oldColor;
        public sdk.Color New => _newColor;
    }
}
