namespace JsonModel
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The cabinet id of the loaded root (RootManager sets it), used by the requests that name the
    /// practice.
    /// </summary>
    public static class Model
    {
        public static string Id;
    }

    /// <summary>
    /// The practice as the booking portal publishes it (root.json): its id, details and
    /// practitioners with their free slots.
    /// </summary>
    [DataContract]
    public class RootObject
    {
        [DataMember] public string id { get; set; }
        [DataMember] public Info info { get; set; }
        [DataMember] public List<Providers> providers { get; set; }
    }

    /// <summary>
    /// The practice's details (Cabinet.json).
    /// </summary>
    [DataContract]
    public class Info
    {
        [DataMember] public string name { get; set; }
        [DataMember] public string countryCode { get; set; }
        [DataMember] public string email { get; set; }
        [DataMember] public string address1 { get; set; }
        [DataMember] public string address2 { get; set; }
        [DataMember] public string postcode { get; set; }
        [DataMember] public string phone { get; set; }
        [DataMember] public Olbwebsite olbwebsite { get; set; }
    }

    /// <summary>
    /// The mini-site's look (Olbwebsite.json).
    /// </summary>
    [DataContract]
    public class Olbwebsite
    {
        [DataMember] public string logoURL { get; set; }
        [DataMember] public string colour { get; set; }
        [DataMember] public string practiceBlurb { get; set; }
    }

    /// <summary>
    /// A practitioner (ListProviders.json) and the days it publishes.
    /// </summary>
    [DataContract]
    public class Providers
    {
        public Providers()
        {
        }

        public Providers(string id, ProvidersInfo info, List<Date> dates)
        {
            this.id = id;
            this.info = info;
            this.dates = dates;
        }

        [DataMember] public string id { get; set; }
        [DataMember] public ProvidersInfo info { get; set; }
        [DataMember] public List<Date> dates { get; set; }
    }

    [DataContract]
    public class ProvidersInfo
    {
        [DataMember] public string name { get; set; }
        [DataMember] public string email { get; set; }
        [DataMember] public string mobilePhone { get; set; }
        [DataMember] public string qualifications { get; set; }
        [DataMember] public string providerImageURL { get; set; }
    }

    /// <summary>
    /// One day ("yyyy-MM-dd") of free slots; type tells whether they are offered to known patients
    /// only or to every patient.
    /// </summary>
    [DataContract]
    public class Date
    {
        public const string TypeExistingPatient = "existingPatient";
        public const string TypeAllPatients = "allPatients";

        public Date(bool ifPatientExist)
        {
            type = ifPatientExist ? TypeExistingPatient : TypeAllPatients;
        }

        public Date(string date, string type, List<Slot> slots)
        {
            this.date = date;
            this.type = type;
            this.slots = slots;
        }

        [DataMember] public string date { get; set; }
        [DataMember] public string type { get; set; }
        [DataMember] public List<Slot> slots { get; set; }
    }

    /// <summary>
    /// A free slot of a day, start and end as times of day ("09:30:00"), with the reasons offered in
    /// it.
    /// </summary>
    [DataContract]
    public class Slot
    {
        public Slot(string start, string end)
        {
            this.start = start;
            this.end = end;
            reasonIds = new List<string>();
        }

        [DataMember] public string start { get; set; }
        [DataMember] public string end { get; set; }
        [DataMember] public List<string> reasonIds { get; set; }
    }

    /// <summary>
    /// The portal's answer to a slot upload.
    /// </summary>
    [DataContract]
    public class UploadReponse
    {
        [DataMember] public int slotsStored { get; set; }
        [DataMember] public int Slot_Warnings { get; set; }
    }

    /// <summary>
    /// The practice's pages on the portal (Structure.json).
    /// </summary>
    [DataContract]
    public class UploadStructure
    {
        [DataMember] public string organizationId { get; set; }
        [DataMember] public string miniSiteUrl { get; set; }
        [DataMember] public string widgetUrl { get; set; }
    }

    /// <summary>
    /// The practitioners of a practice whose published slots are deleted.
    /// </summary>
    [DataContract]
    public class Purge
    {
        [DataMember] public string id { get; set; }
        [DataMember] public List<PurgeId> providers { get; set; }
    }

    [DataContract]
    public class PurgeId
    {
        [DataMember] public string id { get; set; }
    }
}
