using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace solnevo
{
    /// <summary>
    /// ObjectWindow's colour picker: preset swatches (a click raises ColorChanged) and an A, R, G, B
    /// slider and number box each (a change raises ColorComponentChanged). A number outside 0 to 255
    /// is refused through FnPopUpMessageWindow(header, message, title, usage) string ids.
    /// </summary>
    public partial class ColorCanvas : UserControl
    {
        private static readonly Color[] PALETTE =
        {
            Colors.Red, Colors.Orange, Colors.Yellow, Colors.Lime, Colors.Green,
            Colors.Cyan, Colors.Blue, Colors.Magenta, Colors.Purple, Colors.White, Colors.Gray, Colors.Black,
        };

        private Color _selectedColor = Colors.White;
        private bool _updating;
        private readonly Slider[] _sliders;
        private readonly TextBox[] _texts;

        public event EventHandler<ColorChangedEventArgs> ColorChanged;

        public event EventHandler<ColorComponentChangedEventArgs> ColorComponentChanged;

        public Action<int, int, int, int> FnPopUpMessageWindow { get; set; }

        public ColorCanvas()
        {
            InitializeComponent();

            // Indexed by COLOR_TYPE: alpha, red, green, blue.
            _sliders = new[] { PART_SliderA, PART_SliderR, PART_SliderG, PART_SliderB };
            _texts = new[] { PART_TextA, PART_TextR, PART_TextG, PART_TextB };

            for (int i = 0; i < _sliders.Length; i++)
            {
                // A copy is taken on each pass because the for variable is shared by all
                // iterations. Without it every lambda would see 4.
                int type = i;
                _sliders[i].ValueChanged += (s, e) => onComponentEdited(type, (int)e.NewValue);
                // Enter and leaving the box both commit. After Enter, the second commit finds the
                // value unchanged and raises nothing.
                _texts[i].LostFocus += (s, e) => onTextCommitted(type);
                _texts[i].KeyDown += (s, e) => { if (e.Key == Key.Return) onTextCommitted(type); };
            }

            foreach (Color color in PALETTE)
            {
                Button swatch = new Button { Width = 20, Height = 20, Margin = new Thickness(1), Background = new SolidColorBrush(color) };
                swatch.Click += (s, e) => pick(color);
                PART_Palette.Children.Add(swatch);
            }

            show();
        }

        public Color SelectedColor
        {
            get => _selectedColor;
            set
            {
                _selectedColor = value;
                show();
            }
        }

        private void pick(Color color)
        {
            Color old = _selectedColor;
            // The display is always refreshed, but ColorChanged fires only when the colour
            // differs.
            SelectedColor = color;
            if (old != color)
            {
                ColorChanged?.Invoke(this, new ColorChangedEventArgs(toSdk(old), toSdk(color)));
            }
        }

        private void onComponentEdited(int type, int value)
        {
            // Set while show writes the controls, so those writes raise no event and do not loop
            // back here.
            if (_updating)
            {
                return;
            }
            byte old = component(_selectedColor, type);
            if (old != value)
            {
                _selectedColor = withComponent(_selectedColor, type, (byte)value);
                show();
                ColorComponentChanged?.Invoke(this, new ColorComponentChangedEventArgs(type, old, (byte)value));
            }
        }

        private void onTextCommitted(int type)
        {
            if (_updating)
            {
                return;
            }
            // Only whole numbers from 0 to 255 pass. "256", "-1" or "abc" bring up the alert.
            if (int.TryParse(_texts[type].Text, out int value) && value >= 0 && value <= 255)
            {
                onComponentEdited(type, value);
            }
            else
            {
                // Puts the current value back into the box before the alert.
                show();
                FnPopUpMessageWindow?.Invoke(-1, STR.INPUT_NUMBER_OF_VALID_RANGE, -1, MessageWindow.DIALOG_USAGE.ALERT);
            }
        }

        private void show()
        {
            _updating = true;
            for (int type = 0; type < _sliders.Length; type++)
            {
                byte value = component(_selectedColor, type);
                _sliders[type].Value = value;
                _texts[type].Text = value.ToString();
            }
            _updating = false;
        }

        private static byte component(Color color, int type)
        {
            switch (type)
            {
                case COLOR_TYPE.ALPHA_CHANNEL: return color.A;
                case COLOR_TYPE.RED_CHANNEL: return color.R;
                case COLOR_TYPE.GREEN_CHANNEL: return color.G;
                // Any type other than the first three is treated as blue.
                default: return color.B;
            }
        }

        private static Color withComponent(Color color, int type, byte value)
        {
            // Color is a struct, so this changes a copy, which is then returned.
            switch (type)
            {
                case COLOR_TYPE.ALPHA_CHANNEL: color.A = value; break;
                case COLOR_TYPE.RED_CHANNEL: color.R = value; break;
                case COLOR_TYPE.GREEN_CHANNEL: color.G = value; break;
                default: color.B = value; break;
            }
            return color;
        }

        private static sdk.Color toSdk(Color color)
        {
            return new sdk.Color(color.A, color.R, color.G, color.B);
        }
    }
}
