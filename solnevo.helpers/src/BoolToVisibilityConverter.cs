/*
 * Turns a bool or int binding value into a Visibility: Visible for true or nonzero, Collapsed
 * otherwise. A converter parameter whose text is exactly "False" flips the result.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace solnevo
{

  public class BoolToVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Any other value, null included, counts as false, so it yields Collapsed, or Visible when
      // the result is flipped.
      bool visibility = false;

      if (value is bool)
      {
        visibility = (bool)value;
      }
      else if (value is int)
      {
        visibility = (int)value != 0;
      }

      if (parameter?.ToString() == "False")
      {
        visibility = !visibility; // Invert visibility if parameter is "False"
      }

      return visibility ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Produces a Visibility rather than a bool, using the same rules as Convert. It also accepts
    /// strings that bool.TryParse parses, such as "true" in any casing; other strings count as
    /// false.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      bool visibility = false;

      if (value is bool)
      {
        visibility = (bool)value;
      }
      else if (value is int)
      {
        visibility = (int)value != 0;
      }
      else if (value is string strVal && bool.TryParse(strVal, out bool parsed))
      {
        visibility = parsed; // Handle string conversion to bool
      }

      if (parameter?.ToString() == "False")
      {
        visibility = !visibility; // Invert visibility if parameter is "False"
      }

      return visibility ? Visibility.Visible : Visibility.Collapsed;
    }
  }

}
