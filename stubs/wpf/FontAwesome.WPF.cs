// Stands in for FontAwesome.WPF (package FontAwesome.WPF): ImageAwesome with Icon and Spin, and the FontAwesomeIcon values the program uses.
// The icons are drawn from plain text glyphs instead of the FontAwesome font.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://schemas.fontawesome.io/icons/", "FontAwesome.WPF")]

namespace FontAwesome.WPF
{
	/// <summary>The icons the program names.</summary>
	public enum FontAwesomeIcon
	{
		None,
		Spinner,
		Eye,
		EyeSlash,
	}

	/// <summary>An image showing one icon, optionally turning.</summary>
	public class ImageAwesome : Image
	{
		public static readonly DependencyProperty IconProperty = DependencyProperty.Register(
			nameof(Icon), typeof(FontAwesomeIcon), typeof(ImageAwesome), new PropertyMetadata(FontAwesomeIcon.None, (d, e) => ((ImageAwesome)d).updateSource()));

		public static readonly DependencyProperty SpinProperty = DependencyProperty.Register(
			nameof(Spin), typeof(bool), typeof(ImageAwesome), new PropertyMetadata(false, (d, e) => ((ImageAwesome)d).updateSpin()));

		public FontAwesomeIcon Icon { get => (FontAwesomeIcon)GetValue(IconProperty); set => SetValue(IconProperty, value); }

		public bool Spin { get => (bool)GetValue(SpinProperty); set => SetValue(SpinProperty, value); }

		static string glyph(FontAwesomeIcon icon)
		{
			switch (icon)
			{
				case FontAwesomeIcon.Spinner: return "\u25CC";  // dotted circle
				case FontAwesomeIcon.Eye: return "\u25C9";      // fisheye
				case FontAwesomeIcon.EyeSlash: return "\u2298"; // circled slash
				default: return " ";
			}
		}

		void updateSource()
		{
			var text = new FormattedText(glyph(Icon), CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
				new Typeface("Segoe UI Symbol"), 100, Brushes.Black, 1.0);
			Source = new DrawingImage(new GeometryDrawing(Brushes.Black, null, text.BuildGeometry(new Point(0, 0))));
		}

		void updateSpin()
		{
			RenderTransformOrigin = new Point(0.5, 0.5);
			var rotate = new RotateTransform();
			RenderTransform = rotate;
			if (Spin)
			{
				rotate.BeginAnimation(RotateTransform.AngleProperty,
					new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1))) { RepeatBehavior = RepeatBehavior.Forever });
			}
		}
	}
}
