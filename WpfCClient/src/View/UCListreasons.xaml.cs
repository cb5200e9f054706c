/*
 * Shows a list of booking reasons for the user to pick from. A double-click takes each selected
 * Booking, sets its dayMiddle to UConfigHoraire.selectedDay and passes it to
 * UConfigHoraire.Addreasons. It then hides the list through UConfigPraticien.CloseListreasons and
 * clears the selection, whether or not adding failed.
 */
using JsonModel;
using ManagerDAL;
using Manager = ManagerDAL.Manager;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Cyvelix.Core;
using Cyvelix.Core.Diagnostic;

namespace WpfCClient.View
{
    /// <summary>
    /// Logique d'interaction pour UCListreasons.xaml
    /// </summary>
    public partial class UCListreasons : UserControl
    {
        public UCListreasons()
        {
            InitializeComponent();
            
        }

        public List<Booking> getListreasons()
        {
            
            // The reasons come from BookingreasonsManager.getBookingreasonsGeneral and are
            // returned unchanged.
            List<Booking> liste = Manager.BookingreasonsManager.getBookingreasonsGeneral();
            
            return liste;
            
        }
        private void clearListSelected()
        {
                // Clearing the selection means the next time the list opens, no earlier picks are
                // still selected.
                ListRaison.SelectedItems.Clear();
        }
        private void Close(object sender, RoutedEventArgs e)
        {
            UConfigPraticien.CloseListreasons();
            clearListSelected();

        }

        

        private void ListView_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // With nothing selected, nothing is added, but the list still closes below.
                if (ListRaison.SelectedItems.Count > 0)
                {
                    // Each item is cast to Booking, so a non-Booking item throws; the catch logs
                    // it.
                    foreach (var reason in ListRaison.SelectedItems)
                    {
                        // Assign the selected day to the Booking object before adding it

                        ((Booking)reason).dayMiddle = UConfigHoraire.selectedDay;
                        
                        // Call the method to add the reason
                        UConfigHoraire.Addreasons((Booking)reason);

                    }

                }

                    }
            catch (Exception ex)
            {
                UConfigPraticien.CloseListreasons();
                clearListSelected();
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Impossible d'ajouter les raisons", ex);
            }
             
                
                // Reached after both success and a caught failure, so the list always ends hidden
                // and cleared.
                UConfigPraticien.CloseListreasons();
                clearListSelected();
           
        }
    }
}
