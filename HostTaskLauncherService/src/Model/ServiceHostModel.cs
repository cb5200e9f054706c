/*
 * Wraps a WCF ServiceHost in a Windows service, so one host can run under the service control
 * manager or be started and stopped by hand. The host is created lazily: by the one-argument
 * constructor, by the first AddServiceEndpoint call, or by StartManual. OnStart and OnStop both go
 * through the virtual StartManual and StopManual, which subclasses extend. OnStop keeps the
 * stopped host's endpoint descriptions so that a later start can rebuild an equivalent host.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceProcess;
using Online.Framework;

namespace HostTaskLauncherService.Model
{
    public class ServiceHostModel : ServiceBase
    {
        protected Type _servtype;
        protected Uri _uri;

        /// <summary>
        /// Setting a different type also renames the Windows service to the type's short name; for
        /// example, typeof(TaskServer) gives ServiceName "TaskServer". Assigning the current value
        /// leaves ServiceName untouched.
        /// </summary>
        public Type ServiceType
        {
            get { return _servtype; }
            set
            {
                if(value != _servtype)
                {
                    _servtype = value;
                    ServiceName = _servtype.Name;
                }
            }
        }

        /// <summary>
        /// Null after OnStop; StartManual then builds a new host and adds the endpoints of the
        /// stopped host again.
        /// </summary>
        protected ServiceHost _svcHost;

        /// <summary>
        /// Endpoint descriptions taken from the host in OnStop. They are replaced at each OnStop
        /// and kept across restarts, so every restart re-adds them.
        /// </summary>
        private ServiceEndpointCollection _stoppedEndpoints;

        public Uri baseAddress
        {
            get { return _uri; }

            set
            {
                if(value != _uri)
                {
                    _uri = value;
                }
            }
        }

        /// <summary>
        /// Null whenever no host exists, such as after OnStop, or before anything builds a host
        /// when the two-argument constructor was used.
        /// </summary>
        public ServiceDescription Description
        {
            get
            {
                if(_svcHost != null)
                {
                    return _svcHost.Description;
                }
                return null;
            }
        }

        public ServiceHostModel()
        {
        }

        /// <summary>
        /// Creates no host yet; the first AddServiceEndpoint or StartManual call builds it with
        /// this base address.
        /// </summary>
        public ServiceHostModel(Type serviceType, Uri Address)
        {
            ServiceType = serviceType;
            baseAddress = Address;
        }

        public ServiceHostModel(Type serviceType)
        {
            ServiceType = serviceType;
            // Built with no base addresses, so every endpoint added later needs an absolute
            // address.
            _svcHost = new ServiceHost(ServiceType, new Uri[] { });
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                StartManual(args);
            }
            catch(Exception e)
            {
                // The exception is logged and not rethrown, so a failed start is not reported back
                // to the service control manager.
                OnlineLog.Error("TL_SYNC", "ServiceHostModel.OnStart - Error during start service.", e);
            }
        }

        protected override void OnStop()
        {
            // StopManual is virtual, so a subclass's shutdown runs before the host is dropped. The
            // host is then discarded because a closed ServiceHost cannot be opened again.
            StopManual();
            if(_svcHost != null)
            {
                _stoppedEndpoints = _svcHost.Description.Endpoints;
            }
            _svcHost = null;
        }

        public virtual void StartManual(string[] args)
        {
            if(_svcHost == null)
            {
                // Used when no host exists yet or after a stop; without a baseAddress the
                // endpoints must use absolute addresses.
                _svcHost = new ServiceHost(ServiceType, baseAddress == null ? new Uri[] { } : new Uri[] { baseAddress });
                if(_stoppedEndpoints != null)
                {
                    foreach(ServiceEndpoint endPoint in _stoppedEndpoints)
                    {
                        _svcHost.AddServiceEndpoint(endPoint);
                    }
                }
            }
            _svcHost.Open();
        }

        public void AddServiceEndpoint(ServiceEndpoint endPoint)
        {
            if(_svcHost == null)
            {
                _svcHost = new ServiceHost(ServiceType, baseAddress);
            }
            _svcHost.AddServiceEndpoint(endPoint);
        }

        public virtual void AddServiceEndpoint(Type contractType, Binding binding, string endPointAdd)
        {
            if(_svcHost == null)
            {
                _svcHost = new ServiceHost(ServiceType, baseAddress);
            }
            _svcHost.AddServiceEndpoint(contractType, binding, endPointAdd);
        }

        public virtual void StopManual()
        {
            if(_svcHost != null)
            {
                _svcHost.Close();
            }
        }
    }
}
