/*
 * Hosts one WCF service type inside a Windows service, and can also be driven by hand from a
 * console. Callers add endpoints with AddServiceEndpoint, which creates the ServiceHost on first
 * use. They then call StartManual, directly or through OnStart, to open the host, and StopManual
 * to close it. OnStop keeps the closed host's description and drops the host, so the next
 * StartManual builds a new host and copies that description's endpoints and behaviors into it. A
 * closed WCF host cannot be opened again.
 */
namespace HostSyncService.Model
{
    using Online.Framework;
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.ServiceProcess;

    public class ServiceHostModel : ServiceBase
    {
        #region Implement BaseClass

        protected Type _servtype;
        protected Uri _uri;

        public Type ServiceType
        {
            get { return _servtype; }
            set
            {
                if (value != _servtype)
                {
                    _servtype = value;
                    // The Windows service name is the simple type name, for example
                    // SyncPatientService. Program matches its Service argument against this name.
                    ServiceName = _servtype.Name;
                }
            }
        }

        public Uri baseAddress
        {
            get { return _uri; }
            set
            {
                if (value != _uri)
                {
                    _uri = value;
                }
            }
        }

        /// <summary>
        /// Null until a host exists, so an endpoint must be added (or the type-only constructor
        /// used) before behaviors can be added through this property.
        /// </summary>
        public ServiceDescription Description
        {
            get
            {
                if (_svcHost != null)
                {
                    return _svcHost.Description;
                }

                return null;
            }
        }

        #endregion

        #region Public Method

        private ServiceHost _svcHost;

        /// <summary>
        /// Description of the last host closed by OnStop; StartManual replays its endpoints and
        /// behaviors into a new host.
        /// </summary>
        private ServiceDescription _stoppedDescription;

        public ServiceHostModel()
        {
        }

        /// <summary>
        /// Does not create the host; it is created from baseAddress by the first AddServiceEndpoint
        /// or StartManual call.
        /// </summary>
        public ServiceHostModel(Type serviceType, Uri Address)
        {
            ServiceType = serviceType;
            baseAddress = Address;
        }

        public ServiceHostModel(Type serviceType)
        {
            ServiceType = serviceType;
            // The host has no base address, so endpoints added to it later need absolute
            // addresses, as Program passes them.
            _svcHost = new ServiceHost(ServiceType);
        }


        protected override void OnStart(string[] args)
        {
            try
            {
                StartManual();
            }
            catch (Exception ex)
            {
                // The error is logged rather than rethrown, so the service control manager sees a
                // normal start even if the host did not open.
                OnlineLog.Error("AG_SYNC", "ServiceHostModel.OnStart - Error during start service.", ex);
            }
        }

        protected override void OnStop()
        {
            StopManual();
            if (_svcHost != null)
            {
                _stoppedDescription = _svcHost.Description;
            }
            // Clearing the field makes the next StartManual build a fresh host instead of
            // reopening the closed one.
            _svcHost = null;
        }

        public virtual void StartManual()
        {
            if (_svcHost == null)
            {
                // After a stop, the new host gets the endpoints and behaviors of the stopped one.
                _svcHost = new ServiceHost(ServiceType, baseAddress == null ? new Uri[] { } : new Uri[] { baseAddress });
                if (_stoppedDescription != null)
                {
                    foreach (ServiceEndpoint endPoint in _stoppedDescription.Endpoints)
                    {
                        _svcHost.AddServiceEndpoint(endPoint);
                    }
                    foreach (IServiceBehavior behavior in _stoppedDescription.Behaviors)
                    {
                        // Behaviors are matched by type, so one the new host already created for
                        // itself is kept. Adding a second behavior of the same type to this keyed
                        // collection would throw.
                        if (!_svcHost.Description.Behaviors.Contains(behavior.GetType()))
                        {
                            _svcHost.Description.Behaviors.Add(behavior);
                        }
                    }
                }
            }
            // Runs both for a new host and for one already built by AddServiceEndpoint or the
            // type-only constructor.
            _svcHost.Open();
        }

        public virtual void AddServiceEndpoint(ServiceEndpoint endPoint)
        {
            if (_svcHost == null)
            {
                _svcHost = new ServiceHost(ServiceType, baseAddress);
            }
            _svcHost.AddServiceEndpoint(endPoint);
        }

        public virtual void AddServiceEndpoint(Type contractType, System.ServiceModel.Channels.Binding binding, string endPointAdd)
        {
            if(_svcHost == null)
            {
                _svcHost = new ServiceHost(ServiceType, baseAddress);
            }
            _svcHost.AddServiceEndpoint(contractType, binding, endPointAdd);
        }
        public virtual void StopManual()
        {
            if (_svcHost != null)
            {
                // Leaves _svcHost set; only OnStop also saves the description and clears the
                // field.
                _svcHost.Close();
            }
        }

        #endregion
    }
}
