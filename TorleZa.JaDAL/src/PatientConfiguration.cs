/*
 * Maps the Patient entity keyed by PatientId: civility and last name are required, and the date,
 * reminder, contact and care fields are optional. Nom and Prenom share the non-unique composite
 * index IDX_PATIENT_NOMPRENOM, and every date is stored as datetime2.
 */
using System;

using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

using TorleZa.JaModel;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    public class PatientConfiguration : GenericEntityTypeConfiguration<Patient>
    {
        public PatientConfiguration()
        {
            // Primary Key
            this.HasKey(x => x.PatientId);

            // Properties
            this.Property(x => x.Civilite).IsRequired().HasMaxLength(50);
            // Column order 1 puts Nom first in IDX_PATIENT_NOMPRENOM, so a search on the last name
            // alone, or on last and first name, can use the index; it is not unique, so two
            // patients may share a name.
            this.Property(x => x.Nom).IsRequired().HasMaxLength(100).
                HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IDX_PATIENT_NOMPRENOM", 1) { IsUnique = false }));
            // Order 2 makes Prenom the second column of the same index; the index name must match
            // the Nom line exactly, or EF builds two separate indexes.
            this.Property(x => x.Prenom).IsOptional().HasMaxLength(100).
                HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IDX_PATIENT_NOMPRENOM", 2) { IsUnique = false }));

            // Nullable and stored as datetime2, like the other patient dates.
            this.Property(x => x.DateNaissance).IsOptional().HasColumnType("datetime2");
            this.Property(x => x.EstRappelSMS).IsOptional();
            

            // Each of the three phone slots is optional and holds up to 100 characters.
            this.Property(x => x.Telephone1).IsOptional().HasMaxLength(100);
            this.Property(x => x.Telephone2).IsOptional().HasMaxLength(100);
            this.Property(x => x.Telephone3).IsOptional().HasMaxLength(100);
            this.Property(x => x.Email).IsOptional().HasMaxLength(150);

            // Optional flag; the related quote date below can stay empty.
            this.Property(x => x.EstPlanTraitement).IsOptional();
            this.Property(x => x.DateDevis).IsOptional().HasColumnType("datetime2");

            // Optional flag paired with the nullable date of the last treatment.
            this.Property(x => x.EstEnCoursSoin).IsOptional();
            this.Property(x => x.DateDernierSoin).IsOptional().HasColumnType("datetime2"); 

        }
    }
}
