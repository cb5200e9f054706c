using System;

namespace Cyvelix.Core
{
    /// <summary>
    /// Verifies that a web access is available
    /// </summary>
    public class WebAvailabilityChecker
    {
        /// <summary>
        /// URI of the site wich will be testewored if given
        /// </summary>
        public Uri Uri { get; private set; }

        /// <summary>
        /// Instanciate a new web availability checker
        /// </summary>
        public WebAvailabilityChecker(Uri _uri)
        {
            Uri = _uri;
        }

        /// <summary>
        /// Check if web access is available. Using Google connection test
        /// </summary>
        public bool WebResponse
        {
            get { return WebSiteAlive(new Uri("http://www.google.fr"), true); }
        }

        /// <summary>
        /// Check if site is available
        /// </summary>
        public bool SiteAlive
        {
            get { return WebSiteAlive(Uri); }
        }

        /// <summary>
        /// Cheks uri
        /// </summary>
        /// <param name="_uri">The URI to check</param>
        /// <param name="trace">Option to diasplay connection error</param>
        /// <returns>true if website exists, false otherwise</returns>
        private bool WebSiteAlive(Uri _uri, bool trace = false)
        {
            try
            {
                System.Net.WebRequest request = System.Net.WebRequest.Create(_uri);
                request.Method = "HEAD";
                request.Proxy = null;
                using (System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse())
                {
                    return (response == null) ? false : (response.StatusCode == System.Net.HttpStatusCode.OK);
                }
            }
            catch (Exception exc)
            {
                if (trace)
                {
                    Diagnostic.CyvelixLog.Error("Impossible de se connecter au site " + _uri.AbsoluteUri, exc);
                }
                return false;
            }
        }
    }
}
