using System.Data.Entity.Design.PluralizationServices;
using System.Globalization;

namespace Cyvelix.Core
{
    /// <summary>
    /// Gère le pluriel pour le français et l'anglais depuis n'importe quel 'string'
    /// </summary>
    public static class PluralizeWithExtension
    {
        /// <summary>
        /// Permet de connaitre la pluralisation en fonction de la langue de l'application
        /// </summary>
        private static PluralizationService pluralizer = PluralizationService.CreateService(CultureInfo.GetCultureInfo("en"));
        /// <summary>
        /// Extension d'objet string permettant de pluraliser le mot au singulier
        /// </summary>
        /// <param name="singular">Mot au singulier</param>
        /// <param name="nb">Nombre d'élément à pluraliser, stricement supérieur à 1. Si égal à 1 le mot reste au singulier</param>
        public static string Pluralize(this string singular, int nb)
        {
            if(nb<=1)
            {
                return singular;
            }
            return pluralizer.Pluralize(singular);
        }
    }
}
