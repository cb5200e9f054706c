/*
 * Maps Zone keyed by ZoneId with a required description and a required link to Country, exposed as
 * Country.Zones.
 */
using System;

using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

using TorleZa.JaModel;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    public class ZoneConfiguration : EntityTypeConfiguration<Zone>
    {
        public ZoneConfiguration()
        {
            // Primary Key
            this.HasKey(x => x.ZoneId);

            // Properties
            this.Property(x => x.Code).IsRequired().HasMaxLength(10).
                HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_ZoneCountryCode", 1) { IsUnique = true }));
            // Code and CountryId form the unique index IX_ZoneCountryCode in that order, so a code
            // may repeat across countries but not within one: ("A", 1) and ("A", 2) are accepted,
            // a second ("A", 1) is refused.
            this.Property(x => x.CountryId).IsRequired().
                HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_ZoneCountryCode", 2) { IsUnique = true }));
            // Required, up to 250 characters.
            this.Property(x => x.Description).IsRequired().HasMaxLength(250);

            // Table & Column Mappings                       
            this.HasRequired(x => x.Country).
                WithMany(x => x.Zones);            

        }        
    }
}
