/*
 * Describes one discovered sync endpoint: its address and the contract type chosen for it. The
 * event-argument wrapper's constructor refuses null, so ServiceEvent handlers always receive an
 * Info.
 */
using System;
using System.ServiceModel;

namespace Cyvelix.TaskService.Model.Discovery
{
    public class WCFServiceInfo
    {
        public string Name { get; set; }

        public EndpointAddress Address { get; set; }

        public Type ContractObjectType { get; set; }
    }

    public class FindServiceEventArgs : EventArgs
    {
        private WCFServiceInfo _servInf = null;

        internal FindServiceEventArgs(WCFServiceInfo servInf)
        {
            if (servInf == null)
            {
                throw new ArgumentNullException("servInfo");
            }

            _servInf = servInf;
        }

        public WCFServiceInfo Info
        {
            get
            {
                return _servInf;
            }
        }
    }
}
