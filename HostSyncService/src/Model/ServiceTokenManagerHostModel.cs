/*
 * Hosts a service and, once it starts, also connects as a client to a token manager endpoint. The
 * binding and address for that endpoint are saved when the matching contract is registered.
 * StartManual keeps trying to create and open that channel until a channel exists or StopManual
 * sets the exit flag. If the host reports that a sync host is already registered, it disables this
 * service's start mode, removes a Run registry entry and stops. If it reports that a task host
 * exists, it only stops. StopManual closes the channel before delegating to the base, and
 * AddServiceEndpoint must run before StartManual or no connection is tried.
 */
namespace HostSyncService.Model
{
    using CYVORIA.Contract;
    using CYVORIA.Contract.Data;
    using Online.Framework;
    using System;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceProcess;

    public class ServiceTokenManagerHostModel : ServiceHostModel
    {
        /// <summary>
        /// Ends the connection loop in StartManual. StopManual sets it, and StartManual clears it
        /// on each start.
        /// </summary>
        bool _bExit = false;
        ITokenManagerService _channel;
        Binding _taskServerBinding;
        string _endPoint;

        public ServiceTokenManagerHostModel(Type serviceType)
            : base(serviceType)
        {
        }

        public ServiceTokenManagerHostModel(Type serviceType, Uri Address)
            : base(serviceType, Address)
        {
        }

        public override void AddServiceEndpoint(Type contractType, Binding binding, string endPointAdd)
        {
            // Only the token manager contract's address and binding are kept. If it is registered
            // more than once, the last call wins.
            if(contractType == typeof(ITokenManagerService))
            {
                _endPoint = endPointAdd;
                _taskServerBinding = binding;
            }
            base.AddServiceEndpoint(contractType, binding, endPointAdd);
        }

        public override void StartManual()
        {
            _bExit = false;
            base.StartManual();

            // With no token manager endpoint registered, the base start is all that runs.
            if (!string.IsNullOrWhiteSpace(_endPoint) && _taskServerBinding != null)
            {
                // Any non-null channel ends the loop, even when Open returns a failure other than
                // the two "host exists" results. Only an exception or a null channel leads to
                // another attempt.
                while (_channel == null && !_bExit)
                {
                    try
                    {
                        ChannelFactory<ITokenManagerService> cf = new ChannelFactory<ITokenManagerService>(_taskServerBinding, _endPoint);
                        {
                            _channel = cf.CreateChannel();
                            if (_channel != null)
                            {
                                OpenReturn ret = _channel.Open();
                                if (ret != OpenReturn.Success)
                                {
                                    OnlineLog.Warning("AG_SYNC", "ServiceTokenManagerHostModel.StartManual - Unable to Open task.");
                                    // Both results shut this host down, but only SyncHostExist
                                    // also changes startup settings.
                                    if(ret == OpenReturn.SyncHostExist || ret == OpenReturn.TaskHostExist)
                                    {
                                        if(ret == OpenReturn.SyncHostExist)
                                        {
                                            OnlineLog.Warning("AG_SYNC", $"ServiceTokenManagerHostModel.StartManual - Unable to launch task server service --> a sync server already registred.");

                                            // disable auto-start for the running service
                                            var serviceSelfController = new System.ServiceProcess.ServiceController(ServiceName);
                                            // Disabling the start mode keeps the service from
                                            // being started again with Windows.
                                            Cyvelix.TaskService.Helpers.ServiceHelper.ChangeStartMode(serviceSelfController, ServiceStartMode.Disabled);

                                            // Delete process from Windows Startup list
                                            var runningProcessName = "CYVORIAClient";
                                            var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
                                            // Passing false means a missing value causes no
                                            // exception.
                                            key.DeleteValue(runningProcessName, false);
                                        }
                                        else
                                        {
                                            OnlineLog.Info("AG_SYNC", $"ServiceTokenManagerHostModel.StartManual - Restart needed.");
                                        }
                                        // StopManual sets the exit flag and clears the channel,
                                        // which is what makes the while loop end after this
                                        // shutdown.
                                        StopManual();
                                        this.Stop();
                                    }
                                }
                            }
                            else
                            {
                                OnlineLog.Error("AG_SYNC", "ServiceTokenManagerHostModel.StartManual - Unable to create a channel for task server --> Unknow error.");
                                // Waits one millisecond before the loop tries again.
                                System.Threading.Thread.Sleep(1);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        OnlineLog.Error("AG_SYNC", "ServiceTokenManagerHostModel.StartManual - Unable to launch task server service.", ex);
                        // Clearing the channel makes the loop retry instead of keeping a
                        // half-created proxy.
                        _channel = null;
                        System.Threading.Thread.Sleep(1);
                    }
                }
            }
        }

        public override void StopManual()
        {
            try
            {
                // The flag is set first, so a running connection loop stops even if closing the
                // channel throws.
                _bExit = true;
                if (_channel != null)
                {
                    _channel.Close();
                    _channel = null;
                }
            }
            catch(Exception ex)
            {
                OnlineLog.Error("AG_SYNC", "ServiceTaskHostModel.StopManual - Unable to close the cannel.", ex);
            }
             // The base stop runs whether or not closing the channel succeeded.
             base.StopManual();
        }
    }
}
