/*
 * Turns a French colour name into a SolidColorBrush for a WPF binding, using the same sixteen
 * names as ColorTextTocolorConverter. Convert lowercases the name and builds a new brush on each
 * call; unknown names get a Tomato brush. ConvertBack does not take a brush. It expects the 0 to
 * 15 index and returns the matching name, just as ColorTextTocolorConverter.ConvertBack does.
 */
using System;
using System.Windows.Data;

namespace WpfCClient.Converters
{
    public class ColorTextTocolorConverter2 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {

                // A null value makes ToLower throw, and the catch below handles it. The lowercased
                // string replaces value, so the switch reads the lowercased form.
                value = ((string)value).ToLower();
                // The match is case-insensitive, because the value is lowercased above.
                // "Vert clair" and "vert clair" both match.
                switch ((string)value)
                {
                    case "noir":
                        // Each call creates a new brush, so bindings never share a brush instance
                        // from this converter.
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);

                    case "rouge":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);

                    case "vert":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green);

                    case "vert clair":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGreen);

                    case "marron":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Brown);

                    case "bleu":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Blue);

                    case "magenta":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Purple);

                    case "cyan":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Cyan);

                    case "gris":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);

                    case "blanc":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);

                    case "cyan clair":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightCyan);

                    // This case and the next match any capitalisation, like the other two-word names;
                    // "Magenta clair" and "Magenta Clair" both match.
                    case "magenta clair":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.MediumPurple);

                    case "bleu clair":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightBlue);

                    case "jaune":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Yellow);

                    case "rouge clair":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);

                    case "gris clair":
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightGray);


                    default:
                        // Any name outside the sixteen listed falls here and shows as Tomato.
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Tomato);
                }
            }
            catch
            {
                // Reached when value is null or is not a string, because either the cast or
                // ToLower throws.
                return new System.Windows.Media.Imaging.BitmapImage();

            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {

                // The unboxing needs a boxed int; a brush passed back by a two-way binding throws
                // InvalidCastException and ends in the catch below.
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
                        // An int outside 0 to 15 gives the same Tomato brush as the Convert
                        // default.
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
