/*
 * Models a patient as the records of five files plus its care records, mapped by field name onto
 * the Btrieve structures. EtatCivilV3 is the 194-byte civil-state block that begins Clients.dat
 * and Clients2.dat and appears twice in Clieindx.dat. Client2V3 holds the variable zone as raw
 * bytes in ArrayData. Its typed properties after ArrayData have no BtrConversion attribute, so the
 * converters never read or write them, and the record carries their values only inside ArrayData.
 * PeriodeDroitsV3 and SituationPdsV3 map the structures stored in that zone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BtrNetModel.EntitiesV3
{
    /// <summary>A patient across Clients.dat, Clients2.dat, Clieindx.dat, Clients4.dat and Cliemut.dat.</summary>
    public class PatientV3
    {
        /// <summary>
        /// Clients.dat: key 1 is the name at offset 34, and key 2 is numPerso at 194.
        /// </summary>
        public ClientV3 Client { get; set; }
        public Client2V3 Client2 { get; set; }
        public Client3V3 Client3 { get; set; }
        public Client4V3 Client4 { get; set; }
        public ClientMutuelleV3 ClientMut { get; set; }
        /// <summary>
        /// Not mapped by any attribute; the care records come from Soins.dat and Soins2.dat.
        /// </summary>
        public List<SoinV3> Soins { get; set; }
    }

    public class EtatCivilV3
    {
        /// <summary>
        /// Key 0 of Clients.dat, Clients2.dat, Clients4.dat and Cliemut.dat.
        /// </summary>
        [BtrConversion(BtrField1 = "numero")]
        public uint Numero { get; set; }
        [BtrConversion(BtrField1 = "civil"), MaxLength(30)]
        public string Civilite { get; set; }
        [BtrConversion(BtrField1 = "nom"), MaxLength(80)]
        public string Nom { get; set; }
        [BtrConversion(BtrField1 = "prenom"), MaxLength(80)]
        public string Prenom { get; set; }
    }

    /// <summary>Clients.dat (btrClientsData).</summary>
    public class ClientV3
    {
        [BtrConversion(BtrField1 = "etCiv")]
        public EtatCivilV3 EtatCivil { get; set; }
        /// <summary>
        /// 6 chars, written with trailing zeros when shorter, e.g. 'ABC' becomes 41 42 43 00 00 00.
        /// </summary>
        [BtrConversion(BtrField1 = "numPerso"), MaxLength(6)]
        public string NumeroClient { get; set; }
    }

    /// <summary>Clients2.dat (btrClients2Data); the fields after NombreChampsSupp live in ArrayData (ClientZoneVariable).</summary>
    public class Client2V3
    {
        [BtrConversion(BtrField1 = "etCiv")]
        public EtatCivilV3 EtatCivilPatient { get; set; }
        /// <summary>
        /// Sits at record offset 714, just before the variable zone.
        /// </summary>
        [BtrConversion(BtrField1 = "NombreChampsSupp")]
        public short NombreChampsSupp { get; set; }
        /// <summary>The variable zone, from record offset 716.</summary>
        [BtrConversion(BtrField1 = "ArrayData")]
        public List<byte> ArrayData { get; set; } = new List<byte>(new byte[2048]);

        /// <summary>
        /// A ChampVariable value indexes the 4-byte field table at 716: Email (11) has its entry at
        /// 716 + 11*4 = 760, and Parcours (12) at 764, ending at 768 where the data starts.
        /// </summary>
        public string AT1 { get; set; }
        public string AT2 { get; set; }
        public string ALD1 { get; set; }
        public string ALD2 { get; set; }
        public string GENERAL1 { get; set; }
        public string GENERAL2 { get; set; }
        public string Caisse { get; set; }
        /// <summary>
        /// Fills the 112-byte btrPeriodeDroit layout, 4 periods of each kind.
        /// </summary>
        public PeriodeDroitsV3 PeriodeDroits { get; set; }
        public string NomdeJeuneFille { get; set; }
        public string TauxSesamSansVital { get; set; }
        public string Tel3 { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Fills the 77-byte btrSitParcours layout.
        /// </summary>
        public SituationPdsV3 ParcoursDeSoin { get; set; }
    }

    /// <summary>Clieindx.dat (btrClients3Data).</summary>
    public class Client3V3
    {
        [BtrConversion(BtrField1 = "Patient")]
        public EtatCivilV3 Patient { get; set; }
        [BtrConversion(BtrField1 = "numPerso"), MaxLength(6)]
        public string NumeroClient { get; set; }
        [BtrConversion(BtrField1 = "Payeur")]
        public EtatCivilV3 Payeur { get; set; }
        [BtrConversion(BtrField1 = "nomVitale"), MaxLength(32)]
        public string NomVitale { get; set; }
        [BtrConversion(BtrField1 = "prenomVitale"), MaxLength(32)]
        public string PrenomVitale { get; set; }
        [BtrConversion(BtrField1 = "numSS"), MaxLength(32)]
        public string NumeroSS { get; set; }
        [BtrConversion(BtrField1 = "adresse1"), MaxLength(80)]
        public string Adresse1 { get; set; }
        [BtrConversion(BtrField1 = "adresse2"), MaxLength(80)]
        public string Adresse2 { get; set; }
        [BtrConversion(BtrField1 = "codePost"), MaxLength(10)]
        public string CodePostal { get; set; }
        [BtrConversion(BtrField1 = "NumTel1"), MaxLength(32)]
        public string Telephone1 { get; set; }
        [BtrConversion(BtrField1 = "NumTel2"), MaxLength(32)]
        public string Telephone2 { get; set; }
        [BtrConversion(BtrField1 = "NumTel3"), MaxLength(32)]
        public string Telephone3 { get; set; }
        /// <summary>
        /// Ushort at offset 756 of the Clieindx.dat record.
        /// </summary>
        [BtrConversion(BtrField1 = "jwCheck")]
        public ushort JwCheck { get; set; }
    }

    /// <summary>Clients4.dat (btrClients4Data).</summary>
    public class Client4V3
    {
        /// <summary>
        /// Key 0 of Clients4.dat; this number is the only mapped field, and the other 252 bytes
        /// stay zero on write.
        /// </summary>
        [BtrConversion(BtrField1 = "numero")]
        public uint NumeroPatient { get; set; }
    }

    /// <summary>Cliemut.dat (btrClientMutuelle).</summary>
    public class ClientMutuelleV3
    {
        [BtrConversion(BtrField1 = "numero")]
        public uint NumeroPatient { get; set; }
    }

    /// <summary>Rights periods of the Clients2 variable zone (btrPeriodeDroit).</summary>
    public class PeriodeDroitsV3
    {
        /// <summary>
        /// Up to 4 periods are copied into the amc array; extra items are dropped.
        /// </summary>
        [BtrConversion(BtrField1 = "amc")]
        public List<DatePeriodeV3> ListePeriodeDroitsAMC { get; set; }
        [BtrConversion(BtrField1 = "amo")]
        public List<DatePeriodeV3> ListePeriodeDroitsAMO { get; set; }
        /// <summary>
        /// Each entry takes 12 bytes in the record: two JDATL ints and a 4-char code.
        /// </summary>
        [BtrConversion(BtrField1 = "couv")]
        public List<CouverturePeriodeV3> ListePeriodeDroitsCouv { get; set; }
    }

    public class DatePeriodeV3
    {
        [BtrConversion(BtrField1 = "debut", BtrTypeV3 = "JDATL")]
        public DateTime DateDebut { get; set; }
        [BtrConversion(BtrField1 = "fin", BtrTypeV3 = "JDATL")]
        public DateTime DateFin { get; set; }
    }

    public class CouverturePeriodeV3
    {
        [BtrConversion(BtrField1 = "debut", BtrTypeV3 = "JDATL")]
        public DateTime DateDebut { get; set; }
        [BtrConversion(BtrField1 = "fin", BtrTypeV3 = "JDATL")]
        public DateTime DateFin { get; set; }
        [BtrConversion(BtrField1 = "code"), MaxLength(4)]
        public string Code { get; set; }
    }

    /// <summary>Care pathway of the Clients2 variable zone (btrSitParcours).</summary>
    public class SituationPdsV3
    {
        /// <summary>
        /// 2 chars; the practitioner block follows at offset 2 and the date at 73.
        /// </summary>
        [BtrConversion(BtrField1 = "situation"), MaxLength(2)]
        public string Situation { get; set; }
        [BtrConversion(BtrField1 = "medecinTraitant")]
        public IdentPraticienV3 MedecinTraitant { get; set; }
        [BtrConversion(BtrField1 = "dateDeclaration", BtrTypeV3 = "JDATL")]
        public DateTime DateDeclaration { get; set; }
    }

    public class IdentPraticienV3
    {
        [BtrConversion(BtrField1 = "numero"), MaxLength(11)]
        public string Numero { get; set; }
        [BtrConversion(BtrField1 = "nom"), MaxLength(30)]
        public string Nom { get; set; }
        [BtrConversion(BtrField1 = "prenom"), MaxLength(30)]
        public string Prenom { get; set; }
    }
}
