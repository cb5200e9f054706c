using System.Windows;

namespace CYVORIAClient
{
  /// <summary>
  /// Debug window: status and report of each discovered sync service.
  /// </summary>
  public partial class MainWindow : Window
  {
    public MainWindow()
    {
      InitializeComponent();
    }
  }
}
