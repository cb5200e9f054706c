/*
 * Extra or closed time on one fauteuil: a start, an optional end, a title, a closed flag and an
 * optional SpecialDay link.
 */
using System;

namespace TorleZa.JaModel
{
    public class RdvExtraWorkTime : BaseModel
    {
        public int RdvExtraWorkTimeId { get; set; }
        public DateTime StartsAt { get; set; }
        public DateTime? EndsAt { get; set; }
        public string Title { get; set; }
        public int FauteuilId { get; set; }
        public Boolean IsClosed { get; set; }
        /// <summary>
        /// Null when the entry is not tied to a SpecialDay.
        /// </summary>
        public int? SpecialDayId { get; set; }

        public Fauteuil Fauteuil { get; set; }
        public SpecialDay SpecialDay { get; set; }
    }
}
