/*
 * Converts between the RdvType model and a serializable contract in both directions, using
 * explicit cast operators. Colour travels as a registered colour name: the model's integer Couleur
 * is looked up in the CyvelixColor registry by Value on the way out and by Name on the way back.
 * The practitioner is sent as its cabinet index rather than an entity id.
 */
using JaSyncProviderServices.Helpers;
using JaUtils;
using System.Linq;
using System.Runtime.Serialization;

namespace JaSyncProviderServices.Contract.Data
{
    [DataContract]
    public class ActeDataContract : BaseDataContract
    {
        [DataMember]
        public string ColorKeyName { get; set; }
        [DataMember]
        public int RdvTypeId { get; set; }
        [DataMember]
        public int PraticienId { get; set; }
        [DataMember]
        public string Libelle { get; set; }
        [DataMember]
        public int Duree { get; set; }

        public static explicit operator ActeDataContract(TorleZa.JaModel.RdvType rt)
        {
            if (rt == null)
            {
                return null;
            }

            // -1 is sent when the model has no Praticien loaded.
            var index = -1;

            if (rt.Praticien != null)
            {
                index = rt.Praticien.IndexPraticienCabinet;
            }

            // Colours that are not registered make FirstOrDefault return null, and the key name
            // is then null.
            var kName = CyvelixColor.CyvelixRegisteredColors.FirstOrDefault(c => c.Value == rt.Couleur)
                        ?.Name;

            return new ActeDataContract
            {
                DateCreated = rt.DateCreated?.ToCabinetLocale(),
                DateUpdated = rt.DateUpdated?.ToCabinetLocale(),
                CabinetId = rt.CabinetId,
                IsDeleted = rt.IsDeleted,
                UserIdCreated = rt.UserIdCreated,
                UserIdUpdated = rt.UserIdUpdated,
                PraticienId = index,
                Libelle = rt.Libelle,
                Duree = rt.Duree,
                RdvTypeId = rt.RdvTypeId,
                ColorKeyName = kName
            };
        }

        public static explicit operator TorleZa.JaModel.RdvType(ActeDataContract a)
        {
            if (a == null)
                return null;

            // The name match uses string equality, so it is exact and case-sensitive: "Rouge
            // clair" matches, but "rouge clair" does not.
            var color = CyvelixColor.CyvelixRegisteredColors.FirstOrDefault(c => c.Name == a.ColorKeyName).Value;
            return new TorleZa.JaModel.RdvType
            {
                DateCreated = a.DateCreated,
                DateUpdated = a.DateUpdated,
                CabinetId = a.CabinetId,
                IsDeleted = a.IsDeleted,
                UserIdCreated = a.UserIdCreated,
                UserIdUpdated = a.UserIdUpdated,
                Libelle = a.Libelle,
                Duree = a.Duree,
                PraticienId = a.PraticienId,
                Couleur = color,
                RdvTypeId = a.RdvTypeId
            };
        }
    }
}
