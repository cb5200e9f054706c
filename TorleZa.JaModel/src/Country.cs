/*
 * Country with an ISO code and a description, owning a list of Zone records that starts out empty.
 */
using System.Collections.Generic;

using TorleZa.JaModel;

namespace TorleZa.JaModel
{
    public class Country
    {
        public Country()
        {
            Zones = new List<Zone>();
        }

        public int CountryId { get; set; }
        public string IsoCode { get; set; }
        public string Description { get; set; }

        public virtual IList<Zone> Zones { get; set; }

    }

}
