using System.Collections.Generic;
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface ICountryRepository
    {
        /// <summary>
        /// Returns all the countries in the database
        /// </summary>
        /// <returns></returns>
        IList<Country> GetAllCountries();

        /// <summary>
        /// Return a specific country given its isocode (eg FR, US, etc.)
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        Country GetCountryByIsoCode(string code);
        /// <summary>
        /// Takes several codes at once and returns every matching country in one list.
        /// </summary>
        IList<Country> GetCountryByCode(string[] code);
    }
}
