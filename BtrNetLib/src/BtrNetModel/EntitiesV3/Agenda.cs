/*
 * Models an agenda day and its appointment slots, mapped by field name onto btrAgendaDay and
 * btrAgendaRV. The day is stored as JDATC days since 1980-01-01 and times as BCD HHMM (14:30 is
 * held as 0x1430), and both are carried here as DateTime. Rdv pairs a RdvV3 with a practice number
 * and forwards its shared properties, so a change through either object changes the same slot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BtrNetModel.EntitiesV3
{
    /// <summary>A day of a practitioner's agenda (btrAgendaDay); Rdvs holds every slot of the record.</summary>
    public class AgendaDayV3
    {
        /// <summary>
        /// Jour is key 0 of the day file and is unique, so two days with the same date cannot both
        /// be stored.
        /// </summary>
        [BtrConversion(BtrField1 = "Jour", BtrTypeV3 = "JDATC")]
        public DateTime DateRdv { get; set; }
        [BtrConversion(BtrField1 = "OpenAM", BtrTypeV3 = "JHEURC")]
        public DateTime OuvertureMatin { get; set; }
        [BtrConversion(BtrField1 = "CloseAM", BtrTypeV3 = "JHEURC")]
        public DateTime FermetureMatin { get; set; }
        [BtrConversion(BtrField1 = "OpenPM", BtrTypeV3 = "JHEURC")]
        public DateTime OuvertureApresMidi { get; set; }
        [BtrConversion(BtrField1 = "ClosePM", BtrTypeV3 = "JHEURC")]
        public DateTime FermetureApresMidi { get; set; }
        /// <summary>
        /// Written as set, not counted from Rdvs; per the record layout, the stored day holds NbRDV
        /// slots, so keep it equal to the number of appointments.
        /// </summary>
        [BtrConversion(BtrField1 = "NbRDV")]
        public ushort NombreRdv { get; set; }
        /// <summary>
        /// Maps to the 150-slot RDV array: ConversionNetToBtr copies at most 150 items, and slots
        /// past the list's end keep zero values.
        /// </summary>
        [BtrConversion(BtrField1 = "RDV")]
        public List<RdvV3> Rdvs { get; set; } = new List<RdvV3>();
    }

    /// <summary>An appointment slot (btrAgendaRV); DateRdv keeps the time of day (the day's date once read by BtrNetDAL).</summary>
    public class RdvV3
    {
        [BtrConversion(BtrField1 = "Heure", BtrTypeV3 = "JHEURC")]
        public DateTime DateRdv { get; set; }
        [BtrConversion(BtrField1 = "Duree")]
        public ushort Duree { get; set; }
        [BtrConversion(BtrField1 = "Fauteuil")]
        public sbyte NumeroFauteuil { get; set; }
        [BtrConversion(BtrField1 = "Fiche")]
        public uint NumeroClient { get; set; }
        [BtrConversion(BtrField1 = "nom"), MaxLength(20)]
        public string NomClient { get; set; }
        [BtrConversion(BtrField1 = "prenom"), MaxLength(20)]
        public string PrenomClient { get; set; }
        [BtrConversion(BtrField1 = "telephone"), MaxLength(20)]
        public string Telephone { get; set; }
        /// <summary>
        /// Maps to the 15-byte RemarqRDV array; bytes past 15 are not copied, and missing ones stay
        /// zero.
        /// </summary>
        [BtrConversion(BtrField1 = "RemarqRDV")]
        public List<byte> DataRemarqueRdv { get; set; } = new List<byte>();
        [BtrConversion(BtrField1 = "Colors")]
        public ushort Couleurs { get; set; }
        [BtrConversion(BtrField1 = "Flags")]
        public sbyte FlagsRdv { get; set; }
        [BtrConversion(BtrField1 = "DelaiSms")]
        public byte DelaiSms { get; set; }
        /// <summary>
        /// A remark number in AGENDOBS.DAT, separate from the 15 inline bytes above.
        /// </summary>
        [BtrConversion(BtrField1 = "NumRemarque")]
        public uint NumeroRemarque { get; set; }
    }

    /// <summary>An appointment of a practitioner's agenda; everything but NumeroCabinet is held by RdvV3.</summary>
    public class Rdv
    {
        /// <summary>
        /// Has no BtrConversion attribute, so the converters skip it; the day record has no
        /// practice field.
        /// </summary>
        public uint NumeroCabinet { get; set; }
        /// <summary>
        /// Created up front so the forwarding properties below never dereference null; setting it
        /// to null makes them throw.
        /// </summary>
        public RdvV3 RdvV3 { get; set; } = new RdvV3();

        public DateTime DateRdv { get { return RdvV3.DateRdv; } set { RdvV3.DateRdv = value; } }
        public ushort Duree { get { return RdvV3.Duree; } set { RdvV3.Duree = value; } }
        public sbyte NumeroFauteuil { get { return RdvV3.NumeroFauteuil; } set { RdvV3.NumeroFauteuil = value; } }
        public uint NumeroClient { get { return RdvV3.NumeroClient; } set { RdvV3.NumeroClient = value; } }
        public string NomClient { get { return RdvV3.NomClient; } set { RdvV3.NomClient = value; } }
        public string PrenomClient { get { return RdvV3.PrenomClient; } set { RdvV3.PrenomClient = value; } }
    }
}
