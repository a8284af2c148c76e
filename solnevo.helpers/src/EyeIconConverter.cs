/*
 * Picks the EyeSlash icon for true and the Eye icon for false; converting back throws.
 */
using FontAwesome.WPF;
using System;
using System.Windows.Data;

namespace solnevo;

public class EyeIconConverter : IValueConverter
{
  public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    // The unboxing cast throws on null or on any non-bool value.
    return (bool)value ? FontAwesomeIcon.EyeSlash : FontAwesomeIcon.Eye;
  }

  public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
  {
    throw new NotSupportedException();
  }
}
