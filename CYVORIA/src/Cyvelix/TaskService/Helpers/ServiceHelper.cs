using Online.Framework;
using System;
using System.Management;
using System.ServiceProcess;

namespace Cyvelix.TaskService.Helpers
{
    public static class ServiceHelper
    {
        /// <summary>
        /// Sets the start mode of the service through WMI (Win32_Service.ChangeStartMode, which takes the
        /// mode's name: Automatic, Manual, Disabled...). A refusal, or a failure of WMI or of the service
        /// manager, is logged.
        /// </summary>
        public static void ChangeStartMode(ServiceController s, ServiceStartMode mode)
        {
            try
            {
                string serviceName = s.ServiceName.Replace("\\", "\\\\").Replace("'", "\\'");
                using (var service = new ManagementObject(string.Format("Win32_Service.Name='{0}'", serviceName)))
                {
                    object ret = service.InvokeMethod("ChangeStartMode", new object[] { mode.ToString() });
                    if (Convert.ToUInt32(ret) != 0)
                    {
                        OnlineLog.Warning("SYNC", string.Format("ServiceHelper.ChangeStartMode - {0} refused, WMI code {1}.", serviceName, ret));
                    }
                }
            }
            catch (Exception ex)
            {
                OnlineLog.Error("SYNC", "ServiceHelper.ChangeStartMode - unexpected exception!", ex);
            }
        }
    }
}
