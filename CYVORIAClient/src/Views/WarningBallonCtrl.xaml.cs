using System.Windows.Controls;

namespace CYVORIAClient.Views
{
  /// <summary>
  /// Balloon showing the warning of WarningViewModel.
  /// </summary>
  public partial class WarningBallonCtrl : UserControl
  {
    public WarningBallonCtrl()
    {
      InitializeComponent();
    }
  }
}
