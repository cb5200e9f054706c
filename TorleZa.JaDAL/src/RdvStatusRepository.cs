/*
 * Reads RdvStatus rows, either all of them or one by id, each call through its own disposed
 * TorleZaContext. Any exception goes to JaDALManager.ProcessException and yields null.
 */
using TorleZa.JaModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleZa.JaDAL
{
    public class RdvStatusRepository : IRdvStatusRepository
    {
        /// <summary>
        /// get all rdv status defined in Database
        /// </summary>
        /// <returns>a RdvStatus List</returns>
        public IList<RdvStatus> GetAll()
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // An empty table gives an empty list, so null here signals only a caught
                    // exception.
                    return ctx.RdvStatus.ToList();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }

        /// <summary>
        /// Get RdvStatus by its ID
        /// </summary>
        /// <param name="rdvStatusId"></param>
        /// <returns></returns>
        public RdvStatus GetByID(int rdvStatusId)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // An unknown id and a failed query both return null, so callers cannot tell
                    // them apart from the result alone.
                    return ctx.RdvStatus.Where(x => x.RdvStatusId == rdvStatusId).FirstOrDefault();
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
