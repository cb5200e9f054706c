/*
 * Maps SpecialDay keyed by SpecialDayId; every data field is optional, and a day may point to
 * another SpecialDay as its Group, whose InGroup collection lists the members. The self-link is
 * optional, so EF sets no cascade delete on it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

using TorleZa.JaModel;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    public class SpecialDayConfiguration : EntityTypeConfiguration<SpecialDay>
    {
        public SpecialDayConfiguration()
        {
            // Primary Key
            this.HasKey(x => x.SpecialDayId);

            // Properties
            this.Property(x => x.CountryId).IsOptional();
            // CountryId and ZoneId may both be null.
            this.Property(x => x.ZoneId).IsOptional();

            // Start and end are both nullable, so neither bound is enforced by the database.
            this.Property(x => x.StartsAt).IsOptional();
            this.Property(x => x.EndsAt).IsOptional();
            this.Property(x => x.Rule).IsOptional();

            this.Property(x => x.IsHoliday).IsOptional();
             // Optional text of up to 200 characters.
             this.Property(x => x.Description).IsOptional().HasMaxLength(200);



            // Table & Column Mappings
            this.HasOptional(x => x.Group).
                WithMany(x => x.InGroup).
                HasForeignKey(x => x.GroupId);
                        
        }
    }
}
