/*
 * Read access to settings chapters, by JaSettingsChapters value or all together.
 */
using System.Collections.Generic;

using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    public interface ISettingsChapterRepository
    {
        SettingsChapter GetByChapter(JaSettingsChapters chapter);
        IList<SettingsChapter> GetAll();
    }
}
