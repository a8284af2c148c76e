using System;

namespace sdk
{
    /// <summary>
    /// Managed copy of an OSD_WATER_MARK: text, position (OSD_WATER_MARK.POS), text colour and
    /// outline colour. Color and Outline are the stored instances, so changing them changes this
    /// watermark.
    /// </summary>
    public class OSDWaterMark : IEquatable<OSDWaterMark>, ICloneable
    {
        private string _text = "";
        private int _position = OSD_WATER_MARK.POS.CENTER;
        private Color _color = new Color();
        private Color _outline = new Color();

        public OSDWaterMark() { }

        /// <summary>
        /// Copies the text out of p._text, so p may be freed afterwards.
        /// </summary>
        public OSDWaterMark(OSD_WATER_MARK p)
        {
            _text = (string)p._text;
            _position = p._pos;
            _color = new Color(p._color);
            _outline = new Color(p._outline);
        }

        public string Text { get { return _text; } }
        public int Position { get { return _position; } }
        public Color Color { get { return _color; } }
        public Color Outline { get { return _outline; } }

        /// <summary>
        /// A watermark with text to show.
        /// </summary>
        public bool Valid { get { return !string.IsNullOrEmpty(_text); } }

        public static explicit operator OSDWaterMark(OSD_WATER_MARK p)
        {
            return new OSDWaterMark(p);
        }

        public bool Equals(OSDWaterMark other)
        {
            return other != null && _text == other._text && _position == other._position
                && _color.Equals(other._color) && _outline.Equals(other._outline);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as OSDWaterMark);
        }

        public override int GetHashCode()
        {
            return (int)Hash.combine(0, _text).combine(_position).combine(_color).combine(_outline);
        }

        /// <summary>
        /// A copy with its own colours.
        /// </summary>
        public object Clone()
        {
            OSDWaterMark wm = new OSDWaterMark();
            wm._text = _text;
            wm._position = _position;
            wm._color = new Color(_color._value);
            wm._outline = new Color(_outline._value);
            return wm;
        }

        public override string ToString()
        {
            return $"{typeof(OSDWaterMark)}:({_text}, {_position}, {_color}, {_outline})";
        }
    }
}
