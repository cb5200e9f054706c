/*
 * Converts extra work-time entries between the domain type RdvExtraWorkTime and a serializable
 * contract. Going out, the chair and practitioner are replaced by per-cabinet indexes, the
 * practitioner reached only through the chair. All dates are then shifted to cabinet-local time.
 * Coming back, the start and end times are converted to UTC while the audit dates are copied as
 * they are.
 */
using System;
using System.Runtime.Serialization;
using TorleZa.JaModel;
using JaUtils;

namespace JaSyncProviderServices.Contract.Data
{
    [DataContract]
    public class ExtraWorkTimeDataContract : BaseDataContract
    {
        [DataMember]
        public int RdvExtraWorkTimeId { get; set; }

        [DataMember]
        public DateTime StartsAt { get; set; }

        [DataMember]
        public DateTime? EndsAt { get; set; }

        [DataMember]
        public string Title { get; set; }

        [DataMember]
        public int FauteuilId { get; set; }       

        [DataMember]
        public bool IsClosed { get; set; }

        [DataMember]
        public Int32? SpecialDayId { get; set; }

        [DataMember]
        public int PraticienId { get; set; }

        public static explicit operator ExtraWorkTimeDataContract(RdvExtraWorkTime ext)
        {
            if (ext == null) return null;

            // -1 marks a missing link. Because the practitioner is reached through the chair, an
            // entry without a chair gets -1 for both.
            var indexPra = -1;
            var indexFau = -1;

            if (ext.Fauteuil != null)
            {
                indexFau = ext.Fauteuil.IndexFauteuilPerPraticienId;
                if (ext.Fauteuil.Praticien != null)
                {
                    indexPra = ext.Fauteuil.Praticien.IndexPraticienCabinet;
                }
            }

            return new ExtraWorkTimeDataContract
            {
                RdvExtraWorkTimeId = ext.RdvExtraWorkTimeId,
                StartsAt = ext.StartsAt.ToCabinetLocale(),
                EndsAt = ext.EndsAt == null ? (DateTime?)null : ext.EndsAt.Value.ToCabinetLocale(),
                Title = ext.Title,
                FauteuilId = indexFau,
                IsClosed = ext.IsClosed,
                SpecialDayId = ext.SpecialDayId,
                CabinetId = ext.CabinetId,
                IsDeleted = ext.IsDeleted,
                UserIdCreated = ext.UserIdCreated,
                UserIdUpdated = ext.UserIdUpdated,
                PraticienId = indexPra,
                DateCreated = ext.DateCreated == null ? (DateTime?)null : ext.DateCreated.Value.ToCabinetLocale(),
                DateUpdated = ext.DateUpdated == null ? (DateTime?)null : ext.DateUpdated.Value.ToCabinetLocale()
            };
        }

        /// <summary>
        /// RdvExtraWorkTimeId, SpecialDayId and PraticienId are not set, so they keep the defaults
        /// of RdvExtraWorkTime. FauteuilId is copied unchanged.
        /// </summary>
        public static explicit operator RdvExtraWorkTime(ExtraWorkTimeDataContract ext)
        {
            if (ext == null) return null;

            var e = new RdvExtraWorkTime
            {
                StartsAt = ext.StartsAt.FromCabinetToUtc(),
                EndsAt = ext.EndsAt == null ? (DateTime?)null : ext.EndsAt.Value.FromCabinetToUtc(),
                FauteuilId = ext.FauteuilId,
                Title = ext.Title,
                IsClosed = ext.IsClosed,
                CabinetId = ext.CabinetId,
                IsDeleted = ext.IsDeleted,
                UserIdCreated = ext.UserIdCreated,
                UserIdUpdated = ext.UserIdUpdated,
                DateCreated = ext.DateCreated,
                DateUpdated = ext.DateUpdated
            };
            return e;
        }
    }
}
