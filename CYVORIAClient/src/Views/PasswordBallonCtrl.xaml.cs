using System.Windows.Controls;

namespace CYVORIAClient.Views
{
  /// <summary>
  /// Balloon asking for credentials; its button opens the login popup.
  /// </summary>
  public partial class PasswordBallonCtrl : UserControl
  {
    public PasswordBallonCtrl()
    {
      InitializeComponent();
    }
  }
}
