/*
 * Converts appointments in both directions, through explicit casts, between the domain type
 * RdvEvenement and a serializable data contract. Going out, it packs the colors of the
 * appointment's types into one ushort code and encodes the status into a byte. It also derives a
 * numeric patient id from the linked patient or from the external id, swaps the practitioner and
 * chair for their per-cabinet indexes, and shifts dates to cabinet-local time. Coming back, it
 * copies the fields across, converts the appointment dates back to UTC and decodes the status
 * byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.Serialization;
using TorleZa.JaModel;
using JaSyncProviderServices.Extensions;
using JaSyncProviderServices.Helpers;
using JaUtils;

namespace JaSyncProviderServices.Contract.Data
{
    [DataContract]
    public class Appointement : BaseDataContract
    {
        [DataMember]
        public int RdvEvenementId { get; set; }

        [DataMember]
        public int? PraticienId { get; set; }

        [DataMember]
        public int FauteuilId { get; set; }

        [DataMember]
        public int? PatientId { get; set; }

        [DataMember]
        public string Nom { get; set; }

        [DataMember]
        public string Prenom { get; set; }

        [DataMember]
        public string Telephone { get; set; }

        [DataMember]
        public DateTime DateRv { get; set; }

        [DataMember]
        public DateTime EndRv { get; set; }

        [DataMember]
        public string Observation { get; set; }

        [DataMember]
        public bool EstRappelSMS { get; set; }

        [DataMember]
        public string ExterneId { get; set; }

        [DataMember]
        public bool EstUrgence { get; set; }

        [DataMember]
        public ushort ColorCode { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so DataContract serialization does not send it; the
        /// serialized ColorCode carries the colors of the types instead.
        /// </summary>
        public IList<RdvType> RdvTypes { get; set; }

        [DataMember]
        public byte RdvStatusEncoded { get; set; }

        public static explicit operator Appointement(RdvEvenement rdv)
        {
            // Null in gives null out.
            if (rdv == null) return null;

            // Stays 0 when the appointment has no types.
            var code = (ushort)0;

            if (rdv.RdvTypes != null)
            {
                var acte = new CyvelixTypeActe();
                foreach (var rtt in rdv.RdvTypes)
                {
                    var dt = rtt;
                    // Finds the registered color whose Value equals the type's Couleur; when none
                    // matches, FirstOrDefault yields the default value of Index.
                    var colorIndex = CyvelixColor.CyvelixRegisteredColors.Where(jc => jc.Value == dt.Couleur).Select(jc => jc.Index).FirstOrDefault();
                    acte.AddColor(new CyvelixColor { Value = dt.Couleur, Index = colorIndex });
                }
                // Folds every color added in the loop into a single ushort.
                code = acte.ToCode();
            }
            var rdvStatus = (byte)0;

            if (rdv.RdvStatus != null)
            {
                // The status is encoded only when one is set; otherwise the byte stays 0.
                rdvStatus = rdv.ToStatusCode();
            }

            // A linked patient's PatientIdExterne wins; if it does not parse, TryParse leaves 0.
            // With no patient, a numeric ExterneId is turned into a patient id; in every other
            // case the id is 0.
            var idPat = (uint)0;
            if (rdv.Patient != null)
            {
                uint.TryParse(rdv.Patient.PatientIdExterne, out idPat);
            }
            else if (!string.IsNullOrEmpty(rdv.ExterneId))
            {
                BigInteger big;
                if (BigInteger.TryParse(rdv.ExterneId, out big))
                {
                    idPat = big.CyvelixPatientIdFromKey();
                }
            }

            int? indexPra = null;
            if (rdv.Praticien != null)
            {
                // Stays null when no practitioner is attached, so the contract carries a null
                // PraticienId.
                indexPra = rdv.Praticien.IndexPraticienCabinet;
            }

            var indexFau = -1; // if fauteuil is not initialized we set its value to default one ( sould not happen )
            if (rdv.Fauteuil != null)
            {
                indexFau = rdv.Fauteuil.IndexFauteuilPerPraticienId;
            }

            // An urgent appointment is sent with EndRv equal to DateRv. The name fields come from
            // the linked patient when there is one. The cast (int)idPat is unchecked by default,
            // so a value above 2147483647 becomes negative.
            return new Appointement
            {
                RdvEvenementId = rdv.RdvEvenementId,
                PraticienId = indexPra,
                FauteuilId = indexFau,
                PatientId = (int)idPat,
                Nom = rdv.Patient == null ? rdv.Nom : rdv.Patient.Nom,
                Prenom = rdv.Patient == null ? rdv.Prenom : rdv.Patient.Prenom,
                Telephone = rdv.Telephone,

                DateRv = rdv.DateRv.ToCabinetLocale(),
                EndRv = (rdv.EstUrgence ? rdv.DateRv : rdv.EndRv).ToCabinetLocale(),

                Observation = rdv.Observation,
                EstRappelSMS = rdv.EstRappelSMS,
                ExterneId = rdv.ExterneId,


                DateCreated = rdv.DateCreated == null ? (DateTime?)null : rdv.DateCreated.Value.ToCabinetLocale(),
                DateUpdated = rdv.DateUpdated == null ? (DateTime?)null : rdv.DateUpdated.Value.ToCabinetLocale(),
                CabinetId = rdv.CabinetId,
                IsDeleted = rdv.IsDeleted,
                UserIdCreated = rdv.UserIdCreated,
                UserIdUpdated = rdv.UserIdUpdated,
                EstUrgence = rdv.EstUrgence,
                RdvTypes = rdv.RdvTypes,
                ColorCode = code,
                RdvStatusEncoded = rdvStatus
            };
        }

        /// <summary>
        /// PraticienId and FauteuilId are copied unchanged, with no index-to-id lookup. ColorCode
        /// is not read back, and DateCreated and DateUpdated are copied without time conversion.
        /// </summary>
        public static explicit operator RdvEvenement(Appointement rdv)
        {
            if (rdv == null) return null;

            var e = new RdvEvenement
            {
                RdvEvenementId = rdv.RdvEvenementId,
                PraticienId = rdv.PraticienId,
                FauteuilId = rdv.FauteuilId,
                PatientId = rdv.PatientId,
                Nom = rdv.Nom,
                Prenom = rdv.Prenom,
                Telephone = rdv.Telephone,

                DateRv = rdv.DateRv.FromCabinetToUtc(),
                EndRv = (rdv.EstUrgence ? rdv.DateRv + new TimeSpan(0, 15, 0) : rdv.EndRv).FromCabinetToUtc(),

                Observation = rdv.Observation,
                EstRappelSMS = rdv.EstRappelSMS,
                ExterneId = rdv.ExterneId,

                DateCreated = rdv.DateCreated,
                DateUpdated = rdv.DateUpdated,
                CabinetId = rdv.CabinetId,
                IsDeleted = rdv.IsDeleted,
                UserIdCreated = rdv.UserIdCreated,
                UserIdUpdated = rdv.UserIdUpdated,
                EstUrgence = rdv.EstUrgence,
                RdvTypes = rdv.RdvTypes,
                RdvStatus = rdv.RdvStatusEncoded.ToRdvStatus()
            };
            return e;
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the clone and the original share the same RdvTypes list.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
