namespace JsonModel
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The booking reasons as the portal takes them: the reasons shown to patients and, for each,
    /// the rule giving the appointment's length.
    /// </summary>
    [DataContract]
    public class Rootreasons
    {
        [DataMember] public List<appointmentShapeRules> appointmentShapeRules { get; set; }
        [DataMember] public List<reasons> reasons { get; set; }
    }

    [DataContract]
    public class reasons
    {
        [DataMember] public bool active { get; set; }
        [DataMember] public string displayOrder { get; set; }
        [DataMember] public string externalId { get; set; }
        [DataMember] public string displayText { get; set; }
    }

    [DataContract]
    public class appointmentShapeRules
    {
        [DataMember] public parameters parameters { get; set; }
        [DataMember] public int order { get; set; }
        [DataMember] public target target { get; set; }
    }

    [DataContract]
    public class parameters
    {
        [DataMember] public List<string> reasonExternalIds { get; set; }
    }

    /// <summary>
    /// The appointment length, in minutes, that a shape rule gives.
    /// </summary>
    [DataContract]
    public class target
    {
        public target(int minutes)
        {
            durationMinutes = minutes;
        }

        [DataMember] public int durationMinutes { get; set; }
    }

    /// <summary>
    /// Half-days a reason is offered in (LundiMatin...), none, or JULIEMAILAPP for the reasons of
    /// the booking site.
    /// </summary>
    public enum DayMiddle
    {
        aucun,
        JULIEMAILAPP,
        LundiMatin,
        LundiApresMidi,
        MardiMatin,
        MardiApresMidi,
        MercrediMatin,
        MercrediApresMidi,
        JeudiMatin,
        JeudiApresMidi,
        VendrediMatin,
        VendrediApresMidi,
        SamediMatin,
        SamediApresMidi,
        DimanchMatin,
        DimanchApresMidi
    }

    /// <summary>
    /// A booking reason (act) of the practice (ListBooking.json): its name, length in minutes and
    /// diary colour.
    /// </summary>
    [DataContract]
    public class Booking
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public string NameActe { get; set; }
        [DataMember] public int TimeActe { get; set; }
        [DataMember] public string ColorActe { get; set; }
        [DataMember] public bool Actif { get; set; }
        [DataMember] public DayMiddle dayMiddle { get; set; }
    }
}
