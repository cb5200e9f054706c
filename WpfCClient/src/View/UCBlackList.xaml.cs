/*
 * Binds the control to a new PatientViewModel and supplies navigation handlers, each of which
 * hands a freshly built view to Switcher.Switch. It also watches typing in the Actb box and shows
 * a tooltip until the text reaches three characters. Only the communication, history and blacklist
 * handlers catch exceptions: a failure while building the target view or fetching the mini-site
 * URL is logged, and the current view stays on screen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpfCClient.ViewModel;

namespace WpfCClient.View
{
    public partial class UCBlackList : UserControl
    {
        private PatientViewModel ViewModel;

        public UCBlackList()
        {
            InitializeComponent();
            // The view model is created after InitializeComponent and then set as DataContext, so
            // the XAML bindings resolve against this instance.
            ViewModel = new PatientViewModel();
            this.DataContext = ViewModel;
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
                // getStructureJSON is read at click time, so the QR view always receives the
                // current miniSiteUrl.
                Switcher.Switch(new UCQRCode(ManagerDAL.Manager.StructureManager.getStructureJSON().miniSiteUrl));
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Echec lors de la récupération de l'url", ex);
            }
        }

        private void Historique(object sender, RoutedEventArgs e)
        {
            try
            {
                Switcher.Switch(new UcRDV());
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Echec lors de la récupération de l'url", ex);
            }
        }


        private void BlackList(object sender, RoutedEventArgs e)
        {
            try
            {
                // Switching to a new UCBlackList rebuilds the view, and with it a new
                // PatientViewModel, instead of reusing this one.
                Switcher.Switch(new UCBlackList());
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Echec lors de la récupération de l'url", ex);
            }
        }

        /// <summary>
        /// Example: with "ab" in the box and "c" being typed, 2 + 1 = 3, so the tooltip closes.
        /// </summary>
        private void textinput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // The tooltip opens while the text, including the incoming characters, is shorter
            // than 3 characters, and closes once it reaches that length.
            if (Actb.Text.Length + e.Text.Length < 3)
            {
                ((ToolTip)Actb.ToolTip).Content = "Au moins 3 caractères";
                ((ToolTip)Actb.ToolTip).IsOpen = true;
            }
            else
            {
                ((ToolTip)Actb.ToolTip).IsOpen = false;
            }
        }
    }
}
