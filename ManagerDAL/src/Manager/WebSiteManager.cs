/*
 * Loads and saves the Olbwebsite settings as Olbwebsite.json in PathManager.PathDirectoryJSon,
 * with DataContractJsonSerializer in both directions.
 */
namespace ManagerDAL.Manager
{
    using System;
    using System.IO;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using Cyvelix.Core.Diagnostic;
    using JsonModel;

    public class WebSiteManager
    {
        /// <summary>
        /// Starts from a default Olbwebsite and keeps it when the file is missing or cannot be read
        /// or parsed; a read or parse error is also logged. In those cases callers get a default
        /// object instead of null.
        /// </summary>
        public static Olbwebsite getWebsite()
        {
            var website = new Olbwebsite();
            if (File.Exists(PathManager.PathDirectoryJSon + "\\Olbwebsite.json"))
            {

                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Olbwebsite));
                try
                {
                    using (FileStream opensJsonFile = new FileStream(PathManager.PathDirectoryJSon + "\\Olbwebsite.json", FileMode.OpenOrCreate))
                    {
                        StreamReader reader = new StreamReader(opensJsonFile);
                        MemoryStream ms1 = new MemoryStream(Encoding.UTF8.GetBytes(reader.ReadToEnd()));
                        website = (Olbwebsite)ser.ReadObject(ms1);
                    }
                }catch(Exception ex)
                {
                    CyvelixLog.Error("Erreur d'accés au fichier ", ex);
                }
            }
            return website;
        }

        /// <summary>
        /// A null website returns false without touching the file. Otherwise the file is
        /// overwritten, and any write failure is logged and gives false.
        /// </summary>
        public static bool SaveWebsite(Olbwebsite website)
        {
            try
            {
                if (website == null)
                    return false;
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(Olbwebsite));
                using (FileStream newJsonFile = File.Create(PathManager.PathDirectoryJSon + "\\Olbwebsite.json"))
                {
                    ser.WriteObject(newJsonFile, website);
                }
                return true;
            }catch(Exception ex)
            {
                CyvelixLog.Error("Impossible d'enregistre les paramètres du site", ex);
                return false;
            }
        }
    }
}
