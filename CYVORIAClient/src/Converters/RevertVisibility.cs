/*
 * Inverts a Visibility for WPF bindings: Hidden and Collapsed become Visible, and Visible becomes
 * Collapsed. A value that is not exactly a Visibility yields Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CYVORIAClient.Converters
{
  // return a visibility value according to a getted one
  public class RevertVisibility : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      Visibility retVal = Visibility.Collapsed;
      if (value.GetType() == typeof(Visibility))
      {
        switch ((Visibility)value)
        {
          // Hidden is handled like Collapsed, so inverting twice turns Hidden into Visible and
          // then into Collapsed, not back into Hidden.
          case Visibility.Hidden:
          case Visibility.Collapsed:
            retVal = Visibility.Visible;
            break;
          case Visibility.Visible:
            retVal = Visibility.Collapsed;
            break;
        }
      }

      return retVal;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
