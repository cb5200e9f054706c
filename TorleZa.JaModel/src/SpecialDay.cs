/*
 * A special day or period, optionally scoped to a Country or a Zone, with a rule text, a holiday
 * flag and a description. Entries can be grouped: Group points to another SpecialDay and InGroup
 * holds a set of them.
 */
using System;
using System.Collections.Generic;

using TorleZa.JaModel;

namespace TorleZa.JaModel
{
    public class SpecialDay
    {
        public SpecialDay()
        {
            
        }

        public int SpecialDayId { get; set; }
        public int? CountryId { get; set; }
        public int? ZoneId { get; set; }
        public DateTime? StartsAt { get; set; }
        public DateTime? EndsAt { get; set; }
        public int? GroupId { get; set; }
        public string Rule { get; set; }
        public Boolean? IsHoliday { get; set; }
        public string Description { get; set; }

        public SpecialDay Group { get; set; }
        public Country Country { get; set; }
        public Zone Zone { get; set; }
        public virtual ICollection<SpecialDay> InGroup { get; set; }
    }

}
