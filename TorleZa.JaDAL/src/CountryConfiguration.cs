/*
 * Maps the Country entity keyed by CountryId; IsoCode is required, up to 10 characters and unique
 * through IX_CountryIsoCode, so an existing code cannot be inserted twice.
 */
using System;

using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

using TorleZa.JaModel;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    public class CountryConfiguration : EntityTypeConfiguration<Country>
    {
        public CountryConfiguration()
        {
            // Primary Key
            this.HasKey(x => x.CountryId);

            // Properties
            this.Property(x => x.IsoCode).IsRequired().HasMaxLength(10).
                HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_CountryIsoCode", 1) { IsUnique = true }));
            // The column is created non-nullable with a 250-character limit.
            this.Property(x => x.Description).IsRequired().HasMaxLength(250);
        }
    }
}
