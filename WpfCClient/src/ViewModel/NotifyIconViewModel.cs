/*
 * Tray-icon view model whose main job is starting and stopping the ServiceCyvelixRDV process. Each
 * command's CanExecute counts running processes by that name, so WPF enables start or stop by
 * whether the process runs at requery time. The two service commands are created on first access
 * and cached in their fields.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using Cyvelix.Core.Diagnostic;
using ManagerDAL;
using ManagerDAL.Manager;
using WpfCClient.Helper;

namespace WpfCClient.ViewModel
{
  public   class NotifyIconViewModel : ViewModelBase
    {

        #region private
        private RelayCommand _showWindow;
        private RelayCommand _hideWindow;
        private ICommand _exit;
        private ICommand _StopServices;

        #endregion


       
        #region constructor
        public NotifyIconViewModel()
        {
           
        }
        #endregion


        #region handlingEvent
        public RelayCommand ShowWindowCommand
        {
            get
            {
                return _showWindow ?? new RelayCommand(() => { MessageBox.Show(""); });
            }
        }


        public RelayCommand HideWindowCommand
        {
            get
            {
                return _hideWindow ?? new RelayCommand(() => { MessageBox.Show(""); });
            }
        }


        public ICommand StartServices
        {
            get
            {
                // The start command is cached in the _exit field.
                if (_exit == null)
                {
                    _exit = new DelegateCommand(ExecuteStartServices, canExecuteStartServices);
                }
                return _exit;
            }
        }
        
        /// <summary>
        /// Enabled only when no ServiceCyvelixRDV process is running; the stop command uses the
        /// reverse check, so at most one of them is enabled.
        /// </summary>
        bool canExecuteStartServices(object arg)
        {
            int verif = Process.GetProcessesByName("ServiceCyvelixRDV").Length;
            if(verif == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts ServiceCyvelixRDV.exe, relying on CanExecute having found no such process
        /// running.
        /// </summary>
        void ExecuteStartServices(object obj)
        {
            Process.Start("ServiceCyvelixRDV.exe");
        }


        public ICommand StopServices
        {
            get
            {
                if (_StopServices == null)
                {
                    _StopServices = new DelegateCommand(ExecuteStopServices, canExecuteStopServices);
                }
                return _StopServices;
            }
        }

        bool canExecuteStopServices(object arg)
        {
            int verif = Process.GetProcessesByName("ServiceCyvelixRDV").Length;
            if (verif != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Kills only the first process found by that name. If the process ended after CanExecute
        /// ran, indexing the empty array throws and the exception is logged.
        /// </summary>
        void ExecuteStopServices(object obj)
        {
            try
            {
                Process[] listProcess = Process.GetProcessesByName("ServiceCyvelixRDV");
                listProcess[0].Kill();
            }

            catch (Exception e)
            {
                CyvelixLog.Error("Impossible de quitter le processus Serveur Cyvelix.RDV",e);
            }

        }
        #endregion

    }
}
