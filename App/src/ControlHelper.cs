using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace solnevo
{
    /// <summary>
    /// Helpers the windows share for their controls.
    /// </summary>
    public static class ControlHelper
    {
        public static bool isChecked(ToggleButton button)
        {
            return button?.IsChecked == true;
        }

        /// <summary>
        /// Enables or disables every control of the list; those in excepted get the opposite value.
        /// </summary>
        public static void enable(List<Control> controls, bool enable, List<Control> excepted = null)
        {
            foreach (Control control in controls)
            {
                control.IsEnabled = (excepted != null && excepted.Contains(control)) ? !enable : enable;
            }
        }

        /// <summary>
        /// The text as it fits into width in the window's font: a longer text is cut and ends in "...".
        /// </summary>
        public static string adjustStringSpace(Window window, string text, int width)
        {
            string result = text ?? "";
            if (textWidth(window, result) <= width)
            {
                return result;
            }
            while (result.Length > 0 && textWidth(window, result + "...") > width)
            {
                result = result.Substring(0, result.Length - 1);
            }
            return result + "...";
        }

        private static double textWidth(Window window, string text)
        {
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(window.FontFamily, window.FontStyle, window.FontWeight, window.FontStretch),
                window.FontSize, Brushes.Black, VisualTreeHelper.GetDpi(window).PixelsPerDip).WidthIncludingTrailingWhitespace;
        }
    }
}
