/*
 * Maps the Preference entity with PreferenceId as key and a required SerializedValue; its required
 * link to User is configured from the User side in UserConfiguration.
 */
using TorleZa.JaModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    public class PreferenceConfiguration : GenericEntityTypeConfiguration<Preference>
    {
        public PreferenceConfiguration()
        {
            // Primary Key
            this.HasKey(x => x.PreferenceId);

            // Properties
            this.Property(x => x.SerializedValue).IsRequired();
        }
    }
}
