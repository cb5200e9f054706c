/*
 * Models care records and medical questionnaires. SoinV3 pairs a Soins.dat line with the
 * Soins2.dat observation that has the same date and care number. JDATL dates and JMONT amounts use
 * the int forms given on BtrConversionAttribute.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace BtrNetModel.EntitiesV3
{
    /// <summary>A care record: Soin1 in Soins.dat, Soin2 in Soins2.dat (same date and number).</summary>
    public class SoinV3
    {
        public Soin1V3 Soin1 { get; set; }
        public Soin2V3 Soin2 { get; set; }
    }

    /// <summary>Soins.dat (btrSoinsData).</summary>
    public class Soin1V3
    {
        [BtrConversion(BtrField1 = "client")]
        public uint NumeroClient { get; set; }
        /// <summary>
        /// With numSoin, forms key 1 of Soins.dat at offsets 10 and 90.
        /// </summary>
        [BtrConversion(BtrField1 = "date", BtrTypeV3 = "JDATL")]
        public DateTime DateDuSoin { get; set; }
        [BtrConversion(BtrField1 = "codeActe"), MaxLength(16)]
        public string CodeActe { get; set; }
        [BtrConversion(BtrField1 = "libelle"), MaxLength(56)]
        public string Libelle { get; set; }
        [BtrConversion(BtrField1 = "montant", BtrTypeV3 = "JMONT")]
        public decimal Montant { get; set; }
        [BtrConversion(BtrField1 = "numSoin")]
        public uint NumeroSoin { get; set; }
    }

    /// <summary>Soins2.dat (btrSoins2Data).</summary>
    public class Soin2V3
    {
        /// <summary>
        /// Date and numSoin form a unique key, so a second observation with the same pair is
        /// refused as a duplicate.
        /// </summary>
        [BtrConversion(BtrField1 = "Date", BtrTypeV3 = "JDATL")]
        public DateTime DateDuSoin { get; set; }
        [BtrConversion(BtrField1 = "numSoin")]
        public uint NumeroSoin { get; set; }
        [BtrConversion(BtrField1 = "observation"), MaxLength(248)]
        public string Observation { get; set; }
    }

    /// <summary>question.dat (btrQuestMed).</summary>
    public class QMedicalV3
    {
        /// <summary>
        /// Signed here, unlike the unsigned client number of Soins.dat, because btrQuestMed.client
        /// is an int.
        /// </summary>
        [BtrConversion(BtrField1 = "client")]
        public int NumeroClient { get; set; }
        [BtrConversion(BtrField1 = "date", BtrTypeV3 = "JDATL")]
        public DateTime DateQuestionnaire { get; set; }
        [BtrConversion(BtrField1 = "reponses"), MaxLength(248)]
        public string Reponses { get; set; }
    }
}
