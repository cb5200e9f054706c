/*
 * Cabinet entity that extends BaseModel with a GUID, an optional migration date, a time-zone id
 * and its praticiens.
 */
using System;
using System.Collections.Generic;

using TorleZa.JaModel;

namespace TorleZa.JaModel
{
    public class Cabinet : BaseModel
    {
        public Cabinet()
        {
            // Starts as an empty list rather than null.
            Praticiens = new List<Praticien>();
        }
        public Guid CabinetGuid { get; set; }
        public DateTime? DateMigration { get; set; }
        public string TimeZoneId { get; set; }

        public IList<Praticien> Praticiens { get; set; }

    }
}
