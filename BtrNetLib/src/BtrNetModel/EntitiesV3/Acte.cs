/*
 * Models of act parameters and act families. Each property names its Btrieve record field, so the
 * reflection converters can copy values both ways. MaxLength matches the char array size of that
 * field. JMONT amounts are int hundredths, so a Prix of 12.34 corresponds to 1234.
 */
using System.ComponentModel.DataAnnotations;

namespace BtrNetModel.EntitiesV3
{
    /// <summary>paract.dat (btrParamActe).</summary>
    public class ActeParamV3
    {
        /// <summary>
        /// The practice number starts both keys of paract.dat, so acts are listed per practice.
        /// </summary>
        [BtrConversion(BtrField1 = "cabinet")]
        public ushort NumeroCabinet { get; set; }
        [BtrConversion(BtrField1 = "Fam"), MaxLength(8)]
        public string CodeFamille { get; set; }
        /// <summary>
        /// With cabinet, this 16-char code forms key 0 of paract.dat.
        /// </summary>
        [BtrConversion(BtrField1 = "code"), MaxLength(16)]
        public string Code { get; set; }
        [BtrConversion(BtrField1 = "libelle"), MaxLength(60)]
        public string Libelle { get; set; }
        [BtrConversion(BtrField1 = "prix", BtrTypeV3 = "JMONT")]
        public decimal Prix { get; set; }
        /// <summary>
        /// Nested class: ConversionNetToBtr fills the depasCMU structure from it, and a null value
        /// leaves that structure with zero values and empty-filled arrays.
        /// </summary>
        [BtrConversion(BtrField1 = "depasCMU")]
        public DepasCMUV3 DepassementCMU { get; set; }
    }

    public class DepasCMUV3
    {
        [BtrConversion(BtrField1 = "CodeCCAM"), MaxLength(8)]
        public string CodeCCAM { get; set; }
        [BtrConversion(BtrField1 = "plafond", BtrTypeV3 = "JMONT")]
        public decimal Plafond { get; set; }
    }

    /// <summary>famactes.dat (btrFamilleActe).</summary>
    public class ActeFamilleV3
    {
        [BtrConversion(BtrField1 = "code"), MaxLength(8)]
        public string Code { get; set; }
        [BtrConversion(BtrField1 = "libelle"), MaxLength(40)]
        public string Libelle { get; set; }
    }
}
