using System.Windows;
using CYVORIAClient.Model;

namespace CYVORIAClient.Views
{
  /// <summary>
  /// Login and password entry; Valider hands them to the ILogger of its DataContext (LoginBalloonViewModel).
  /// </summary>
  public partial class LoginPopupCtrl : Window
  {
    public LoginPopupCtrl()
    {
      InitializeComponent();
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
      ((ILogger)DataContext).Log(TxtLogin.Text, TxtPassword.Password, ChkRemember.IsChecked == true);
    }
  }
}
