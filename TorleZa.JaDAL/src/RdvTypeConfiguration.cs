/*
 * Maps appointment types: a required label of at most 50 characters and an optional duration,
 * colour and observation. A non-unique index over CabinetId and PraticienId lets types be listed
 * per cabinet, or per PraticienId within one. The many-to-many link to events is configured in
 * RdvEvenementConfiguration.
 */
using TorleZa.JaModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    public class RdvTypeConfiguration : GenericEntityTypeConfiguration<RdvType>
    {
        public RdvTypeConfiguration()
            : base()
        {
            // Clé primaire
            HasKey(x => x.RdvTypeId);

            // Propriétés
            Property(x => x.Libelle)
                .IsRequired()
                .HasMaxLength(50);
            Property(x => x.Duree).IsOptional();
            Property(x => x.Couleur).IsOptional();
            Property(x => x.Observation).IsOptional();

            Property(x => x.CabinetId).HasColumnAnnotation
            (
                IndexAnnotation.AnnotationName,
                new IndexAnnotation(new IndexAttribute("IDX_RDVTYPE_CABPRAT", 1) { IsUnique = false }) // composite index
            );

            // PraticienId is optional, so a type with no PraticienId stores null and can still be
            // found through the CabinetId prefix of the index.
            Property(x => x.PraticienId)
                .IsOptional()
                .HasColumnAnnotation
                (
                    IndexAnnotation.AnnotationName,
                    new IndexAnnotation(new IndexAttribute("IDX_RDVTYPE_CABPRAT", 2) { IsUnique = false }) // composite index
                );

        }

    }
}
