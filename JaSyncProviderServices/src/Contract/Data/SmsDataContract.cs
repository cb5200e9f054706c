/*
 * Converts SMS items between the TorleZa.JaModel SmsItem and a serializable contract, using
 * implicit cast operators in both directions. The status travels as one encoded byte, and the
 * practitioner as a cabinet index. Nature is not sent at all and is rebuilt from PatientId on the
 * way back. On both paths a false result from the FillWith/Fill step turns the whole conversion
 * into null.
 */
using System;
using System.Runtime.Serialization;
using JaSyncProviderServices.Extensions;
using TorleZa.JaModel;

namespace JaSyncProviderServices.Contract.Data
{
    [DataContract]
    public class SmsDataContract : BaseDataContract
    {
        [DataMember]
        public int SmsItemId { get; set; }

        [DataMember]
        public string RemoteId { get; set; }

        /// <summary>
        /// Outbound, this is the practitioner's IndexPraticienCabinet, or 0 when the item has no
        /// Praticien. Inbound, it is copied straight into SmsItem.PraticienId.
        /// </summary>
        [DataMember]
        public int PraticienId { get; set; }

        /// <summary>
        /// Status travels as one byte produced by ToCyvelixStatusCode and read back by
        /// FromCyvelixStatusCode.
        /// </summary>
        [DataMember]
        public byte CyvelixEncodedStatus { get; set; }

        [DataMember]
        public int DelayBeforeEvent_hour { get; set; }

        [DataMember]
        public DateTime SendAt_utc { get; set; }

        /// <summary>
        /// Has no DataMember, so it is not serialized. The inbound cast ignores it and derives the
        /// nature from PatientId.
        /// </summary>
        public ESmsNature Nature { get; set; }

        [DataMember]
        public string SmsExterneId { get; set; }

        [DataMember]
        public int? PatientId { get; set; }

        [DataMember]
        public string PatientLastName { get; set; }

        [DataMember]
        public string PatientFirstName { get; set; }

        [DataMember]
        public int FauteuilId { get; set; }

        [DataMember]
        public DateTime Rdv { get; set; }

        [DataMember]
        public string Telephone { get; set; }

        /// <summary>
        /// Because the cast is implicit, a plain assignment can produce null. This happens for a
        /// null item and also when FillWith fails.
        /// </summary>
        public static implicit operator SmsDataContract(SmsItem sms)
        {
            if (sms is null)
                return null;

            int praticienIndex = 0;

            if (sms.Praticien is not null)
                praticienIndex = sms.Praticien.IndexPraticienCabinet;

            var smsDataContract = new SmsDataContract
            {
                SmsItemId = sms.SmsItemId,
                RemoteId = sms.RemoteId,
                PraticienId = praticienIndex,
                CyvelixEncodedStatus = sms.Status.ToCyvelixStatusCode(),
                DelayBeforeEvent_hour = sms.DelayBeforeEvent_hour,
                SendAt_utc = sms.SendAt_utc,
                SmsExterneId = sms.SmsExterneId,
            };

            // If FillWith returns false, the partly built contract is discarded.
            if (!smsDataContract.FillWith(sms))
                return null;

            return smsDataContract;
        }

        public static implicit operator SmsItem(SmsDataContract sms)
        {
            if (sms is null)
                return null;

            var nature = ESmsNature.SmsRdvSoin;

            // A positive PatientId gives SmsRdvSoin, while null, 0 or a negative value gives
            // SmsSupprPatient. For example, 15 maps to SmsRdvSoin and null maps to
            // SmsSupprPatient.
            if ((sms.PatientId is not null) && (sms.PatientId > 0))
                nature = ESmsNature.SmsRdvSoin;
            else
                nature = ESmsNature.SmsSupprPatient;

            var smsItem = new SmsItem
            {
                SmsItemId = sms.SmsItemId,
                RemoteId = sms.RemoteId,
                PraticienId = sms.PraticienId,
                Status = sms.CyvelixEncodedStatus.FromCyvelixStatusCode(),
                DelayBeforeEvent_hour = sms.DelayBeforeEvent_hour,
                SendAt_utc = sms.SendAt_utc,
                Nature = nature,
                SmsExterneId = sms.SmsExterneId,
            };

            // If Fill returns false, the built SmsItem is dropped and the cast yields null.
            if (!sms.Fill(smsItem))
                return null;

            return smsItem;
        }
    }
}
