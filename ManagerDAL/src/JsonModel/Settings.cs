namespace JsonModel
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The window of days whose free slots are published (Interval.json): NbrJour days from
    /// DateTimeStart, starting Delta days from today.
    /// </summary>
    [DataContract]
    public class Interval
    {
        [DataMember] public int NbrJour { get; set; }
        [DataMember] public DateTime DateTimeStart { get; set; }
        [DataMember] public DateTime DateTimeEnd { get; set; }
        [DataMember] public int Delta { get; set; }
    }

    /// <summary>
    /// Booking options of a practitioner (optionsRdv.json); IdPraticien "0" holds the practice's.
    /// </summary>
    [DataContract]
    public class OptionsRdv
    {
        [DataMember] public string IdPraticien { get; set; }
        [DataMember] public bool IsNewPatient { get; set; }
        [DataMember] public byte IdFauteuil { get; set; }
        [DataMember] public bool IsRappelPraticien { get; set; }
        [DataMember] public List<string> EMailRappel { get; set; }
    }

    /// <summary>
    /// The countries a practice can be in: code and name.
    /// </summary>
    public class CountryCode
    {
        public string Country { get; set; }
        public string CountryFriendly { get; set; }

        public static IEnumerable<CountryCode> ListCountry
        {
            get
            {
                return new List<CountryCode>
                {
                    new CountryCode { Country = "FR", CountryFriendly = "France" },
                    new CountryCode { Country = "GP", CountryFriendly = "Guadeloupe" },
                    new CountryCode { Country = "MQ", CountryFriendly = "Martinique" },
                    new CountryCode { Country = "GF", CountryFriendly = "Guyane" },
                    new CountryCode { Country = "RE", CountryFriendly = "La Réunion" },
                    new CountryCode { Country = "PM", CountryFriendly = "Saint-Pierre-et-Miquelon" },
                    new CountryCode { Country = "PF", CountryFriendly = "Polynésie française" }
                };
            }
        }
    }
}
