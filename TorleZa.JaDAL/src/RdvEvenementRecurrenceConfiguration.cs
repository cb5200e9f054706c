/*
 * Maps the recurrence rule shared by a series of events. It has a required datetime2 start, an
 * optional datetime2 end, and optional range, count, type, weekday, week, day and month fields.
 * Its one-to-many link to events is configured in RdvEvenementConfiguration, not here.
 */
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public class RdvEvenementRecurrenceConfiguration : GenericEntityTypeConfiguration<RdvEvenementRecurrence>
    {
        public RdvEvenementRecurrenceConfiguration()
            : base()
        {
            // Clé primaire
            HasKey(x => x.RdvEvenementRecurrenceId);

            // Propriétés
            Property(x => x.DebutPeriodicite).IsRequired().HasColumnType("datetime2");
            Property(x => x.PlagePeriodicite).IsOptional();
            Property(x => x.NombreOccurence).IsOptional();
            Property(x => x.FinPeriodicite).IsOptional().HasColumnType("datetime2");
            Property(x => x.TypePeriodicite).IsOptional();

            // All four selectors are nullable columns, and the schema does not enforce any
            // combination of them.
            Property(x => x.JourSemaine).IsOptional();
            Property(x => x.SemaineMois).IsOptional();
            Property(x => x.NumeroJour).IsOptional();
            Property(x => x.NumeroMois).IsOptional();

            // Relations
            // Faire dans Evenement du fait que One to Many
        }
    }
}
