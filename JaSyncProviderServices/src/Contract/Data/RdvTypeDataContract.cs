/*
 * Converts appointment types in both directions between RdvType and a serializable contract. Ids,
 * colors, duration, label and the Praticien object are copied as they are. Only the audit dates
 * differ: they are shifted to cabinet-local time going out and copied unchanged coming back.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using TorleZa.JaModel;
using JaUtils;

namespace JaSyncProviderServices.Contract.Data
{
    [DataContract]
    public class RdvTypeDataContract : BaseDataContract
    {
        [DataMember]
        public int RdvTypeId { get; set; }

        [DataMember]
        public int PraticienId { get; set; }

        /// <summary>
        /// Embeds the domain Praticien object itself rather than an index. Both casts pass the same
        /// reference, so converted objects share one Praticien instance.
        /// </summary>
        [DataMember]
        public Praticien Praticien { get; set; }

        [DataMember]
        public string Libelle { get; set; }

        [DataMember]
        public int Duree { get; set; }

        [DataMember]
        public int Couleur { get; set; }

        [DataMember]
        public string Observation { get; set; }

        /// <summary>
        /// Null in gives null out. Unlike the other contracts, PraticienId is not translated to a
        /// cabinet index.
        /// </summary>
        public static explicit operator RdvTypeDataContract(RdvType rt)
        {
            if (rt == null) return null;

            return new RdvTypeDataContract
            {
                RdvTypeId = rt.RdvTypeId,
                Couleur = rt.Couleur,
                Duree = rt.Duree,
                PraticienId = rt.PraticienId,
                Praticien = rt.Praticien,
                Libelle = rt.Libelle,
                Observation = rt.Observation,
                CabinetId = rt.CabinetId,
                DateCreated = rt.DateCreated == null ? (DateTime?)null : rt.DateCreated.Value.ToCabinetLocale(),
                DateUpdated = rt.DateUpdated == null ? (DateTime?)null : rt.DateUpdated.Value.ToCabinetLocale(),
                IsDeleted = rt.IsDeleted,
                UserIdCreated = rt.UserIdCreated,
                UserIdUpdated = rt.UserIdUpdated
            };
        }

        /// <summary>
        /// DateCreated and DateUpdated are copied without any time conversion, so a round trip
        /// through both casts leaves them in cabinet-local time.
        /// </summary>
        public static explicit operator RdvType(RdvTypeDataContract rt)
        {
            if (rt == null) return null;

            return new RdvType
            {
                RdvTypeId = rt.RdvTypeId,
                Couleur = rt.Couleur,
                Duree = rt.Duree,
                PraticienId = rt.PraticienId,
                Praticien = rt.Praticien,
                Libelle = rt.Libelle,
                Observation = rt.Observation,
                CabinetId = rt.CabinetId,
                DateCreated = rt.DateCreated,
                DateUpdated = rt.DateUpdated,
                IsDeleted = rt.IsDeleted,
                UserIdCreated = rt.UserIdCreated,
                UserIdUpdated = rt.UserIdUpdated
            };
        }        
    }
}
