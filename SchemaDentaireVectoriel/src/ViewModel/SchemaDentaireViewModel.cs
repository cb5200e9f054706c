/*
 * Holds the upper and lower tooth lists for a dental chart and updates per-tooth flags from lists
 * of tooth numbers. Each list is built lazily from a fixed number array on the first read of its
 * property, so the Set methods work even before any binding has read them. Each Set method copies
 * both lists and sets one flag on every Dent. It then replaces both collections with new ones
 * holding the same Dent objects and raises PropertyChanged for both property names.
 */
using GalaSoft.MvvmLight;
using SchemaDentaireVectoriel.Model;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace SchemaDentaireVectoriel.ViewModel
{
    public class SchemaDentaireViewModel : ViewModelBase
    {
        /// <summary>
        /// Stays null until the first read of LDentsMaxillaire fills it.
        /// </summary>
        private ObservableCollection<Dent> _LDentsMaxillaire;

        public ObservableCollection<Dent> LDentsMaxillaire
        {
            get
            {
                if (_LDentsMaxillaire == null)
                    InitDentsMaxillaire();
                return _LDentsMaxillaire;
            }
            // Assigning raises no notification; the Set methods raise it themselves after
            // assigning. Assigning null makes the next read rebuild sixteen fresh teeth with
            // default flags: Selectionnable true, the others false.
            set
            {
                _LDentsMaxillaire = value;
            }
        }

        private ObservableCollection<Dent> _LDentsMandibule;

        public ObservableCollection<Dent> LDentsMandibule
        {
            get
            {
                if (_LDentsMandibule == null)
                    InitDentsMandibule();
                return _LDentsMandibule;
            }
            set
            {
                _LDentsMandibule = value;
            }
        }


        /// <summary>
        /// The order of these arrays is the order of the teeth in the collections, e.g. 18 down to
        /// 11, then 21 up to 28.
        /// </summary>
        int[] _ArcadeMaxillaireNumeros = new int[] { 18, 17, 16, 15, 14, 13, 12, 11, 21, 22, 23, 24, 25, 26, 27, 28 };
        int[] _ArcadeMandibuleNumeros = new int[] { 48, 47, 46, 45, 44, 43, 42, 41, 31, 32, 33, 34, 35, 36, 37, 38 };

        private void InitDentsMaxillaire()
        {
            _LDentsMaxillaire = new ObservableCollection<Dent>();
            foreach (int iNum in _ArcadeMaxillaireNumeros)
            {
                _LDentsMaxillaire.Add(new Dent() { Numero = iNum});
            }

        }

        private void InitDentsMandibule()
        {
            _LDentsMandibule = new ObservableCollection<Dent>();
            foreach (int iNum in _ArcadeMandibuleNumeros)
            {
                _LDentsMandibule.Add(new Dent() { Numero = iNum });
            }
        }

        /// <summary>
        /// Sets Absente on exactly the teeth whose numbers are in numAbs and clears it on all
        /// others. Numbers matching no tooth are ignored, and a null numAbs throws at Contains.
        /// </summary>
        public void SetDentsAbsentes(System.Collections.Generic.List<int> numAbs)
        {
            var Mandib = LDentsMandibule.ToList();
            var Max = LDentsMaxillaire.ToList();

            foreach (var t in Mandib)
            {
                t.Absente = numAbs.Contains(t.Numero);
            }
            foreach (var t in Max)
            {
                t.Absente = numAbs.Contains(t.Numero);
            }
            // Dent raises no change notification of its own, so handing bindings new collection
            // instances and raising PropertyChanged is how the view picks up the new flags.
            LDentsMaxillaire = new ObservableCollection<Dent>(Max);
            LDentsMandibule = new ObservableCollection<Dent>(Mandib);
            RaisePropertyChanged("LDentsMaxillaire");
            RaisePropertyChanged("LDentsMandibule");
        }

        /// <summary>
        /// With bToutes true, every tooth becomes selectable and numDents is not read, thanks to
        /// short-circuiting. Otherwise only listed numbers do, e.g. false with {11, 21} leaves 30
        /// of 32 teeth unselectable.
        /// </summary>
        public void SetDentsSelectionnables(bool bToutes,System.Collections.Generic.List<int> numDents)
        {
            var Mandib = LDentsMandibule.ToList();
            var Max = LDentsMaxillaire.ToList();

            foreach (var t in Mandib)
            {
                t.Selectionnable = bToutes || numDents.Contains(t.Numero);
            }
            foreach (var t in Max)
            {
                t.Selectionnable = bToutes || numDents.Contains(t.Numero); ;
            }
            LDentsMaxillaire = new ObservableCollection<Dent>(Max);
            LDentsMandibule = new ObservableCollection<Dent>(Mandib);
            RaisePropertyChanged("LDentsMaxillaire");
            RaisePropertyChanged("LDentsMandibule");
        }

        /// <summary>
        /// The inverse rule: with bToutes true, every tooth becomes unselectable without reading
        /// numDents. Otherwise listed teeth become unselectable and all others selectable.
        /// </summary>
        public void SetDentsNonSelectionnables(bool bToutes, System.Collections.Generic.List<int> numDents)
        {
            var Mandib = LDentsMandibule.ToList();
            var Max = LDentsMaxillaire.ToList();

            foreach (var t in Mandib)
            {
                t.Selectionnable = !bToutes && !numDents.Contains(t.Numero);
            }
            foreach (var t in Max)
            {
                t.Selectionnable = !bToutes && !numDents.Contains(t.Numero);
            }
            LDentsMaxillaire = new ObservableCollection<Dent>(Max);
            LDentsMandibule = new ObservableCollection<Dent>(Mandib);
            RaisePropertyChanged("LDentsMaxillaire");
            RaisePropertyChanged("LDentsMandibule");
        }

        /// <summary>
        /// Same rule as SetDentsSelectionnables, applied to Selectionnee. Selectionnable and
        /// Absente are not consulted, so an absent or unselectable tooth can still be marked
        /// selected.
        /// </summary>
        public void SetDentsSelectionnees(bool bToutes, System.Collections.Generic.List<int> numDents)
        {
            var Mandib = LDentsMandibule.ToList();
            var Max = LDentsMaxillaire.ToList();

            foreach (var t in Mandib)
            {
                t.Selectionnee = bToutes || numDents.Contains(t.Numero);
            }
            foreach (var t in Max)
            {
                t.Selectionnee = bToutes || numDents.Contains(t.Numero);
            }
            LDentsMaxillaire = new ObservableCollection<Dent>(Max);
            LDentsMandibule = new ObservableCollection<Dent>(Mandib);
            RaisePropertyChanged("LDentsMaxillaire");
            RaisePropertyChanged("LDentsMandibule");
        }

        public SchemaDentaireViewModel()
        {

        }
    }
}
