/*
 * Checks whether a URI answers an HTTP HEAD request sent without a proxy, counting only a 200
 * status as alive. SiteAlive probes the configured Uri silently. WebResponse probes a fixed public
 * site and logs failures.
 */
using System;
using System.Net;

namespace Online.Framework
{
    public class WebAvailabilityChecker
    {
        public Uri Uri { get; private set; }

        public WebAvailabilityChecker(Uri _uri)
        {
            this.Uri = _uri;
        }

        public bool WebResponse
        {
            get
            {
                return WebSiteAlive(new Uri(@"http://www.google.fr"), true);
            }
        }

        public bool SiteAlive
        {
            get { return WebSiteAlive(Uri); }
        }        

        /// <summary>
        /// Any exception, including error statuses that GetResponse raises as WebException, gives
        /// false. It is logged only when trace is set.
        /// </summary>
        private bool WebSiteAlive(Uri _uri, bool trace = false)
        {
            try
            {
                // Creating an HttpWebRequest instance for querying the given URI   
                HttpWebRequest webrequest = (HttpWebRequest)HttpWebRequest.Create(_uri);
                // HEAD instead of GET
                webrequest.Method = "HEAD";
                //Exclure l'option de passer par un proxy
                webrequest.Proxy = null;
                using (HttpWebResponse _Response = (HttpWebResponse)webrequest.GetResponse())
                {
                    // Any other success status counts as not alive, for example 204 No Content.
                    return _Response != null && _Response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception ex)
            {
                if (trace)
                {
                    OnlineLog.Error("Impossible de se connecter au site " + _uri.AbsoluteUri, ex);
                }
                return false;
            }
        }

    }
}
