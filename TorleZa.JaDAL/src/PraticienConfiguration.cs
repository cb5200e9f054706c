/*
 * Maps the Praticien entity keyed by PraticienId: a required cabinet index and civility, a
 * non-unique last/first name index, an optional link to an SMS account and a many-to-many link to
 * Fauteuil through a join table. FullName gets no column.
 */
using System;

using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

using TorleZa.JaModel;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    public class PraticienConfiguration : GenericEntityTypeConfiguration<Praticien>
    {
        public PraticienConfiguration()
        {
            // Primary Key
            this.HasKey(x => x.PraticienId);

            // Properties
            this.Property(x => x.IndexPraticienCabinet).IsRequired();
            this.Property(x => x.Civilite).IsRequired().HasMaxLength(50);
            // Nom is column 1 of the non-unique IDX_PRATICIEN_NOMPRENOM and Prenom column 2, so
            // two practitioners may share a name.
            this.Property(x => x.Nom).IsRequired().HasMaxLength(100).HasMaxLength(100).
                HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IDX_PRATICIEN_NOMPRENOM", 1) { IsUnique = false }));
            this.Property(x => x.Prenom).IsOptional().HasMaxLength(100).
                HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IDX_PRATICIEN_NOMPRENOM", 2) { IsUnique = false }));
            // Optional initials, up to 10 characters.
            this.Property(x => x.Initiales).IsOptional().HasMaxLength(10);

            this.Property(x => x.Couleur).IsOptional();
            this.Property(x => x.Avatar).IsOptional();
            this.Property(x => x.Titre).IsOptional().HasMaxLength(100);
            this.Property(x => x.Observation).IsOptional();
            this.Property(x => x.Telephone).IsOptional().HasMaxLength(50);
            this.Property(x => x.Email).IsOptional().HasMaxLength(200);
            // Optional identifier of up to 50 characters; no index is defined on it.
            this.Property(x => x.PraticienExterneId).IsOptional().HasMaxLength(50);

            // SmsAccountId may be null, and one SmsAccount can serve many practitioners;
            // SmsAccountConfiguration declares the same relation from the account side.
            this.HasOptional(x => x.SmsAccount).WithMany(x => x.Praticiens).HasForeignKey(x => x.SmsAccountId);
                        
            // Table & Column Mappings
            this.HasMany(x => x.Fauteuils).WithMany(y => y.Praticiens)
                .Map(cp =>
                {
                    // PraticienFauteuil holds one row per practitioner–chair pair, keyed by the
                    // two columns below.
                    cp.ToTable("PraticienFauteuil");
                    // The left key is the Praticien side, because HasMany is declared on
                    // Praticien; the right key is the Fauteuil side.
                    cp.MapLeftKey("PraticienId");
                    cp.MapRightKey("FauteuilId");
                });

            // FullName is not stored, so it stays a CLR-only property and cannot appear in
            // LINQ-to-Entities queries.
            Ignore(p => p.FullName);
        }
    }
}
