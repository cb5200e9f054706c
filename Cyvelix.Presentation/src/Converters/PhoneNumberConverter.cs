/*
 * Formats a digit string as dot-separated pairs for display and removes the dots again when the
 * value comes back. Both directions strip existing dots first and reformat only when
 * ApplicationHelper.IsDigitsOnly accepts the rest; otherwise the original value is returned
 * unchanged.
 */
using Cyvelix.Core.Helpers;
using System;
using System.Windows.Data;

namespace Cyvelix.Presentation.Converters
{
    public class PhoneNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var str = value as string;
            if (str != null && str.Length > 0)
            {
                try
                {
                    str = str.Replace(".", "");
                    if (ApplicationHelper.IsDigitsOnly(str))
                    {
                        var res = "";
                        // The first digit is copied before the loop, so a dot can only go before
                        // an even index from 2 on.
                        res += str[0];
                        for (var i = 1; i < str.Length; i++)
                        {
                            // Groups digits in pairs and never leaves a lone trailing digit, e.g.
                            // "0612345678" gives "06.12.34.56.78" and "061234567" gives "06.12.34.567".
                            if (i % 2 == 0 && i < str.Length - 1)
                                res += ".";
                            res += str[i];
                        }
                        return res;
                    }
                }
                catch { }
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A non-string value makes the cast throw, and a null value makes Replace throw;
                // the catch then hands back the value as given.
                var str = (string)value;
                str = str.Replace(".", "");
                if (ApplicationHelper.IsDigitsOnly(str))
                    return str;
            }
            catch { }
            return value;
        }
    }
}
