/*
 * Maps User keyed by UserId with a unique UserGuid; each user owns Preferences through a required
 * UserId foreign key and may point to one AppRole.
 */
using System;

using TorleZa.JaModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    public class UserConfiguration : GenericEntityTypeConfiguration<User>
    {
        public UserConfiguration()
        {
            // Primary Key
            this.HasKey(x => x.UserId);

            // Properties
            this.Property(x => x.UserGuid).
                IsRequired().HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IX_UserGuid", 1) { IsUnique = true }));
            // Optional, with no length limit set.
            this.Property(x => x.FriendlyName).IsOptional();

            // Table & Column Mappings
            this.HasMany(s => s.Preferences).WithRequired(s => s.User).HasForeignKey(s => s.UserId);
            // RoleId is nullable, so a user may have no role; AppRole has no navigation back to
            // users, hence WithMany() without argument.
            this.HasOptional(x => x.Role).WithMany().HasForeignKey(x => x.RoleId);
        }
    }
}
