/*
 * Converts practitioners between Praticien and a serializable contract, swapping the id fields
 * along the way. Going out, the contract's PraticienId is the numeric external id, or the cabinet
 * index when that id is not a number. The model's own PraticienId travels as text in
 * PraticienExterneId. Coming back, the contract's PraticienId becomes both the cabinet index and
 * the external id text.
 */
using System;
using System.Runtime.Serialization;
using TorleZa.JaModel;
using JaUtils;

namespace JaSyncProviderServices.Contract.Data
{
    [DataContract]
    public class PraticienDataContract : BaseDataContract
    {
        [DataMember]
        public int PraticienId { get; set; }

        [DataMember]
        public short IndexPraticienCabinet { get; set; }

        [DataMember]
        public string Civilite { get; set; }
        [DataMember]
        public string Nom { get; set; }
        [DataMember]
        public string Prenom { get; set; }
        [DataMember]
        public string Initiales { get; set; }
        [DataMember]
        public int Couleur { get; set; }
        [DataMember]
        public byte[] Avatar { get; set; }
        [DataMember]
        public string Titre { get; set; }
        [DataMember]
        public string Observation { get; set; }
        [DataMember]
        public string Telephone { get; set; }
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public string PraticienExterneId { get; set; }

        public static explicit operator PraticienDataContract(Praticien p)
        {
            if (p == null) return null;

            // A PraticienExterneId of "42" gives 42; null or "abc" fails TryParse and falls back
            // to IndexPraticienCabinet, say 3.
            int idExterne;
            if (!int.TryParse(p.PraticienExterneId, out idExterne))
                idExterne = p.IndexPraticienCabinet;

            return new PraticienDataContract
            {
                Avatar = p.Avatar,
                CabinetId = p.CabinetId,
                Civilite = p.Civilite,
                DateCreated = p.DateCreated == null ? (DateTime?)null : p.DateCreated.Value.ToCabinetLocale(),
                DateUpdated = p.DateUpdated == null ? (DateTime?)null : p.DateUpdated.Value.ToCabinetLocale(),
                IsDeleted = p.IsDeleted,
                UserIdCreated = p.UserIdCreated,
                UserIdUpdated = p.UserIdUpdated,
                PraticienId = idExterne,
                PraticienExterneId = p.PraticienId.ToString(),
                IndexPraticienCabinet = p.IndexPraticienCabinet,
                Couleur = p.Couleur,
                Initiales = p.Initiales,
                Observation = p.Observation,
                Titre = p.Titre,
                Email = p.Email,
                Nom = p.Nom,
                Prenom = p.Prenom,
                Telephone = p.Telephone
            };
        }

        /// <summary>
        /// The model's PraticienId is not set. IndexPraticienCabinet is the contract's PraticienId
        /// cast to short, which wraps above 32767 in an unchecked context. So a contract id of 42
        /// gives index 42 and external id "42".
        /// </summary>
        public static explicit operator Praticien(PraticienDataContract p)
        {
            if (p == null) return null;

            return new Praticien
            {
                CabinetId = p.CabinetId,
                UserIdCreated = p.UserIdCreated,
                UserIdUpdated = p.UserIdUpdated,
                DateCreated = p.DateCreated,
                DateUpdated = p.DateUpdated,
                IsDeleted = p.IsDeleted,
                Avatar = p.Avatar,
                Civilite = p.Civilite = p.Civilite ?? string.Empty,
                Email = p.Email,
                IndexPraticienCabinet = (short)p.PraticienId,
                PraticienExterneId = p.PraticienId.ToString(),
                Couleur = p.Couleur,
                Initiales = p.Initiales,
                Observation = p.Observation,
                Titre = p.Titre,
                Nom = p.Nom,
                Prenom = p.Prenom,
                Telephone = p.Telephone
            };
        }
    }
}
