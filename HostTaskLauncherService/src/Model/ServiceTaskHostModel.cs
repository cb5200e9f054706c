/*
 * Extends the service host so that, once the host is open, the process connects as a client to its
 * own ITaskServer endpoint, initializes the task server and marks all tasks recurring at a set
 * interval. AddServiceEndpoint remembers the ITaskServer address and binding. StartManual opens
 * the host, reads an optional Delay argument, and retries building a channel until one works or
 * StopManual raises the exit flag. StopManual releases that channel before the host is closed.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Cyvelix.Core.Application.ParamParser;
using Cyvelix.TaskService;
using Cyvelix.TaskService.Contract;
using Online.Framework;

namespace HostTaskLauncherService.Model
{
    public class ServiceTaskHostModel : ServiceHostModel
    {
        #region params
        private const string ParamDelay = "Delay";
        #endregion

        /// <summary>
        /// StopManual sets this to end the connect loop in StartManual; it is cleared at each
        /// start.
        /// </summary>
        private bool _bExit;
        private ITaskServer _channel;
        private Binding _taskServerBinding;
        private string _endPoint;

        public ServiceTaskHostModel(Type serviceType)
            : base(serviceType)
        {
        }

        public ServiceTaskHostModel(Type serviceType, Uri Address)
            : base(serviceType, Address)
        {
        }

        public override void AddServiceEndpoint(Type contractType, Binding binding, string endPointAdd)
        {
            // Only the ITaskServer endpoint is remembered, and a later one overwrites an earlier
            // one. Every endpoint is still added to the host.
            if(contractType==typeof(ITaskServer))
            {   //save end point & binding
                _endPoint = endPointAdd;
                _taskServerBinding = binding;
            }
            base.AddServiceEndpoint(contractType, binding, endPointAdd);
        }

        public override void StartManual(string[] args = null)
        {
            _bExit = false;
            // The host must be open before the loop below, because the channel connects to an
            // endpoint of this same host.
            base.StartManual(args);
            //init delay
            TimeSpan delay = TimeSpan.FromMilliseconds(30000);
            //validate param
            //extract
            var opt = new ParamsReaderCommandline();
            // Delay is taken as milliseconds: a Delay value of 5000 gives a 5 s recurrence instead
            // of the 30 s default. With null args, as in the console path, the default stays.
            if(args != null && opt.Extract(args).Result)
            {
                object oRet = null;
                object tmp = opt.GetValue(ParamDelay, typeof(double));
                oRet = tmp;
                if(tmp != null && oRet is double)
                {
                    delay = TimeSpan.FromMilliseconds((double)oRet);
                }
            }
            // If no ITaskServer endpoint was saved, no channel is made and the host just runs.
            if(!string.IsNullOrWhiteSpace(_endPoint) && _taskServerBinding != null)
            {
                // Blocks the caller until a channel is created and initialized. Each failure is
                // logged and retried after a 1 ms sleep.
                while(_channel == null && !_bExit)
                {
                    ChannelFactory<ITaskServer> clientFactory = null;
                    try
                    {
                        // The factory is left open: disposing it would close _channel too, and
                        // StopManual still sends Release through _channel.
                        clientFactory = new ChannelFactory<ITaskServer>(_taskServerBinding, _endPoint);
                        _channel = clientFactory.CreateChannel();
                        if(_channel != null)
                        {
                            _channel.Initialize();
                            _channel.SetAllTaskRecurring(true, delay);
                        }
                        else
                        {

                            OnlineLog.Error("TL_SYNC",
                                "ServiceTaskHostModel.StartManual - Unable to create a channel for task server --> Unknow error.");
                            System.Threading.Thread.Sleep(1);
                        }
                    }
                    catch(Exception e)
                    {
                        // Aborting discards the failed factory. Clearing _channel keeps the loop
                        // going even when the failure came from Initialize or SetAllTaskRecurring
                        // after the channel existed.
                        clientFactory?.Abort();
                        _channel = null;
                        OnlineLog.Error("TL_SYNC", "ServiceTaskHostModel.StartManual - Unable to launch task server service.", e);
                        System.Threading.Thread.Sleep(1);
                    }
                }
            }
        }

        public override void StopManual()
        {
            try
            {
                //disconnect first
                _bExit = true;
                if(_channel != null)
                {
                    // Release must reach the task server while the host is still open, which is
                    // why the channel is handled before base.StopManual closes the host.
                    _channel.Release();
                    _channel = null;
                }
            }
            catch(Exception e)
            {
                OnlineLog.Error("TL_SYNC", "ServiceTaskHostModel.StopManual - Unable to close the channel.", e);
            }
            //then stop task server
            base.StopManual();
        }
    }
}
