/*
 * Maps SettingsChapter keyed by SettingsChapterId, with required title, summary and active flag,
 * and a one-to-many to Setting through a non-null SettingsChapterId. Because the link is required,
 * EF's convention turns on cascade delete, so removing a chapter removes its settings.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using TorleZa.JaModel;
using System.Data.Entity.Infrastructure.Annotations;

namespace TorleZa.JaDAL
{
    public class SettingsChapterConfiguration : EntityTypeConfiguration<SettingsChapter>
    {
        public SettingsChapterConfiguration()
        {
            // Primary Key
            this.HasKey(x => x.SettingsChapterId);

            // Properties
            this.Property(x => x.Chapter).IsRequired();
            // Title holds up to 50 characters and BriefOverview up to 100.
            this.Property(x => x.Title).IsRequired().HasMaxLength(50);
            this.Property(x => x.BriefOverview).IsRequired().HasMaxLength(100);
            this.Property(x => x.IsActiv).IsRequired();
            // Table & Column Mappings
            HasMany(sc => sc.Settings)
                .WithRequired(s => s.Chapter)
                .HasForeignKey(s => s.SettingsChapterId);
        }
    }
}
