using System.ServiceModel;

namespace CYVORIAClient.ViewModel
{
    //Internal to user control creditential management

    /// <summary>
    /// Event args for login and provide the service endpoint for well using the master or slave service.
    /// Master service is localHost and the slave are remote services.
    /// </summary>
    public class LogOnWithEventArgs
    {
        /// <summary>
        /// Login name
        /// </summary>
        public string Login { get; set; }
        /// <summary>
        /// Password in clear text
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// Dont forget login and password
        /// </summary>
        public bool DontForget { get; set; }
        /// <summary>        
        /// Is it the local service or a remote.
        /// </summary>
        public EndpointAddress From { get; set; }
    }
}
