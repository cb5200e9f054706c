/*
 * Header menu behaviour: an about dialog, help dialogs, and two reset actions behind Yes/No/Cancel
 * confirmations. One reset sends a purge of opening hours to the server and the other clears local
 * preferences. When the control loads and UpdateManager reports a new version, the help image is
 * hidden and TxtEllipse is pulsed by a storyboard kept in field s. Opening help through TxtEllipse
 * writes the current version to the registry and stops that storyboard. The s field is the only
 * state shared between handlers, and it is null unless Loaded has built the animation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using Cyvelix.Core.Diagnostic;
using JsonModel;
using ManagerDAL;
using ManagerDAL.Helpers;
using Manager = ManagerDAL.Manager;
using MessageBox = System.Windows.MessageBox;

namespace WpfCClient.View
{
    /// <summary>
    /// Interaction logic for UCHeader.xaml
    /// </summary>
    public partial class UCHeader
    {
        /// <summary>
        /// Set only in UserControl_Loaded when a new version is detected, so it stays null
        /// otherwise; TxtEllipse_MouseLeftButtonDown checks for that.
        /// </summary>
        private Storyboard s;
        public UCHeader()
        {
            InitializeComponent();
            // The badge stays hidden until UserControl_Loaded decides that a new version exists.
            TxtEllipse.Visibility = System.Windows.Visibility.Hidden;
        }

       

        private void Apropos(object sender, RoutedEventArgs e)
        {
            try
            {
                UCAPropos wind = new UCAPropos();
                wind.ShowDialog();
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Echec lors de la récupération de l'url", ex);
            }
        }

        private void RazSite(object sender, RoutedEventArgs e)
        {
           // Only Yes proceeds; No and Cancel both fall through to the empty else and change
           // nothing.
           var result =  MessageBox.Show("Etes-vous sur de vouloir réinitialiser les horaires ?", "Confirmation", MessageBoxButton.YesNoCancel);
           if (result == MessageBoxResult.Yes)
           {
               try
               {
                   Purge pr = new Purge();
                   // The purge request holds the cabinet id plus one PurgeId for each
                   // practitioner.
                   pr.id = ManagerDAL.Manager.CabinetManager.GetIdCabinet();
                   pr.providers = new List<PurgeId>();
                   
                   // The count comes from getNumberOfPraticien, while each id is read from
                   // GetAllPraticiens()[i], so both must describe the same list. With three
                   // practitioners, providers ends up with three entries.
                   for (int i = 0; i < ManagerDAL.Manager.PraticienManager.getNumberOfPraticien(); i++)
                   {
                       PurgeId pi = new PurgeId();
                       pi.id = Manager.PraticienManager.GetAllPraticiens()[i].id;
                       pr.providers.Add(pi);
                   }
                   // A confirmation appears only when PurgeTime returns true; a false result shows
                   // nothing, and any exception is logged.
                   var p = RequestHelper.PurgeTime(pr);
                   if (p == true)
                   {
                       MessageBox.Show("Les horaires de votre site ont étés initialisés");
                   }
               }
               catch (Exception ex)
               {
                   Cyvelix.Core.Diagnostic.CyvelixLog.Error("Impossible de vider les horaires", ex);
               }
           }
            else
           {
              
           }
        }

        private void RazPreference(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("Etes-vous sur de vouloir supprimer les préférences de votre application?", "Confirmation", MessageBoxButton.YesNoCancel);
            if (result == MessageBoxResult.Yes)
            {
                // A success message appears only when RazJson returns true; otherwise nothing is
                // shown.
                if(DependManager.RazJson()== true)
                {
                    MessageBox.Show("Les préference de votre application ont étés initialisés");
                    return;
                }
            }
            else
            {

            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Opens help with false, unlike the new-version badge handler, which passes true.
                UCHelp wind = new UCHelp(false);
                wind.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("L'aide n'a pas été trouvée.");
                CyvelixLog.Error("Erreur a la mise à jour de l'utilisateur" + ex);
            }
        }


        public void getNewVersion()
        {
        }
       
        private void TxtEllipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Brings back the help image that UserControl_Loaded hid when it showed the badge.
                ImageHelp.Visibility = Visibility.Visible;
                UCHelp wind = new UCHelp(true);
                wind.ShowDialog();
                //Changement du fichier de version dans les regedit
                UpdateManager.SetVersionInRegedit(UpdateManager.VersionCurrent.ToString());
                // When no new version was detected at load, s is null, so only the registry
                // version is written.
                if (s != null)
                {
                    s.Stop();
                    TxtEllipse.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("L'aide n'a pas été trouvée.");
                CyvelixLog.Error("L'aide n'a pas été trouvée" + ex);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The version check runs on every Loaded event; without a new version, the image and
            // badge keep their initial visibility.
            if (UpdateManager.IsNewVersion() == true)
            {
                try
                {
                    ImageHelp.Visibility = Visibility.Hidden;
                    TxtEllipse.Visibility = Visibility.Visible;
                    // This one name serves as the storyboard's Name, as its registration in this
                    // control's name scope, and as the resource key below.
                    string animationName = "StoryBegin"; // defines the begin animation to launch later

                    var begin = new BeginStoryboard();

                    this.s = new Storyboard();     // store the animation
                    s.Name = animationName;

                    s.SetValue(Storyboard.TargetPropertyProperty,new PropertyPath("(Opacity)"));  // which property to change
                    s.SetValue(Storyboard.TargetNameProperty, this.TxtEllipse.Name);  // which target to change

                    // If Loaded fires again on the same instance, the name and the resource key
                    // are already taken and the exception goes to the catch below.
                    this.RegisterName(s.Name, s);         


                    // set up a 0 to 1 animation
                    DoubleAnimation fade = new DoubleAnimation(0.0, 1, new Duration(TimeSpan.FromSeconds(2)));
                    // The opacity goes from 0 to 1 over 2 seconds and then restarts at 0 without
                    // reversing. It repeats until s.Stop is called from the badge's help handler.
                    fade.RepeatBehavior = RepeatBehavior.Forever;
                    s.Children.Add(fade);   // add this animation to our storyboard

                    begin.Storyboard = s; // we need to start the storyboard

                    this.Resources.Add(animationName, begin);  // store these resoources

                    // The storyboard's Name, TargetName and TargetProperty were all set before
                    // Begin, so it starts on TxtEllipse's opacity.
                    s.Begin();
                }
                catch (Exception ex)
                {
                    CyvelixLog.Error("Plantage dans la fonction d'animation", ex);
                }
            }
        }
    }
}
