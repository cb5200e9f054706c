/*
 * Maps the Setting entity with SettingId as key and every stored field required; its link to
 * SettingsChapter is declared in SettingsChapterConfiguration.
 */
using System;

using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;

using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public class SettingConfiguration : EntityTypeConfiguration<Setting>
    {
        public SettingConfiguration()
        {
            // Primary Key
            this.HasKey(x => x.SettingId);

            // Properties
            this.Property(x => x.Definition).IsRequired();
            this.Property(x => x.Description).IsRequired();
            this.Property(x => x.Displayable).IsRequired();
            this.Property(x => x.DefaultValue).IsRequired();
            this.Property(x => x.SerializedType).IsRequired();
            // Type gets no column; SerializedType is the stored field, and Type cannot appear in
            // LINQ-to-Entities queries.
            this.Ignore(x => x.Type);

        }

    }
}
