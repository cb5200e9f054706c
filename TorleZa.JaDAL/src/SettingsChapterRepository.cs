/*
 * Reads SettingsChapter rows with their Settings collection loaded, either all chapters or the one
 * matching a JaSettingsChapters value. Each call uses and disposes its own TorleZaContext.
 * Exceptions go to JaDALManager.ProcessException and yield null.
 */
using TorleZa.JaModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleZa.JaDAL
{
    public class SettingsChapterRepository : ISettingsChapterRepository
    {
        /// <summary>
        /// get all Settings defined in Database
        /// </summary>
        /// <returns>a SettingChapter List</returns>
        public IList<SettingsChapter> GetAll()
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // The Select is an identity projection. Include keeps each chapter's Settings
                    // filled after the context is gone.
                    return ctx.SettingsChapters.Include("Settings").Select(sc=> sc).ToList();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }

        /// <summary>
        /// Get settings chapter by code
        /// </summary>
        /// <param name="chapter"></param>
        /// <returns>a SettingsChapter element</returns>
        public SettingsChapter GetByChapter(JaSettingsChapters chapter)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // Returns the first chapter with this value, or null when none matches or the
                    // query fails.
                    return ctx.SettingsChapters.Include("Settings").Where(sc=> sc.Chapter == chapter).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }
    }
}
