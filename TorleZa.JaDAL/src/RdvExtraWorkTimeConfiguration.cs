/*
 * Maps RdvExtraWorkTime rows: a required title of up to 100 characters, a required IsClosed flag,
 * FauteuilId and start, plus an optional end and SpecialDayId.
 */
using TorleZa.JaModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace TorleZa.JaDAL
{
    public class RdvExtraWorkTimeConfiguration : GenericEntityTypeConfiguration<RdvExtraWorkTime>
    {
        public RdvExtraWorkTimeConfiguration()
            : base()
        {
            // Clé primaire
            HasKey(x => x.RdvExtraWorkTimeId);

            // Propriétés
            Property(x => x.Title)
                .HasMaxLength(100)
                .IsRequired();

            Property(x => x.IsClosed).IsRequired();
            Property(x => x.FauteuilId).IsRequired();

            Property(x => x.SpecialDayId).IsOptional();
            Property(x => x.StartsAt).IsRequired();
            // EndsAt is optional, so an entry can be stored with a start but no end.
            Property(x => x.EndsAt).IsOptional();

        }

    }
}
