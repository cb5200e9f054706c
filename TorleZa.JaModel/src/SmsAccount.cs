/*
 * SMS account login with password bytes, linked to a collection of praticiens that starts empty.
 */
using System.Collections.Generic;

namespace TorleZa.JaModel
{
    public class SmsAccount
    {
        public SmsAccount()
        {
            this.Praticiens = new List<Praticien>();
        }
        public int SmsAccountId { get; set; }
        public string Login { get; set; }
        public byte[] Password { get; set; }

        public ICollection<Praticien> Praticiens { get; set; }
    }
}
