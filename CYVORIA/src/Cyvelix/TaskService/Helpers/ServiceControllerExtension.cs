/*
 * Adds a ServiceController extension that reads a Windows service's start mode with a WMI query on
 * Win32_Service and maps it to ServiceStartMode. It returns null when no row matches, when the
 * value cannot be parsed, or when the query throws.
 */
using Online.Framework;
using System;
using System.Management;
using System.ServiceProcess;

namespace Cyvelix.TaskService.Helpers
{
    public static class ServiceControllerExtension
    {
        public static ServiceStartMode? GetServiceStartMode(this ServiceController s)
        {
            ServiceStartMode? rtrn = null;
            ServiceStartMode sMode;

            // Backslashes and single quotes are escaped for the quoted WQL literal, so a name a'b
            // is sent as a\'b.
            string serviceName = s.ServiceName.Replace("\\", "\\\\").Replace("'", "\\'");
            var service = new ManagementObjectSearcher(string.Format("SELECT * FROM Win32_Service WHERE Name = '{0}'", serviceName));
            if (service != null)
            {
                try
                {
                    foreach (var srvc in service.Get())
                    {
                        string mode = ((ManagementObject)srvc).GetPropertyValue("StartMode").ToString();
                        // WMI reports automatic start as "Auto", which is not a ServiceStartMode
                        // name, so it is renamed before parsing; values such as "Manual" or
                        // "Disabled" parse as they are.
                        if (string.Equals(mode, "Auto", StringComparison.OrdinalIgnoreCase))
                        {
                            mode = "Automatic";
                        }
                        if (Enum.TryParse<ServiceStartMode>(mode, out sMode))
                        {
                            rtrn = sMode;
                        }
                    }
                }
                catch (Exception ex)
                {
                    OnlineLog.Error("SYNC", "ServiceControllerExtension.GetServiceStartMode - unexpected exception!", ex);
                }
            }

            return rtrn;
        }
    }
}
