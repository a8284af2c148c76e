/*
 * Holds the text, font, fill colour, outline colour and alignment used to draw one piece of text.
 * Instances come from explicit values, from another instance through assign, or from defaults that
 * reset restores. Equality and hashing are both built from all five fields.
 */
using System;
using System.Windows;
using sdk;
using static solnevo.PainterD3D9;

namespace solnevo
{
    public class TextRenderInfo : ICloneable, IEquatable<TextRenderInfo>
    {
        private string _content;
        private FONT _font = FONT.create();
        private Color _color = Colors.White;
        private Color _outlineColor = Colors.Black;
        private TextAlignment _alignment = TextAlignment.Left;

        public TextRenderInfo(string content, FONT font, Color color, Color outlineColor, TextAlignment alignment)
        {
            _content        = content;
            _font           = font;
            _color          = color;
            _outlineColor   = outlineColor;
            _alignment      = alignment;
        }

        public TextRenderInfo(TextRenderInfo tri)
        {
            // The field initializers run first, then assign overwrites every field with tri's
            // values; a null tri throws NullReferenceException.
            assign(tri);
        }

        /// <summary>
        /// These defaults match the field initializers and reset: empty text, white fill, black
        /// outline, left alignment.
        /// </summary>
        public TextRenderInfo() : this("", FONT.create(), Colors.White, Colors.Black, TextAlignment.Left)
        {
        }

        public void assign(TextRenderInfo tri)
        {
            _content        = tri.Content;
            _font           = tri.Font;
            _color          = tri.Color;
            _outlineColor   = tri.OutlineColor;
            _alignment      = tri.Alignment;
        }

        public void reset()
        {
            _content        = "";
            _font           = FONT.create();
            _color          = Colors.White;
            _outlineColor   = Colors.Black;
            _alignment      = TextAlignment.Left;
        }

        public override int GetHashCode()
        {
            // The hash starts from seed 0 and chains all five fields, with the alignment entering
            // as its integer value.
            return Hash.combine(0, _content)
                       .combine(_font)
                       .combine(_color)
                       .combine(_outlineColor)
                       .combine((int)_alignment);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TextRenderInfo);
        }

        public bool Equals(TextRenderInfo other)
        {
            // Two distinct instances count as equal exactly when their combined hashes match; a
            // null other gives a null nullable int, so the comparison is false.
            return ReferenceEquals(this, other) || (GetHashCode() == other?.GetHashCode());
        }

        public static bool operator== (TextRenderInfo lhs, TextRenderInfo rhs)
        {
            // When lhs is null, the result depends only on rhs: null == null is true, and null ==
            // x is false.
            return lhs?.Equals(rhs) ?? rhs is null; 
        }

        public static bool operator!= (TextRenderInfo lhs, TextRenderInfo rhs)
        {
            return !(lhs == rhs);
        }

        public object Clone()
        {
            // Returns a new object of the same runtime type, with each field assigned from this
            // one.
            return MemberwiseClone();
        }

        public string Content 
        { 
            get { return _content;      } 
            set { _content = value;     } 
        }
        public FONT Font 
        { 
            get { return _font;         } 
            set { _font = value;        } 
        }
        public Color Color 
        { 
            get { return _color;        } 
            set { _color = value;       } 
        }
        public Color OutlineColor 
        { 
            get { return _outlineColor; } 
            set { _outlineColor = value;} 
        }
        public TextAlignment Alignment 
        { 
            get { return _alignment;    } 
            set { _alignment = value;   } 
        }
    }
}
