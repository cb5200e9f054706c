/*
 * Finds hosts that publish a service contract of a given type, using WS-Discovery UDP multicast
 * probes. DiscoverHosts first reads a registry flag. When the flag is "1", it keeps only endpoints
 * whose upper-cased host appears in ApplicationHelper.LocalhostNames. It then probes once with the
 * default multicast settings. If nothing passes the filter, it probes again on each Ethernet
 * interface in turn and stops at the first one that yields a match. Kept endpoints are stored in
 * Endpoints, distinct host strings are returned, and any discovery exception is turned into
 * errorMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.ServiceModel.Discovery;

namespace Online.Framework
{
    /// <summary>
    /// Gestion de la découverte des serveurs
    /// </summary>
    public class ServerDiscovery
    {
        /// <summary>
        /// Le serveur utilisé
        /// </summary>
        public Type ServerType { get; private set; }

        /// <summary>
        /// Constructeur avec le type de serveur en argument
        /// </summary>
        /// <param name="server">Le type du serveur</param>
        public ServerDiscovery(Type server)
        {
            // Used as the contract type in every FindCriteria, so only endpoints advertising this
            // type are answered.
            ServerType = server;
        }

        /// <summary>
        /// Les endpoints atteignables
        /// </summary>
        public List<EndpointDiscoveryMetadata> Endpoints { get; private set; }

        /// <summary>
        /// Returns a list that is empty rather than null when nothing is found or discovery fails.
        /// Endpoints is left null unless some probe got a response.
        /// </summary>
        public List<string> DiscoverHosts(out string errorMessage)
        {
            List<string> ips = null;
            errorMessage = string.Empty;
            bool b_ignorenetwork = false;
            List<string> list_itfs = null;
            try
            {
                //Choix de la dizine de registre selon l'architecture Windows
                string keypath = "SOFTWARE" + (Environment.Is64BitOperatingSystem ? "\\Wow6432Node" : "") + "\\Cyvelix\\Sms";
                // A missing key makes skey null. A non-string value makes the cast fail. Either
                // exception lands in the catch below and disables the filter.
                RegistryKey skey = Registry.LocalMachine.OpenSubKey(keypath);
                string ignorenetwork = (string)skey.GetValue("ignorenetwork");
                b_ignorenetwork = ignorenetwork != null && ignorenetwork == "1";

                // The filter compares upper-cased hosts against these names, so a name here only
                // matches if it is itself upper case.
                list_itfs = ApplicationHelper.LocalhostNames().ToList();
            }
            catch
            {
                // On any registry or name lookup failure, discovery goes on unfiltered with an
                // empty name list.
                b_ignorenetwork = false;
                list_itfs = new List<string>();
            }
            try
            {
                ips = new List<string>();
                // Reset so results from an earlier call don't survive a call that finds nothing.
                Endpoints = null;
                OnlineLog.Info("Recherche automatique des hôtes sur le réseau");

                UdpDiscoveryEndpoint endpoint = new UdpDiscoveryEndpoint();
                // Find blocks until the search duration of the criteria ends, so every probe adds
                // that delay.
                FindResponse response = new DiscoveryClient(endpoint).Find(new FindCriteria(ServerType));

                if (response != null && response.Endpoints != null && response.Endpoints.Count > 0)
                {
                    Endpoints = new List<EndpointDiscoveryMetadata>();
                    foreach (EndpointDiscoveryMetadata endpointdiscovery in response.Endpoints)
                    {
                        // With the filter on, a host "srv1" is kept only if "SRV1" is in
                        // list_itfs. With the filter off, every endpoint is kept.
                        if (!b_ignorenetwork || list_itfs.Contains(endpointdiscovery.Address.Uri.Host.ToUpper()))
                        {
                            Endpoints.Add(endpointdiscovery);
                            // Duplicate endpoints on one host give one entry. The check is
                            // case-sensitive on the original host string.
                            if (!ips.Contains(endpointdiscovery.Address.Uri.Host))
                                ips.Add(endpointdiscovery.Address.Uri.Host);
                        }
                    }
                }

                if (Endpoints != null && Endpoints.Count > 0)
                {
                    OnlineLog.Info("Au moins un hôte trouvé. Arrêt des recherches");
                }
                else
                {
                    //Définition de la carte réseau sur lequelle un hôte multicast dépend
                    //chercher sur les interfaces de catégorie Ethernet
                    var itfs = NetworkInterface.GetAllNetworkInterfaces().Where(i => i.NetworkInterfaceType == NetworkInterfaceType.Ethernet);
                    foreach (var item in itfs)
                    {
                        OnlineLog.Info("Recherche des hôtes sur le réseau " + item.Description);
                        // The same endpoint object is reused, and each pass changes only the
                        // interface the multicast probe leaves from.
                        endpoint.TransportSettings.MulticastInterfaceId = item.Id;
                        response = new DiscoveryClient(endpoint).Find(new FindCriteria(ServerType));
                        if (response != null && response.Endpoints != null && response.Endpoints.Count > 0)
                        {
                            // Recreated for each interface that answers. A response whose
                            // endpoints are all filtered out leaves an empty list, and the loop
                            // goes on.
                            Endpoints = new List<EndpointDiscoveryMetadata>();
                            foreach (EndpointDiscoveryMetadata endpointdiscovery in response.Endpoints)
                            {
                                if (!b_ignorenetwork || list_itfs.Contains(endpointdiscovery.Address.Uri.Host.ToUpper()))
                                {
                                    Endpoints.Add(endpointdiscovery);
                                    if (!ips.Contains(endpointdiscovery.Address.Uri.Host))
                                        ips.Add(endpointdiscovery.Address.Uri.Host);
                                }
                            }
                        }
                        if (Endpoints != null && Endpoints.Count > 0)
                        {
                            OnlineLog.Info("Au moins un hôte trouvé. Arrêt des recherches");
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Hosts gathered before the exception stay in the returned list.
                errorMessage = e.Message;
            }
            return ips;
        }

    }
}
