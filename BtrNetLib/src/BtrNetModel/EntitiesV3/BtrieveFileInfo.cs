/*
 * Models the Btrieve stat and create buffers, mapped by field name onto btrFileSpec and btrKey.
 * Reserved, PreAllocation, UniqueValues, NullValue and Acs have no property, so converting from
 * these classes leaves them zero. Keys maps to arKeys, whose length is always 24, and only the
 * first Keys.Count segments are filled.
 */
using System.Collections.Generic;

namespace BtrNetModel.EntitiesV3
{
    /// <summary>Specification of a Btrieve file (btrFileSpec, the stat / create buffer).</summary>
    public class BtrieveFileInfo
    {
        /// <summary>
        /// Record length in bytes, e.g. 256 for Clients4.dat.
        /// </summary>
        [BtrConversion(BtrField1 = "Length")]
        public short Length { get; set; }
        [BtrConversion(BtrField1 = "PageSize")]
        public short PageSize { get; set; }
        [BtrConversion(BtrField1 = "NumberIndex")]
        public short NumberIndex { get; set; }
        [BtrConversion(BtrField1 = "NumberRecords")]
        public int NumberRecords { get; set; }
        [BtrConversion(BtrField1 = "FileFlags")]
        public short FileFlags { get; set; }
        /// <summary>
        /// More than 24 items are dropped by the converter; a null list leaves every segment zero.
        /// </summary>
        [BtrConversion(BtrField1 = "arKeys")]
        public List<BtrieveKeyInfo> Keys { get; set; }
    }

    /// <summary>A key segment (btrKey).</summary>
    public class BtrieveKeyInfo
    {
        /// <summary>
        /// 1-based: a field at C# offset 6 has Position 7.
        /// </summary>
        [BtrConversion(BtrField1 = "Position")]
        public short Position { get; set; }
        [BtrConversion(BtrField1 = "Length")]
        public short Length { get; set; }
        [BtrConversion(BtrField1 = "IndexFlag")]
        public short IndexFlag { get; set; }
        /// <summary>
        /// Extended key type code, one byte.
        /// </summary>
        [BtrConversion(BtrField1 = "Type")]
        public byte Type { get; set; }
        [BtrConversion(BtrField1 = "NumKey")]
        public byte NumKey { get; set; }
    }
}
