/*
 * Extends the generic repository for RdvEvenement. It can attach an SMS reminder to an appointment
 * and fetch events changed since a date, inside an interval, for given fauteuil ids and user
 * guids.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface IRdvEvenementRepository : IGenericDataRepository<RdvEvenement>
    {
        bool AddRdvEvenementSmsReminder(RdvEvenement appointement, SmsItem item);
        IList<RdvEvenement> GetAllRdvEvenementsThatChangedInRangeByFauteuilByUserGuids(int[] fauteuilIds, DateTime changedFrom, DateTime intervalFrom, DateTime intervalTo, List<Guid> userGuids);
    }
}
