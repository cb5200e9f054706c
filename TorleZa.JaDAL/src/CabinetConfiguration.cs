/*
 * Maps the Cabinet entity through GenericEntityTypeConfiguration: CabinetId is the key and
 * CabinetGuid carries the unique index IX_CabinetGuid, so inserting a second cabinet with the same
 * GUID fails in the database.
 */
using System;

using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

using TorleZa.JaModel;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    public class CabinetConfiguration : GenericEntityTypeConfiguration<Cabinet>
    {
        public CabinetConfiguration()
        {
            // Primary Key
            this.HasKey(x => x.CabinetId);

            // Properties
            this.Property(x => x.CabinetGuid).IsRequired().
                HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_CabinetGuid", 1) { IsUnique = true }));
            
            // Nullability is left to EF conventions here; only the 32-character limit is set.
            this.Property(x => x.TimeZoneId).HasMaxLength(32);

            // datetime2 accepts the full DateTime range, whereas SQL Server datetime rejects
            // values before 1753 such as default(DateTime).
            this.Property(x => x.DateMigration).IsOptional().HasColumnType("datetime2");
        }
    }
}
