/*
 * Fetches SpecialDay rows, each with its Zone and Country loaded, filtered by an id list, by
 * country or by zone. Days with no CountryId act as common days, which the country and zone
 * queries add only when includeCommun is true. Each call uses its own TorleZaContext. Exceptions
 * go to JaDALManager.ProcessException and return null, while an unknown zone returns an empty
 * list.
 */
using TorleZa.JaModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleZa.JaDAL
{
    public class SpecialDayRepository : ISpecialDayRepository
    {
        /// <summary>
        /// Get all specials days defined in Database
        /// </summary>
        /// <returns>a SpecialDay List</returns>
        public IList<SpecialDay> GetAllSpecialDays()
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    return ctx.SpecialDays.Include("Zone").Include("Country").Select(sp => sp).ToList();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }
        
        /// <summary>
        /// Get specials dates by its ID
        /// </summary>
        /// <param name="specialDayIds"></param>
        /// <returns>a SpecialDay List</returns>
        public IList<SpecialDay> GetSpecialDayByIds(int[] specialDayIds)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // Ids with no matching row are skipped, and an empty array gives an empty
                    // list.
                    return ctx.SpecialDays.Include("Zone").Include("Country").Where(sp => specialDayIds.Contains(sp.SpecialDayId)).ToList();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }

        /// <summary>
        /// Get specials dates by its country ID
        /// </summary>
        /// <param name="countryId"></param>
        /// <param name="includeCommun"></param>
        /// <returns>a specialdate list</returns>
        public IList<SpecialDay> GetSpecialDayByCountry(int countryId, bool includeCommun)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // For country 2 with includeCommun true, the result is the days of country 2
                    // plus the country-less days; with false, only the days of country 2.
                    return ctx.SpecialDays.Include("Zone").Include("Country")
                        .Where(sp => (includeCommun && sp.CountryId == null) || sp.CountryId == countryId)
                        .ToList();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }

        /// <summary>
        /// Get specials dates by its zone ID
        /// </summary>
        /// <param name="zoneId"></param>
        /// <param name="includeCommun"></param>
        /// <returns></returns>
        public IList<SpecialDay> GetSpecialDayByZone(int zoneId, bool includeCommun)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // This is a deferred query: it runs when Any is called below, and again as a
                    // subquery inside the filter.
                    var countryId = ctx.Zones.Where(z => z.ZoneId == zoneId).Select(z => z.CountryId);

                    if (countryId.Any())
                    {
                        // && binds tighter than ||, so a day of this zone always qualifies, while
                        // common days need includeCommun. Example: for zone 3 in country 1 with
                        // includeCommun true, the result holds country-less days, days of country
                        // 1 with no zone, and zone 3 days, but not the zone 4 days of country 1.
                        return ctx.SpecialDays.Include("Zone").Include("Country")
                            .Where(sp => (includeCommun &&
                                ((sp.CountryId == null)
                                || (sp.Zone == null && sp.CountryId == countryId.FirstOrDefault())) || sp.ZoneId == zoneId)
                            ).ToList();
                    }

                    // Reached only for an unknown zoneId.
                    return new List<SpecialDay>();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }
    }
}
