/*
 * Drives the site creation screen with two commands. One sends the site configuration for the
 * current practitioner count; the other sends every booking reason for the cabinet and its
 * organisation. BackCreateSite and BackReason start red and act as status colours. Only the site
 * command can turn its brush green.
 */
using ManagerDAL;
using ManagerDAL.Manager;
using System;
using System.Diagnostics;
using System.Windows.Input;
using System.Windows.Media;
using WpfCClient.Helper;

namespace WpfCClient.ViewModel
{
    public class CreationSiteViewModel : ViewModelBase
    {
        #region field
        int numberOfPraticien;

        /// <summary>
        /// Kept between calls and not reset, so once a send has returned true the brush stays green
        /// on later runs.
        /// </summary>
        bool createSite;

        public string selectedColorActe;

        public Brush backReason;

        public Brush backCreateSite;
        #endregion

        #region constructor
        /// <summary>
        /// Both status brushes start red.
        /// </summary>
        public CreationSiteViewModel()
        {
            BackCreateSite = new SolidColorBrush(Colors.Red);
            BackReason = new SolidColorBrush(Colors.Red);
        }
        #endregion


        #region CreateSite
        public ICommand CreateWebSite
        {
            get
            {
                return new RelayCommand(CreateWebSiteExecute, CanCreateWebSiteExecute);
            }
        }

        /// <summary>
        /// Always true, so the button is never disabled.
        /// </summary>
        bool CanCreateWebSiteExecute()
        {
            return true;
        }

        /// <summary>
        /// Loads the root JSON and sends the configuration only when that load succeeds, then saves
        /// the root back even if nothing was sent. An exception anywhere in the block is traced,
        /// skips the remaining steps including the save, and leaves createSite unchanged.
        /// </summary>
        void CreateWebSiteExecute()
        {
            try
            {
                RootManager rootmanager = new RootManager();
                numberOfPraticien = PraticienManager.getNumberOfPraticien();
                if (rootmanager.GetRootJSON())
                {
                    createSite = rootmanager.sendConfiguration(numberOfPraticien);
                    Trace.WriteLine("fin récupération des slots disponible depuis cyvelix et fin de l'envoie , avec le resultat " + createSite);
                }
                rootmanager.SaveRootToJSON();
                    
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
            if (createSite)
            {
                BackCreateSite = new SolidColorBrush(Colors.Green);
            }
        }
        #endregion
        #region CreateReasons

        public ICommand CreateReason
        {
            get
            {
                return new RelayCommand(CreateReasonExecute, CanCreateReasonExecute);
            }
        }

        bool CanCreateReasonExecute()
        {
            return true;
        }

        /// <summary>
        /// Sends all reasons for this cabinet and the organisation from a fresh structure fetch.
        /// Failures are only traced here, and BackReason is never turned green.
        /// </summary>
        void CreateReasonExecute()
        {
            try
            {
                RequestHelper.SendreasonsBooking(reasonsManager.getreasonsFull(), CabinetManager.GetIdCabinet(), StructureManager.getStructureJSON().organizationId);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
        }

        #endregion

        #region colorView

        public string SelectedColorActe
        {
            get
            {
                return selectedColorActe;
            }

            set
            {
                selectedColorActe = value;
                PropertyChangedBase("SelectedColorActe");
            }
        }
        public Brush BackReason
        {
            get
            {
                return backReason;
            }

            set
            {
                backReason = value;
                PropertyChangedBase("BackReason");
            }
        }

        public Brush BackCreateSite { get => backCreateSite; set { backCreateSite = value; PropertyChangedBase("BackCreateSite"); } }


        #endregion
    }


}
