/*
 * Locates sync services through UDP WS-Discovery and reports each contract once. FindServices
 * starts four asynchronous finds, one per known sync contract. As results arrive, the progress
 * handler keeps only endpoints whose host is one of this machine's names, maps each advertised
 * contract name to a contract type, and raises ServiceEvent the first time that type is seen.
 * RegisteredContracts persists across calls, so a later FindServices reports only contracts not
 * seen before, whatever their address. Under Mono no discovery client is created and FindServices
 * returns at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVORIA.Contract;
using Online.Framework;
using System.ServiceModel.Discovery;

namespace Cyvelix.TaskService.Model.Discovery
{
    public class SyncServicesFinder : IServicesFinder
    {
        DiscoveryClient _discovery;
        /// <summary>
        /// Keyed by contract type, not by address: a second endpoint with a known contract is
        /// ignored for the life of this object. All unknown names share IBaseSyncDataService, so
        /// only the first of them is ever reported.
        /// </summary>
        List<Type> RegisteredContracts = new List<Type>();

        public SyncServicesFinder()
        {
            // Mono's UDP WS-Discovery answers no probe and its concurrent finds end the process: no search there.
            if (Type.GetType("Mono.Runtime") != null)
            {
                OnlineLog.Warning("TL_SYNC", "SyncServicesFinder - WS-Discovery is not available under Mono, no sync service will be found.");
                return;
            }
            _discovery = new DiscoveryClient(new UdpDiscoveryEndpoint());
            _discovery.FindProgressChanged += new EventHandler<FindProgressChangedEventArgs>(_discovery_FindProgressChanged);
        }

        private void _discovery_FindProgressChanged(object sender, FindProgressChangedEventArgs e)
        {
            try
            {
                // Hosts are compared case-insensitively by upper-casing both sides, so an endpoint
                // on another machine is skipped entirely.
                if (ApplicationHelper.LocalhostNames().FirstOrDefault(name => name.ToUpper() == e.EndpointDiscoveryMetadata.Address.Uri.Host.ToUpper()) != null)
                {
                    foreach (var exposedContract in e.EndpointDiscoveryMetadata.ContractTypeNames)
                    {
                        Type contractType = null;
                        // Matching uses the local contract name only, without its namespace, so an
                        // advertised "IPatientSync" from any namespace maps to the local
                        // interface.
                        switch (exposedContract.Name)
                        {
                            case "ICabConfigSync":
                                contractType = typeof(ICabConfigSync);
                                break;

                            case "IPatientSync":
                                contractType = typeof(IPatientSync);
                                break;

                            case "IAppointementSync":
                                contractType = typeof(IAppointementSync);
                                break;

                            case "ISMSSync":
                                contractType = typeof(ISMSSync);
                                break;

                            default:
                                contractType = typeof(IBaseSyncDataService);
                                break;
                        }
                        if (!RegisteredContracts.Contains(contractType))
                        {
                            OnlineLog.Info("Service trouvé : " + e.EndpointDiscoveryMetadata.Address.ToString());
                            RegisteredContracts.Add(contractType);
                            // Name holds the advertised contract name, which for the default case
                            // differs from the type stored beside it.
                            WCFServiceInfo info = new WCFServiceInfo()
                            {
                                Address = e.EndpointDiscoveryMetadata.Address,
                                ContractObjectType = contractType,
                                Name = exposedContract.Name,
                            };
                            if (ServiceEvent != null)
                            {
                                ServiceEvent(this, new FindServiceEventArgs(info));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while handling one result is logged and that result is dropped. Later
                // results are still handled.
                OnlineLog.Error("Erreur en fin de recherches des services de synchro", ex);
            }
        }

        #region IServicesFinder Members

        public event EventHandler<FindServiceEventArgs> ServiceEvent;

        public void FindServices()
        {
            if (_discovery == null)
            {
                return;
            }

            // Each find is started without waiting, so FindServices returns before any result
            // exists. Results arrive only through FindProgressChanged.
            FindCriteria criteria = new FindCriteria(typeof(ICabConfigSync));
            _discovery.FindAsync(criteria);

            criteria = new FindCriteria(typeof(IPatientSync));
            _discovery.FindAsync(criteria);

            criteria = new FindCriteria(typeof(IAppointementSync));
            _discovery.FindAsync(criteria);

            criteria = new FindCriteria(typeof(ISMSSync));
            _discovery.FindAsync(criteria);
        }

        #endregion IServicesFinder Members
    }
}
