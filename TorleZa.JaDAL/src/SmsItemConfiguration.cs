/*
 * Maps SmsItem keyed by SmsItemId, with required scheduling fields and a required many-to-one link
 * to Praticien through PraticienId, listed on the practitioner as SmsItems. RemoteId is limited to
 * 50 characters and left to EF nullability conventions.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

using TorleZa.JaModel;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    public class SmsItemConfiguration : GenericEntityTypeConfiguration<SmsItem>
    {
        public SmsItemConfiguration()
        {
            // Primary Key
            this.HasKey(x => x.SmsItemId);

            // Properties
            this.Property(x => x.RemoteId).HasMaxLength(50);

            this.Property(x => x.DelayBeforeEvent_hour).IsRequired();
            this.Property(x => x.SendAt_utc).IsRequired();
            this.Property(x => x.Nature).IsRequired();
            // Matches HasRequired below; EF's convention turns on cascade delete for required
            // links, so deleting a practitioner removes their SMS items.
            this.Property(x => x.PraticienId).IsRequired();

            // Table & Column Mappings
            this.HasRequired(x => x.Praticien).
                WithMany(x => x.SmsItems).HasForeignKey(x => x.PraticienId);



        }
    }
}
