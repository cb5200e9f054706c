/*
 * Recurrence rule for appointments. It holds a start, an optional end, an occurrence count, and
 * short-coded type, weekday, week-of-month, day and month fields, plus the RdvEvenement list
 * linked to it.
 */
using System;
using System.Collections.Generic;

using TorleZa.JaModel;

namespace TorleZa.JaModel
{
    public class RdvEvenementRecurrence : BaseModel
    {
        public RdvEvenementRecurrence()
        {
            // The list starts empty rather than null.
            this.RdvEvenements = new List<RdvEvenement>();
        }
        public int RdvEvenementRecurrenceId { get; set; }
        public DateTime DebutPeriodicite { get; set; }
        public short PlagePeriodicite { get; set; }
        public short NombreOccurence { get; set; }
        /// <summary>
        /// The end is nullable, unlike DebutPeriodicite.
        /// </summary>
        public DateTime? FinPeriodicite { get; set; }
        public short TypePeriodicite { get; set; }
        public short JourSemaine { get; set; }
        public short SemaineMois { get; set; }
        public short NumeroJour { get; set; }
        public short NumeroMois { get; set; }

        public IList<RdvEvenement> RdvEvenements { get; set; }

    }
}
