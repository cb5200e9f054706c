/*
 * Tests Dent and SchemaDentaireViewModel. A Dent derives Quadrant, Arcade and Sextant from its
 * Numero. The view model holds the Maxillaire and Mandibule lists in display order, and its Set*
 * methods rewrite them. Each Set* test subscribes to PropertyChanged before calling, then checks
 * which teeth carry the flag, how many events were raised, and that a true all-flag overrides the
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using SchemaDentaireVectoriel.Model;
using SchemaDentaireVectoriel.ViewModel;
using Xunit;

namespace Wpf.Tests
{
    public class SchemaDentaireTests
    {
        /// <summary>
        /// Builds a throwaway Dent only to read its Sextant, so the table in the next test can map
        /// numbers straight to sextants.
        /// </summary>
        static int Sextant(int numero) => new Dent { Numero = numero }.Sextant;

        [Fact]
        public void Dent_GivesArcadeQuadrantAndSextant()
        {
            var d36 = new Dent { Numero = 36 };
            // Quadrant is the tens value of the number, so 36 gives 30. Arcade is 1 for 27 and 2
            // for 36.
            Assert.Equal(30, d36.Quadrant);
            Assert.Equal(2, d36.Arcade);
            Assert.Equal(1, new Dent { Numero = 27 }.Arcade);
            // Pairs read 14→3, 13 and 23→4, 24→5, 34→6, 33 and 43→7, and 44→8. The number 51 is
            // not among those the view model builds, and it gives 0.
            Assert.Equal(new[] { 3, 4, 4, 5, 6, 7, 7, 8, 0 },
                new[] { 14, 13, 23, 24, 34, 33, 43, 44, 51 }.Select(Sextant));
        }

        // Each Set* call rewrites the state of all 32 teeth, hands the view new collections
        // and raises both list properties.
        static List<string> Raised(SchemaDentaireViewModel vm)
        {
            // Names are recorded in the order the events fire, so tests can check both order and
            // count.
            var raised = new List<string>();
            vm.PropertyChanged += (s, e) => raised.Add(e.PropertyName);
            return raised;
        }

        static IEnumerable<Dent> Toutes(SchemaDentaireViewModel vm) => vm.LDentsMaxillaire.Concat(vm.LDentsMandibule);

        [Fact]
        public void ViewModel_HoldsBothArchesInDisplayOrder()
        {
            var vm = new SchemaDentaireViewModel();
            // Maxillaire runs from 18 down to 11, then from 21 up to 28. Mandibule runs from 48
            // down to 41, then from 31 up to 38.
            Assert.Equal(new[] { 18, 17, 16, 15, 14, 13, 12, 11, 21, 22, 23, 24, 25, 26, 27, 28 }, vm.LDentsMaxillaire.Select(d => d.Numero));
            Assert.Equal(new[] { 48, 47, 46, 45, 44, 43, 42, 41, 31, 32, 33, 34, 35, 36, 37, 38 }, vm.LDentsMandibule.Select(d => d.Numero));
            // A new view model starts with every tooth selectable, present and unselected.
            Assert.All(Toutes(vm), d => Assert.True(d.Selectionnable && !d.Absente && !d.Selectionnee));
        }

        [Fact]
        public void SetDentsAbsentes_ReplacesTheAbsentTeeth()
        {
            var vm = new SchemaDentaireViewModel();
            var raised = Raised(vm);
            // Keeps the old reference to prove the call swapped in a new collection instead of
            // editing the old one.
            var avant = vm.LDentsMaxillaire;
            vm.SetDentsAbsentes(new List<int> { 18, 36 });
            // Results come out in Maxillaire-then-Mandibule order, which is why 18 comes before
            // 36.
            Assert.Equal(new[] { 18, 36 }, Toutes(vm).Where(d => d.Absente).Select(d => d.Numero));
            Assert.NotSame(avant, vm.LDentsMaxillaire);
            Assert.Equal(new[] { "LDentsMaxillaire", "LDentsMandibule" }, raised);

            // A second call replaces the first set rather than adding to it, so 18 and 36 are no
            // longer absent.
            vm.SetDentsAbsentes(new List<int> { 11 });
            Assert.Equal(new[] { 11 }, Toutes(vm).Where(d => d.Absente).Select(d => d.Numero));
        }

        [Fact]
        public void SetDentsSelectionnables_KeepsOnlyTheListedTeethUnlessAll()
        {
            var vm = new SchemaDentaireViewModel();
            var raised = Raised(vm);
            vm.SetDentsSelectionnables(false, new List<int> { 11, 46 });
            Assert.Equal(new[] { 11, 46 }, Toutes(vm).Where(d => d.Selectionnable).Select(d => d.Numero));
            // One call raises two events, one per list property.
            Assert.Equal(2, raised.Count);
            // With the all flag true the empty list is ignored and every tooth becomes selectable.
            vm.SetDentsSelectionnables(true, new List<int>());
            Assert.All(Toutes(vm), d => Assert.True(d.Selectionnable));
        }

        [Fact]
        public void SetDentsNonSelectionnables_BlocksTheListedTeethOrAll()
        {
            var vm = new SchemaDentaireViewModel();
            var raised = Raised(vm);
            vm.SetDentsNonSelectionnables(false, new List<int> { 21, 31 });
            Assert.Equal(new[] { 21, 31 }, Toutes(vm).Where(d => !d.Selectionnable).Select(d => d.Numero));
            Assert.Equal(2, raised.Count);
            // With the all flag true every tooth is blocked, not only 21.
            vm.SetDentsNonSelectionnables(true, new List<int> { 21 });
            Assert.All(Toutes(vm), d => Assert.False(d.Selectionnable));
        }

        [Fact]
        public void SetDentsSelectionnees_ReplacesTheSelectionUnlessAll()
        {
            var vm = new SchemaDentaireViewModel();
            var raised = Raised(vm);
            vm.SetDentsSelectionnees(false, new List<int> { 14, 44 });
            // The second call replaces the selection of 14 and 44 rather than merging with it.
            vm.SetDentsSelectionnees(false, new List<int> { 15 });
            Assert.Equal(new[] { 15 }, Toutes(vm).Where(d => d.Selectionnee).Select(d => d.Numero));
            // Two calls raise four events, two per call.
            Assert.Equal(4, raised.Count);
            vm.SetDentsSelectionnees(true, new List<int>());
            Assert.All(Toutes(vm), d => Assert.True(d.Selectionnee));
        }
    }
}
