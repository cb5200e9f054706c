/*
 * Keeps per-practitioner appointment options as one JSON list in optionsRdv.json under
 * PathManager.PathDirectoryJSon, read and written with DataContractJsonSerializer; SETTINGS is an
 * alias for JsonModel.OptionsRdv. ReadAllOptions loads the whole list. GetOptions picks one entry
 * by id, and GetAllOptions returns them all. SaveOptions replaces the entry with the same
 * IdPraticien and rewrites the entire file. Nothing is cached, so every call reads the file again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using SETTINGS = JsonModel.OptionsRdv;

namespace ManagerDAL.Manager
{
    public  class OptionsManager
    {
        /// <summary>
        /// Matches IdPraticien against idCabinet.ToString(), e.g. 0 becomes "0", and returns the
        /// first match. With no match, it returns unsaved defaults that carry the requested id. If
        /// reading fails, it returns defaults with IdPraticien "1" whatever id was asked for.
        /// </summary>
        public static SETTINGS GetOptions(int idCabinet)
        {
            Cyvelix.Core.Diagnostic.CyvelixLog.Info("Récupérer les options du praticien à partir du fichier JSON");
            List<SETTINGS> options = new List<SETTINGS>();
            try
            {
                options = ReadAllOptions();

                var patients = options.Find(i => i.IdPraticien == idCabinet.ToString());
                if (patients == null)
                {
                    patients = new SETTINGS();
                    patients.IdPraticien = idCabinet.ToString();
                    patients.IsNewPatient = false;
                    patients.IdFauteuil = 1;
                }
                return patients;
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Impossible de récupérer les options Rdv à partir du fichier JSON", ex);
                return new SETTINGS { IdPraticien = "1", IsNewPatient = false, IdFauteuil = 1, IsRappelPraticien = false };
            }
        }



        /// <summary>
        /// If reading fails, the catch returns the empty list created before the try, because the
        /// assignment never happened.
        /// </summary>
        public static List<JsonModel.OptionsRdv> GetAllOptions()
        {
            Cyvelix.Core.Diagnostic.CyvelixLog.Info("Récupérer les options du praticien à partir du fichier JSON");
            List<SETTINGS> options = new List<SETTINGS>();
            try
            {
                options = ReadAllOptions();

                return options;
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Impossible de récupérer les options Rdv à partir du fichier JSON", ex);
                return options;
            }
        }

        /// <summary>
        /// Returns every stored entry; a missing file gives an empty list and a read error is thrown.
        /// </summary>
        private static List<SETTINGS> ReadAllOptions()
        {
            List<SETTINGS> options = new List<SETTINGS>();
            if (File.Exists(PathManager.PathDirectoryJSon + "\\optionsRdv.json"))
            {
                // The file is read as text and re-encoded as UTF-8 into a MemoryStream for the
                // serializer. An empty or non-list JSON file throws from ReadObject.
                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(List<SETTINGS>));
                using (FileStream fileStream = new FileStream(PathManager.PathDirectoryJSon + "\\optionsRdv.json", FileMode.OpenOrCreate))
                {
                    StreamReader file = new StreamReader(fileStream);
                    MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(file.ReadToEnd()));
                    options = (List<SETTINGS>)jsonSerializer.ReadObject(stream);
                }
            }
            return options;
        }

        /// <summary>
        /// Works as read, modify, write. If the current file cannot be read, the catch returns
        /// false and the file is not rewritten.
        /// </summary>
        public static bool SaveOptions(JsonModel.OptionsRdv options)
        {
            if (options == null)
            {
                return false;
            }

            try
            {
                var setting = ReadAllOptions();
                // Only the first entry with the same id is removed, so any further duplicates
                // remain. The new entry is appended, so an updated entry moves to the end of the
                // file.
                var option = setting?.Find(i => i.IdPraticien == options.IdPraticien.ToString());
                if (option != null)
                {
                    setting.Remove(option);
                }
                setting.Add(options);
                DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(List<SETTINGS>));
                // File.Create truncates any existing file, and the whole list is then written
                // back.
                using (FileStream patientFileStream = File.Create(PathManager.PathDirectoryJSon + "\\optionsRdv.json"))
                {
                    jsonSerializer.WriteObject(patientFileStream, setting);
                }
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Inpossible de recupérer les informations du cabinet", ex);
                return false;
            }
            return true;
        }
    }
}
