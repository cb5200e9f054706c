/*
 * Wraps a WCF duplex channel to a sync service, and also serves as that channel's callback target
 * for progress reports. Open builds the channel on demand, choosing a binding from the address
 * scheme and a contract from the service name. It then opens a session and turns the result into
 * events. Server progress arrives through OnStatus and is re-raised as UpdateStatus. Close, and
 * IsAlive on a dead link, drop the channel reference so the next Open rebuilds it, while
 * Synchronize expects Open to have created it first.
 */
using System;
using System.ServiceModel;
using System.Windows;
using CYVORIA.Contract;
using CYVORIA.Contract.Data;
using Microsoft.Win32;
using Online.Framework;

namespace CYVORIAClient.Model
{
    //This talks to the 'server'
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class ServiceModel: ITaskStatusCallback
    {
        /// <summary>
        /// Stays null until CreateChannel runs, and is set back to null by Close, so null means the
        /// next Open must rebuild the channel.
        /// </summary>
        IBaseSyncDataService _serviceChannel;

        public WCFServiceInfo Info { get; private set; }

        public event UpdateStatusEventHandler UpdateStatus;

        public event AskForCreditentialHandler NeedCreditential;
        public event WarnHandler Warn;

        public ServiceModel(WCFServiceInfo info)
        {
            Info = info;
        }

        void CreateChannel()
        {
            System.ServiceModel.Channels.Binding binding = null;
            // The binding is picked by address prefix: net.tcp addresses get a TCP binding and
            // http addresses get a dual HTTP binding, which duplex callbacks need over HTTP.
            if (Info.Address.ToString().StartsWith("net.tcp://"))
            {
                binding = new NetTcpBinding
                {
                    Security = {Mode = SecurityMode.None},
                    MaxReceivedMessageSize = int.MaxValue
                };
            }

            if (Info.Address.ToString().StartsWith("http://"))
            {
                binding = new WSDualHttpBinding
                {
                    Security = {Mode = WSDualHttpSecurityMode.None},
                    MaxReceivedMessageSize = int.MaxValue
                };
            }

            // TimeSpan(0,10,0) is 0 hours, 10 minutes, 0 seconds, so opening, closing, sending and
            // receiving each allow ten minutes.
            binding.OpenTimeout = new TimeSpan(0,10,0);
            binding.CloseTimeout = new TimeSpan(0, 10, 0);
            binding.SendTimeout = new TimeSpan(0, 10, 0);
            binding.ReceiveTimeout = new TimeSpan(0, 10, 0);
            // Wrapping this object lets the service call back into OnStatus over the same channel.
            var instanceContext = new InstanceContext(this);
            // Every typed contract is stored as IBaseSyncDataService, and a name matching no case
            // falls back to the base contract.
            switch(Info.Name)
            {
                case "IPatientSync":
                    var patSrv = new DuplexChannelFactory<IPatientSync>(instanceContext, binding);
                    _serviceChannel = patSrv.CreateChannel(Info.Address);
                    break;
                case "IAppointementSync":
                    var appSrv = new DuplexChannelFactory<IAppointementSync>(instanceContext, binding);
                    _serviceChannel = appSrv.CreateChannel(Info.Address);
                    break;
                case "ICabConfigSync":
                    var cfgSrv = new DuplexChannelFactory<ICabConfigSync>(instanceContext, binding);
                    _serviceChannel = cfgSrv.CreateChannel(Info.Address);
                    break;
                case "ISMSSync":
                    var smsSrv = new DuplexChannelFactory<ISMSSync>(instanceContext, binding);
                    _serviceChannel = smsSrv.CreateChannel(Info.Address);
                    break;
                default:
                    var srv = new DuplexChannelFactory<IBaseSyncDataService>(instanceContext, binding);
                    _serviceChannel = srv.CreateChannel(Info.Address);
                    break;
            }
        }

        /// <summary>
        /// The finalizer logs close failures instead of throwing them.
        /// </summary>
        ~ServiceModel()
        {
            if (_serviceChannel != null)
            {
                try
                {
                    _serviceChannel.Close();
                }
                catch (Exception e)
                {
                    OnlineLog.Error("AG_SYNC", "~ServiceModel - Unable to close the service.",e);
                }
                _serviceChannel = null;
            }
        }

        public bool Open(string path = null, string login = null, string psw = null)
        {
            // Starts as Opened, so an exception before the service answers reaches the switch
            // below with none of its three handled results.
            var res = OpenReturn.Opened;
            try
            {
                if(_serviceChannel == null)CreateChannel();
                // Only Done counts as success; every other result, and any exception, falls
                // through to Close and the result handling.
                if((res = _serviceChannel.Open(path,login,psw))== OpenReturn.Done)
                {
                    if (UpdateStatus != null)
                    {
                        UpdateStatus(this, new StatusArg{ Finished = true });

                    }
                    return true;
                }
            }
            catch(Exception e)
            {
                OnlineLog.Error("AG_SYNC", "Unable to Open session.", e);
            }
            // Closing on every failure clears the channel, so a retry starts with a freshly built
            // one.
            Close();
            switch(res)
            {
                case OpenReturn.NotFound:
                    OnlineLog.Warning("AG_SYNC","Ask for creditentials!");
                    if (NeedCreditential != null) NeedCreditential(this, EventArgs.Empty);
                    break;
                case OpenReturn.AlreadyRegistered:
                    if(Warn != null) Warn(this,new WarnArg{Warning = "Un serveur est déjà enregistré!"});
                    // Deletes the CYVORIAClient value under the current user's Run key so the
                    // client no longer starts at logon; false means a missing value does not
                    // throw.
                    var key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
                    key.DeleteValue("CYVORIAClient", false);
                    break;
                case OpenReturn.NoLicense:
                    if (Warn != null)
                        Warn(this,
                            new WarnArg {Warning = "La license et l'identification ne corresponde pas!"});
                    break;
            }
            // A null argument tells listeners the open failed, in contrast to Finished = true on
            // success.
            if (UpdateStatus != null) UpdateStatus(this, null);

            return false;
        }

        public void Close()
        {
            try
            {
                if(_serviceChannel != null) _serviceChannel.Close();
            }
            catch
            {
                OnlineLog.Warning("AG_SYNC", "ServiceModel.Close - Probably already closed");
            }
            _serviceChannel = null;
        }

        /// <summary>
        /// Returns true only when a channel exists and reports itself alive; a false report closes
        /// it, while an exception returns false and leaves the channel in place.
        /// </summary>
        public bool IsAlive()
        {
            if(_serviceChannel != null)
            {
                try
                {
                    if (_serviceChannel.IsAlive()) return true;
                    Close();
                }
                catch
                {
                    return false;
                }
            }
            return false;
        }

        //Launches all the synchronization and said process onto the server.
        public void Synchronize()
        {
            // There is no null check here, so calling this before a successful Open, or after
            // Close, throws.
            _serviceChannel.Synchronize();
        }

        /// <summary>
        /// Because callbacks skip the synchronization context, this runs on a WCF thread, and
        /// UpdateStatus handlers must marshal any UI work themselves.
        /// </summary>
        public void OnStatus(StatusArg arg)
        {
            OnlineLog.Info("AG_SYNC",string.Format("Task {0} of {1}",arg.CompletedWork,arg.TotalWork));
            if (UpdateStatus != null)
            {
                UpdateStatus(this, arg);
            }
        }
    }
}
