/*
 * Exposes a thread-safe observable collection of ServiceStatusViewModel items for data binding;
 * the class derives from no view model base and raises no change notifications itself.
 */
using GalaSoft.MvvmLight;
using CYVORIAClient.Helpers;
using System.ServiceModel;
using System.Windows;

namespace CYVORIAClient.ViewModel
{
    /// <summary>
    /// Services status
    /// </summary>
    public class ServicesStatusViewModel
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ServicesStatusViewModel()
        {         
        }
        #endregion
        #region Public Acessors
        public ThreadSafeObservableCollection<ServiceStatusViewModel> StatusSources { get => _status; }
        #endregion        
        #region private
        /// <summary>
        /// Created with the instance, so StatusSources is never null.
        /// </summary>
        private ThreadSafeObservableCollection<ServiceStatusViewModel> _status = new ThreadSafeObservableCollection<ServiceStatusViewModel>();
        #endregion
    }
}
