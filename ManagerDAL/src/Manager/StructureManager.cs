/*
 * Keeps the practice's site structure in a Structure.json cache in PathManager.PathDirectoryJSon.
 * getStructureJSON reads the cache when it exists. Otherwise it fetches the structure from the
 * server for the cabinet id and writes it through saveStructureJSON, so later calls read the file.
 */
namespace ManagerDAL.Manager
{
    using System;
    using System.IO;
    using System.Runtime.Serialization.Json;
    using System.Text;
    using Cyvelix.Core.Diagnostic;
    using JsonModel;

    public class StructureManager
    {
        /// <summary>
        /// Returns null when reading, fetching or parsing throws. A null server result is returned
        /// without being cached, so the next call asks the server again.
        /// </summary>
        public static JsonModel.UploadStructure getStructureJSON()
        {
            try
            {
                JsonModel.UploadStructure structure;
                if (File.Exists(PathManager.PathDirectoryJSon + "\\Structure.json"))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(JsonModel.UploadStructure));

                    // The file is opened with OpenOrCreate, but the existence check above means an
                    // existing file is what gets read here.
                    using (FileStream opensJsonFile = new FileStream(PathManager.PathDirectoryJSon + "\\Structure.json", FileMode.OpenOrCreate))
                    {
                        StreamReader reader = new StreamReader(opensJsonFile);
                        MemoryStream ms1 = new MemoryStream(Encoding.UTF8.GetBytes(reader.ReadToEnd()));
                        structure = (JsonModel.UploadStructure)serializer.ReadObject(ms1);
                        return structure;
                    }
                    
                }
                else
                {
                    CyvelixLog.Info("Récupération des informations du site");
                    //récupérer les informations de la structure depuis le serveur
                    structure = RequestHelper.getStructureSite(CabinetManager.GetIdCabinet());
                    if(structure != null)
                        saveStructureJSON(structure);
                    return structure;
                }
            }catch(Exception ex)
            {
                CyvelixLog.Error("Impossible de récupérer les informations du cabinet à partir du fichier JSON", ex);
                return null;
            }
        }

        /// <summary>
        /// Overwrites the cache file, and a failure is logged and gives false.
        /// </summary>
        public static bool saveStructureJSON(JsonModel.UploadStructure structure)
        {
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(JsonModel.UploadStructure));

                using (FileStream opensJsonFile = File.Create(PathManager.PathDirectoryJSon + "\\Structure.json"))
                {
                    serializer.WriteObject(opensJsonFile, structure);
                }
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible de sauvegarder la liste des bookings", ex);
                return false;
            }

            return true;
        }
    }
}
