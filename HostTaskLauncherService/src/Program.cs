/*
 * Entry point that sets up logging, picks the binding and port from command-line arguments, and
 * hosts TaskServer under an ITaskServer endpoint named TaskLauncherManager. It runs as a Windows
 * service when the session is not interactive, and otherwise as a console host that stops when a
 * line is entered.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceProcess;
using HostTaskLauncherService.Model;
using Cyvelix.Core.Application.ParamParser;
using Cyvelix.TaskService;
using Online.Framework;

namespace HostTaskLauncherService
{
    internal class Program
    {
        #region param
        private const string ParamHostPort = "Port";
        private const string ParamHostBinding = "Binding";
        #endregion

        private static void Main(string[] args)
        {
            // init shared log file
            string logPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Each run writes to a new log file under the common application data folder, named
            // with the start time to the second.
            string logname = string.Concat(logPath, "\\Cyvelix Software\\CyvelixTaskLauncher\\CYLATRO - ",
                                           DateTime.Now.ToString("yyyy-MM-dd HH mm ss"), ".log");
            OnlineLog.Logger = new LogManager(logname);
            // extract start params
            var opt = new ParamsReaderCommandline();
            bool isOk = opt.Extract(args).Result;
            int port = 65144;
            var binding = "http://";
            if (isOk)
            {
                object oRet = null;
                object tmp = opt.GetValue(ParamHostBinding, typeof (string));
                oRet = tmp;
                if (tmp != null && oRet is string)
                {
                    binding = (string) oRet;
                    if (binding.StartsWith("net.tcp://"))
                    {
                        port = 9001;
                    }
                }
                tmp = opt.GetValue(ParamHostPort, typeof (Int32));
                oRet = tmp;
                if (tmp != null && oRet is Int32)
                {
                    port = (Int32) oRet;
                }
            }
            //init binding
            Binding foundbinding = null;
            if (binding.StartsWith("net.tcp://"))
            {
                foundbinding = new NetTcpBinding();
                ((NetTcpBinding) foundbinding).Security.Mode = SecurityMode.Transport;
            }
            else
                if (binding.StartsWith("http://"))
                {
                    foundbinding = new WSDualHttpBinding();
                    ((WSDualHttpBinding) foundbinding).Security.Mode = WSDualHttpSecurityMode.Message;
                }
                else
                {
                    OnlineLog.Error("TL_SYNC", "HostTaskLauncherService - CYLATRO windows service not started.", new NotImplementedException("Binding not implemented!"));
                    return;
                }

            //create the url
            var u = new Uri(string.Format("{0}localhost:{1}", binding, port));
            //Self host
            ServiceTaskHostModel svrHost = null;

            //create an instance of HostHMI
            svrHost = new ServiceTaskHostModel(typeof (TaskServer));
            //add endpoint
            svrHost.AddServiceEndpoint(typeof (Cyvelix.TaskService.Contract.ITaskServer), foundbinding,
                                           u.ToString() + "TaskLauncherManager");

            //start the host.
            if (!Environment.UserInteractive)
            {
                OnlineLog.Info("TL_SYNC", "HostTaskLauncherService - CYLATRO windows service started.");
                // Blocks until the service stops. The service control manager drives OnStart and
                // OnStop, which reach StartManual with the service start arguments and then
                // StopManual.
                ServiceBase.Run(svrHost);
            }
            else
            {
                try
                {
                    // Null args keep the 30 s default recurrence. This call returns only after the
                    // task server channel has connected.
                    svrHost.StartManual(null);

                    OnlineLog.Info("TL_SYNC", "HostTaskLauncherService - CYLATRO self hosted started.");

                    // The host keeps running until a line is read from the console, for example
                    // when Enter is pressed.
                    Console.ReadLine();
                    svrHost.StopManual();
                    svrHost = null;
                }
                catch (Exception e)
                {
                    // Failures during start or stop are logged here, and the closing message below
                    // is still written.
                    OnlineLog.Error("TL_SYNC", "HostTaskLauncherService - Unable to start Task Launcher service.", e);
                }
            }
            OnlineLog.Info("TL_SYNC", "HostTaskLauncherService - CYLATRO Closed.");
        }
    }
}
