/*
 * Backs the website settings page. The constructor loads the cabinet info, the website record and
 * the general booking reasons, and the page edits them. On save they are written back through the
 * managers. Every edit setter resets CheckSave to Hidden. There are two save paths. The
 * SaveWebsite command stores the chosen colour, saves website, cabinet and reasons, and sets
 * CheckSave to Visible only when all three succeed; it then fetches the structure and creates the
 * site and reasons remotely. SaveExecute runs on PageSwitcher.SimplySave and saves only the
 * website and cabinet.
 */
using Cyvelix.Core.Diagnostic;
using JsonModel;
using ManagerDAL;
using ManagerDAL.Manager;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WpfCClient.Helper;
using WpfCClient.Properties;
using WpfCClient.View;
using WpfControls.Editors;
using System.Threading.Tasks;

namespace WpfCClient.ViewModel
{
    public class ConfigWebsiteViewModel : ViewModelBase
    {
        /// <summary>
        /// Loaded once in the constructor. determinerNameCabinet and determinerCountryCode read it,
        /// and determinerCountryCode writes the resolved country code back into this in-memory
        /// copy.
        /// </summary>
        Info infoCabinet;

        #region SelectedBooking
        public Booking _SelectedBooking;

        public ObservableCollection<Booking> listBooking;

        /// <summary>
        /// Backing value for the saved indicator: Hidden after any edit, Visible only after a
        /// SaveWebsite pass where all three saves returned true.
        /// </summary>
        public Visibility checkSave;
        #endregion

        #region colorstitle
        public string colorsWebsite;
        #endregion

        #region logoWebsite
        public string logoUrl;
        #endregion

        #region CodePays
        public CountryCode _IndexSelectedPays;

        public ObservableCollection<CountryCode> _ListPays;
        #endregion
        public string nameCabinet;

        /// <summary>
        /// Message shown to the user; both ImageSource and CanSaveWebsiteExecute write to it.
        /// </summary>
        public string erreurURL;
        public Olbwebsite olbwebsite;


        #region contructor
        public ConfigWebsiteViewModel()
        {
            CheckSave = Visibility.Hidden;
            // The cabinet info must be loaded before the name and country steps below, since both
            // read it.
            infoCabinet = CabinetManager.GetInfoCabinetinJson();
            determinerNameCabinet();
            Olbwebsite = new Olbwebsite();
            Olbwebsite = WebSiteManager.getWebsite();

            // Built from the general reasons, the same set that SaveWebsiteExecute stamps and
            // writes back.
            listBooking = new ObservableCollection<Booking>(BookingreasonsManager.getBookingreasonsGeneral());
            // Each SimplySave raised by the page switcher runs SaveExecute, so the website and
            // cabinet can be saved without the SaveWebsite command.
            PageSwitcher.SimplySave += SaveExecute;
            determinerCountryCode();
            // A null or empty logo URL gets a default image address. It is written to the model
            // directly, so no LogoURL or ImageSource notification is raised.
            if (Olbwebsite.logoURL == null || Olbwebsite.logoURL == "")
            {
                Olbwebsite.logoURL = "http://demo-host.example/images/Demo/cabinet.jpg";
            }
        }
        #endregion

        #region Raisons
        public ICommand AjouterMotif
        {
            get
            {
                return new RelayCommand<object>(AjouterMotifExecute);
            }
        }

        /// <summary>
        /// Adds an empty reason and selects it, so the editor shows it straight away.
        /// </summary>
        private void AjouterMotifExecute(object param)
        {
            var reason = new Booking();
            ListBooking.Add(reason);
            SelectedBooking = reason;
        }

        public ICommand SupprimerMotif
        {
            get
            {
                return new RelayCommand<object>(SupprimerMotifExecute);
            }
        }

        /// <summary>
        /// Removes the selected reason from the in-memory list only; the removal is stored on the
        /// next SaveWebsite.
        /// </summary>
        private void SupprimerMotifExecute(object param)
        {
            if (SelectedBooking != null)
                ListBooking.Remove(SelectedBooking);
        }

        public Booking SelectedBooking
        {
            get
            {
                return _SelectedBooking;
            }
            set
            {
                _SelectedBooking = value;
                PropertyChangedBase("SelectedBooking");
            }
        }
        public ObservableCollection<Booking> ListBooking
        {
            get
            {
                return listBooking;
            }
            set
            {
                listBooking = value;
                CheckSave = Visibility.Hidden;
                PropertyChangedBase("ListBooking");
            }
        }

        public Visibility CheckSave
        {
            get
            {
                return checkSave;
            }

            set
            {
                checkSave = value;
                PropertyChangedBase("CheckSave");
            }
        }

        #endregion

        #region ColorChooser


        public ICommand eventTextcolor
        {
            get
            {
                return new RelayCommand<object>(eventTextcolorExecute);
            }
        }

        /// <summary>
        /// The parameter only gates the call; with null nothing happens.
        /// </summary>
        private void eventTextcolorExecute(object param)
        {
            if (param != null)
            {
                UCConfigWebSite.selectedIndex();
            }
        }

        public string ColorsWebsite
        {
            get
            {
                return colorsWebsite;
            }

            set
            {
                CheckSave = Visibility.Hidden;
                colorsWebsite = value;
            }
        }
        #endregion

        #region logoURL
        public string LogoURL
        {
            get
            {
                return Olbwebsite.logoURL;
            }

            set
            {
                Olbwebsite.logoURL = value;
                CheckSave = Visibility.Hidden;
                PropertyChangedBase("LogoURL");
                PropertyChangedBase("ImageSource");
            }
        }

        /// <summary>
        /// Returns an empty BitmapImage for a null or empty URL and a loaded image for a valid
        /// absolute URL. When loading fails it returns DependencyProperty.UnsetValue, so the
        /// binding uses its fallback value.
        /// </summary>
        public object ImageSource
        {
            get
            {
                if (Olbwebsite.logoURL == null || Olbwebsite.logoURL == "")
                {
                    return new BitmapImage();
                }

                var image = new BitmapImage();
                try
                {
                    image.BeginInit();
                    // OnLoad reads the whole image during EndInit. IgnoreImageCache makes a
                    // replaced image at the same URL be fetched again instead of served from the
                    // cache.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                    // UriKind.Absolute makes a relative path such as logo.png throw here, which
                    // lands in the catch below.
                    image.UriSource = new Uri(Olbwebsite.logoURL, UriKind.Absolute);
                    image.EndInit();
                }
                catch
                {
                    if (Olbwebsite.logoURL != null)
                        ErreurURL = "Impossible de récupérer l'image / Vérifier si l'url est disponible";
                    return DependencyProperty.UnsetValue;
                }
                return image;

            }
        }

        /// <summary>
        /// Quick save from the page switcher. The country is the one selected on screen ("FR" while
        /// none is).
        /// </summary>
        private void SaveExecute()
        {
            CyvelixLog.Info("Sauvegarde des JSon cabinet et site web");
            // The results are only logged; this path never changes CheckSave.
            bool resultSite = WebSiteManager.SaveWebsite(Olbwebsite);

            CyvelixLog.Info("Sauvegarde du site : "+ resultSite);

            bool resultCabinet = CabinetManager.SaveInfoCabinet(NameCabinet, Olbwebsite , IndexSelectedPays?.Country ?? "FR");

            CyvelixLog.Info("Sauvegarde du cabinet : "+ resultCabinet);
        }
        #endregion

        #region Save website

        public ICommand SaveWebsite
        {
            get
            {
                return new RelayCommand(SaveWebsiteExecute, CanSaveWebsiteExecute);
            }
        }

        /// <summary>
        /// Runs as the command's CanExecute, so WPF calls it on each requery and ErreurURL updates
        /// live. Checks run in order and the first failure wins: empty name, no colour chosen in
        /// the control, then a '/' or '\' in the name. For example "Cabinet A/B" passes the first
        /// two checks and stops at the third. Passing clears ErreurURL.
        /// </summary>
        bool CanSaveWebsiteExecute()
        {
            if (NameCabinet == "")
            {
                ErreurURL = "Veuillez renseigner le nom du cabinet";
                return false;
            }
            if (UCConfigWebSite.selectedColor() == null)
            {
                ErreurURL = "Veuillez renseigner une couleur";
                return false;
            }
            if (NameCabinet.Contains('/') || NameCabinet.Contains('\\'))
            {
                ErreurURL = "Le caractère '/' n'est pas autorisé";
                return false ;
            }
            ErreurURL = "";
            return true;

        }

        async void SaveWebsiteExecute()
        {
            // The colour index goes to the user settings and the colour itself into the website
            // model. Both are skipped unless the control has a selected index and a colour.
            if (UCConfigWebSite.selectedIndex() != -1 && UCConfigWebSite.selectedColor() != null)
            {
                Settings.Default.Color = UCConfigWebSite.selectedIndex();
                Olbwebsite.colour = UCConfigWebSite.selectedColor();
                Settings.Default.Save();
            }

            bool resultSite = WebSiteManager.SaveWebsite(Olbwebsite);

            // The stored country is the Country of the ListPays entry whose CountryFriendly
            // matches the selected one.
            bool resultCabinet = CabinetManager.SaveInfoCabinet(NameCabinet, Olbwebsite, ListPays.First(i => i.CountryFriendly == IndexSelectedPays.CountryFriendly).Country);

            // The reasons of this page are the booking site's (JULIEMAILAPP), the ones read back by getBookingreasonsGeneral.
            ListBooking.ToList().ForEach(b => b.dayMiddle = DayMiddle.JULIEMAILAPP);
            bool resultGeneral = BookingreasonsManager.SaveGeneraltoJson(ListBooking.ToList());


            // The indicator turns visible only if the website, cabinet and reasons saves all
            // returned true.
            if (resultSite && resultCabinet && resultGeneral)
            {
                CheckSave = Visibility.Visible;

            }
            else
            {
                CheckSave = Visibility.Hidden;
            }
            // The structure is fetched before the remote creation steps run.
            GetStrucuture();
            // The remote creation runs on the thread pool and is awaited, so the UI thread stays
            // free while it works.
            await Task.Run(async () =>
            {
                await CreateSiteAndReason();
            });
            // Boot is set to true after the first save pass, whatever the save results were.
            if (!Settings.Default.Boot)
            {
                Settings.Default.Boot = true;
                Settings.Default.Save();
            }
        }

        public CountryCode IndexSelectedPays
        {
            get
            {
                return _IndexSelectedPays;
            }

            set
            {
                _IndexSelectedPays = value;
                PropertyChangedBase("IndexSelectedPays");
            }
        }
        public ObservableCollection<CountryCode> ListPays
        {
            get
            {
                return _ListPays;
            }

            set
            {
                _ListPays = value;
                PropertyChangedBase("ListPays");
            }
        }

        /// <summary>
        /// Builds ListPays from CountryCode.ListCountry, then picks the country from the cabinet
        /// postcode. A postcode above 96000 is matched by its first three digits to an overseas
        /// entry: 97411 gives "974" and selects RE. A higher postcode with another prefix, such as
        /// 98000, selects nothing. Other postcodes use the cabinet's country code, or FR when there
        /// is none. Any exception, such as int.Parse on a non-numeric postcode, is logged and ends
        /// the method.
        /// </summary>
        public void determinerCountryCode()
        {
            try
            {
                  _ListPays = new ObservableCollection<CountryCode>(CountryCode.ListCountry);
                  if (infoCabinet?.postcode != null && int.Parse(infoCabinet?.postcode) > 96000)
                  {
                      switch (infoCabinet?.postcode.Substring(0, 3))
                      {
                          case "971":
                              IndexSelectedPays = _ListPays.First(i => i.Country == "GP");
                              break;
                          case "972":
                              IndexSelectedPays = _ListPays.First(i => i.Country == "MQ");
                              break;
                          case "973":
                              IndexSelectedPays = _ListPays.First(i => i.Country == "GF");
                              break;
                          case "974":
                              IndexSelectedPays = _ListPays.First(i => i.Country == "RE");
                              break;
                          case "975":
                              IndexSelectedPays = _ListPays.First(i => i.Country == "PM");
                              break;
                          case "976":
                              IndexSelectedPays = _ListPays.First(i => i.Country == "PF");
                              break;
                          default:
                              break;
                      }
                  }
                  else
                  {
                      IndexSelectedPays = _ListPays.First(i => i.Country == (infoCabinet?.countryCode ?? "FR"));
                  }
                // Copies the selected country back into the in-memory cabinet info.
                infoCabinet.countryCode = IndexSelectedPays.Country;
            }
            catch (Exception e)
            {
                CyvelixLog.Error("plantage lors de la determination du code postal",e);
            }
        }
        #endregion

        /// <summary>
        /// Falls back to the default name when the cabinet info or its name is null or the name is
        /// empty, so NameCabinet is not empty after this runs.
        /// </summary>
        public void determinerNameCabinet()
        {
            NameCabinet = infoCabinet?.name ?? "Cabinet dentaire.";
            if (NameCabinet == "")
            {
                NameCabinet = "Cabinet dentaire.";
            }
        }
        public string NameCabinet
        {
            get
            {
                return nameCabinet;
            }

            set
            {
                nameCabinet = value;
                CheckSave = Visibility.Hidden;
                PropertyChangedBase("NameCabinet");
            }
        }
        public string ErreurURL
        {

            get
            {
                return erreurURL;
            }

            set
            {
                erreurURL = value;
                PropertyChangedBase("ErreurURL");
            }
        }



        #region Informations website 
        public string PracticeBlurb
        {
            get
            {
                return Olbwebsite.practiceBlurb;
            }
            set
            {
                Olbwebsite.practiceBlurb = value;
                CheckSave = Visibility.Hidden;
                PropertyChangedBase("practiceBlurb");
            }
        }

        /// <summary>
        /// Replacing the whole model resets CheckSave. LogoURL and PracticeBlurb read and write
        /// through whichever instance is current.
        /// </summary>
        public Olbwebsite Olbwebsite
        {
            get
            {
                return olbwebsite;
            }

            set
            {
                olbwebsite = value;
                CheckSave = Visibility.Hidden;
                PropertyChangedBase("Olbwebsite");
            }
        }

        #endregion
        /// <summary>
        /// Create the website and the reasons
        /// </summary>
        async Task CreateSiteAndReason()
        {
           try
            {
                // The site step runs first, and its result only controls a log line; the reasons
                // step runs even when it returns false. An exception from either step skips
                // whatever remains and is logged.
                bool siteCreated = BootManager.CreateWebSiteExecute();
                CyvelixLog.Info("Création du site");
                if (siteCreated)
                { CyvelixLog.Info("Le site a été crée avec succés"); }
                CyvelixLog.Info("Création des raisons");
                if(BootManager.CreateReasonExecute())
                {
                    CyvelixLog.Info("Les raisons ont étés crées avec succés");
                }
            }
            catch (Exception e)
            {
                CyvelixLog.Error("Impossible de créer les raisons", e);
            }

        }

        /// <summary>
        /// Purge everything about the site web 
        /// </summary>
        private void PurgeSite()
        {
            try
            {
                // Provider ids run from "1" to N, where N is the practitioner count. For 3
                // practitioners the ids are "1", "2", "3"; for 0 the list is empty.
                Purge purge = new Purge();
                purge.id = CabinetManager.GetIdCabinet();
                purge.providers = new System.Collections.Generic.List<PurgeId>();
                for (int i = 1; i < PraticienManager.getNumberOfPraticien() + 1; i++)
                {
                    purge.providers.Add(new PurgeId() { id = i.ToString() });
                }
                RequestHelper.PurgeTime(purge);
            }
            catch (Exception e)
            {
                CyvelixLog.Error("Impossible de vider les horaires", e);

            }
        }

        /// <summary>
        /// Donwload all configuration in JSON
        /// </summary>
        private void GetStrucuture()
        {
            try
            {
                // The return value is not used here. A failure is logged and does not stop the
                // caller.
                StructureManager.getStructureJSON();
            }

            catch (Exception e)
            {
                CyvelixLog.Error("Impossible d'atteindre le site", e);
            }
        }

    }

}
