/*
 * A quote is stored as lines split across three files that share a 16-byte key (cabinet, patient,
 * quote, proposition, date, line). Devis1V3 maps the devis.dat line, Devis2V3 the refund amount in
 * devis2.dat, and DevisObsV3 the obsdevis.dat text. DevisV3 groups lines by proposition. A
 * proposition stores no number of its own and reads it from its first line.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BtrNetModel.EntitiesV3
{
    /// <summary>A quote: its lines grouped by proposition.</summary>
    public class DevisV3
    {
        public List<DevisPropositionV3> Propositions { get; set; } = new List<DevisPropositionV3>();
    }

    public class DevisPropositionV3
    {
        /// <summary>The proposition number of its lines (0 while it has none).</summary>
        public short NumeroProposition
        {
            // Only the first line is read, so lines with other numbers in the same list are not
            // detected; an empty list gives 0.
            get { return Lignes.Count > 0 ? Lignes[0].Devis1.NumeroProposition : (short)0; }
        }
        public List<DevisLigneV3> Lignes { get; set; } = new List<DevisLigneV3>();
    }

    public class DevisLigneV3
    {
        public Devis1V3 Devis1 { get; set; }
        /// <summary>
        /// Maps none of the key fields, so converting it alone leaves the key part of btrDevis2 at
        /// zero.
        /// </summary>
        public Devis2V3 Devis2 { get; set; }
        /// <summary>
        /// Also maps no key fields, and only the first 240 chars of its text fit the record.
        /// </summary>
        public DevisObsV3 DevisObs { get; set; }
    }

    /// <summary>devis.dat (btrDevis).</summary>
    public class Devis1V3
    {
        [BtrConversion(BtrField1 = "cabinet")]
        public short NumeroCabinet { get; set; }
        [BtrConversion(BtrField1 = "numPatient")]
        public uint NumeroPatient { get; set; }
        /// <summary>
        /// Quote number, part of key 0 after cabinet and patient.
        /// </summary>
        [BtrConversion(BtrField1 = "numDev")]
        public short NumeroDevis { get; set; }
        [BtrConversion(BtrField1 = "numProp")]
        public short NumeroProposition { get; set; }
        /// <summary>
        /// A JDATL int gives year, month and day as decimal digits in that order, so integer order
        /// matches date order and the key sorts by date.
        /// </summary>
        [BtrConversion(BtrField1 = "date", BtrTypeV3 = "JDATL")]
        public DateTime DateDevis { get; set; }
        [BtrConversion(BtrField1 = "numLigne")]
        public short NumeroLigne { get; set; }
        [BtrConversion(BtrField1 = "codeActe"), MaxLength(16)]
        public string CodeActe { get; set; }
        [BtrConversion(BtrField1 = "libelle"), MaxLength(60)]
        public string Libelle { get; set; }
        /// <summary>
        /// Int hundredths, so 45.50 corresponds to 4550.
        /// </summary>
        [BtrConversion(BtrField1 = "montant", BtrTypeV3 = "JMONT")]
        public decimal Montant { get; set; }
    }

    /// <summary>devis2.dat (btrDevis2).</summary>
    public class Devis2V3
    {
        [BtrConversion(BtrField1 = "montantRembourse", BtrTypeV3 = "JMONT")]
        public decimal MontantRembourse { get; set; }
    }

    /// <summary>obsdevis.dat (btrDevisObservation).</summary>
    public class DevisObsV3
    {
        [BtrConversion(BtrField1 = "texte"), MaxLength(240)]
        public string Texte { get; set; }
    }
}
