/*
 * Takes patient ids as input and returns, per patient, a missed count and the latest missed date.
 */
using System;

namespace TorleZa.JaModel.Procedures
{
    public class MissedAppointmentsParam
    {
        public int[] PatientIds { get; set; }
    }
    public class MissedAppointments
    {
        public int PatientId { get; set; }
        public int Count { get; set; }
        public DateTime LastMissedAppointment { get; set; }
    }
}
