/*
 * Converts weekly opening hours per chair between RdvHoraireOuverture and a serializable contract.
 * Going out, the chair and practitioner become per-cabinet indexes read through the chair, with -1
 * when absent. The four opening and closing times pass through without any time-zone change, while
 * only the audit dates are shifted to cabinet-local time. Coming back, the missing middle times of
 * the day are filled with DateTime.MinValue.
 */
using System;
using System.Runtime.Serialization;
using TorleZa.JaModel;
using JaUtils;

namespace JaSyncProviderServices.Contract.Data
{
    [DataContract]
    public class OpeningTimeDataContract : BaseDataContract
    {
        [DataMember]
        public int RdvHoraireOuvertureId { get; set; }

        [DataMember]
        public int PraticienId { get; set; }

        [DataMember]
        public bool EstSemainePaire { get; set; }

        [DataMember]
        public short JourSemaine { get; set; }

        [DataMember]
        public bool EstJourneeFermee { get; set; }

        [DataMember]
        public bool EstJourneeContinue { get; set; }

        [DataMember]
        public DateTime? OuvertureAM { get; set; }

        [DataMember]
        public DateTime? FermetureAM { get; set; }

        [DataMember]
        public DateTime? OuverturePM { get; set; }

        [DataMember]
        public DateTime? FermeturePM { get; set; }

        [DataMember]
        public int FauteuilId { get; set; }

        public static explicit operator OpeningTimeDataContract(RdvHoraireOuverture h)
        {
            if (h == null) return null;

            // -1 marks a missing chair or practitioner; with no chair, both stay -1.
            var indexPra = -1;
            var indexFau = -1;

            if (h.Fauteuil != null)
            {
                indexFau = h.Fauteuil.IndexFauteuilPerPraticienId;
                if (h.Fauteuil.Praticien != null)
                {
                    indexPra = h.Fauteuil.Praticien.IndexPraticienCabinet;
                }
            }
            
            return new OpeningTimeDataContract
            {
                JourSemaine = h.JourSemaine,
                EstSemainePaire = h.EstSemainePaire,
                EstJourneeContinue = h.EstJourneeContinue,
                EstJourneeFermee = h.EstJourneeFermee,
                OuvertureAM = h.OuvertureAM,
                FermetureAM = h.FermetureAM,
                OuverturePM = h.OuverturePM,
                FermeturePM = h.FermeturePM,
                CabinetId = h.CabinetId,
                IsDeleted = h.IsDeleted,
                UserIdCreated = h.UserIdCreated,
                UserIdUpdated = h.UserIdUpdated,
                PraticienId = indexPra,
                FauteuilId = indexFau,
                DateCreated = h.DateCreated == null ? (DateTime?)null : h.DateCreated.Value.ToCabinetLocale(),
                DateUpdated = h.DateUpdated == null ? (DateTime?)null : h.DateUpdated.Value.ToCabinetLocale()
            };
        }

        /// <summary>
        /// RdvHoraireOuvertureId and PraticienId are not set, so the model keeps its defaults for
        /// them. FauteuilId is copied unchanged.
        /// </summary>
        public static explicit operator RdvHoraireOuverture(OpeningTimeDataContract o)
        {
            if (o == null) return null;

            var rdv = new RdvHoraireOuverture
            {
                JourSemaine = o.JourSemaine,
                EstSemainePaire = o.EstSemainePaire,
                EstJourneeContinue = o.EstJourneeContinue,
                EstJourneeFermee = o.EstJourneeFermee,
                OuvertureAM = o.OuvertureAM,
                FermetureAM = o.FermetureAM == null ? new DateTime?(DateTime.MinValue) : o.FermetureAM,
                OuverturePM = o.OuverturePM == null ? new DateTime?(DateTime.MinValue) : o.OuverturePM,
                FermeturePM = o.FermeturePM,
                CabinetId = o.CabinetId,
                IsDeleted = o.IsDeleted,
                UserIdCreated = o.UserIdCreated,
                UserIdUpdated = o.UserIdUpdated,
                FauteuilId = o.FauteuilId,
                DateCreated = o.DateCreated,
                DateUpdated = o.DateUpdated
            };
            return rdv;
        }
    }
}
