/*
 * Holds a fixed registry of sixteen named colours, each with a position index and an integer
 * value. The list is built from an iterator on first access and cached in a static field. Callers
 * look colours up by Value or by Name and use Index as a bit position, so indexes 0 to 15 fit a
 * 16-bit code.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaSyncProviderServices.Helpers
{
    /// <summary>
    /// Index is the bit position used in CyvelixTypeActe codes, and Name is the lookup key in
    /// ActeDataContract.
    /// </summary>
    public class CyvelixColor
    {
        /// <summary>
        /// Null until CyvelixRegisteredColors is first read.
        /// </summary>
        private static List<CyvelixColor> _cyvelixRegisteredColors;

        public int Index { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Lookups against a model's Couleur compare this integer exactly, so an unregistered shade
        /// matches nothing.
        /// </summary>
        public int Value { get; set; }

        public static List<CyvelixColor> CyvelixRegisteredColors
        {
            get
            {
                // ToList materializes the iterator once, so later reads share the same instances
                // and Index order. Without it, each enumeration would create new objects.
                _cyvelixRegisteredColors = _cyvelixRegisteredColors ?? RegisterColors().ToList();
                return _cyvelixRegisteredColors;
            }
        }

        private static IEnumerable<CyvelixColor> RegisterColors()
        {
            // Starts at -1 so the first pre-increment yields 0. Indexes follow yield order, from
            // Noir at 0 to Blanc at 15.
            int index = -1;

            yield return new CyvelixColor { Index = ++index, Name = "Noir", Value = 0 };
            yield return new CyvelixColor { Index = ++index, Name = "Rouge", Value = 0x800000 };
            yield return new CyvelixColor { Index = ++index, Name = "Vert", Value = 0x8000 };
            yield return new CyvelixColor { Index = ++index, Name = "Maron", Value = 0x808000 };
            yield return new CyvelixColor { Index = ++index, Name = "Bleu", Value = 0x80 };
            yield return new CyvelixColor { Index = ++index, Name = "Magenta", Value = 0x800080 };
            yield return new CyvelixColor { Index = ++index, Name = "Cyan", Value = 0x008080 };
            yield return new CyvelixColor { Index = ++index, Name = "Gris", Value = 0x808080 };
            yield return new CyvelixColor { Index = ++index, Name = "Gris clair", Value = 0xC0C0C0 };
            yield return new CyvelixColor { Index = ++index, Name = "Rouge clair", Value = 0xFF0000 };
            yield return new CyvelixColor { Index = ++index, Name = "Vert clair", Value = 0xFF00 };
            yield return new CyvelixColor { Index = ++index, Name = "Jaune", Value = 0xFFFF00 };
            yield return new CyvelixColor { Index = ++index, Name = "Bleu clair", Value = 0xFF };
            yield return new CyvelixColor { Index = ++index, Name = "Magenta clair", Value = 0xFF00FF };
            yield return new CyvelixColor { Index = ++index, Name = "Cyan clair", Value = 0x00FFFF };
            yield return new CyvelixColor { Index = ++index, Name = "Blanc", Value = 0xFFFFFF };
        }
    }
}
