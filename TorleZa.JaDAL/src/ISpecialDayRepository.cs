/*
 * Special day queries: all, by a list of ids, or by country or zone. The country and zone lookups
 * take an includeCommun flag.
 */
using System.Collections.Generic;
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface ISpecialDayRepository
    {
        IList<SpecialDay> GetAllSpecialDays();
        IList<SpecialDay> GetSpecialDayByIds(int[] specialDayId);
        IList<SpecialDay> GetSpecialDayByCountry(int countryId, bool includeCommun);
        IList<SpecialDay> GetSpecialDayByZone(int zoneId, bool includeCommun);
    }
}
