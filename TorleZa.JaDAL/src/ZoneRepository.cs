using TorleZa.JaModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleZa.JaDAL
{
    /// <summary>
    /// Read-only access to zones; every method returns null when the query fails.
    /// </summary>
    public class ZoneRepository : IZoneRepository
    {
        /// <summary>
        /// Get all zones defined in Database
        /// </summary>
        /// <returns>a zone list</returns>
        public IList<Zone> GetAllZones()
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    return ctx.Zones.Select(z => z).ToList();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }

        /// <summary>
        /// Get Zone by Code
        /// </summary>
        /// <param name="code"></param>
        /// <returns>the zone object or null</returns>
        public Zone GetZoneByCode(string code)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // Code comparison ignores case by upper-casing both sides; a null code throws
                    // and the method returns null. Country is loaded for use after disposal.
                    return ctx.Zones.Include("Country").Where(z => z.Code.ToUpper() == code.ToUpper()).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }

        /// <summary>
        /// Get Zone by Country ID
        /// </summary>
        /// <param name="countryId">the country ID</param>
        /// <returns>a zone list</returns>
        public IList<Zone> GetZoneByCountry(int countryId)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // An unknown country gives an empty list.
                    return ctx.Zones.Where(z => z.CountryId == countryId).ToList();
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
