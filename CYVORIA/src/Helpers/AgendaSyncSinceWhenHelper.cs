namespace CYVORIA.Helpers
{
    using System;
    using System.Configuration;

    /// <summary>
    ///     Agenda sync date only, reading setting key 'AgendaSyncSinceWhen' for date format, default null.
    ///     <para></para>
    /// </summary>
    public static class AgendaSyncSinceWhenHelper
    {
        public const string configAppKey = "AgendaSyncSinceWhen";

        /// <summary>
        ///     Get datetime from config, default null
        /// </summary>
        /// <returns></returns>
        public static DateTime? GetAgendaSyncSinceWhen()
        {
            var appSettings = ConfigurationManager.AppSettings;

            DateTime? result = null;

            //if has keys
            if (appSettings.HasKeys())
            {
                DateTime nDate;
                if (DateTime.TryParse(appSettings[configAppKey], out nDate))
                {
                    //return configuration setting
                    result = nDate;
                }
            }

            return result;
        }
    }
}
