/*
 * Maps the weekly opening hours. Each row has a required weekday and optional flags for even
 * weeks, continuous days and closed days. It also has optional morning and afternoon opening and
 * closing times stored as datetime2. A non-unique composite index over CabinetId and FauteuilId
 * supports reading the schedule of a cabinet, or of one FauteuilId within it.
 */
using TorleZa.JaModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    public class RdvHoraireOuvertureConfiguration : GenericEntityTypeConfiguration<RdvHoraireOuverture>
    {
        public RdvHoraireOuvertureConfiguration()
            : base()
        {
            // Clé primaire
            HasKey(x => x.RdvHoraireOuvertureId);

            // Propriétés
            Property(x => x.EstSemainePaire).IsOptional();
            Property(x => x.JourSemaine).IsRequired();
            Property(x => x.EstJourneeContinue).IsOptional();
            Property(x => x.EstJourneeFermee).IsOptional();
            // All four time bounds are nullable, and the schema requires none of them, whatever
            // the flags above hold.
            Property(x => x.OuvertureAM).IsOptional().HasColumnType("datetime2");
            Property(x => x.FermetureAM).IsOptional().HasColumnType("datetime2");
            Property(x => x.OuverturePM).IsOptional().HasColumnType("datetime2");
            Property(x => x.FermeturePM).IsOptional().HasColumnType("datetime2");

            // CabinetId has order 1 and FauteuilId order 3 in the same index; EF sorts index
            // columns by these order values, so CabinetId comes first.
            Property(x => x.CabinetId)
                .HasColumnAnnotation
                (
                    IndexAnnotation.AnnotationName,
                    new IndexAnnotation(new IndexAttribute("IDX_RDVHORAIRE_PRATFAUT", 1) { IsUnique = false }) // composite index
                );
            Property(x => x.FauteuilId)
                .HasColumnAnnotation
                (
                    IndexAnnotation.AnnotationName,
                    new IndexAnnotation(new IndexAttribute("IDX_RDVHORAIRE_PRATFAUT", 3) { IsUnique = false }) // composite index
                );
        
        }

    }
}
