using System;
using System.Windows;
using System.Windows.Controls;
using JsonModel;
using WpfCClient.ViewModel;

namespace WpfCClient.View
{
    /// <summary>
    /// The practitioners' page: the practitioner, its planning and week (UConfigHoraire), and the reason
    /// picker (UCListreasons) shown for a half-day.
    /// </summary>
    public partial class UConfigPraticien : UserControl
    {
        private static UConfigPraticien Instance;
        private ConfigPraticienViewModel viewModel;

        public UConfigPraticien()
        {
            InitializeComponent();
            Instance = this;
            viewModel = new ConfigPraticienViewModel();
            DataContext = viewModel;
        }

        /// <summary>
        /// Shows the reasons of the site, for the half-day UConfigHoraire.selectedDay.
        /// </summary>
        internal static void OpenListreasons()
        {
            Instance.ListReasons.ListRaison.ItemsSource = Instance.ListReasons.getListreasons();
            Instance.PanelListreasons.Visibility = Visibility.Visible;
        }

        public static void CloseListreasons()
        {
            Instance.PanelListreasons.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the practitioner's changed name or image in the list.
        /// </summary>
        public static void UpdateList(Providers p)
        {
            Instance.ListPraticiens.Items.Refresh();
        }

        private void Label_WebSite(object sender, RoutedEventArgs e)
        {
            Switcher.Switch(new UCConfigWebSite());
        }

        private void Label_Horaire(object sender, RoutedEventArgs e)
        {
            Switcher.Switch(new UConfigPraticien());
        }

        private void Label_Communiquer(object sender, RoutedEventArgs e)
        {
            try
            {
                Switcher.Switch(new UCQRCode(ManagerDAL.Manager.StructureManager.getStructureJSON().miniSiteUrl));
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Echec lors de la récupération de l'url", ex);
                Switcher.Switch(new UCQRCode("Inconnu"));
            }
        }

        private void Historique(object sender, RoutedEventArgs e)
        {
            Switcher.Switch(new UcRDV());
        }

        private void BlackList(object sender, RoutedEventArgs e)
        {
            Switcher.Switch(new UCBlackList());
        }
    }
}
