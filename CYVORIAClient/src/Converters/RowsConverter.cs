/*
 * Turn an int item count n into a near-square grid. ColumnsConverter returns floor(√n), and
 * RowsConverter returns ceil(√n), plus one row when that is too few, so rows × columns is at least
 * n. Both return a boxed double, and the value must be a boxed int or the cast throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace CYVORIAClient.Converters
{
  #region class RowsConverter
  public class RowsConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var dim = Math.Ceiling(Math.Sqrt((int)value));
      // For n=7, ceil is 3 and floor is 2, and 2×3=6<7 gives 4 rows. For n=5, 2×3=6≥5 keeps 3
      // rows.
      if(Math.Floor(Math.Sqrt((int)value))*dim < (int)value )
        return dim + 1;
      else
        return dim;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  #endregion

  #region class ColumnsConverter
  public class ColumnsConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var dim = Math.Floor(Math.Sqrt((int)value));
      if (dim <= 0)
        dim = 0;
      return dim;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
  #endregion
}
