using System;

namespace Cyvelix.Core.Net
{
    /// <summary>
    /// Description of a service found: its address
    /// </summary>
    public class ServiceDescription
    {
        /// <summary>
        /// Address of the service
        /// </summary>
        public Uri Uri { get; set; }
    }

    /// <summary>
    /// Finds the services that the Cyvelix configuration declares
    /// </summary>
    public class ServiceFinder
    {
        /// <summary>
        /// The service whose address the Cyvelix configuration holds under the service name, or null
        /// </summary>
        public ServiceDescription FindFromCyvelixData(string serviceName)
        {
            try
            {
                var address = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Juliew.Registries.KRoot)?.GetValue(serviceName) as string;
                Uri uri;
                if (Uri.TryCreate(address, UriKind.Absolute, out uri))
                    return new ServiceDescription { Uri = uri };
            }
            catch (Exception)
            {
                // no configuration
            }
            return null;
        }
    }
}
