/*
 * Reads and writes the practice details, held as a JsonModel.Info. They live in Cabinet.json in
 * the JSON directory, with a fallback to data loaded from the practice folder through
 * ConstHelper.GetCabinet. GetInfoCabinetinJson is the main reader: it prefers Cabinet.json and
 * otherwise calls GetInfoCabinet. Both SaveInfoCabinet overloads overwrite Cabinet.json in full;
 * the first rebuilds the record from the practice folder, and the second writes the object it is
 * given. Failures are logged and reported as null or false rather than thrown.
 */
using Business.Data.Helpers;
using JsonModel;
using Cyvelix.Core.Diagnostic;
using System;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace ManagerDAL.Manager
{
    public class CabinetManager
    {

        /// <summary>
        /// Returns null when the root id cannot be read.
        /// </summary>
        public static string GetIdCabinet()
        {
            try
            {
                // Any exception from the root lookup becomes null, and callers such as
                // NotifyAppointement pass that null on as the practice id.
                return RootManager.GetIDCabinet();

            }
            catch (Exception ex)
            {

                CyvelixLog.Error("Impossible de récupérer l'identifiant du cabinet", ex);
                return null;
            }
        }
        /// <summary>
        /// Replaces the loaded name with the one passed in; returns null on failure.
        /// </summary>
        public static JsonModel.Info GetInfoCabinet(string nameCabinet)
        {
            Info CabinetInfo;
            try
            {


                CabinetInfo = ManagerDAL.Helpers.ConstHelper.GetCabinet(PathManager.PathCyvelix);

                // The caller's name always replaces the loaded one; GetInfoCabinetinJson passes an
                // empty string here.
                CabinetInfo.name = nameCabinet;



            }
            catch (Exception ex)
            {

                CyvelixLog.Error("Inpossible de recupérer les informations du cabinet sur le chemin :" + PathManager.PathCyvelix, ex);

                return null;
            }

            return CabinetInfo;
        }
        /// <summary>
        /// The country code is applied only when a website is also given.
        /// </summary>
        public static bool SaveInfoCabinet(string nameCabinet, JsonModel.Olbwebsite paramWebsite = null, string countryCode = "FR")
        {
            Info CabinetInfo;
            try
            {
                // The record is rebuilt from the practice folder, not from the current
                // Cabinet.json. Only what GetInfoCabinet returns, plus the website and country
                // code, gets written.
                CabinetInfo = GetInfoCabinet(nameCabinet);
                if (CabinetInfo == null)
                {
                    return false;
                }

                if (paramWebsite != null)
                {
                    CabinetInfo.countryCode = countryCode;
                    CabinetInfo.olbwebsite = paramWebsite;
                }


                DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(JsonModel.Info));

                // File.Create truncates the existing Cabinet.json before the new record is
                // written.
                using (FileStream fileStream = File.Create(PathManager.PathDirectoryJSon + "\\Cabinet.json"))
                {
                    js.WriteObject(fileStream, CabinetInfo);
                }
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Inpossible de recupérer les informations du cabinet", ex);
                return false;
            }
            return true;
        }
        public static bool SaveInfoCabinet(string nameCabinet, JsonModel.Info info)
        {

            try
            {



                DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(JsonModel.Info));

                using (FileStream fileStream = File.Create(PathManager.PathDirectoryJSon + "\\Cabinet.json"))
                {
                    js.WriteObject(fileStream, info);
                }
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Inpossible de recupérer les informations du cabinet", ex);
                return false;
            }
            return true;
        }

        public static bool SetMailCabinet(string MailCabinet)
        {

            try
            {
                // If this returns null, the next line throws and the catch returns false.
                JsonModel.Info info = GetInfoCabinetinJson();
                info.email = MailCabinet;
                // The return value of the save is ignored, so this method returns true even when
                // the write fails.
                SaveInfoCabinet(info.name, info);
                return true;
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible de sauvegarder l'email du cabinet", ex);
                return false;
            }
        }

        /// <summary>
        /// Falls back to reading from the practice folder, with an empty name, when Cabinet.json is
        /// absent.
        /// </summary>
        public static JsonModel.Info GetInfoCabinetinJson()
        {
            Info CabinetInfo = null;

            try
            {
                if (File.Exists(PathManager.PathDirectoryJSon + "\\Cabinet.json"))
                {

                    DataContractJsonSerializer js = new DataContractJsonSerializer(typeof(Info));

                    using (FileStream fileStream = new FileStream(PathManager.PathDirectoryJSon + "\\Cabinet.json", FileMode.OpenOrCreate))
                    {
                        StreamReader reader = new StreamReader(fileStream);
                        MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(reader.ReadToEnd()));
                        CabinetInfo = (Info)js.ReadObject(ms);


                    }
                }
                // This is reached with null both when the file is absent and when its content
                // deserializes to null. A read that throws skips this fallback and returns null
                // from the catch.
                if (CabinetInfo == null)
                {
                    return GetInfoCabinet("");
                }
                return CabinetInfo;
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible de récupérer les informations du cabinet à partir du fichier JSON", ex);
                return null;
            }

        }

       
    }
}
