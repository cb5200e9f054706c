using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight;
using H.NotifyIcon;
using CYVORIAClient.Views;

namespace CYVORIAClient.Model
{
  /// <summary>
  /// Shows balloons on the TaskbarIcon given to CreateLink; until that link exists, nothing is
  /// shown.
  /// </summary>
  public class TrayIconService : ITrayIconService
  {
    public TaskbarIcon TaskBarNotify { get; private set; }

    public void CreateLink(TaskbarIcon notify)
    {
      TaskBarNotify = notify;
    }

    /// <summary>
    /// Shows a tooltip window with custom dispatched view according to ViewModelBase params
    /// </summary>
    /// <param name="balloonModel">The VM class used to dispatch it's view with right datacontext</param>
    /// <param name="anim">Traywindow animation type</param>
    /// <param name="timeout">Timeout of the tooltip in ms</param>
    public void ShowCustomBalloon(ViewModelBase balloonModel, PopupAnimation anim, int? timeout)
    {
      if(TaskBarNotify != null)
      {
        TaskBarNotify.CloseBalloon();

        System.Windows.UIElement view = null;
        // Uses exact type matches. Only LoginBalloonViewModel and WarningViewModel get a view; any
        // other model, subclasses included, shows nothing.
        if(balloonModel.GetType() == typeof(CYVORIAClient.ViewModel.LoginBalloonViewModel))
          view = new PasswordBallonCtrl();
        else if (balloonModel.GetType() == typeof(CYVORIAClient.ViewModel.WarningViewModel))
          view = new WarningBallonCtrl();

        if(view != null)
          TaskBarNotify.ShowCustomBalloon(view, anim, timeout);
      }
    }
  }
}
