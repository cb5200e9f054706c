/*
 * Fetches Setting rows by their JaSettings definition, one at a time or for a set. The Chapter
 * navigation is always loaded before the per-call TorleZaContext is disposed. Exceptions are
 * passed to JaDALManager.ProcessException and null is returned.
 */
using TorleZa.JaModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleZa.JaDAL
{
    public class SettingRepository : ISettingRepository
    {
        /// <summary>
        /// Get a setting by Definition
        /// </summary>
        /// <param name="navigation"></param>
        /// <returns>a Setting Element</returns>
        public Setting GetByDefinition(JaSettings navigation)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // If several rows share a definition, only the first one returned is given
                    // back; no match gives null.
                    return ctx.Settings.Include("Chapter").Where(n => n.Definition == navigation).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }

        /// <summary>
        /// Get settings by Definitions
        /// </summary>
        /// <param name="definitions"></param>
        /// <returns>a Setting List</returns>
        public IList<Setting> GetByDefinitions(JaSettings[] definitions)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // The array becomes an IN-style filter: duplicate entries add no rows, and an
                    // empty array gives an empty list.
                    return ctx.Settings.Include("Chapter").Where(n => definitions.Contains(n.Definition)).ToList();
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
