using Cyvelix.Core.Diagnostic;
using Microsoft.Win32;
using System;

namespace ManagerDAL
{
   /// <summary>
   /// manager pour la gestion des chemins, c'est un point central de tous les chemins
   /// </summary>
    public static class PathManager
    {
        public static string PathCyvelix
        { get
            {
                return GetPathManager();
            } }

        /// <summary>
        /// Read on each access of PathCyvelix, with the same registry view choice as
        /// BootManager.IsServer.
        /// </summary>
        private static string GetPathManager()
        {
            string path;
            if (DependManager.IsX64())
            {
           path = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Cyvelix\\Cyvelix", "Datas", @"C:\juliew\datas\"); 
            }
            else
            {
                path = (string)Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Cyvelix\\Cyvelix", "Datas", @"C:\juliew\datas\");
            }
            // GetValue returns null when the key itself is missing; the default only covers a
            // missing value.
            if(path==null)
            {
              
                path = @"C:\juliew\datas\";
            }
            return path;
        }
        /// <summary>
        /// These fields are computed once at type load, so a later registry change is not seen
        /// until restart. The registry default already ends with a backslash, so the joined paths
        /// contain a double backslash.
        /// </summary>
        public static string PathJSon = PathCyvelix + "\\CyvelixRdv\\root.json";

       

        
        public static string PathDirectoryJSon = PathCyvelix + "\\CyvelixRdv\\";
        public static  string PathDirectoryJSonOld = PathCyvelix + "\\CyvelixRdvOld\\";

        public static string PathDirectoryLocalData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

    }
}
