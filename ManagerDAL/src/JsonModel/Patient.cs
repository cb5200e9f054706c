namespace JsonModel
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A patient of the practice, or of the list of unwanted patients (ListPatientNot.json), known
    /// by FullName.
    /// </summary>
    [DataContract]
    public class Patient
    {
        public Patient()
        {
        }

        public Patient(Patient patient)
        {
            PatientId = patient.PatientId;
            Nom = patient.Nom;
            Prenom = patient.Prenom;
            Civilite = patient.Civilite;
            NumeroSS = patient.NumeroSS;
            EstRappelSMS = patient.EstRappelSMS;
            DateNaissance = patient.DateNaissance;
        }

        [DataMember] public int PatientId { get; set; }
        [DataMember] public string Nom { get; set; }
        [DataMember] public string Prenom { get; set; }
        [DataMember] public string Civilite { get; set; }
        [DataMember] public string NumeroSS { get; set; }
        [DataMember] public bool EstRappelSMS { get; set; }
        [DataMember] public DateTime DateNaissance { get; set; }

        public string FullName { get { return Nom + " " + Prenom; } }
    }

    /// <summary>
    /// A patient as the search by name lists it.
    /// </summary>
    [DataContract]
    public class PatientLight : Patient
    {
        public PatientLight(Patient patient) : base(patient)
        {
        }
    }
}
