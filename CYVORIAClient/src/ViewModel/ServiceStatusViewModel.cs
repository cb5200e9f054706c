/*
 * Turns status updates from a service into bindable progress state: a title, completed and total
 * work counts, a visibility flag and a report list kept newest first and trimmed to ReportMaxLine.
 * UpdateStatus also animates the shared tray icon by writing NotifyIconViewModel.IconSource,
 * resolving that view model from the service locator on first use. ClearReportCommand empties the
 * report and resets IsClearCommandUsable.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CYVORIAClient.Helpers;
using CommonServiceLocator;
using System.Windows;

namespace CYVORIAClient.ViewModel
{
    /// <summary>
    /// Manages services status
    /// </summary>
    public class ServiceStatusViewModel :
        ViewModelBase
    {
        #region constructor
        public ServiceStatusViewModel()
        {         }
        #endregion
        #region Public accessors
        /// <summary>
        /// Max report line count
        /// </summary>
        public int ReportMaxLine
        {
            get => _reportMax;
            set
            {
                // Only an actual change is stored and no change notification is raised; a value of
                // zero or less turns off report trimming in UpdateStatus.
                if (value != _reportMax)
                {
                    _reportMax = value;
                }
            }
        }


        public string Title { get; private set; }
        /// <summary>
        /// The setter raises no notification; UpdateStatus raises "Visible" itself after every
        /// non-null update.
        /// </summary>
        public Visibility Visible
        {
            get => _visibility;
            private set
            {
                if (_visibility != value)
                {
                    _visibility = value;
                }
            }
        }

        public uint CompletedWork { get; private set; }
        public uint TotalWork { get; private set; }
        #endregion
        #region commands

        /// <summary>
        /// Indicate <see cref="Report"/> has minimum on message for clear it.
        /// </summary>
        public bool IsClearCommandUsable
        {
            get => _isClearUnable;
            private set
            {
                if (value != _isClearUnable)
                {
                    _isClearUnable = value;
                    RaisePropertyChanged();
                }

            }
        }

        /// <summary>
        /// Command for clear view <see cref="Report"/>
        /// </summary>
        public RelayCommand ClearReportCommand
        {
            get
            {
                return _clear ?? new RelayCommand(
                    () =>
                    {
                        _report.Clear();
                        IsClearCommandUsable = _report.Count > 0;
                    });
            }
        }
        #endregion
        #region private
        /// <summary>
        /// Default number of report lines kept by UpdateStatus.
        /// </summary>
        private int _reportMax = 30;
        private Visibility _visibility = Visibility.Collapsed;
        private ThreadSafeObservableCollection<string> _report = new ThreadSafeObservableCollection<string>();
        private bool _isClearUnable;
        private RelayCommand _clear;
        private NotifyIconViewModel _notifyIconVM;
        #endregion
        #region Public members
        /// <summary>
        /// Status of the workers
        /// </summary>
        public ThreadSafeObservableCollection<string> Report => _report;
        #endregion
        #region Public members
        /// <summary>
        /// Update notification synchronously by data binding
        /// </summary>
        /// <param name="serviceStatus"> Service and workers status</param>
        public void UpdateStatus(CYVORIA.Contract.Data.StatusArg serviceStatus)
        {
            // Resolved on the first update only and then reused for every later one.
            if (_notifyIconVM == null)
            {
                _notifyIconVM = ServiceLocator.Current.GetInstance<NotifyIconViewModel>();
            }

            // A null status means there is no service data: the icon shows the offline image and
            // nothing else changes, not even visibility.
            if (serviceStatus == null)
            {
                if (_notifyIconVM.IconSource != NotifyIconViewModel.NoId)
                {
                    _notifyIconVM.IconSource = NotifyIconViewModel.NoId;

                }
                return;
            }
            
            if (serviceStatus.Finished)
            {
                if (_notifyIconVM.IconSource != NotifyIconViewModel.IdleIco)
                {
                    _notifyIconVM.IconSource = NotifyIconViewModel.IdleIco;
                }
                Visible = Visibility.Collapsed;
            }
            else
            {
                // Each update whose CompletedWork is a multiple of ten flips the icon between the
                // idle and working images, so the icon blinks as work progresses; for example,
                // counts 0, 10 and 20 flip it three times, while 5 or 13 leave it unchanged.
                if (serviceStatus.CompletedWork % 10 == 0)
                {
                    if (_notifyIconVM.IconSource != NotifyIconViewModel.IdleIco)
                    {
                        _notifyIconVM.IconSource = NotifyIconViewModel.IdleIco;
                    }
                    else
                    {
                        _notifyIconVM.IconSource = NotifyIconViewModel.InWork;
                    }
                }
                Visible = Visibility.Visible;
            }
            // Raised on every non-null update because the Visible setter raises nothing.
            RaisePropertyChanged("Visible");
            // An empty WorkName keeps the previous Title.
            if (!string.IsNullOrEmpty(serviceStatus.WorkName))
            {
                Title = serviceStatus.WorkName;
                RaisePropertyChanged("Title");
            }

            if (TotalWork != serviceStatus.TotalWork)
            {
                TotalWork = serviceStatus.TotalWork;
                RaisePropertyChanged("TotalWork");
            }

            if (CompletedWork != serviceStatus.CompletedWork)
            {
                CompletedWork = serviceStatus.CompletedWork;
                RaisePropertyChanged("CompletedWork");

            }

            if (!string.IsNullOrEmpty(serviceStatus.Report))
            {                
                // The newest report goes first; when the list then exceeds ReportMaxLine, the
                // entry at index ReportMaxLine, the oldest, is removed. For example, with the
                // default of 30, the 31st entry is dropped, so one entry at most is removed per
                // update.
                Report.Insert(0, serviceStatus.Report);
                if (ReportMaxLine > 0)
                {
                    if (Report.Count > ReportMaxLine)
                        Report.RemoveAt(ReportMaxLine);
                }
               // Recomputed only when a report was added.
               IsClearCommandUsable = _report.Count > 0;
            }
        }
        #endregion
    }
}
