/*
 * Maps SmsConfiguration as a one-to-zero-or-one dependent of Praticien: its key PraticienId is
 * also the foreign key, so each practitioner has at most one SMS configuration row and no row
 * exists without a practitioner.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

using TorleZa.JaModel;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    public class SmsConfigurationConfiguration : EntityTypeConfiguration<SmsConfiguration>
    {
        public SmsConfigurationConfiguration()
        {
            // Primary Key
            this.HasKey(x => x.PraticienId);

            // Properties

            this.Property(x => x.ReminderActiv).IsRequired();
            this.Property(x => x.ReminderDelay_hour).IsRequired();

            // Table & Column Mappings
            this.HasRequired(x => x.Praticien).
                WithOptional(x => x.SmsConfiguration);

        }
    }
}
