/*
 * Maps appointment events on top of the shared base rules, setting the key, column lengths,
 * optionality and datetime2 types. It declares non-unique indexes for lookups by Nom and Prenom,
 * by start or end date, by patient, and by CabinetId with FauteuilId. It also wires the relations
 * to the patient, the recurrence, the appointment types, the SMS reminder and the SMS items. Two
 * of these relations use join tables whose table and key column names are fixed here, so renaming
 * them changes the database schema.
 */
using TorleZa.JaModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Infrastructure.Annotations;
using System.Data.Entity.ModelConfiguration.Configuration;

namespace TorleZa.JaDAL
{
    public class RdvEvenementConfiguration : GenericEntityTypeConfiguration<RdvEvenement>
    {
        public RdvEvenementConfiguration()
            : base()
        {
            // Clé primaire
            HasKey(x => x.RdvEvenementId);

            // Propriétés
            Property(x => x.Civilite).IsOptional().HasMaxLength(50);

            // Nom is column 1 and Prenom is column 2 of the same index, so lookups on Nom alone or
            // on Nom with Prenom can seek on it, but Prenom alone cannot use it as a leading
            // column.
            Property(x => x.Nom)
                .IsOptional()
                .HasMaxLength(100)
                .HasColumnAnnotation
                (
                    IndexAnnotation.AnnotationName,
                    new IndexAnnotation
                        (new IndexAttribute("IDX_RDVEVT_NOMPRENOM", 1) { IsUnique = false }) // composite index
                );

            Property(x => x.Prenom)
                .IsOptional()
                .HasMaxLength(100)
                .HasColumnAnnotation
                (
                    IndexAnnotation.AnnotationName,
                    new IndexAnnotation
                        (new IndexAttribute("IDX_RDVEVT_NOMPRENOM", 2) { IsUnique = false }) // composite index
                );

            Property(x => x.Telephone).IsOptional().HasMaxLength(50);

            // DateRv and EndRv each get their own single-column index, so range filters on either
            // bound can use an index.
            Property(x => x.DateRv)
                .IsRequired()
                .HasColumnType("datetime2")
                .HasColumnAnnotation
                (
                    IndexAnnotation.AnnotationName,
                    new IndexAnnotation(new IndexAttribute("IDX_RDVEVT_DATERV", 1) { IsUnique = false })
                );

            Property(x => x.EndRv)
                .IsRequired()
                .HasColumnType("datetime2")
                .HasColumnAnnotation
                (
                    IndexAnnotation.AnnotationName,
                    new IndexAnnotation(new IndexAttribute("IDX_RDVEVT_ENDRV", 1) { IsUnique = false })
                );

            Property(x => x.EstPeriodique).IsOptional();
            Property(x => x.SerieId).IsOptional();
            Property(x => x.RdvEvtOrigineId).IsOptional();

            Property(x => x.Observation).IsOptional();
            Property(x => x.Categorie).IsOptional();
            Property(x => x.Nature).IsOptional();
            // EstRappelSMS, EstUrgence and EstAllDay are required, so every row must carry a value
            // for each.
            Property(x => x.EstRappelSMS).IsRequired();
            Property(x => x.ExterneId).IsOptional().HasMaxLength(50);


            // CabinetId leads this composite index and FauteuilId follows as order 2, so queries
            // filtering by cabinet, or by cabinet and FauteuilId, can seek on it.
            Property(x => x.CabinetId)
                .HasColumnAnnotation
                (
                    IndexAnnotation.AnnotationName,
                    new IndexAnnotation(new IndexAttribute("IDX_RDVEVT_CABPRATFAUT", 1) { IsUnique = false }) // composite index
                );

            // Optional to match the optional Patient relation below; an event with no patient
            // stores null here.
            Property(x => x.PatientId)
                .IsOptional()
                .HasColumnAnnotation
                (
                    IndexAnnotation.AnnotationName,
                    new IndexAnnotation(new IndexAttribute("IDX_RDVEVT_PATIENTID", 1) { IsUnique = false })
                );

            Property(x => x.FauteuilId)
                .HasColumnAnnotation
                (
                    IndexAnnotation.AnnotationName,
                    new IndexAnnotation(new IndexAttribute("IDX_RDVEVT_CABPRATFAUT", 2) { IsUnique = false }) // composite index
                );


            Property(x => x.EstUrgence).IsRequired();
            Property(x => x.EstAllDay).IsRequired();


            // Relations
            HasOptional(x => x.Patient)
                .WithMany(x => x.RdvEvenements)
                .HasForeignKey(m => m.PatientId);

            // The entity has no foreign key property for the recurrence, so MapKey names the
            // hidden column RdvEvenementRecurrenceID; this side carries the relation because
            // RdvEvenementRecurrenceConfiguration leaves it out.
            HasOptional(x => x.RdvEvenementRecurrence)
                .WithMany(x => x.RdvEvenements)
                .Map(x => { x.MapKey("RdvEvenementRecurrenceID"); });

            // Many-to-many with RdvType through the RdvEvenementType table, with the event id as
            // the left key and the type id as the right key; swapping MapLeftKey and MapRightKey
            // would swap what the columns mean.
            HasMany(x => x.RdvTypes)
                .WithMany(y => y.RdvEvenements)
                .Map(cp =>
                {
                    cp.ToTable("RdvEvenementType");
                    cp.MapLeftKey("RdvEvenementId");
                    cp.MapRightKey("RdvTypeId");
                });

            Property(x => x.SmsReminderId).IsOptional();
            // WithMany() with no argument means the SMS reminder has no navigation back to its
            // events; SmsReminderId is the nullable foreign key.
            HasOptional(x => x.SmsReminder).WithMany().HasForeignKey(x => x.SmsReminderId);
            

            // One-way many-to-many: events reach their SmsItems through RdvEvenementSmsItem, but
            // SmsItem has no collection of events.
            HasMany(x => x.SmsItems)
                .WithMany()
                .Map(x =>
                {
                    x.ToTable("RdvEvenementSmsItem");
                    x.MapLeftKey("RdvEvenementId");
                    x.MapRightKey("SmsItemId");
                });

        }
    }

}
