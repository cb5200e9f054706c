// Stand-in for the WpfControls assembly's colour picker (namespace Customcontrols), written for this
// project because the package is not served. It holds only what WpfCClient uses: a drop-down of the named
// colours with SelectedIndex and SelectedColor (the web colour the mini-site is given).
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Customcontrols
{
  public class Colorpicker : ComboBox
  {
    public Colorpicker()
    {
      // The colours of System.Windows.Media.Colors, in their declared order: an index always names the same colour.
      ItemsSource = typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
        .Select(p => (Color)p.GetValue(null)).ToList();
      var swatch = new FrameworkElementFactory(typeof(Rectangle));
      swatch.SetValue(Shape.WidthProperty, 60.0);
      swatch.SetValue(Shape.HeightProperty, 14.0);
      swatch.SetBinding(Shape.FillProperty, new System.Windows.Data.Binding { Converter = new ColorToBrush() });
      ItemTemplate = new DataTemplate { VisualTree = swatch };
    }

    /// <summary>
    /// The chosen colour as a web colour (#RRGGBB), or null while none is chosen.
    /// </summary>
    public string SelectedColor
    {
      get
      {
        var color = SelectedItem as Color?;
        return color == null ? null : string.Format("#{0:X2}{1:X2}{2:X2}", color.Value.R, color.Value.G, color.Value.B);
      }
    }

    private class ColorToBrush : System.Windows.Data.IValueConverter
    {
      public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        return new SolidColorBrush((Color)value);
      }

      public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        return DependencyProperty.UnsetValue;
      }
    }
  }
}
