using System;
using System.Linq;
using System.Windows.Data;
using Cyvelix.Core.Diagnostic;

namespace WpfCClient.Converters
{
    /// <summary>
    /// Convertit les centièmes d'heure en minutes
    /// Mis en forme pour afficher au format 00.00
    /// </summary>
    public class CentToMinute : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string[] dd = null;
                // Only a comma separator is split; a value written with a dot is returned
                // unchanged.
                if (value.ToString().Contains(","))
                {
                    dd = value.ToString().Split(',');
                }

                if(dd != null && dd.Count() == 2)
                {
                    // Only the first two decimals are kept, so 7,756 is treated as 7,75; a single
                    // decimal is tenths, so 7,5 is treated as 7,50.
                    if (dd[1].Length > 2)
                    {
                        dd[1] = dd[1].Substring(0, 2);
                    }
                    else if (dd[1].Length == 1)
                    {
                        dd[1] = dd[1] + "0";
                    }
                    // Hundredths of an hour become minutes with integer division: 75 gives 45, 05
                    // gives 3.
                    string res = ((int.Parse(dd[1]) * 60) / 100).ToString();

                    // A one-digit result is padded on the left, so 3 minutes shows as "03".
                    if(res.Length == 1)
                    {
                        res = "0" + res;
                    }
                    return dd[0] + "." + res;
                }

                return value;
            }
            catch (Exception ex)
            {
                // A non-numeric fraction is logged and the value is shown unchanged.
                CyvelixLog.Error("Impossible de convertir les minutes ", ex);
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
