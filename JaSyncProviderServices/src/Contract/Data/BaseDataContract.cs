/*
 * Holds the ownership and audit fields shared by the data contracts, and copies them to and from a
 * BaseModel. FillWith reads from the model and converts dates to local time; Fill writes into the
 * model and converts dates to UTC. Both return false and change nothing when given null.
 */
using System;
using System.Runtime.Serialization;
using TorleZa.JaModel;

namespace JaSyncProviderServices.Contract.Data
{
    [DataContract]
    public abstract class BaseDataContract
    {
        [DataMember]
        public int CabinetId { get; set; }

        [DataMember]
        public bool IsDeleted { get; set; }

        [DataMember]
        public DateTime? DateCreated { get; set; }

        [DataMember]
        public Guid? UserIdCreated { get; set; }

        [DataMember]
        public DateTime? DateUpdated { get; set; }

        [DataMember]
        public Guid? UserIdUpdated { get; set; }

        /// <summary>
        /// Copies everything except UserIdUpdated, which Fill does write.
        /// </summary>
        public bool FillWith(BaseModel baseM)
        {
            if (baseM == null) return false;

            CabinetId = baseM.CabinetId;
            // ToLocalTime uses the machine's time zone and treats an Unspecified kind as UTC.
            DateCreated = baseM.DateCreated != null ? (DateTime?)baseM.DateCreated.Value.ToLocalTime() : baseM.DateCreated;
            DateUpdated = baseM.DateUpdated != null ? (DateTime?)baseM.DateUpdated.Value.ToLocalTime() : baseM.DateUpdated;
            IsDeleted = baseM.IsDeleted;
            UserIdCreated = baseM.UserIdCreated;

            return true;
        }

        public bool Fill(BaseModel baseM)
        {
            if (baseM == null) return false;

            baseM.CabinetId = CabinetId;
            // ToUniversalTime treats an Unspecified kind as local time.
            baseM.DateCreated = DateCreated != null ? (DateTime?)DateCreated.Value.ToUniversalTime() : DateCreated;
            baseM.DateUpdated = DateUpdated != null ? (DateTime?)DateUpdated.Value.ToUniversalTime() : DateUpdated;
            baseM.IsDeleted = IsDeleted;
            baseM.UserIdCreated = UserIdCreated;
            baseM.UserIdUpdated = UserIdUpdated;

            return true;
        }
    }
}
