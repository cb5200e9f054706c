/*
 * Holds the text for the warning balloon and the system warning icon converted into a WPF image.
 */
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;
using CYVORIAClient.Model;

namespace CYVORIAClient.ViewModel
{
  public class WarningViewModel : ViewModelBase, IWarning
  {
    #region private fields
    /// <summary>
    /// Starts as an empty string, not null, so bindings always receive text.
    /// </summary>
    private string _strWarn = "";
    BitmapSource _icon;
    #endregion

    #region public properties

    /// <summary>
    /// Provides a string containing the warning to display.
    /// </summary>
    public string Warning
    {
      get { return _strWarn; }
      set
      {
        // Notification fires only on a real change; setting the same text again raises nothing.
        if (_strWarn != value)
        {
          _strWarn = value;
          this.RaisePropertyChanged("Warning");
        }
      }
    }

    public BitmapSource Icon
    {
      get  
      {
        // Converted once from the GDI warning icon handle and cached. Int32Rect.Empty takes the
        // whole icon.
        if(_icon == null)
        {
          Icon icon = SystemIcons.Warning;
          _icon = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }

        return _icon;
      }
    }
    #endregion
  }
}
