/*
 * Contract for binding a tray icon and showing a view-model-driven balloon.
 */
using H.NotifyIcon;
using GalaSoft.MvvmLight;
using System.Windows.Controls.Primitives;

namespace CYVORIAClient.Model
{
  public interface ITrayIconService
  {
    void CreateLink(TaskbarIcon notify);

    void ShowCustomBalloon(ViewModelBase balloonViewModel, PopupAnimation anim, int? timeout);
  }
}
