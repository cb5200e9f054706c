using System.Collections.Generic;

using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    /// <summary>
    /// Zone lookups by code or by owning country.
    /// </summary>
    public interface IZoneRepository
    {
        /// <summary>
        /// Returns all the zones in the database
        /// </summary>
        /// <returns></returns>
        IList<Zone> GetAllZones();

        Zone GetZoneByCode(string code);
        IList<Zone> GetZoneByCountry(int countryId);
    }
}
