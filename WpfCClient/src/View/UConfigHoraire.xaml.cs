using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using JsonModel;
using ManagerDAL.Helpers;
using ManagerDAL.Manager;

namespace WpfCClient.View
{
    /// <summary>
    /// The week of the selected practitioner: opening ranges of each day (ListOpeningSlot{id}.json) and the
    /// reasons offered each half-day (ListBooking{id}.json, saved as they change).
    /// </summary>
    public partial class UConfigHoraire : UserControl
    {
        /// <summary>
        /// One day of the week being edited.
        /// </summary>
        public class Jour
        {
            public OpeningSlot Slot { get; set; }
            public string Nom { get { return CultureInfo.GetCultureInfo("fr-FR").DateTimeFormat.GetDayName(Slot.daysfWeek); } }
            public DayMiddle Matin { get; set; }
            public DayMiddle ApresMidi { get; set; }
            public ObservableCollection<Booking> Raisons { get; } = new ObservableCollection<Booking>();
        }

        private static readonly DayOfWeek[] Semaine = { DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday };

        /// <summary>
        /// The half-day the reasons picked in UCListreasons are added to.
        /// </summary>
        public static DayMiddle selectedDay;

        private static UConfigHoraire Instance;
        private List<Jour> _jours = new List<Jour>();
        private int _providerId;

        public UConfigHoraire()
        {
            InitializeComponent();
            Instance = this;
        }

        /// <summary>
        /// Loads the practitioner's week.
        /// </summary>
        public static void GetOpeningHourbyproviders(int providerId)
        {
            List<OpeningSlot> slots = OpeningSlotManager.GetOpeningSlotinJson(providerId);
            List<Booking> raisons = BookingreasonsManager.getBookingreasons(providerId) ?? new List<Booking>();
            Instance._providerId = providerId;
            Instance._jours = Semaine.Select((day, i) =>
            {
                var jour = new Jour
                {
                    Slot = slots.FirstOrDefault(s => s.daysfWeek == day) ?? new OpeningSlot { daysfWeek = day },
                    // DayMiddle lists each day's morning, then its afternoon, from Monday on.
                    Matin = DayMiddle.LundiMatin + 2 * i,
                    ApresMidi = DayMiddle.LundiApresMidi + 2 * i
                };
                if (jour.Slot.ListOpening == null)
                    jour.Slot.ListOpening = new List<LapsSlot>();
                foreach (Booking b in raisons.Where(r => r.dayMiddle == jour.Matin || r.dayMiddle == jour.ApresMidi))
                    jour.Raisons.Add(b);
                return jour;
            }).ToList();
            Instance.ListJours.ItemsSource = Instance._jours;
        }

        /// <summary>
        /// The days that have opening ranges.
        /// </summary>
        public static IEnumerable<OpeningSlot> GetHoraire()
        {
            return Instance._jours.Select(j => j.Slot).Where(s => s.ListOpening.Count > 0);
        }

        /// <summary>
        /// Adds a reason to the half-day it names (its dayMiddle).
        /// </summary>
        public static void Addreasons(Booking booking)
        {
            Jour jour = Instance._jours.FirstOrDefault(j => j.Matin == booking.dayMiddle || j.ApresMidi == booking.dayMiddle);
            if (jour == null)
                return;
            booking.Actif = true;
            jour.Raisons.Add(booking);
            Instance.SaveRaisons();
        }

        private void SaveRaisons()
        {
            BookingreasonsManager.SavetoJson(_jours.SelectMany(j => j.Raisons).ToList(), _providerId);
        }

        private void AjouterMotif(object sender, RoutedEventArgs e)
        {
            if (_jours.Count == 0)
                return;
            selectedDay = (DayMiddle)((Button)sender).Tag;
            UConfigPraticien.OpenListreasons();
        }

        private void RetirerMotif(object sender, RoutedEventArgs e)
        {
            var booking = (Booking)((Button)sender).DataContext;
            foreach (Jour jour in _jours)
                jour.Raisons.Remove(booking);
            SaveRaisons();
        }
    }
}
