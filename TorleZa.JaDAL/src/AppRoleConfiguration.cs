/*
 * Maps the AppRole entity for Entity Framework Code First: RoleId is the key, and RoleName is
 * required, limited to 50 characters and covered by the unique index IDX_RoleName, so two roles
 * cannot share a name.
 */
using System;

using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

using TorleZa.JaModel;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    public class AppRoleConfiguration : EntityTypeConfiguration<AppRole>
    {
        public AppRoleConfiguration()
        {
            // Primary Key
            this.HasKey(x => x.RoleId);

            // Properties
            this.Property(x => x.RoleName).IsRequired().HasMaxLength(50).
                HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute("IDX_RoleName", 1) { IsUnique = true }));

        }
    }
}
