/*
 * Base mapping for entities derived from BaseModel: it makes CabinetId required, stores both
 * timestamps as datetime2 and keeps EntityState out of the table.
 */
using TorleZa.JaModel;
using System.Data.Entity.ModelConfiguration;

namespace TorleZa.JaDAL
{
    public class GenericEntityTypeConfiguration <T> : EntityTypeConfiguration<T> where T : BaseModel
    {
        public GenericEntityTypeConfiguration()
        {
            // Propriétés de base propre à tous les modèles
            Property(x => x.CabinetId).IsRequired();
            // datetime2 covers the full .NET DateTime range, whereas SQL Server datetime rejects
            // values before 1753, such as DateTime.MinValue.
            Property(x => x.DateCreated).HasColumnType("datetime2");
            Property(x => x.DateUpdated).HasColumnType("datetime2");
            // EntityState is not mapped, so it has no column and is never persisted.
            Ignore(x => x.EntityState);
        }
    }
}
