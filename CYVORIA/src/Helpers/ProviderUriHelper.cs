namespace CYVORIA.Helpers
{
    using System.Configuration;

    public static class ProviderUriHelper
    {

        public const string configAppKey = "AgendaDataServiceProvider";
        /// <summary>원격 서비스용 AgendaDataServicRrovider 주소 가져오는 메서드
        /// <para></para>
        /// <para> without URI segment, only host-port section</para>
        /// <para> uses app settings key "AgendaDataServiceProvider"</para>
        /// </summary>
        /// <returns>
        /// <para> null or specified url, with trailing slash</para>
        /// <para></para>
        /// <para> https://127.0.0.1:43310/ </para>
        /// </returns>
        public static string GetDataServiceProviderBaseAddress()
        {
            {
                var appSettings = ConfigurationManager.AppSettings;
                string result = null;

                //if has keys
                if (appSettings.HasKeys())
                {
                    //return configuration setting
                    result = appSettings[configAppKey];
                }

                return result;
            }
        }
    }
}
