using System;
using System.Reflection;

namespace ManagerDAL
{
    /// <summary>
    /// The version of the running interface against the one recorded in the registry ("Version") when its
    /// update notice was last read.
    /// </summary>
    public static class UpdateManager
    {
        public static Version VersionCurrent
        {
            get { return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version; }
        }

        /// <summary>
        /// True while the recorded version is not the running one.
        /// </summary>
        public static bool IsNewVersion()
        {
            return RegistreManager.GetValueInRegedit("Version") != VersionCurrent.ToString();
        }

        public static void SetVersionInRegedit(string version)
        {
            RegistreManager.SetValueInRegedit("Version", version);
        }
    }
}
