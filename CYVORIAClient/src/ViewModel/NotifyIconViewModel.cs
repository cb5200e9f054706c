using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Cyvelix.Core.Application.ParamParser;
using CYVORIAClient.Helpers;
using CYVORIAClient.Model;
using CommonServiceLocator;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Discovery;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace CYVORIAClient.ViewModel
{
    /// <summary>
    /// Manages the tray icon and allows data bindings for certain aspects of the
    /// tray icon, such as the icon itself, the context menu, and a tooltip.
    /// </summary>
    public class NotifyIconViewModel : ViewModelBase
    {
        #region private
        /// <summary>
        /// Services finder
        /// </summary>
        private readonly IServicesFinder _finder;
        /// <summary>
        /// Command line options
        /// </summary>
        private readonly ISettingsReaderExternal _cmdReader;
        /// <summary>
        /// Tray notification popup service.
        /// </summary>
        private readonly ITrayIconService _trayService;
        private string _strIconSource=IdleIco;
        /// <summary>
        /// Command line parameter for debug mode.
        /// </summary>
        public const string ParamDebug = "Debug";
        /// <summary>
        /// Command line parameter for finding remote services too.
        /// </summary>
        public const string ParamNotOnlyLocal = "NotOnlyLocal";
        /// <summary>
        /// Icon for idle state.
        /// </summary>
        public static string IdleIco = "/Resources/IDLE.ICO";
        /// <summary>
        /// Icon when working.
        /// </summary>
        public static string InWork = "/Resources/WORKING.ICO";
        /// <summary>
        /// Icon for service off-line.
        /// </summary>
        public static string NoId = "/Resources/NOID.ICO";
        #endregion
    
        #region constructor
        /// <summary>
        /// Constructor which initialize services finder and command line reading.
        /// </summary>
        /// <param name="cmdReader"><see cref="ISettingsReaderExternal"/> for command line reading.</param>
        public NotifyIconViewModel(ISettingsReaderExternal cmdReader,ITrayIconService trayServ)
        {
            _trayService = trayServ;
            _cmdReader = cmdReader;
            bool extracted = SyncAsyncHelper.RunSync(()=> _cmdReader.Extract(App.AppArgs));
            _tokenDiscovery = new DiscoveryClient(new UdpDiscoveryEndpoint());
            var findCriteria = new FindCriteria(typeof(CYVORIA.Contract.ITokenManagerService));
             _tokenServiceFindAsync = _tokenDiscovery.FindTaskAsync(findCriteria);
            _warnBallon = ServiceLocator.Current.GetInstance<WarningViewModel>();
            bool onlyLocal = true;
            if (extracted)
            {
                object val = null;
                var w = _cmdReader.GetValue(ParamDebug, typeof(int));
                val = w;
                if (w!=null)
                {
                    if (val is int value)
                        IsDebug = value != 0;
                }
                w = _cmdReader.GetValue(ParamNotOnlyLocal, typeof(int));
                val = w;
                    if (w != null)
                {
                    if(val is int valUse)
                        onlyLocal = 0 == valUse;
                }
            }
            _finder = ServiceLocator.Current.GetInstance<IServicesFinder>();
            _finder.ServiceEvent += _finder_ServiceEvent;
            _finder.StartFinder(onlyLocal);
        }      
        ~NotifyIconViewModel()
        {
            _finder.ServiceEvent -= _finder_ServiceEvent; 
            foreach (var service in _serviceList)
            {
                service.LoginOn -= LoginOn;
                service.Warn -= Warn;
            }
        }
        #endregion
        /// <summary>
        /// Login event handler of login request result. Find token service endPoint and post login request.
        /// Set local login file if login is succeed.
        /// </summary>
        /// <param name="sender">The service view model that request login.</param>
        /// <param name="e">The login and password info</param>
        void LoginOn(object sender, LogOnWithEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Login) && !string.IsNullOrEmpty(e.Password))
            {
                if (_servicesEndpointsForToken == null)
                {
                    _servicesEndpointsForToken = _tokenServiceFindAsync.Result.Endpoints;
                }

                CYVORIA.Contract.ITokenManagerService tokenService = null;
                foreach (var end in _servicesEndpointsForToken)
                {
                    string host = end.Address.Uri.Host;
                    if (host.ToUpper() != "LOCALHOST")
                    {
                        if (host == e.From.Uri.Host)
                        {
                            System.ServiceModel.Channels.Binding binding = null;
                            if (end.Address.ToString().StartsWith("net.tcp://"))
                            {
                                binding = new System.ServiceModel.NetTcpBinding()
                                {
                                    Security = { Mode = SecurityMode.None },
                                    MaxReceivedMessageSize = 0x7fffffff

                                };
                            }
                            if (end.Address.ToString().StartsWith("http://"))
                            {
                                binding = new System.ServiceModel.WSDualHttpBinding()
                                {
                                    Security = { Mode = WSDualHttpSecurityMode.None },
                                    MaxReceivedMessageSize = 0x7fffffff
                                };

                            }
                            binding.OpenTimeout = new TimeSpan(0, 10, 0);
                            binding.CloseTimeout = new TimeSpan(0, 10, 0);
                            binding.SendTimeout = new TimeSpan(0, 10, 0);
                            binding.ReceiveTimeout = new TimeSpan(0, 10, 0);
                            var context = new InstanceContext(this);
                            var channel = new ChannelFactory<CYVORIA.Contract.ITokenManagerService>(binding);                                                      
                            tokenService = channel.CreateChannel(end.Address);
                            break;
                        }
                    }
                }
                if (tokenService == null)
                    return;
                var ret = tokenService.ResetCreditential(e.Login, e.Password,e.DontForget);
                if (ret == CYVORIA.Contract.Data.OpenReturn.Invalid)
                {                    
                    Warn(this, new WarnArg
                    {
                        Warning="La license et l'identification ne corresponde pas!"

                    });
                   
                }

                if (ret == CYVORIA.Contract.Data.OpenReturn.Alreadyused)
                {
                    Warn(this, new WarnArg
                    {
                       Warning= "La license et l'identification ne corresponde pas!"

                    });
                    RegistryKey key = Registry.CurrentUser.OpenSubKey ("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                    key.DeleteValue("CYVORIAClient", false);
                }

            }
        }
        /// <summary>
        /// Manages tray balloon popu-up
        /// </summary>
        /// <param name="warn"></param>
        private void NotifyWarn(string warn)
        {
            if (_warnBallon != null)
            {
                if (_trayService !=null)
                {
                    _warnBallon.Warning = warn;
                    _trayService.ShowCustomBalloon(_warnBallon, PopupAnimation.Fade, 5000);
                }
            }
        }
        /// <summary>
        /// Service discover event handler follow by service view model initialization.
        /// </summary>
        /// <param name="sender"><see cref="IServicesFinder"/> discoverer</param>
        /// <param name="e">The Discover endpoint metadata information.</param>
        void _finder_ServiceEvent(object sender, FindServiceEventArgs e)
        {
            ServiceViewModel serv = null;
            bool bfound = false;
            foreach (var srv in _serviceList)
            {
                if(e.Info.Address.Uri == srv.Address)
                {
                    bfound = true;
                    serv = srv;
                    break;
                }
            }
            if (!bfound)
            {
                var instance = new ServiceModel((e.Info));
                serv = new ServiceViewModel(instance);
                //View Models communication
                serv.LoginOn += LoginOn;
                serv.Warn += Warn;
                _serviceList.Add(serv);
            }

            if (serv != null)
            {
                //If remote service is not reachable request a silent connection
                if (!serv.Service.IsAlive())
                {
                     Task.Run(() =>
                     {
                         serv.Service.Open();
                     });
                }
            }
        }

        /// <summary>
        /// Warn event handler for alerting user by the system
        /// </summary>
        /// <param name="sender"><see cref="ServiceViewModel"/> warning initiator</param>
        /// <param name="w">The message to warn user</param>
        void Warn(object sender, WarnArg w)
        {            
            if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => NotifyWarn(w.Warning)));
            }
            else
            {
                NotifyWarn(w.Warning);
             
            }
        }

        #region IsDebug
        /// <summary>
        /// The system is in debug mode.
        /// </summary>
        public bool IsDebug
        {
            get => _debug;
            set
            {
                if (_debug != value)
                {
                    _debug = value;
                    if (!_debug)
                    {
                        DebugVisible = Visibility.Collapsed;
                    }
                    else
                    {
                        DebugVisible = Visibility.Visible;
                    }
                }
            }
        }
        private bool _debug;
        #endregion
        #region DebugVisible
        /// <summary>
        /// The system is in debug mode. Visible state <see cref="Visibility"/>
        /// </summary>
        public Visibility DebugVisible
        {
            get => _debugVisibility;
            set
            {
                if (_debugVisibility != value)
                {
                    _debugVisibility = value;
                    RaisePropertyChanged("DebugVisible");
                }
            }
        }
        private Visibility _debugVisibility = Visibility.Collapsed;
        #endregion
        #region Visible
        /// <summary>
        /// <see cref="NotifyIconViewModel"/> visibility
        /// </summary>
        public Visibility Visible
        {
            get { return _visibility; }
            set
            {
                if (_visibility != value)
                {
                    _visibility = value;
                    RaisePropertyChanged("Visible");
                }
            }
        }
        private Visibility _visibility;
        #endregion
        #region IconSource
        /// <summary>
        /// The icon to use for system tray icon.
        /// </summary>
        public string IconSource
        {
            get => _strIconSource;
            set
            {
                if (_strIconSource != value)
                {
                    _strIconSource = value;
                    RaisePropertyChanged("IconSource");
                }
            }
        }
        #endregion
        private DiscoveryClient _tokenDiscovery;
        private Task<FindResponse> _tokenServiceFindAsync;
        private WarningViewModel _warnBallon;
        private Collection<EndpointDiscoveryMetadata> _servicesEndpointsForToken;
        #region ServiceList

        /// <summary>
        /// Collection of discovered service view model
        /// </summary>
        public ThreadSafeObservableCollection<ServiceViewModel> ServiceList
        {
            get => _serviceList;
            protected set
            {
                if (_serviceList != value)
                {
                    _serviceList = value;
                }
            }
        }
        private ThreadSafeObservableCollection<ServiceViewModel> _serviceList = new ThreadSafeObservableCollection<ServiceViewModel>();
        #endregion
        #region Commands
        /// <summary>
        /// Command for show <see cref="MainWindow"/>
        /// Invoke by:
        ///     <see cref="MainViewModel"/> debug menu.
        ///     <see cref="LoginBalloonViewModel.ShowLogPopupCmd"/> when show log popu up control.
        /// </summary>
        public RelayCommand ShowWindowCommand
        {
            get
            {
                return _showWindow ?? new RelayCommand(
                    () =>
                    {
                        Application.Current.MainWindow = new MainWindow();
                        Application.Current.MainWindow.Show();
                    },
                    () => Application.Current.MainWindow == null && IsDebug);
            }
        }

        /// <summary>
        /// Command for hide <see cref="MainWindow"/>.
        /// Invoke by <see cref="MainViewModel"/> debug menu.
        /// </summary>
        public RelayCommand HideWindowCommand
        {
            get
            {
                return _hideWindow ?? new RelayCommand(
                    () =>
                    {
                        Application.Current.MainWindow.Close();
                    },
                    () => Application.Current.MainWindow != null);
            }
        }

        /// <summary>
        /// Command for close application,
        /// Invoke by <see cref="MainWindow"/> close button.
        /// </summary>
        public RelayCommand ExitApplicationCommand
        {
            get
            {
                return _exit ?? new RelayCommand(
                    () => { Application.Current.Shutdown(); });
            }
        }

        private RelayCommand _showWindow;
        private RelayCommand _hideWindow;
        private RelayCommand _exit;

        #endregion
    }
}
