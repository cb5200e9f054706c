/*
 * Maps SmsAccount keyed by SmsAccountId; Login is required, up to 50 characters and unique through
 * IX_Login. Praticiens is declared with WithOptional, matching the nullable SmsAccountId set in
 * PraticienConfiguration.
 */
using System;

using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

using TorleZa.JaModel;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    public class SmsAccountConfiguration : EntityTypeConfiguration<SmsAccount>
    {
        public SmsAccountConfiguration()
        {
            // Primary Key
            this.HasKey(x => x.SmsAccountId);

            // Properties
            this.Property(x => x.Login).IsRequired().HasMaxLength(50).
                HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_Login", 1) { IsUnique = true }));

            // Required, with room for up to 200 characters.
            this.Property(x => x.Password).IsRequired().HasMaxLength(200);

            // Table & Column Mappings
            this.HasMany(x => x.Praticiens).
                WithOptional();

        }
    }
}
