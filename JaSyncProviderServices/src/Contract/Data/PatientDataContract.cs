/*
 * Maps a patient between the TorleZa.JaModel Patient entity and its serializable data contract, in
 * both directions, through two explicit cast operators. The contract adds its own patient fields
 * to the inherited CabinetId, DateCreated, DateUpdated, IsDeleted and user-id members, and every
 * one of these is marked for serialization. The two casts are not mirror images: timestamps and
 * the patient identifier are handled differently on each path.
 */
using System;
using System.Runtime.Serialization;
using TorleZa.JaModel;
using JaUtils;

namespace JaSyncProviderServices.Contract.Data
{
    [DataContract]
    public class PatientDataContract : BaseDataContract
    {
        [DataMember]
        public int PatientId { get; set; }

        [DataMember]
        public String Civilite { get; set; }

        [DataMember]
        public String Nom { get; set; }

        [DataMember]
        public String Prenom { get; set; }

        [DataMember]
        public DateTime? DateNaissance { get; set; }

        [DataMember]
        public String PatientIdExterne { get; set; }

        [DataMember]
        public String Telephone1 { get; set; }

        [DataMember]
        public String Telephone2 { get; set; }

        [DataMember]
        public String Telephone3 { get; set; }

        [DataMember]
        public String Email { get; set; }

        [DataMember]
        public Nullable<int> EstRappelSMS { get; set; }

        [DataMember]
        public bool EstPlanTraitement { get; set; }

        [DataMember]
        public Nullable<DateTime> DateDevis { get; set; }

        [DataMember]
        public bool EstEnCoursSoin { get; set; }

        [DataMember]
        public Nullable<DateTime> DateDernierSoin { get; set; }

        [DataMember]
        public byte[] Avatar { get; set; }

        /// <summary>
        /// A null Patient gives null. DateCreated and DateUpdated go through ToCabinetLocale only
        /// when they have a value and otherwise stay null. All other fields are copied as they are,
        /// so Avatar holds the same byte array reference as the entity.
        /// </summary>
        public static explicit operator PatientDataContract(Patient p)
        {
            if (p is null)
                return null;

            var patientDataContract = new PatientDataContract
                           {
                               Avatar = p.Avatar,
                               CabinetId = p.CabinetId,
                               Civilite = p.Civilite,
                               DateCreated = p.DateCreated?.ToCabinetLocale(),
                               DateDernierSoin = p.DateDernierSoin,
                               DateDevis = p.DateDevis,
                               DateNaissance = p.DateNaissance,
                               DateUpdated = p.DateUpdated?.ToCabinetLocale(),
                               Email = p.Email,
                               EstEnCoursSoin = p.EstEnCoursSoin,
                               EstPlanTraitement = p.EstPlanTraitement,
                               EstRappelSMS = p.EstRappelSMS,
                               IsDeleted = p.IsDeleted,
                               Nom = p.Nom,
                               PatientId = p.PatientId,
                               PatientIdExterne = p.PatientIdExterne,
                               Prenom = p.Prenom,
                               Telephone1 = p.Telephone1,
                               Telephone2 = p.Telephone2,
                               Telephone3 = p.Telephone3,
                               UserIdCreated = p.UserIdCreated,
                               UserIdUpdated = p.UserIdUpdated,
                           };

            return patientDataContract;
        }

        /// <summary>
        /// A null contract gives null. Dates are copied back without reversing the locale
        /// conversion done on the way in. The contract's PatientId is written as text into
        /// PatientIdExterne (42 becomes "42"). The entity's PatientId is not assigned, and the
        /// contract's own PatientIdExterne is never read.
        /// </summary>
        public static explicit operator Patient(PatientDataContract p)
        {
            if (p is null)
                return null;

            var patient = new Patient
                {
                    Avatar = p.Avatar,
                    CabinetId = p.CabinetId,
                    Civilite = p.Civilite,
                    DateCreated = p.DateCreated,
                    DateDernierSoin = p.DateDernierSoin,
                    DateDevis = p.DateDevis,
                    DateNaissance = p.DateNaissance,
                    DateUpdated = p.DateUpdated,
                    Email = p.Email,
                    EstEnCoursSoin = p.EstEnCoursSoin,
                    EstPlanTraitement = p.EstPlanTraitement,
                    EstRappelSMS = p.EstRappelSMS,
                    IsDeleted = p.IsDeleted,
                    Nom = p.Nom,
                    PatientIdExterne = p.PatientId.ToString(),
                    Prenom = p.Prenom,
                    Telephone1 = p.Telephone1,
                    Telephone2 = p.Telephone2,
                    Telephone3 = p.Telephone3,
                    UserIdCreated = p.UserIdCreated,
                    UserIdUpdated = p.UserIdUpdated,
                };

            return patient;
        }

    }
}
