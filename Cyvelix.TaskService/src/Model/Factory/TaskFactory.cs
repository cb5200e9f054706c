/*
 * Builds the WCF side of sync tasks. TaskFromSyncService picks a binding from the address scheme
 * and creates a duplex channel for the discovered contract with a StatusLogCallback for progress
 * reports. It fills a TaskInfo with the fixed name, Id, description and Windows service name for
 * that contract, and wraps channel and info in a SyncTask. ChannelFromTaskinfo repeats the binding
 * and channel steps from a stored TaskInfo, which SyncTask.Run uses to recreate a lost channel.
 * The four contracts are handled by four parallel blocks in the same order in both methods.
 */
using Cyvelix.TaskService.Contract.Data;
using Cyvelix.TaskService.Model.Discovery;
using CYVORIA.Contract;
using CYVORIA.Contract.Data;
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Cyvelix.TaskService.Model.Factory
{
    public class TaskFactory
    {
        public static IBaseTask TaskFromSyncService(WCFServiceInfo info)
        {
            IBaseSyncDataService serv = null;
            Binding b = null;

            if (info.Address.ToString().StartsWith("net.tcp://"))
            {
                // Security is off and the size limit is int.MaxValue, so large sync messages are
                // not rejected by size.
                b = new NetTcpBinding()
                {
                    Security = { Mode = SecurityMode.None },
                    MaxReceivedMessageSize=int.MaxValue,
                };
            }

            if (info.Address.ToString().StartsWith("http://"))
            {
                // For http the dual binding is needed because the contract has a callback, and
                // WSDualHttpBinding supports duplex channels over HTTP.
                b = new WSDualHttpBinding()
                {
                    Security = { Mode = WSDualHttpSecurityMode.None },
                    MaxReceivedMessageSize = int.MaxValue,
                };
            }

            // The callback turns the service's status reports on this channel into log lines.
            var callback = new InstanceContext(new StatusLogCallback());

            // A new TaskInfo is filled on each call, so each task owns its own.
            var taskInfo = new TaskInfo();

            // The checks are separate ifs, but at most one can match since ContractObjectType is a
            // single type. A type outside the four, such as the IBaseSyncDataService default for
            // unknown names, leaves serv null and taskInfo with no name or Id.
            if (info.ContractObjectType == typeof(ICabConfigSync))
            {
                DuplexChannelFactory<ICabConfigSync> dcf = new DuplexChannelFactory<ICabConfigSync>(callback, b);
                // The cast works only because the channel proxy implements the contract interface
                // together with its base interfaces.
                serv = (IBaseSyncDataService)dcf.CreateChannel(info.Address);

                taskInfo.UniqueName = "CabinetConfigSynchroRaiser";
                // Each contract has a fixed Id, so every discovery of the same contract yields the
                // same Id, which the discovery services and TaskServer use to recognise a repeat.
                taskInfo.Id = new Guid("2064D024-F284-48F6-9D0B-AF3CBCD83E0E");
                taskInfo.Description = "Task link for synchronization of Cyvelix cabinet config.";
                // ServiceName is the Windows service that SyncTask.Start, Stop and ReadyToRestart
                // look up by name.
                taskInfo.ServiceName = "SyncCabinetConfigService";
            }

            if (info.ContractObjectType == typeof(IPatientSync))
            {
                DuplexChannelFactory<IPatientSync> dcf = new DuplexChannelFactory<IPatientSync>(callback, b);
                serv = (IBaseSyncDataService)dcf.CreateChannel(info.Address);
               
                taskInfo.UniqueName = "PatientSynchroRaiser";
                taskInfo.Id = new Guid("5E3F6D7C-A048-4D6B-B7DD-AF745CDFB6C5");
                taskInfo.Description = "Task link for synchronization of Cyvelix patients.";
                taskInfo.ServiceName = "SyncPatientService";
            }

            if (info.ContractObjectType == typeof(IAppointementSync))
            {
                DuplexChannelFactory<IAppointementSync> dcf = new DuplexChannelFactory<IAppointementSync>(callback, b);
                serv = (IBaseSyncDataService)dcf.CreateChannel(info.Address);

                taskInfo.UniqueName = "AppointementSynchroRaiser";
                taskInfo.Id = new Guid("CEB4952B-07F3-4437-BD6A-F42A697D8900");
                taskInfo.Description = "Task link for synchronization of Cyvelix Agenda appointements.";
                taskInfo.ServiceName = "SyncRDVService";
            }

            if (info.ContractObjectType == typeof(ISMSSync))
            {
                DuplexChannelFactory<ISMSSync> dcf = new DuplexChannelFactory<ISMSSync>(callback, b);
                serv = (IBaseSyncDataService)dcf.CreateChannel(info.Address);

                taskInfo.UniqueName = "SMSSynchroRaiser";
                taskInfo.Id = new Guid("489B7BD7-7B46-429A-8615-88F402A37340");
                taskInfo.Description = "Task link for synchronization of Cyvelix SMS.";
                taskInfo.ServiceName = "SyncSMSService";
            }

            // Address and contract type are stored so ChannelFromTaskinfo can rebuild the channel
            // later from this TaskInfo alone.
            taskInfo.Address = info.Address;
            taskInfo.ContractType = info.ContractObjectType;

            return new SyncTask(serv, taskInfo);
        }

        /// <summary>
        /// Rebuilds a channel from the Address and ContractType stored in a TaskInfo, using the
        /// same binding rules as TaskFromSyncService. serv stays null when ContractType is none of
        /// the four.
        /// </summary>
        public static IBaseSyncDataService ChannelFromTaskinfo(ref TaskInfo info)
        {
            IBaseSyncDataService serv = null;
         
            Binding b = null;
            if (info.Address.ToString().StartsWith("net.tcp://"))
            {
                b = new NetTcpBinding()
                {
                    Security = { Mode = SecurityMode.None },
                    MaxReceivedMessageSize = int.MaxValue,
                };
            }

            if (info.Address.ToString().StartsWith("http://"))
            {
                b = new WSDualHttpBinding()
                {
                    Security = { Mode = WSDualHttpSecurityMode.None },
                    MaxReceivedMessageSize = int.MaxValue,
                };
            }

            var callback = new InstanceContext(new StatusLogCallback());

            var taskInfo = new TaskInfo();

            if (info.ContractType == typeof(ICabConfigSync))
            {
                DuplexChannelFactory<ICabConfigSync> dcf = new DuplexChannelFactory<ICabConfigSync>(callback, b);
                serv = (IBaseSyncDataService)dcf.CreateChannel(info.Address);

                taskInfo.UniqueName = "CabinetConfigSynchroRaiser";
                taskInfo.Id = new Guid("2064D024-F284-48F6-9D0B-AF3CBCD83E0E");
                taskInfo.Description = "Task link to synchronization of Cyvelix cabinet config.";
            }

            if (info.ContractType == typeof(IPatientSync))
            {
                DuplexChannelFactory<IPatientSync> dcf = new DuplexChannelFactory<IPatientSync>(callback, b);
                serv = (IBaseSyncDataService)dcf.CreateChannel(info.Address);

                info.UniqueName = "PatientSynchroRaiser";
                info.Id = new Guid("5E3F6D7C-A048-4D6B-B7DD-AF745CDFB6C5");
                info.Description = "Task link for synchronization of Cyvelix patients.";
            }

            if (info.ContractType == typeof(IAppointementSync))
            {
                DuplexChannelFactory<IAppointementSync> dcf = new DuplexChannelFactory<IAppointementSync>(callback, b);
                serv = (IBaseSyncDataService)dcf.CreateChannel(info.Address);

                info.UniqueName = "AppointementSynchroRaiser";
                info.Id = new Guid("CEB4952B-07F3-4437-BD6A-F42A697D8900");
                info.Description = "Task link for synchronization of Cyvelix Agenda appointements.";
            }

            if (info.ContractType == typeof(ISMSSync))
            {
                DuplexChannelFactory<ISMSSync> dcf = new DuplexChannelFactory<ISMSSync>(callback, b);
                serv = (IBaseSyncDataService)dcf.CreateChannel(info.Address);

                taskInfo.UniqueName = "SMSSynchroRaiser";
                taskInfo.Id = new Guid("489B7BD7-7B46-429A-8615-88F402A37340");
                taskInfo.Description = "Task link for synchronization of Cyvelix SMS.";
            }

            // The channel is returned without calling its Open; SyncTask.Run opens it and checks
            // the result.
            return serv;
        }
    }
}
