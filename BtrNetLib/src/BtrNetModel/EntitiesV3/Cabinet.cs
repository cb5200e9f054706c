/*
 * Models the practice data from three files. CabinetDentaireV3 gathers the shared CONST_W.DAT
 * block, the practitioners and the cabdetai.dat record. Each PraticienV3 pairs a CONST_W.DAT
 * practitioner block with the CONST_W2.DAT block at the same position. Only properties with
 * BtrConversion pass through the converters. The reserve bytes of every record have no property,
 * so writing from these classes leaves them zero.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace BtrNetModel.EntitiesV3
{
    /// <summary>The practice: CONST_W.DAT, CONST_W2.DAT and cabdetai.dat.</summary>
    public class CabinetDentaireV3
    {
        /// <summary>
        /// Maps to the 512-byte header of CONST_W.DAT; CONST_W2.DAT starts with a copy of those 512
        /// bytes.
        /// </summary>
        public CabinetCommunV3 CabinetCommun { get; set; }
        /// <summary>
        /// Each file holds 8 practitioner blocks, so positions past 8 have no record to map to.
        /// </summary>
        public List<PraticienV3> Praticiens { get; set; }
        public CabinetDetails CabinetDetails { get; set; }
    }

    /// <summary>Shared block of CONST_W.DAT (constWCommun).</summary>
    public class CabinetCommunV3
    {
        /// <summary>
        /// Count of practices held in the shared block; the file always has room for 8 practitioner
        /// blocks.
        /// </summary>
        [BtrConversion(BtrField1 = "NombreCabinets")]
        public ushort NombreCabinets { get; set; }
        /// <summary>
        /// Only 16 chars here, against 64 for the CodeClient of CabinetDetails.
        /// </summary>
        [BtrConversion(BtrField1 = "CodeClient"), MaxLength(16)]
        public string CodeClient { get; set; }
        [BtrConversion(BtrField1 = "Adresse"), MaxLength(80)]
        public string Adresse { get; set; }
        [BtrConversion(BtrField1 = "CodePostal"), MaxLength(10)]
        public string CodePostal { get; set; }
        [BtrConversion(BtrField1 = "Ville"), MaxLength(80)]
        public string Ville { get; set; }
    }

    /// <summary>A practitioner: its block of CONST_W.DAT and of CONST_W2.DAT.</summary>
    public class PraticienV3
    {
        public PratWV3 PratWV3 { get; set; }
        public PratW2V3 PratW2V3 { get; set; }
    }

    /// <summary>constWCabinet.</summary>
    public class PratWV3
    {
        [BtrConversion(BtrField1 = "nom"), MaxLength(80)]
        public string Nom { get; set; }
        [BtrConversion(BtrField1 = "titres"), MaxLength(160)]
        public string Titres { get; set; }
        [BtrConversion(BtrField1 = "teleph"), MaxLength(32)]
        public string Telephone { get; set; }
    }

    /// <summary>constW2Cabinet.</summary>
    public class PratW2V3
    {
        [BtrConversion(BtrField1 = "Nom"), MaxLength(80)]
        public string Nom { get; set; }
        [BtrConversion(BtrField1 = "Prenom"), MaxLength(80)]
        public string Prenom { get; set; }
        [BtrConversion(BtrField1 = "Email"), MaxLength(128)]
        public string Email { get; set; }
    }

    /// <summary>cabdetai.dat (btrCabinetDetails).</summary>
    public class CabinetDetails
    {
        /// <summary>
        /// Key 0 of cabdetai.dat.
        /// </summary>
        [BtrConversion(BtrField1 = "CabinetDetailsId")]
        public int CabinetDetailsId { get; set; }
        [BtrConversion(BtrField1 = "CodeClient"), MaxLength(64)]
        public string CodeClient { get; set; }
        /// <summary>
        /// 2048 chars, the size of the record's Datas field, marked in the layout as an access
        /// token.
        /// </summary>
        [BtrConversion(BtrField1 = "Datas"), MaxLength(2048)]
        public string Datas { get; set; }
        /// <summary>
        /// 1024 chars, the size of the record's DatasR field, marked in the layout as a refresh
        /// token.
        /// </summary>
        [BtrConversion(BtrField1 = "DatasR"), MaxLength(1024)]
        public string DatasR { get; set; }
        [BtrConversion(BtrField1 = "EmailCabinet"), MaxLength(128)]
        public string EmailCabinet { get; set; }
    }
}
