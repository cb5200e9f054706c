using System.Windows;
using H.NotifyIcon;
using CYVORIAClient.ViewModel;

namespace CYVORIAClient
{
  /// <summary>
  /// Tray application: no window at start, the tray icon of the resources is made and handed to the tray service.
  /// </summary>
  public partial class App : Application
  {
    /// <summary>
    /// Start arguments (Debug=1, NotOnlyLocal=1), read by NotifyIconViewModel.
    /// </summary>
    public static string[] AppArgs { get; private set; }

    private TaskbarIcon _notifyIcon;

    protected override void OnStartup(StartupEventArgs e)
    {
      AppArgs = e.Args;
      base.OnStartup(e);
      _notifyIcon = (TaskbarIcon)FindResource("NotifyIcon");
      _notifyIcon.ForceCreate();
      ((ViewModelLocator)Resources["Locator"]).TrayIconServ.CreateLink(_notifyIcon);
    }

    protected override void OnExit(ExitEventArgs e)
    {
      _notifyIcon?.Dispose();
      base.OnExit(e);
    }
  }
}
