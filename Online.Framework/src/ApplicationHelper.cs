using System.Collections.Generic;
using Cyvelix.Core;

namespace Online.Framework
{
    /// <summary>
    /// Informations about this machine and the Cyvelix installation
    /// </summary>
    public static class ApplicationHelper
    {
        /// <summary>
        /// The names of this machine in upper case, the machine name first
        /// </summary>
        public static IEnumerable<string> LocalhostNames()
        {
            return Cyvelix.Core.Helpers.ApplicationHelper.LocalhostNames();
        }

        /// <summary>
        /// The Cyvelix data folder, or null when the installation doesn't declare it
        /// </summary>
        public static string CyvelixDataPath()
        {
            string path;
            return Juliew.Configuration.ReadDatasPath(out path) ? path : null;
        }

        /// <summary>
        /// The Cyvelix program folder, or null when the installation doesn't declare it
        /// </summary>
        public static string CyvelixPrgPath()
        {
            string path;
            return Juliew.Configuration.ReadPrgPath(out path) ? path : null;
        }
    }
}
