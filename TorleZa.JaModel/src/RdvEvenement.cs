/*
 * Appointment entity extending BaseModel: a time span on a fauteuil, optional praticien, patient
 * and recurrence links, contact fields stored on the appointment, a status, its types and linked
 * SMS items.
 */
using System;
using System.Collections.Generic;

using TorleZa.JaModel;

namespace TorleZa.JaModel
{
    public class RdvEvenement : BaseModel
    {
        public RdvEvenement()
        {
            // The chained assignment sets both flags to false, which matches the bool default.
            this.EstUrgence = this.EstAllDay = false;
            this.RdvTypes = new List<RdvType>();
            this.SmsItems = new List<SmsItem>();
        }

        public int RdvEvenementId { get; set; }
        public int? PraticienId { get; set; }
        public Praticien Praticien { get; set; }
        public int FauteuilId { get; set; }
        public Fauteuil Fauteuil { get; set; }
        public RdvEvenementRecurrence RdvEvenementRecurrence { get; set; }
        public int? PatientId { get; set; }
        public Patient Patient { get; set; }
        /// <summary>
        /// Stored on the appointment itself, independent of any linked Patient.
        /// </summary>
        public string Civilite { get; set; }
        public string Nom { get; set; }
        public string Prenom { get; set; }
        public string Telephone { get; set; }
        /// <summary>
        /// Both are non-nullable, so each defaults to DateTime.MinValue until set.
        /// </summary>
        public DateTime DateRv { get; set; }
        public DateTime EndRv { get; set; }
        public bool? EstPeriodique { get; set; }
        public int? SerieId { get; set; }
        public int? RdvEvtOrigineId { get; set; }
        public string Observation { get; set; }
        public short? Categorie { get; set; }
        public short? Nature { get; set; }
        public int? RdvStatusId { get; set; }
        public RdvStatus RdvStatus { get; set; }
        public bool EstRappelSMS { get; set; }
        public string ExterneId { get; set; }
        public bool EstUrgence { get; set; }
        public bool EstAllDay { get; set; }

        public IList<RdvType> RdvTypes { get; set; }

        /// <summary>
        /// SmsReminder is a single chosen item, held apart from the SmsItems list.
        /// </summary>
        public int? SmsReminderId { get; set; }

        public virtual SmsItem SmsReminder { get; set; }

        public virtual IList<SmsItem> SmsItems { get; set; }
    }

}
