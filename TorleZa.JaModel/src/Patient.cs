/*
 * Patient entity extending BaseModel with identity fields, three phone numbers, an email, care
 * flags and dates, and its RdvEvenement list.
 */
using System;
using System.Collections.Generic;

using TorleZa.JaModel;

namespace TorleZa.JaModel
{
    public class Patient : BaseModel
    {
        public Patient()
        {
            RdvEvenements = new List<RdvEvenement>();
        }

        public int PatientId { get; set; }
        public string Civilite { get; set; }
        public string Nom { get; set; }
        public string Prenom { get; set; }
        public DateTime? DateNaissance { get; set; }
        public string PatientIdExterne { get; set; }
        public string Telephone1 { get; set; }
        public string Telephone2 { get; set; }
        public string Telephone3 { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// A nullable int here, unlike the bool of the same name on RdvEvenement.
        /// </summary>
        public int? EstRappelSMS { get; set; }
        public bool EstPlanTraitement { get; set; }
        public DateTime? DateDevis { get; set; }
        public bool EstEnCoursSoin { get; set; }
        public DateTime? DateDernierSoin { get; set; }
        public Byte[] Avatar { get; set; }

        public IList<RdvEvenement> RdvEvenements { get; set; }

        public override string ToString()
        {
            // Empty parts leave extra spaces: a null Civilite with Nom "A" and Prenom "B" gives "
            // A B".
            return $"{Civilite} {Nom} {Prenom}";
        }
    }

}
