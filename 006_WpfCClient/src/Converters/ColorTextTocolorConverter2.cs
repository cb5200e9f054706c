using System;
using System.Windows.Data;

namespace WpfCClient.Converters
{
    /// <summary>
    /// Maps a French colour name to a brush; ConvertBack maps a colour code back to the lowercase
    /// name, as in ColorTextTocolorConverter.
    /// </summary>
    public class ColorTextTocolorConverter2 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {

                ((string)value).ToLower();
                // The match is case-sensitive on the original value, because the lowercased string
                // above is discarded. "Vert clair" matches but "vert clair" falls to the default.
                switch ((string)value)
                {
                    case "Noir":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);

                    case "Rouge":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);

                    case "Vert":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);

                    case "Vert clair":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGreen);

                    case "Marron":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Brown);

                    case "Bleu":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);

                    case "Magenta":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Purple);

                    case "Cyan":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Cyan);

                    case "Gris":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);

                    case "Blanc":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

                    case "Cyan clair":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightCyan);

                    // This case and the next expect a capital C, unlike the other two-word names;
                    // "Magenta clair" falls to the default.
                    case "Magenta Clair":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.MediumPurple);

                    case "Bleu Clair":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightBlue);

                    case "Jaune":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow);

                    // Gives the same brush as "Rouge".
                    case "Rouge clair":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);

                    case "Gris clair":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);


                    // Unmatched names give a tomato brush.
                    default:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Tomato);
                }
            }
            catch
            {
                // A non-string value fails the cast and yields an empty image instead of a brush.
                return new System.Windows.Media.Imaging.BitmapImage();

            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {

                // Only a boxed int is accepted; any other type yields an empty image.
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

                    default:
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Tomato);
                }
            }
            catch
            {
                return new System.Windows.Media.Imaging.BitmapImage();

            }
        }
    }
}
