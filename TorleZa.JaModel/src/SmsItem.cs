/*
 * One SMS for a praticien, extending BaseModel: remote and external ids, a status, a nature, a UTC
 * send time and a delay in hours before its event.
 */
using System;

namespace TorleZa.JaModel
{
    public class SmsItem : BaseModel
    {
        public SmsItem()
        {
          
        }

        public int SmsItemId { get; set; }
        public string RemoteId { get; set; }
        public int PraticienId { get; set; }
        public virtual Praticien Praticien { get; set; }
        public ESmsStatus Status { get; set; }
        public int DelayBeforeEvent_hour { get; set; }
        public DateTime SendAt_utc { get; set; }
        public ESmsNature Nature { get; set; }
        public string SmsExterneId { get; set; }
    }
}
