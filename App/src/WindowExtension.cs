using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace solnevo
{
    /// <summary>
    /// Window helpers: modal test and re-centering.
    /// </summary>
    public static class WindowExtension
    {
        private static readonly FieldInfo _showingAsDialog = typeof(Window).GetField("_showingAsDialog", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// True while the window is shown by ShowDialog (WPF keeps this in a private field).
        /// </summary>
        public static bool isModalWindow(this Window window)
        {
            return window != null && (bool)(_showingAsDialog?.GetValue(window) ?? false);
        }

        /// <summary>
        /// Centers the window over its owner; without an owner nothing moves.
        /// </summary>
        public static void relocateCenterOwner(this Window window)
        {
            Window owner = window.Owner;
            if (owner != null)
            {
                window.Left = owner.Left + (owner.ActualWidth - window.ActualWidth) / 2;
                window.Top = owner.Top + (owner.ActualHeight - window.ActualHeight) / 2;
            }
        }

        /// <summary>
        /// Centers the window in the primary screen's work area.
        /// </summary>
        public static void relocateCenterScreen(this Window window)
        {
            Rect area = SystemParameters.WorkArea;
            window.Left = area.Left + (area.Width - window.ActualWidth) / 2;
            window.Top = area.Top + (area.Height - window.ActualHeight) / 2;
        }
    }

    /// <summary>
    /// Control helpers used as one-line statements.
    /// </summary>
    public static class ControlExtension
    {
        public static T setVisible<T>(this T element, Visibility visibility) where T : UIElement
        {
            element.Visibility = visibility;
            return element;
        }

        public static T setEnabled<T>(this T element, bool enabled) where T : UIElement
        {
            element.IsEnabled = enabled;
            return element;
        }

        /// <summary>
        /// True when the element is shown on screen (IsVisible).
        /// </summary>
        public static bool visible(this UIElement element)
        {
            return element?.IsVisible ?? false;
        }

        /// <summary>
        /// The size text takes in the text block's font.
        /// </summary>
        public static Size measureString(this TextBlock textBlock, string text)
        {
            FormattedText formatted = new FormattedText(
                text ?? "",
                CultureInfo.CurrentCulture,
                textBlock.FlowDirection,
                new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                textBlock.FontSize,
                Brushes.Black,
                VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);
            return new Size(formatted.WidthIncludingTrailingWhitespace, formatted.Height);
        }
    }

    public static class MouseExtension
    {
        public static bool pressed(this MouseButtonState state)
        {
            return state == MouseButtonState.Pressed;
        }

        /// <summary>
        /// True when no mouse button is down.
        /// </summary>
        public static bool released(this MouseEventArgs e)
        {
            return e.LeftButton == MouseButtonState.Released
                && e.RightButton == MouseButtonState.Released
                && e.MiddleButton == MouseButtonState.Released;
        }
    }

    /// <summary>
    /// The WPF form of an sdk colour.
    /// </summary>
    public static class SdkColorExtension
    {
        public static System.Windows.Media.Color toColor(this sdk.Color color)
        {
            return System.Windows.Media.Color.FromArgb((byte)color.A, (byte)color.R, (byte)color.G, (byte)color.B);
        }
    }
}
