/*
 * View model for the practitioner settings screen. It loads the practitioner list, the booking
 * reasons, the chair numbers and the saved planning interval. It then tracks which practitioner is
 * selected, and changing PraticienCurrent reloads that practitioner's opening hours, chair list
 * and chair option. The SaveHoraire command writes the interval, opening slots, practitioner JSON
 * and options in that order. It then runs a remote purge of times and, after that finishes, site
 * creation, each on a background task. The image commands set LogoURLPrat, which copies the URL
 * into the matching ListPraticien entry and makes bindings rebuild ImageSource.
 */
using JsonModel;
using ManagerDAL;
using Manager = ManagerDAL.Manager;
using ManagerDAL.Helpers;
using Microsoft.Win32;
using Cyvelix.Core.Diagnostic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WpfCClient.Helper;
using WpfCClient.View;

namespace WpfCClient.ViewModel
{
    public class ConfigPraticienViewModel : ViewModelBase
    {
        public ConfigPraticienViewModel()
        {
            // With no argument the chair list is built for practitioner id 1, and Fauteuil also
            // comes from the options of id 1, until a practitioner is selected.
            ListFauteuil = GetListBytesFauteuil();
            Fauteuil = Manager.OptionsManager.GetOptions(1).IdFauteuil;
            SavePraticien = Visibility.Hidden;
            GetListPraticien();
            // Assigning through the property runs UpdateProvidersCurrenteExecute, which reloads
            // data only when the new object's id is non-null.
            PraticienCurrent = new Providers();
            // Any failure is swallowed and leaves ListBooking null.
            try { ListBooking = new ObservableCollection<Booking>(Manager.BookingreasonsManager.getBookingreasonsGeneral()); } catch { }
            // These values are taken as numbers of weeks, because SaveHoraireExecute multiplies
            // jour by 7 to get the interval length.
            ListJour = new List<int>();
            ListJour.Add(0);
            ListJour.Add(1);
            ListJour.Add(2);
            ListJour.Add(4);
            ListJour.Add(6);
            ListJour.Add(8);
            ListJour.Add(12);
            ListJour.Add(16);
            // Integer division gives whole weeks: a saved NbrJour of 28 gives jour 4, and 30 also
            // gives 4. Seven days or fewer falls back to 4 weeks.
            if (IntervalManager.GetIntervalJson().NbrJour > 7)
            {
                jour = IntervalManager.GetIntervalJson().NbrJour / 7;
            }
            else
            {
                jour = 4;
            }

            StartTime = IntervalManager.GetIntervalJson().DateTimeStart;
        }
        #region Variables

        //BookingCurrent
        public Booking bookingCurrent = null;
        //ListBooking
        public ObservableCollection<Booking> listBooking = null;

        //PraticienModifie
        public Providers praticien = null;
        //PraticienCurrent
        public Providers praticienCurrent = null;
        //PraticienCurrentIndex
        public int _PraticienCurrentIndex = 0;
        //ListPraticien
        public ObservableCollection<Providers> listPraticien = null;
        //ImagePrat
        /// <summary>
        /// url de l'image du praticien
        /// </summary>
        public string logoURLPrat;

        //visibility

        public Visibility savePraticien;


        //jour
        public int _jour;
        //ListJour
        public List<int> listJour;
        //list byte Fauteuil
        public List<byte> _listFauteuil;
        //Fauteuil
        public byte _fauteuil;


        public DateTime startTime;
        public DateTime stopTime;

        public string erreur;

        #endregion
        #region Properties

        public Booking BookingCurrent
        {
            get { return this.bookingCurrent; }
            // Notifies under the name "SelectedBooking", so bindings listening for that name are
            // the ones refreshed.
            set { this.bookingCurrent = value; this.PropertyChangedBase("SelectedBooking"); }
        }
        public ObservableCollection<Booking> ListBooking
        {
            get { return this.listBooking; }
            set { this.listBooking = value; this.PropertyChangedBase("ListBooking"); }
        }
        public Providers Praticien
        {
            get { return praticien; }
            set { this.praticien = value; this.PropertyChangedBase("Praticien"); }
        }
        public Providers PraticienCurrent
        {
            get { return this.praticienCurrent; }
            set
            {
                // The value is stored and announced before the reload, so
                // UpdateProvidersCurrenteExecute reads the new practitioner through the property.
                this.praticienCurrent = value;
                this.PropertyChangedBase("PraticienCurrent");
                this.UpdateProvidersCurrenteExecute();
            }
        }
        public int PraticienCurrentIndex
        {
            get { return this._PraticienCurrentIndex; }
            set { this._PraticienCurrentIndex = value; this.PropertyChangedBase("PraticienCurrentIndex"); }
        }
        /// <summary>
        ///  nom du praticien
        /// </summary>
        public string Name
        {
            // Reads and writes through Praticien.info, so Praticien must be assigned before this
            // is bound or set.
            get { return Praticien.info.name; }
            set { Praticien.info.name = value; this.PropertyChangedBase("Name"); }
        }
        public ObservableCollection<Providers> ListPraticien
        {
            get { return this.listPraticien; }
            set { this.listPraticien = value; this.PropertyChangedBase("ListPraticien"); }
        }
        public void GetListPraticien()
        {
            try
            {
                // If loading fails the error is logged and ListPraticien keeps its previous
                // contents.
                ListPraticien = new ObservableCollection<Providers>(Manager.PraticienManager.GetAllPraticiens());
            }
            catch (Exception e)
            {
                CyvelixLog.Error("Inpossible de récupérer la liste des praticiens", e);
            }
        }

        public ICommand Test
        {
            // Each read of the property creates a new RelayCommand.
            get { return new RelayCommand(this.TestExecute); }
        }
        private void TestExecute()
        {
            // SaveHoraireExecute is async void, so this try only catches exceptions thrown before
            // its first await. The switch below runs without waiting for the purge and site
            // creation.
            try { SaveHoraireExecute(); }
            catch (Exception e) { CyvelixLog.Error("Impossible de sauvegarder les horaires par praticien", e); }

            Switcher.Switch(new UCConfigWebSite());

        }

        public ICommand SaveHoraire
        {
            get { return new RelayCommand(this.SaveHoraireExecute, this.CanSaveHoraireExecute); }
        }
        private bool CanSaveHoraireExecute()
        {
            // Saving needs a selected practitioner with an id, because the save parses that id
            // with int.Parse.
            if (PraticienCurrent?.id == null)
            {
                return false;
            }
            return true;
        }
        private async void SaveHoraireExecute()
        {
            // Delta is the whole number of days from now to StartTime, and it is negative when the
            // start is in the past. With jour 4 the interval is saved as 28 days ending at
            // StartTime plus 28 days.
            var delta = this.StartTime - DateTime.Now;
            IntervalManager.SaveInterval(new Interval() { NbrJour = (jour * 7), DateTimeStart = StartTime, DateTimeEnd = StartTime.AddDays(jour * 7), Delta = delta.Days });
            this.StopTime = StartTime.AddDays(jour * 7);
            // get horaires du praticien saved
            List<OpeningSlot> list = new List<OpeningSlot>();
            // The hours come from the static state of UConfigHoraire, which
            // UpdateProvidersCurrenteExecute filled for the selected practitioner. An empty list
            // skips the slot save.
            list.AddRange(UConfigHoraire.GetHoraire());
            // save les horaires

            if (list.Count > 0) OpeningSlotManager.SaveOpeningSlot(list, int.Parse(PraticienCurrent.id));

            // The saved indicator is shown only when the JSON save returns true. Nothing in this
            // class hides it again after the constructor.
            if (Manager.PraticienManager.SavePraticienToJSON(new List<Providers>(ListPraticien)) == true)
                this.SavePraticien = Visibility.Visible;

            //get option 

            OptionsRdv options = Manager.OptionsManager.GetOptions(Int32.Parse(PraticienCurrent.id));
            // The current options are read first so the rewritten record keeps IdPraticien and
            // IsNewPatient while only the chair changes.
            Manager.OptionsManager.SaveOptions(new OptionsRdv
            {
                IdFauteuil = Fauteuil,
                IdPraticien = options.IdPraticien,
                IsNewPatient = options.IsNewPatient
            });
            // The two tasks are awaited one after the other, so the purge is complete before site
            // creation starts.
            await Task.Run(async () =>
            {
                await PurgeSite();
            });
            await Task.Run(async () =>
            {
                await CreateSite();
            });
        }

        #region PurgeTimes
        /// <summary>
        /// Builds one Purge request holding the cabinet id and one PurgeId per practitioner, then
        /// sends it. The loop calls GetAllPraticiens again on each pass, and any exception is
        /// logged instead of thrown.
        /// </summary>
        private async Task PurgeSite()
        {
            try
            {
                Purge purge = new Purge();
                purge.id = Manager.CabinetManager.GetIdCabinet();
                purge.providers = new List<PurgeId>();
                for (int i = 0; i < Manager.PraticienManager.getNumberOfPraticien(); i++)
                {
                    purge.providers.Add(new PurgeId()
                    {
                        id = Manager.PraticienManager.GetAllPraticiens()[i].id
                    });
                }
                RequestHelper.PurgeTime(purge);
            }
            catch (Exception e) { CyvelixLog.Error("Impossible de vider les horaires", e); }
        }

        #endregion
        #region Créatesite

        /// <summary>
        /// The info message is logged only after CreateWebSiteExecute returns without throwing.
        /// </summary>
        private async Task CreateSite()
        {
            try
            {
                BootManager.CreateWebSiteExecute();
                CyvelixLog.Info("Envoi des horaires");
            }
            catch (Exception e) { CyvelixLog.Error("Impossible de créer les raisons", e); }
        }

        #endregion
        public ICommand UpdateImagePerso
        {
            get { return new RelayCommand(this.UpdateImagePersoExecute); }

        }


        /// <summary>
        /// The URL is built from the cabinet name, the list index and the chosen file's extension.
        /// For example, index 2 and "photo.jpg" give ".../ImagePraticien2.jpg". LogoURLPrat and the
        /// list are updated before the upload, so the new URL is shown even if sendImage throws, in
        /// which case the error is only logged.
        /// </summary>
        private void UpdateImagePersoExecute()
        {
            OpenFileDialog sfd = new OpenFileDialog();
            sfd.DefaultExt = ".txt";
            sfd.Filter = "Image Files(*.BMP;*.JPG;*.GIF)|*.BMP;*.JPG;*.GIF|All files (*.*)|*.*";
            var result = sfd.ShowDialog();
            if (result == true)
            {
                string link = "http://rdv-server.example/images/" + Manager.CabinetManager.GetInfoCabinetinJson().name + "/ImagePraticien" + this.PraticienCurrentIndex + Path.GetExtension(sfd.FileName);
                this.LogoURLPrat = link;
                UConfigPraticien.UpdateList(PraticienCurrent);
                try
                {

                    // The upload uses the same file name as the URL built above, so the two stay
                    // in step.
                    Manager.ImageManager.sendImage("ImagePraticien" + this.PraticienCurrentIndex + Path.GetExtension(sfd.FileName), sfd.FileName);
                }
                catch (Exception e)
                {
                    CyvelixLog.Error("Echec lors de la copie du fichier", e);
                    return;
                }
            }
        }
        public ICommand UpdateImage
        {
            get { return new RelayCommand<Object>(this.UpdateImageExecute, this.CanUpdateImageExecute); }

        }
        private bool CanUpdateImageExecute(object param)
        {
            return true;
        }

        private void UpdateImageExecute(object param)
        {
            string baseurl = "http://rdv-server.example/Avatar/";
            // The parameter is an avatar file name appended to the avatar base URL. Without a
            // selected practitioner or a parameter nothing changes.
            if (this.PraticienCurrent != null && param != null)
            {
                this.LogoURLPrat = baseurl + (string)param;

                PraticienCurrent.info.providerImageURL = baseurl + (string)param;


                // The LogoURLPrat setter already ran updateLogoPraticien, so this call repeats it
                // after providerImageURL has been set directly.
                this.updateLogoPraticien();
                UConfigPraticien.UpdateList(PraticienCurrent);

            }
        }

        public ICommand SupprimerPraticien
        {
            get { return new RelayCommand(this.SupprimerPraticienExecute); }
        }
        private void SupprimerPraticienExecute()
        {
            // After the delete the list is reloaded, but PraticienCurrent still refers to the
            // removed practitioner.
            if (PraticienCurrent != null)
            {
                Manager.PraticienManager.deletePraticiens(this.PraticienCurrent.id);
                GetListPraticien();
            }

        }

        public string LogoURLPrat
        {
            get { return this.logoURLPrat; }
            set
            {
                this.logoURLPrat = value;
                this.PropertyChangedBase("LogoURLPrat");
                // Raising ImageSource makes bindings call its getter again, which builds a new
                // bitmap from the new URL.
                this.PropertyChangedBase("ImageSource");
                this.updateLogoPraticien()

                    ;
            }
        }
        /// <summary>
        /// on modifie le logo du praticien en live
        /// </summary>
        private void updateLogoPraticien()
        {
            // Every entry whose id equals the current practitioner's id gets the URL. An empty URL
            // is skipped, but a null one passes this check.
            if (ListPraticien != null && logoURLPrat != "")
            {
                for (int i = 0; i < ListPraticien.Count; i++)
                {
                    if (ListPraticien[i].id == this.praticienCurrent.id)
                    {
                        ListPraticien[i].info.providerImageURL = this.LogoURLPrat;
                    }
                }
            }
        }
        /// <summary>
        /// on récupère l'image du praticien à afficher
        /// </summary>
        public object ImageSource
        {
            get
            {
                // OnLoad with IgnoreImageCache loads the image fully at EndInit and bypasses the
                // WPF image cache, so a file re-uploaded under the same URL is fetched again. A
                // relative or malformed URL throws in the Uri constructor and returns UnsetValue,
                // letting the binding use its fallback.
                BitmapImage bi3 = new BitmapImage();
                if (this.logoURLPrat == null)
                    return null;

                try
                {
                    bi3.BeginInit();
                    bi3.CacheOption = BitmapCacheOption.OnLoad;
                    bi3.CreateOptions = BitmapCreateOptions.IgnoreImageCache;


                    bi3.UriSource = new Uri(this.logoURLPrat, UriKind.Absolute);
                    bi3.EndInit();

                }
                catch
                {
                    return DependencyProperty.UnsetValue;
                }
                return bi3;
            }
        }
        /// <summary>
        /// visibilité de l'information est sauvegardé
        /// </summary>
        public Visibility SavePraticien
        {
            get { return this.savePraticien; }
            set
            {
                this.savePraticien = value;
                this.PropertyChangedBase("SavePraticien");
            }
        }

        private void UpdateProvidersCurrenteExecute()
        {
            if (PraticienCurrent != null)
            {
                if (PraticienCurrent.id != null)
                {
                    // Fills UConfigHoraire with this practitioner's hours, which
                    // SaveHoraireExecute later reads back. If no options exist, chair 1 is
                    // selected.
                    UConfigHoraire.GetOpeningHourbyproviders(Int32.Parse(PraticienCurrent.id));
                    ListFauteuil = GetListBytesFauteuil(Int32.Parse(PraticienCurrent.id));
                    var options = Manager.OptionsManager.GetOptions(Int32.Parse(PraticienCurrent.id));
                    Fauteuil = options == null ? (byte)1 : options.IdFauteuil;
                }
            }


        }
        /// <summary>
        /// calcul du nombre de semaine pour le planning
        /// </summary>
        public int jour
        {
            get { return this._jour; }
            set
            {
                this._jour = value;
                this.PropertyChangedBase("jour");
            }

        }
        /// <summary>
        /// liste des jours à afficher du planning à sélectionner
        /// </summary>
        public List<int> ListJour
        {
            get { return this.listJour; }
            set
            {
                this.listJour = value;
                this.PropertyChangedBase("ListJour");
            }

        }
        public List<byte> ListFauteuil
        {
            get { return this._listFauteuil; }
            set
            {
                _listFauteuil = value;
                this.PropertyChangedBase("ListFauteuil");
            }
        }
        public byte Fauteuil
        {
            get { return this._fauteuil; }
            set
            {

                this._fauteuil = value;
                this.PropertyChangedBase("Fauteuil");
            }
        }
        public DateTime StartTime
        {
            get { return this.startTime; }
            set
            {
                this.startTime = value;
                this.PropertyChangedBase("StartTime");

            }
        }

        private void UpdateJour()
        {
            // Example: a stop 9 days after the start gives a span of 9 days and jour 10. Here jour
            // counts days, not weeks. The message is written to the field, so no change
            // notification is raised for Erreur.
            if (StartTime < StopTime)
            {
                erreur = "";
                TimeSpan span = this.StopTime - this.StartTime;
                this.jour = span.Days + 1;
                erreur = "";
            }

            else
            {
                erreur = "Incohérance dans la sélection des dates";
            }
        }
        public DateTime StopTime
        {
            get { return this.stopTime; }
            set
            {
                this.stopTime = value;
                this.PropertyChangedBase("StopTime");
            }
        }

        /// <summary>
        /// créé un tableau de bytek avec le nombre de fauteuil actif
        /// </summary>
        private List<byte> GetListBytesFauteuil(int praticienid = 1)
        {
            // Returns the chair numbers 1 to N, where N is the chair count for the practitioner; a
            // count of 3 gives [1, 2, 3], and a count of 0 gives an empty list. The count is
            // requested again on every pass of the loop.
            List<byte> list = new List<byte>();
            byte i = 1;
            for (byte b = 0; b < Manager.PraticienManager.getNumberOfFauteuilbyPraticien(praticienid); b++)
            {
                list.Add(i);
                i++;
            }
            return list;
        }
        /// <summary>
        /// aide en cas d'erreur pour la sélection des dates de planning
        /// </summary>
        public string Erreur
        {
            get { return this.erreur; }
            // The setter notifies bindings, while UpdateJour writes the field directly.
            set { this.erreur = value; this.PropertyChangedBase("Erreur"); }
        }
        #endregion
    }
}
