/*
 * Same logic as the plain bool converter: Convert negates the bool when Inverse is set, and
 * ConvertBack turns true into !Inverse and false into null.
 */
using System;
using System.Windows.Data;

namespace WpfCClient.Converters
{

    public class EnumMatchToBooleanConverter : IValueConverter
    {
        public bool Inverse { get; set; }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value throws here.
            var value2 = (bool)value;
            return Inverse ? !value2 : value2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var value2 = (bool)value;
            if (!value2)
            {
                return null;
            }
            return !Inverse;
        }

        
    }

}
