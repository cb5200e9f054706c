using System;

namespace BtrNetModel
{
    /// <summary>
    /// Maps a model property to a field of a Btrieve record (BtrNetLib's converters). BtrTypeV3 names
    /// the V3 encoding when the field type alone does not tell it: JDATL (int, (year-1900)*10000 +
    /// month*100 + day), JDATC (ushort, days since 1980-01-01), JHEURC (ushort, BCD HHMM), JMONT
    /// (int hundredths), JTAUX / JCOEF (uint hundredths), DATE_HEURE_RV (day in BtrField1, time in
    /// BtrField2, NbField = 2).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BtrConversionAttribute : Attribute
    {
        public string BtrField1 { get; set; }
        public string BtrField2 { get; set; }
        public string BtrTypeV3 { get; set; }
        public int NbField { get; set; } = 1;
    }

    /// <summary>Values written for a bool (or bool?) property instead of 'O'/'N' or 1/0 (1/2/0).</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BtrConversionReverseBooleanAttribute : Attribute
    {
        public object TrueValue { get; set; }
        public object FalseValue { get; set; }
        public object NoValue { get; set; }
    }

    /// <summary>Fields of the Clients2 variable zone, in the order of its table (13 x 4 bytes at 716).</summary>
    public enum ChampVariable : short
    {
        AT1,
        AT2,
        ALD1,
        ALD2,
        GENERAL1,
        GENERAL2,
        Caisse,
        PeriodeDroits,
        NomdeJeuneFille,
        TauxSesamSansVital,
        Tel3,
        Email,
        Parcours
    }
}
