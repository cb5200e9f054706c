/*
 * Sets SimpleIoc as the global service locator and registers the services and view models with it.
 * Each property resolves from that container. Without a key, SimpleIoc creates one instance per
 * type on first request and hands it out after that. So these properties and any code resolving
 * through ServiceLocator, such as ServiceViewModel, share the same objects.
 */
using GalaSoft.MvvmLight.Ioc;
using Cyvelix.Core.Application.ParamParser;
using CYVORIAClient.Model;
using CommonServiceLocator;

namespace CYVORIAClient.ViewModel
{
  public class ViewModelLocator
  {
    public ViewModelLocator()
    {
      // This must run before any ServiceLocator.Current call, such as those in ServiceViewModel's
      // constructor.
      ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

      // Registration only records the mapping. ServicesFinder, and with it the discovery client,
      // is built on first resolution.
      SimpleIoc.Default.Register<IServicesFinder, ServicesFinder>();

      SimpleIoc.Default.Register<ISettingsReaderExternal, ParamsReaderCommandline>();

      SimpleIoc.Default.Register<ITrayIconService, TrayIconService>();

      SimpleIoc.Default.Register<ServicesStatusViewModel>();
      SimpleIoc.Default.Register<NotifyIconViewModel>();
      SimpleIoc.Default.Register<TrayToolTipViewModel>();
      SimpleIoc.Default.Register<LoginBalloonViewModel>();
      SimpleIoc.Default.Register<WarningViewModel>();
      SimpleIoc.Default.Register<MainViewModel>();
    }

    public ITrayIconService TrayIconServ
    {
      get { return ServiceLocator.Current.GetService(typeof(ITrayIconService)) as ITrayIconService; }
    }

    public MainViewModel Main
    {
      get { return ServiceLocator.Current.GetInstance<MainViewModel>(); }
    }

    public ServicesStatusViewModel ServiceStatus
    {
      get { return ServiceLocator.Current.GetInstance<ServicesStatusViewModel>(); }
    }

    public NotifyIconViewModel SystrayModel
    {
      get { return ServiceLocator.Current.GetInstance<NotifyIconViewModel>(); }
    }

    public TrayToolTipViewModel SystrayTooltipViewModel
    {
      get { return ServiceLocator.Current.GetInstance<TrayToolTipViewModel>(); }
    }

    public LoginBalloonViewModel PasswordBallonViewModel
    {
      get { return ServiceLocator.Current.GetInstance<LoginBalloonViewModel>(); }
    }

    public WarningViewModel WarningBallonViewModel
    {
      get { return ServiceLocator.Current.GetInstance<WarningViewModel>(); }
    }

    public static void Cleanup()
    {
    }
  }
}
