/*
 * Maps RdvZoneActe rows for a FauteuilId and weekday: a required name of up to 100 characters, a
 * required FauteuilId and JourSemaine, and an optional start and end stored as datetime2.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public class RdvZoneActeConfiguration : GenericEntityTypeConfiguration<RdvZoneActe>
    {
        public RdvZoneActeConfiguration()
            : base()
        {
            // Clé primaire
            HasKey(x => x.RdvZoneActeId);

            // Propriétés
            Property(x => x.Nom)
                .IsRequired()
                .HasMaxLength(100);

            Property(x => x.FauteuilId).IsRequired();
            Property(x => x.JourSemaine).IsRequired();
            // Both bounds are optional, so a zone may lack a start, an end, or both.
            Property(x => x.DebutZone).IsOptional().HasColumnType("datetime2");
            Property(x => x.FinZone).IsOptional().HasColumnType("datetime2");
        }

    }
}
