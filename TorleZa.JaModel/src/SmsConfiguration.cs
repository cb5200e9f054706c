/*
 * Per-praticien SMS reminder settings, keyed by PraticienId.
 */
namespace TorleZa.JaModel
{
    public class SmsConfiguration
    {
        public SmsConfiguration()
        {
            // Defaults: the reminder is active, with a 24-hour delay.
            ReminderActiv = true;
            ReminderDelay_hour = 24;
        }

        public int PraticienId { get; set; }
        public virtual Praticien Praticien { get; set; }
        public bool ReminderActiv { get; set; }
        public int ReminderDelay_hour { get; set; }
    }
}
