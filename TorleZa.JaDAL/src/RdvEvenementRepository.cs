/*
 * Stores RdvEvenement appointments through GenericDataRepository and adds two operations. One sets
 * an SmsItem as an appointment's reminder; the other fetches appointments on given fauteuils that
 * listed users recently created or updated. The reminder method swallows any exception and returns
 * false. The query passes the exception to JaDALManager.ProcessException and returns null.
 */
using TorleZa.JaModel;
using OnlineFramework.Repository;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace TorleZa.JaDAL
{
    public class RdvEvenementRepository : GenericDataRepository<RdvEvenement>, IRdvEvenementRepository
    {
                /// <summary>
        /// Add a sms to an appointement
        /// </summary>
        /// <param name="appointement">Appointement</param>
        /// <param name="item">Sms</param>
        /// <returns>TRUE if Success</returns>
        public bool AddRdvEvenementSmsReminder(RdvEvenement appointement, SmsItem item)
        {
            try
            {
                // The item joins SmsItems only if no entry already has its SmsItemId, so a
                // repeated call adds nothing. The key and the navigation both then point at the
                // item.
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // Set Fk Pk
                    if (!appointement.SmsItems.Any(x => x.SmsItemId == item.SmsItemId))
                        appointement.SmsItems.Add(item);
                    
                    appointement.SmsReminderId = item.SmsItemId;
                    appointement.SmsReminder = item;                    

                    // Change state
                    ctx.RdvEvenements.Attach(appointement);
                    // Attach alone leaves the appointment Unchanged, so SaveChanges would write
                    // nothing for it. Marking it Modified makes its scalar columns, including
                    // SmsReminderId, get updated.
                    ctx.Entry(appointement).State = System.Data.Entity.EntityState.Modified;

                    ctx.SaveChanges();
                    return true;
                }
            }
            catch { return false; }
        }

        public IList<RdvEvenement> GetAllRdvEvenementsThatChangedInRangeByFauteuilByUserGuids(int[] fauteuilIds, DateTime changedFrom ,DateTime intervalFrom, DateTime intervalTo, List<System.Guid> userGuids)
        {
            try
            {
                // A null userGuids throws here, inside the try, so the result is null. The ids are
                // compared as strings.
                List<string> strGuids = userGuids.Select(x => x.ToString()).ToList();

                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // A row qualifies only if its fauteuil is listed, a listed user created or
                    // updated it strictly after changedFrom, and DateRv..EndRv lies inside the
                    // interval. For example, an appointment from 09:00 to 10:00 fails for the
                    // interval 09:30–12:00.
                    return ctx.RdvEvenements.Where(a => fauteuilIds.Contains(a.FauteuilId)
                        && ( (a.DateUpdated != null
                                && a.DateUpdated > changedFrom
                                && a.UserIdUpdated != null
                                && strGuids.Contains(a.UserIdUpdated.Value.ToString()))
                            || (a.DateCreated != null 
                                && a.DateCreated > changedFrom
                                && a.UserIdCreated != null
                                && strGuids.Contains(a.UserIdCreated.Value.ToString())))
                        && (a.DateRv >= intervalFrom
                        && a.EndRv <= intervalTo))
                        .Include(x => x.Patient)
                        .Include(x => x.RdvTypes)
                        .Include(x => x.Fauteuil)
                        .Include(x=> x.RdvStatus)
                        .ToList();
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
