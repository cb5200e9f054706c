/*
 * Renders a TimeSpan as hours:minutes:seconds, prefixed by the day count and "j " when it has
 * whole days; other values give an empty string, and converting back yields a zero TimeSpan.
 */
using System;
using System.Windows.Data;

namespace Cyvelix.Presentation.Converters
{
    public class TimeSpanToTextConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string res = "";
            if (value is TimeSpan)
            {
                TimeSpan time = (TimeSpan)value;
                if (time.Days > 0)
                    res = time.Days + "j ";
                // hh covers only the hours within the day, so one day and two hours gives "1j
                // 02:00:00".
                res += time.ToString(@"hh\:mm\:ss");
            }
            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return default(TimeSpan);
        }
    }
}
