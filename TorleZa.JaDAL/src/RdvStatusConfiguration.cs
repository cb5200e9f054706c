/*
 * Maps the RdvStatus lookup with its key and a required Status and Description; it derives from
 * EntityTypeConfiguration directly, so the base CabinetId and timestamp rules do not apply.
 */
using TorleZa.JaModel;
using System.Data.Entity.ModelConfiguration;

namespace TorleZa.JaDAL
{
    public class RdvStatusConfiguration : EntityTypeConfiguration<RdvStatus>
    {
        public RdvStatusConfiguration()
            : base()
        {
            // Clé primaire
            HasKey(x => x.RdvStatusId);

            // Propriétés
            Property(x => x.Status).IsRequired();
            Property(x => x.Description).IsRequired();
        }

    }
}
