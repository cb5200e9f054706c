/*
 * Groups Setting records under a JaSettingsChapters value, with a title, a summary and an active
 * flag. The Settings collection starts empty.
 */
using System.Collections.Generic;

namespace TorleZa.JaModel
{
    public enum JaSettingsChapters
    {
        Fauteuils,
        Mobile,
        Navigation,
        Affichage
    }

    public class SettingsChapter
    {
        public SettingsChapter()
        {
            this.Settings = new List<Setting>();
        }
        public int SettingsChapterId { get; set; }
        /// <summary>
        /// Enum members are numbered 0 to 3 in declared order.
        /// </summary>
        public JaSettingsChapters Chapter { get; set; }
        public string Title { get; set; }
        public string BriefOverview { get; set; }
        public bool IsActiv { get; set; }

        public virtual ICollection<Setting> Settings { get; set; }
    }
}
