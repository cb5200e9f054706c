using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace Business.Data.Sync.Helpers.Security
{
    /// <summary>
    /// This machine's fingerprint, registered on the platform as the practice's only sync server
    /// (LogApiSyncHelper). NewKindValue is the current form; Value the former one, only recognised
    /// so that a registration made with it is replaced.
    /// </summary>
    public static class FingerPrint
    {
        /// <summary>Former form: MD5 of the machine name.</summary>
        public static string Value()
        {
            return Hash(MD5.Create(), Environment.MachineName);
        }

        /// <summary>Current form: SHA-256 of the machine name and the physical addresses of its
        /// network interfaces, in a fixed order.</summary>
        public static string NewKindValue()
        {
            var macs = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(m => m.Length > 0)
                .OrderBy(m => m, StringComparer.Ordinal);
            return Hash(SHA256.Create(), Environment.MachineName + "|" + string.Join("|", macs));
        }

        private static string Hash(HashAlgorithm algorithm, string text)
        {
            using (algorithm)
                return string.Concat(algorithm.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
        }
    }
}
