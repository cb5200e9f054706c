using TorleZa.JaModel;
using System;
using System.Linq;

namespace TorleZa.JaDAL
{
    /// <summary>
    /// SMS reminder settings, one per practitioner.
    /// </summary>
    public class SmsConfigurationRepository : ISmsConfigurationRepository
    {
        /// <summary>
        /// Get Sms Configuration by Fauteuil ID
        /// </summary>
        /// <param name="fauteuilId">the fauteuil ID</param>
        /// <returns>the SmsConfiguration or null</returns>
        public SmsConfiguration GetSmsConfigurationByFauteuilId(int fauteuilId)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // A chair is mapped to its practitioner; the configuration is found through
                    // that practitioner, so chairs sharing a practitioner share one configuration.
                    return (from s in ctx.SmsConfigurations
                                 join f in ctx.Fauteuils on s.PraticienId equals f.PraticienId
                                 where f.FauteuilId == fauteuilId
                                 select s).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }

        /// <summary>
        /// Get Sms Configuration by Practicien ID
        /// </summary>
        /// <param name="praticienId">the practicien ID</param>
        /// <returns>the SmsConfiguration or null</returns>
        public SmsConfiguration GetSmsConfigurationByPraticienId(int praticienId)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    return (from s in ctx.SmsConfigurations
                            where s.PraticienId == praticienId
                            select s).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return null;
            }
        }

        /// <summary>
        /// Add a new Sms Configuration for a given praticien.
        /// </summary>
        /// <param name="configuration">Configuration to be added</param>
        /// <returns>True is success.</returns>
        public bool AddSmsConfiguration(SmsConfiguration configuration)
        {
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {                    
                    // No duplicate check here; AddOrUpdateSmsConfiguration keeps one configuration
                    // per practitioner.
                    ctx.SmsConfigurations.Add(configuration);
                    ctx.SaveChanges();
                    return true;
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return false;
            }
        }

        /// <summary>
        /// Add or update the Sms Configuration of a given praticien.
        /// </summary>
        /// <param name="configuration">Configuration to be added or updated</param>
        /// <returns>True is success.</returns>
        public bool AddOrUpdateSmsConfiguration(SmsConfiguration configuration)
        {
            // Upsert keyed on PraticienId; only the reminder flag and delay are copied onto an
            // existing row, other fields stay as stored.
            try
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // Check if existing configuration can be updated
                    SmsConfiguration existingConfiguration = ctx.SmsConfigurations.Where(x => x.PraticienId == configuration.PraticienId).FirstOrDefault();

                    if (existingConfiguration != null)
                    {
                        existingConfiguration.ReminderActiv = configuration.ReminderActiv;
                        existingConfiguration.ReminderDelay_hour = configuration.ReminderDelay_hour;
                    }
                    else
                    {
                        ctx.SmsConfigurations.Add(configuration);
                    }                    
                    // Returns false on any failure, including a null configuration.
                    ctx.SaveChanges();
                    return true;
                }
            }
            catch (Exception ex)
            {
                JaDALManager.ProcessException(ex);
                return false;
            }
        }
    }
}
