/*
 * Converts between a French colour name and an index from 0 to 15 for a WPF binding. Convert
 * lowercases the name before matching it, and ConvertBack turns an index back into the same
 * lowercase name. The two switch tables must stay in step, or a round trip changes the value.
 */
using System;
using System.Windows.Data;

namespace WpfCClient.Converters
{
    public class ColorTextTocolorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A null value makes ToLower throw, and the catch below handles it; "Rouge Clair"
                // lowercases to "rouge clair" and gives 14.
                switch (((string)value).ToLower())
                {

                    case "noir":
                        return 0;

                    case "rouge":
                        return 1;

                    case "vert":
                        return 2;

                    case "vert clair":
                        return 3;

                    case "marron":
                        return 4;

                    case "bleu":
                        return 5;

                    case "magenta":
                        return 6;

                    case "cyan":
                        return 7;

                    case "gris":
                        return 8;

                    case "blanc":
                        return 9;

                    case "cyan clair":
                        return 10;

                    case "magenta clair":
                        return 11;

                    case "bleu clair":
                        return 12;

                    case "jaune":
                        return 13;

                    case "rouge clair":
                        return 14;

                    case "gris clair":
                        return 15;


                    // Unknown names give 0, the same as "noir", so ConvertBack returns them as
                    // "noir".
                    default:
                        return 0;
                }
            }
            catch
            {
                // Any exception here, such as a non-string value failing the cast, returns an
                // empty BitmapImage instead of an index.
                return new System.Windows.Media.Imaging.BitmapImage();

            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {

                // The unboxing cast needs a boxed int; a long or a string throws and ends in the
                // catch below.
                switch ((int)value)
                {
                    case 0:
                        return "noir";

                    case 1:
                        return "rouge";

                    case 2:
                        return "vert";

                    case 3:
                        return "vert clair";

                    case 4:
                        return "marron";

                    case 5:
                        return "bleu";

                    case 6:
                        return "magenta";

                    case 7:
                        return "cyan";

                    case 8:

                        return "gris";
                    case 9:

                        return "blanc";
                    case 10:

                        return "cyan clair";
                    case 11:

                        return "magenta clair";
                    case 12:

                        return "bleu clair";
                    case 13:

                        return "jaune";
                    case 14:

                        return "rouge clair";
                    case 15:

                        return "gris clair";

                    // Indexes outside 0 to 15 return a Tomato brush rather than a name.
                    default:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Tomato);
                }
            }
            catch
            {
                // Cast failures return an empty BitmapImage, as in Convert.
                return new System.Windows.Media.Imaging.BitmapImage();

            }
        }
    }
}
