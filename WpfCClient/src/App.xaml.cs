using System.Windows;
using H.NotifyIcon;

namespace WpfCClient
{
    /// <summary>
    /// Opens the main window (PageSwitcher) and the tray icon that starts and stops the Cyvelix.RDV server.
    /// </summary>
    public partial class App : Application
    {
        private TaskbarIcon _notifyIcon;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            _notifyIcon = (TaskbarIcon)FindResource("NotifyIcon");
            _notifyIcon.ForceCreate();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _notifyIcon?.Dispose();
            base.OnExit(e);
        }
    }
}
