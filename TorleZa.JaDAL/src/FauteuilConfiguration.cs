using TorleZa.JaModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    /// <summary>
    /// Maps Fauteuil. Each chair has one owning practitioner and may also be shared with others
    /// through the PraticienFauteuil join table.
    /// </summary>
    public class FauteuilConfiguration : GenericEntityTypeConfiguration<Fauteuil>
    {
        public FauteuilConfiguration()
        {
            // Primary Key
            this.HasKey(x => x.FauteuilId);

            // Properties
            this.Property(x => x.Nom).IsRequired().HasMaxLength(50);
            this.Property(x => x.Salle).IsOptional().HasMaxLength(200);
            this.Property(x => x.Observation).IsOptional();
            this.Property(x => x.Couleur).IsOptional();
            this.Property(x => x.IndexFauteuilPerPraticienId).IsRequired();

            // Table & Column Mappings
            // Obligatoire afin de conserver la gestion en cascade pour les objets ajoutés sur cette entité
            this.Property(x => x.PraticienId).IsRequired();
            // Cascade is off, so deleting a practitioner who still owns chairs fails instead of
            // removing those chairs.
            this.HasRequired(e => e.Praticien).WithMany().HasForeignKey(e => e.PraticienId).WillCascadeOnDelete(false);
        }
    }
}
