using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace Cyvelix.Core.Helpers
{
    /// <summary>
    /// Informations about the machine and the user running the program
    /// </summary>
    public static class ApplicationHelper
    {
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        /// <summary>
        /// true when the string holds digits only
        /// </summary>
        public static bool IsDigitsOnly(string str)
        {
            return str != null && str.All(c => c >= '0' && c <= '9');
        }

        /// <summary>
        /// true when the current user is an administrator
        /// </summary>
        public static bool IsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// The network path of a path on a mapped drive, the path itself otherwise
        /// </summary>
        public static string GetNetworkPathFromDrive(string path)
        {
            if (string.IsNullOrEmpty(path) || path.Length < 2 || path[1] != ':')
                return path;
            try
            {
                var remote = new StringBuilder(1024);
                int length = remote.Capacity;
                if (WNetGetConnection(path.Substring(0, 2), remote, ref length) == 0)
                    return remote.ToString().TrimEnd('\\') + path.Substring(2);
            }
            catch (Exception)
            {
                // no network drives on this system
            }
            return path;
        }

        /// <summary>
        /// The names of this machine in upper case, the machine name first, then its addresses
        /// </summary>
        public static IEnumerable<string> LocalhostNames()
        {
            var names = new List<string> { Environment.MachineName.ToUpper() };
            try
            {
                string host = Dns.GetHostName();
                names.Add(host.ToUpper());
                IPHostEntry entry = Dns.GetHostEntry(host);
                names.Add(entry.HostName.ToUpper());
                names.AddRange(entry.AddressList.Where(a => a.AddressFamily == AddressFamily.InterNetwork).Select(a => a.ToString()));
            }
            catch (Exception)
            {
                // name resolution unavailable: the machine name stays
            }
            return names.Distinct().ToList();
        }
    }
}
