/*
 * Chooses the WPF data template to draw for a Dent, based on its tooth number. Thirty-two template
 * properties, one per number 11–18, 21–28, 31–38 and 41–48, are filled by whoever configures the
 * selector. SelectTemplate then maps the item's Numero to the matching property.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SchemaDentaireVectoriel.Model;

namespace SchemaDentaireVectoriel.ViewModel
{
    public class DentSchematiqueDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each property serves exactly one tooth number; if it is left unset, SelectTemplate
        /// returns null for that tooth.
        /// </summary>
        public DataTemplate DT18 { get; set; }
        public DataTemplate DT17 { get; set; }
        public DataTemplate DT16 { get; set; }
        public DataTemplate DT15 { get; set; }
        public DataTemplate DT14 { get; set; }
        public DataTemplate DT13 { get; set; }
        public DataTemplate DT12 { get; set; }
        public DataTemplate DT11 { get; set; }

        public DataTemplate DT21 { get; set; }
        public DataTemplate DT22 { get; set; }
        public DataTemplate DT23 { get; set; }
        public DataTemplate DT24 { get; set; }
        public DataTemplate DT25 { get; set; }
        public DataTemplate DT26 { get; set; }
        public DataTemplate DT27 { get; set; }
        public DataTemplate DT28 { get; set; }

        public DataTemplate DT48 { get; set; }
        public DataTemplate DT47 { get; set; }
        public DataTemplate DT46 { get; set; }
        public DataTemplate DT45 { get; set; }
        public DataTemplate DT44 { get; set; }
        public DataTemplate DT43 { get; set; }
        public DataTemplate DT42 { get; set; }
        public DataTemplate DT41 { get; set; }
        
        public DataTemplate DT31 { get; set; }
        public DataTemplate DT32 { get; set; }
        public DataTemplate DT33 { get; set; }
        public DataTemplate DT34 { get; set; }
        public DataTemplate DT35 { get; set; }
        public DataTemplate DT36 { get; set; }
        public DataTemplate DT37 { get; set; }
        public DataTemplate DT38 { get; set; }

        /// <summary>
        /// Only the item's Numero drives the choice; container is never read.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            try
            {
                // If item is not a Dent, the as-cast yields null and reading Numero throws a
                // NullReferenceException. The empty catch swallows it, so control falls through to
                // return null.
                switch ((item as Dent).Numero)
                {
                    case 18: return DT18;
                    case 17: return DT17;
                    case 16: return DT16;
                    case 15: return DT15;
                    case 14: return DT14;
                    case 13: return DT13;
                    case 12: return DT12;
                    case 11: return DT11;

                    case 21: return DT21;
                    case 22: return DT22;
                    case 23: return DT23;
                    case 24: return DT24;
                    case 25: return DT25;
                    case 26: return DT26;
                    case 27: return DT27;
                    case 28: return DT28;

                    case 48: return DT48;
                    case 47: return DT47;
                    case 46: return DT46;
                    case 45: return DT45;
                    case 44: return DT44;
                    case 43: return DT43;
                    case 42: return DT42;
                    case 41: return DT41;

                    case 31: return DT31;
                    case 32: return DT32;
                    case 33: return DT33;
                    case 34: return DT34;
                    case 35: return DT35;
                    case 36: return DT36;
                    case 37: return DT37;
                    case 38: return DT38;
                }
            }
            catch (Exception)
            {
            }
            // Reached for non-Dent items and for numbers with no case, such as 19 or 0.
            return null;
        }
    }
}
