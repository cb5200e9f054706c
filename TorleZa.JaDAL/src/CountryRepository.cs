/*
 * Looks up Country rows in three ways: the full table, one country by ISO code, or a set of
 * countries with their Zones loaded. Every method uses a short-lived TorleZaContext. On any
 * exception it calls JaDALManager.ProcessException and returns null. A null list therefore signals
 * failure, while the single lookup returns null both on failure and when nothing matches.
 */
using TorleZa.JaModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleZa.JaDAL
{
    public class CountryRepository : ICountryRepository
    {
        /// <summary>
        /// Get all countries defined in Database
        /// </summary>
        /// <returns>a country list</returns>
        public IList<Country> GetAllCountries()
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    return ctx.Countries.Select(c => c).ToList();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }

        /// <summary>
        /// Get Country by ISO code
        /// </summary>
        /// <param name="code"></param>
        /// <returns>the country object or null</returns>
        public Country GetCountryByIsoCode(string code)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // Both sides are upper-cased, so "fr" and "FR" find the same row.
                    return ctx.Countries.Where(c => c.IsoCode.ToUpper() == code.ToUpper()).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }

        /// <summary>
        /// Get Countries by ISO codes
        /// </summary>
        /// <param name="code"></param>
        /// <returns>a country list</returns>
        public IList<Country> GetCountryByCode(string[] code)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // Only the stored codes are upper-cased, so entries in the array must already
                    // be upper case: ["FR","be"] matches FR but never BE. Zones are loaded here,
                    // before the context is disposed.
                    return ctx.Countries.Include("Zones").Where(c => code.Contains(c.IsoCode.ToUpper())).ToList();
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
