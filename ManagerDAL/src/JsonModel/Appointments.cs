/*
 * Data contracts for bookings read from the portal: Appointments holds a booking, AppointmentInfo
 * the patient's details, and AppointmentsHisto a copy of a booking stamped when the copy is made.
 * The name properties only join strings and carry no DataMember, so they are never serialized.
 */
namespace JsonModel
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A booking made on the portal: practitioner index, reason, start (date and time), duration
    /// ("00:45"), and the patient's details in info.
    /// </summary>
    [DataContract]
    public class Appointments
    {
        [DataMember] public string id { get; set; }
        [DataMember] public string provider { get; set; }
        [DataMember] public string reasonId { get; set; }
        [DataMember] public string start { get; set; }
        [DataMember] public string duration { get; set; }
        [DataMember] public string comment { get; set; }
        [DataMember] public string patient { get; set; }
        [DataMember] public AppointmentInfo info { get; set; }

        /// <summary>
        /// Null when info is null, so a booking without patient details gives null instead of
        /// throwing.
        /// </summary>
        public string FullName { get { return info?.FullName; } }
    }

    [DataContract]
    public class AppointmentInfo
    {
        [DataMember] public string lastname { get; set; }
        [DataMember] public string firstname { get; set; }
        [DataMember] public string dateofbirth { get; set; }
        [DataMember] public string mobilenumber { get; set; }
        [DataMember] public string emailaddress { get; set; }
        [DataMember] public string title { get; set; }
        [DataMember] public string additional_data { get; set; }

        /// <summary>
        /// Null parts join as empty strings, so a missing firstname leaves a trailing space.
        /// </summary>
        public string FullName { get { return lastname + " " + firstname; } }

        /// <summary>
        /// Only the title and name part is trimmed; missing birth date, phone or email still leave
        /// their spaces.
        /// </summary>
        public string FullNameForVisu { get { return (title + " " + firstname + " " + lastname).Trim() + " " + dateofbirth + " " + mobilenumber + " " + emailaddress; } }
    }

    /// <summary>
    /// A booking as kept in HistoriqueRDV.json, with the time it was taken into the diary.
    /// </summary>
    [DataContract]
    public class AppointmentsHisto : Appointments
    {
        public AppointmentsHisto(Appointments app)
        {
            // info is copied by reference, so this copy and the source share one AppointmentInfo.
            id = app.id;
            provider = app.provider;
            reasonId = app.reasonId;
            start = app.start;
            duration = app.duration;
            comment = app.comment;
            patient = app.patient;
            info = app.info;
            PriseRDV = DateTime.Now;
        }

        [DataMember] public bool Statut { get; set; }
        [DataMember] public DateTime PriseRDV { get; set; }

        /// <summary>
        /// With duration "00:45" and no info, this gives start followed by " (00:45) ".
        /// </summary>
        public string FullNameHisto { get { return start + " (" + duration + ") " + info?.additional_data; } }
    }
}
