/*
 * Saves and reads per-user preferences. Reads filter by user and settings chapter. A save updates
 * the row with the same user and setting if one exists, or adds a new one. Before saving, a Value
 * with no SerializedValue is turned into a string by the type converter for the setting's Type.
 */
using TorleZa.JaModel;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;

namespace TorleZa.JaDAL
{
    public class PreferenceRepository : GenericDataRepository<Preference>, IPreferenceRepository
    {
        public IList<Preference> GetAllByUserByChapter(int userId,int chapterId)
        {
            
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // Include loads each preference's Setting in the same query, so it can be read
                    // after the context is disposed.
                    return ctx.Preferences.Include(p=>p.Setting)
                        .Where(p => p.UserId == userId && p.Setting.SettingsChapterId==chapterId).ToList();
                }
            }
            catch (Exception e)
            {
                JaDALManager.ProcessException(e);
            }
            return null;
        }

        

        public bool AddOrUpdate(Preference preference)
        {
            var error = false;
            // The setting must be given either as a positive SettingId or as a Setting object;
            // otherwise nothing is saved and the method returns false.
            if (preference == null || (preference.SettingId <= 0 && preference.Setting == null))
            {
                error = true;
            }
            else if (preference.SerializedValue == null && preference.Value != null)
            {
                if (preference.Setting == null)
                {
                    using (TorleZaContext ctx = new TorleZaContext())
                    {
                        preference.Setting = ctx.Settings.Where(s => s.SettingId == preference.SettingId).FirstOrDefault();
                    }
                }
                try
                {
                    // If the setting lookup found nothing or the conversion throws, the catch
                    // marks the save as failed.
                    preference.SerializedValue = TypeDescriptor.GetConverter(preference.Setting.Type).ConvertToString(preference.Value).ToString();
                }
                catch
                {
                    error = true;
                }
            }
            //action
            if (error)
            {
                return false;
            }
            using (TorleZaContext ctx = new TorleZaContext())
            {
                // Rows match on UserId and SettingId only. An existing row takes just the new
                // SerializedValue and keeps its other fields.
                var querypref = ctx.Preferences.Where(p => preference.UserId == p.UserId && preference.SettingId == p.SettingId);
                if (querypref.Any())
                {
                    var p = querypref.First();
                    p.SerializedValue = preference.SerializedValue;
                    return (this.Update(p));
                }
                else
                {
                    return (this.Add(preference));
                }
            }
        }
    }
}
