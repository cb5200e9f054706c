/*
 * Wraps one ServiceModel for the tray UI. It adds a per-service status entry to the shared
 * ServicesStatusViewModel and forwards status and warning events. When the service needs
 * credentials, it shows the shared login balloon through the tray service, posting to the
 * application dispatcher when called off an STA thread. Every instance listens to the same
 * LoginBalloonViewModel, so the static _loginTarget records which instance opened the balloon, and
 * only that one raises LoginOn. SyncCommand checks liveness first, and a service found dead is
 * closed.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CYVORIA.Contract.Data;
using CYVORIAClient.Model;
using CommonServiceLocator;
using Online.Framework;

namespace CYVORIAClient.ViewModel
{
  public class ServiceViewModel : ViewModelBase
  {
    #region fields
    /// <summary>
    /// The wrapped service; its Info supplies Name, Address and the address sent with LoginOn.
    /// </summary>
    private ServiceModel _service;

    /// <summary>
    /// This instance's own status entry, added to the shared list in the constructor and removed in
    /// the finalizer.
    /// </summary>
    private ServiceStatusViewModel _serviceStatusModel;
    private ServicesStatusViewModel _servicesStatusVMModel;

    /// <summary>
    /// Resolved from the locator, so every instance subscribes to the same balloon view model.
    /// </summary>
    private LoginBalloonViewModel _loginBallon;

    // The service whose request last opened the shared login balloon.
    private static ServiceViewModel _loginTarget;

    private readonly ITrayIconService _trayService;

    private RelayCommand _syncCommand;
    private RelayCommand _regCommand;
    #endregion

    #region event
    public event LogOnWithEventHandler LoginOn;
    public event WarnHandler Warn;
    #endregion

    #region constructors
    /// <summary>
    /// The status entry is created and added before the service events are hooked, so the first
    /// UpdateStatus already finds it. Both the service and the registered ServicesStatusViewModel
    /// are used without null checks.
    /// </summary>
    public ServiceViewModel(ServiceModel service)
    {
      _trayService = ServiceLocator.Current.GetService(typeof(ITrayIconService)) as ITrayIconService;

      _loginBallon = ServiceLocator.Current.GetInstance<LoginBalloonViewModel>();
      if (_loginBallon != null)
        _loginBallon.Login += _loginBallon_Login;

      _servicesStatusVMModel = ServiceLocator.Current.GetInstance<ServicesStatusViewModel>();
      _serviceStatusModel = new ServiceStatusViewModel();
      _servicesStatusVMModel.StatusSources.Add(_serviceStatusModel);

      _service = service;
      _service.NeedCreditential += _service_NeedCreditential;
      _service.UpdateStatus += _service_UpdateStatus;
      _service.Warn += _service_Warn;
    }

    ~ServiceViewModel()
    {
      if (_loginBallon != null)
        _loginBallon.Login -= _loginBallon_Login;

      _service.NeedCreditential -= _service_NeedCreditential;
      _service.UpdateStatus -= _service_UpdateStatus;
      _service.Warn -= _service_Warn;

      _servicesStatusVMModel.StatusSources.Remove(_serviceStatusModel);
    }
    #endregion

    #region event's handler
    /// <summary>
    /// Passes status straight to this service's own entry in the shared list.
    /// </summary>
    private void _service_UpdateStatus(object sender, StatusArg arg)
    {
      if (_serviceStatusModel != null)
        _serviceStatusModel.UpdateStatus(arg);
    }

    private void NotifyCreditential()
    {
      LoginBalloonViewModel bm = ServiceLocator.Current.GetInstance<LoginBalloonViewModel>();
      if((bm != null) &&(_trayService != null))
      {
        var timeOut = 5000;  // it's balloon timeout in MS 
        // This must be set before showing the balloon so the login reply routes here. A later
        // request from another service overwrites it, and only that last service then receives the
        // login.
        _loginTarget = this;
        _trayService.ShowCustomBalloon(bm, PopupAnimation.Fade, timeOut);
      }
    }

    /// <summary>
    /// Re-raises with the original sender, so listeners see the ServiceModel rather than this view
    /// model.
    /// </summary>
    void _service_Warn(object sender, WarnArg w)
    {
      if (Warn != null)
        Warn(sender, w);
    }

    /// <summary>
    /// The balloon is WPF UI, so off an STA thread the call is posted asynchronously to the
    /// application dispatcher. On an STA thread it runs directly.
    /// </summary>
    private void _service_NeedCreditential(object sender, EventArgs e)
    {
      if (System.Threading.Thread.CurrentThread.GetApartmentState() != System.Threading.ApartmentState.STA)
        Application.Current.Dispatcher.BeginInvoke(new Action(() => {
          NotifyCreditential();
        }));
      else
        NotifyCreditential();
    }

    private void _loginBallon_Login(object sender, LogEventArgs e)
    {
      // Forwards only when this service opened the balloon and both login and password are
      // non-empty. From carries this service's address so the handler knows which service to
      // sign in to.
      if (_loginTarget == this &&
          !string.IsNullOrEmpty(e.Login) && 
          !string.IsNullOrEmpty(e.Password) &&
          LoginOn != null)
        LoginOn(this,new LogOnWithEventArgs { Login = e.Login, Password = e.Password, DontForget = e.DontForget, From = _service.Info.Address});
    }
    #endregion

    #region properties

    public ServiceModel Service
    {
      get { return _service; }
    }

    /// <summary>
    /// Name and Address are read through the service's Info on every get.
    /// </summary>
    public string Name
    {
      get { return _service.Info.Name; }
    }

    public Uri Address
    {
      get { return _service.Info.Address.Uri; }
    }

    /// <summary>
    /// Gets the SyncCommand.
    /// </summary>
    public RelayCommand SyncCommand
    {
      get
      {
        // The action synchronizes only when IsServiceAlive returns true, which also closes a
        // service that reports itself dead.
        return _syncCommand
          ?? new RelayCommand(
                                () =>
                                {
                                  if(IsServiceAlive())
                                    _service.Synchronize();
                                });
      }
    }

    public RelayCommand RegisterCommand
    {
      get
      {
        // Marks this instance as the login target, then asks the shared balloon to open its popup
        // with this view model as parameter.
        return _regCommand
            ?? new RelayCommand(
                                  () =>
                                  {
                                    if(_loginBallon != null)
                                    {
                                      _loginTarget = this;
                                      _loginBallon.ShowLogPopupCmd.Execute(this);
                                    }
                                  });
      }
    }
    #endregion

    #region public methods
    /// <summary>
    /// Returns false when the service reports itself dead, closing it first. If the check throws,
    /// the error is logged under "AG_SYNC" and the result is false, without closing.
    /// </summary>
    public bool IsServiceAlive()
    {
      bool retVal = false;

      try
      {
        retVal = _service.IsAlive();
        if (!retVal)
          _service.Close();
      }
      catch (Exception e)
      {
        OnlineLog.Warning("AG_SYNC", "CYVORIAClient - Unable to get service state.", e);
      }

      return retVal;
    }
    #endregion
  }
}
