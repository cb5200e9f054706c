using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CYVORIAClient.Model;
using CYVORIAClient.Views;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace CYVORIAClient.ViewModel
{
    /// <summary>
    /// Provide <see cref="ILogger"/> manage for interacting message with service.
    /// The message passed using <see cref="LoginEventHandler"/> event.
    /// </summary>
    public class LoginBalloonViewModel : ViewModelBase, ILogger
    {
        /// <summary>
        /// Login et Mot de passe event handler for services login request.
        /// </summary>
        public event LoginEventHandler Login;
        /// <summary>
        /// This view model wait of <see cref="ILogger"/> manger events.
        /// </summary>
        public LoginBalloonViewModel()
        {
            RaisePropertyChanged("Icon");
        }
        /// <summary>
        /// Value of notification icon <see cref="BitmapSource"/> of <see cref="Icon"/> property
        /// </summary>
        public BitmapSource Icon
        {
            get
            {
                if (_icon == null)
                {
                    Icon bicon = SystemIcons.Warning;
                    _icon = Imaging.CreateBitmapSourceFromHIcon(bicon.Handle, Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                }
                return _icon;
            }
        }

        #region login

        /// <summary>
        /// The balloon popup control for user login and password information
        /// </summary>
        private LoginPopupCtrl _popuLogin;
        public void Log(string login, string password, bool bRemember)
        {
            _popuLogin.Close();
            _popuLogin = null;
            Login?.Invoke(this, new LogEventArgs()
            {
                Login = login,
                Password = password,
                DontForget = bRemember
            });
        }
        private BitmapSource _icon;
        private RelayCommand _logPopup;
        /// <summary>
        /// Command for show user login and password entry for passing them to the service.
        /// Invoked by <see cref="NotifyIconViewModel.ShowWindowCommand"/>
        /// </summary>
        public RelayCommand ShowLogPopupCmd
        {
            get
            {
                return _logPopup ?? new RelayCommand(
                           () =>
                           {
                               if (_popuLogin == null)
                               {
                                   _popuLogin = new LoginPopupCtrl();
                                   _popuLogin.Closed += _popuLogin_Closed;
                               }
                               _popuLogin.Show();
                           },()=> _popuLogin == null || _popuLogin.IsVisible==false);
            }
        }
        private void _popuLogin_Closed(object sender, EventArgs e)
        {
            _popuLogin = null;
        }
        #endregion
    }
}
