using System.Data.SqlClient;
using TorleZa.JaModel;

namespace TorleZa.JaDAL
{
    /// <summary>
    /// SMS configuration lookups, made either by fauteuil or by practitioner, plus writes.
    /// </summary>
    public interface ISmsConfigurationRepository
    {
        /// <summary>
        /// Get the sms configuration related to the specified fauteuil
        /// </summary>
        /// <param name="fauteuilId"></param>
        /// <returns></returns>
        SmsConfiguration GetSmsConfigurationByFauteuilId(int fauteuilId);

        /// <summary>
        /// Get the sms configuration related to the specified practitioner
        /// </summary>
        /// <param name="praticienId"></param>
        /// <returns></returns>
        SmsConfiguration GetSmsConfigurationByPraticienId(int praticienId);

        /// <summary>
        /// Add the specified sms configuration in the database
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        bool AddSmsConfiguration(SmsConfiguration configuration);

        /// <summary>
        /// Add or update the specified sms configuration
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        bool AddOrUpdateSmsConfiguration(SmsConfiguration configuration);

    }
}
