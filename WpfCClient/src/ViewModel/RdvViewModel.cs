using System.Collections.Generic;
using System.Linq;
using JsonModel;
using ManagerDAL.Manager;
using WpfCClient.Helper;

namespace WpfCClient.ViewModel
{
    /// <summary>
    /// The history of the online appointments (HistoriqueRDV.json), all of them or one practitioner's.
    /// </summary>
    public class RdvViewModel : ViewModelBase
    {
        public const string Tous = "Tous les praticiens";

        private readonly List<AppointmentsHisto> _all;
        private string _filtre = Tous;

        public RdvViewModel()
        {
            _all = AppointementManager.GetHistoriqueAppointementAll() ?? new List<AppointmentsHisto>();
            ListFiltre = new[] { Tous }.Concat(_all.Select(a => a.provider).Distinct().OrderBy(p => p)).ToList();
        }

        /// <summary>
        /// The practitioners found in the history, after "all".
        /// </summary>
        public List<string> ListFiltre { get; private set; }

        public string Filtre
        {
            get { return _filtre; }
            set
            {
                _filtre = value;
                PropertyChangedBase("Filtre");
                PropertyChangedBase("ListRdv");
            }
        }

        public List<AppointmentsHisto> ListRdv
        {
            get { return _filtre == Tous ? _all : _all.Where(a => a.provider == _filtre).ToList(); }
        }
    }
}
