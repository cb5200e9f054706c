/*
 * Holds a composite SMS key with a single DateTime in place of separate day and hour values. It
 * converts explicitly to and from SMSClientM_CLE, splitting Rdv with DateTimeToDay and
 * DateTimeToHour and rebuilding it with DayToDateTime and HourToDateTime.
 */
using System;

namespace Business.Data.BTR
{
    public class SmsKey
    {
        public UInt32 Fiche { get; set; }
        public UInt16 Cabinet { get; set; }
        public DateTime Rdv { get; set; }
        public byte FauteuilId { get; set; }

        /// <summary>
        /// FauteuilId is cast to sbyte unchecked, so 200 becomes -56, and the reverse cast turns
        /// -56 back into 200.
        /// </summary>
        public static explicit operator InteropOW_C.SMSClientM_CLE(SmsKey key)
        {
            return new InteropOW_C.SMSClientM_CLE()
            {
                Fauteuil = (sbyte)key.FauteuilId,
                Fiche = key.Fiche,
                JourRDV = InteropOW_C.InteropOWUtils_C.DateTimeToDay(key.Rdv),
                HeureRDV = InteropOW_C.InteropOWUtils_C.DateTimeToHour(key.Rdv),
                CabinetId = key.Cabinet
            };
        }
        public static explicit operator SmsKey(InteropOW_C.SMSClientM_CLE key)
        {
            DateTime opDateTime = (DateTime)InteropOW_C.InteropOWUtils_C.DayToDateTime(key.JourRDV);
            return new SmsKey()
            {
                FauteuilId = (byte)key.Fauteuil,
                Fiche = key.Fiche,
                Cabinet = key.CabinetId,
                Rdv = (DateTime)InteropOW_C.InteropOWUtils_C.HourToDateTime(key.HeureRDV, opDateTime),
            };
        }
    }
}
