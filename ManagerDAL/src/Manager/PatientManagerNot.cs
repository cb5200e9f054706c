/*
 * Handles two patient lists. Listpatient is loaded by GetAllPatient from the record store opened
 * through PatientBTRModel and searched by name with GetClientByName. The "Not" list is kept in
 * ListPatientNot.json and cached in the static ListpatientNot. GetPatientNot reloads that file
 * into the cache and records read failures in lastReadPatientNotFailed, which SetPatientNot checks
 * before writing. Add, update and delete identify patients by FullName, while IfExist matches on
 * Nom and Prenom.
 */
using Business.Data.BTR;
using Business.Data.Helpers;
using JsonModel;
using Cyvelix.Core.Diagnostic;
using ManagerDAL.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManagerDAL.Manager
{
    public class PatientManagerNot
    {
        /// <summary>
        /// Static and shared by all instances; it stays null until GetAllPatient runs, and
        /// GetClientByName reads it.
        /// </summary>
        public static List<Patient> Listpatient;
        /// <summary>
        /// Cache of the Not list. When the file exists, GetPatientNot returns this same list
        /// object, so callers that add or remove entries change the cache directly.
        /// </summary>
        public static List<Patient> ListpatientNot;
        /// <summary>
        /// Reset at the start of each GetPatientNot call and set only in its catch.
        /// </summary>
        private static bool lastReadPatientNotFailed;
        /// <summary>
        /// Resets Listpatient to empty before opening, so a failed open leaves an empty list. It
        /// returns the open status as text, and the finally block closes the store even when an
        /// exception escapes.
        /// </summary>
        public async System.Threading.Tasks.Task<string> GetAllPatient()
        {
            Listpatient = new List<Patient>();
            PatientBTRModel PatientBTR = new PatientBTRModel();
            try
            {

                PatientBTR.SetConnectionPath(PathManager.PathCyvelix);
                var returnOpen = PatientBTR.Open();
                if (returnOpen == InteropOW_C.StatusBtr.STATUS_OK)
                {
                    int numberOfRecords = PatientBTR.NumberOfRecords;
                    object key = null;
                    // Runs NumberOfRecords times. A step whose NextIndexRecord is not OK is
                    // skipped but still uses up one iteration, as does a record whose conversion
                    // gives null.
                    for (int i = 0; i < numberOfRecords; i++)
                    {
                        if (PatientBTR.NextIndexRecord(ref key) == InteropOW_C.StatusBtr.STATUS_OK)
                        {
                            var client = (Client_M)PatientBTR.GetBTRVRow((uint)key);
                            Business.Data.Helpers.PatientHelper p = (Business.Data.Helpers.PatientHelper)client;
                            if (p != null)
                                Listpatient.Add(ConverterObjBtrieve.ConversionPatientHelperToPatient(p, client.cli.IsSMS));
                           
                          
                        }
                    }
                    return returnOpen.ToString();
                }
                else
                {
                    return returnOpen.ToString();
                }
            }
            finally
            {
                PatientBTR.Close();
            }
        }
        /// <summary>
        /// Case-insensitive substring match on Nom; an empty filter matches every entry. If
        /// GetAllPatient has not run, Listpatient is null and the catch returns an empty list.
        /// errorMessage is always "".
        /// </summary>
        public List<PatientLight> GetClientByName(string filter, out string errorMessage)
        {
            errorMessage = "";
            try
            {
                return Listpatient.FindAll(item => item.Nom.Contains(filter, StringComparison.CurrentCultureIgnoreCase)).ConvertAll(x => new PatientLight(x));
            }
            catch (Exception)
            {
                return new List<PatientLight>();
            }

        }

        /// <summary>
        /// Set un patient indésirable
        /// </summary>
        /// <param name="patient">le patient que l'on souhaite set</param>
        /// <returns></returns>
        public static bool SetPatientNot(JsonModel.Patient patient)
        {
            if (patient == null)
            {
                return false;
            }

            List<JsonModel.Patient> patients = GetPatientNot();
            // After a failed read, patients is a fresh empty list. Writing it out would replace
            // the unreadable file with a list holding only this patient, so the call stops here.
            if (lastReadPatientNotFailed)
            {
                return false;
            }
            // An entry with the same FullName already exists, so nothing is added.
            if (ContainsPerso(patients, patient))
            {
                return false;
            }

            patients.Add(patient);
            try
            {
                System.Runtime.Serialization.Json.DataContractJsonSerializer jsonSerializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(List<JsonModel.Patient>));
                // File.Create truncates the file, and the full list is written back.
                using (System.IO.FileStream patientFileStream = System.IO.File.Create(PathManager.PathDirectoryJSon + "\\ListPatientNot.json"))
                {
                    jsonSerializer.WriteObject(patientFileStream, patients);
                }
                ListpatientNot = patients;
                return true;
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Impossible de modifier la liste des patients indésirables", ex);
                return false;
            }
        }


        /// <summary>
        /// Met a jour le patient indésirable
        /// </summary>
        /// <param name="patient">le patient que l'on souhaite update</param>
        /// <returns></returns>
        public static bool UpdatePatientNot(JsonModel.Patient patient)
        {
            if (patient == null)
            {
                return false;
            }
            // Returns true whenever the FullName is found, whatever DeletePatientNot or
            // SetPatientNot then report. The stored entry with that FullName is replaced by the
            // object passed in.
            if (ContainsPerso(GetPatientNot(), patient))
            {
                if (DeletePatientNot(patient))
                {
                    SetPatientNot(patient);
                }
                return true;
            }
            return false;
        }

        private static bool ContainsPerso(List<JsonModel.Patient> listpatient, JsonModel.Patient patient)
        {
            // Exact, case-sensitive comparison of FullName.
            return listpatient.Find(i => i.FullName == patient.FullName) != null;
        }

        /// <summary>
        /// recupère les patitents indésirables
        /// </summary>
        /// <returns>la liste des patients indésirables</returns>
        public static List<JsonModel.Patient> GetPatientNot()
        {
            lastReadPatientNotFailed = false;
            try
            {
                // With no file, an empty list is returned, and the cache and failure flag are left
                // as they are.
                if (System.IO.File.Exists(PathManager.PathDirectoryJSon + "\\ListPatientNot.json"))
                {
                    if (ListpatientNot == null)
                        ListpatientNot = new List<JsonModel.Patient>();
                    System.Runtime.Serialization.Json.DataContractJsonSerializer jsonSerializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(List<JsonModel.Patient>));
                    using (System.IO.FileStream fileStream = new System.IO.FileStream(PathManager.PathDirectoryJSon + "\\ListPatientNot.json", System.IO.FileMode.OpenOrCreate))
                    {
                        System.IO.StreamReader file = new System.IO.StreamReader(fileStream);
                        System.IO.MemoryStream stream = new System.IO.MemoryStream(System.Text.Encoding.UTF8.GetBytes(file.ReadToEnd()));
                        // The cache is replaced by the file content, and this same object is what
                        // the method returns.
                        ListpatientNot = (List<JsonModel.Patient>)jsonSerializer.ReadObject(stream);
                    }
                    return ListpatientNot;
                }
                else
                {
                    return new List<JsonModel.Patient>();
                }
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Impossible de récupérer la liste des patients indésirables", ex);
                lastReadPatientNotFailed = true;
                return new List<JsonModel.Patient>();
            }
        }

        /// <summary>
        /// détermine si le patient est présent dans la liste des patientNot
        /// </summary>
        /// <param name="Nom">Nom du patient</param>
        /// <param name="Prenom">prenom du patient</param>
        /// <param name="DateDeNaissance">date de naissance du patient</param>
        /// <returns>retourne true si le patient est indésirable</returns>
        public static bool IfExist(string Nom, string Prenom, string DateDeNaissance)
        {

            try
            {
                // The cache is loaded only when null, so later changes to the file are not seen
                // here until another method reloads it.
                if (ListpatientNot == null)
                    ListpatientNot = GetPatientNot();


                foreach (var patient in ListpatientNot)
                {
                    // Both names are uppercased before comparison, e.g. Nom "abc" matches a stored
                    // "ABC". A null name throws, and the catch returns false.
                    if (patient.Nom.ToUpper() == Nom.ToUpper() && patient.Prenom.ToUpper() == Prenom.ToUpper())
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Impossible de déterminer si le patient est existant", ex);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Delete le patient indésirable
        /// </summary>
        /// <param name="patient">le patient que l'on souhaite supprimer de la liste</param>
        /// <returns></returns>
        public static bool DeletePatientNot(JsonModel.Patient patient)
        {
            if (patient == null)
            {
                return false;
            }

            var listPatiento = GetPatientNot();
            // After a failed read, the list is empty, so this check returns false before any
            // write.
            if (!ContainsPerso(listPatiento, patient))
            {
                return false;
            }
            listPatiento = deletePatient(listPatiento, patient);
            try
            {
                System.Runtime.Serialization.Json.DataContractJsonSerializer jsonSerializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(List<JsonModel.Patient>));
                using (System.IO.FileStream patientFileStream = System.IO.File.Create(PathManager.PathDirectoryJSon + "\\ListPatientNot.json"))
                {
                    jsonSerializer.WriteObject(patientFileStream, listPatiento);
                }
                return true;
            }
            catch (Exception ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("Impossible de modifier la liste des patients indésirables", ex);
                return false;
            }
        }

        /// <summary>
        /// Removes the first entry with a matching FullName and returns the same list object. When
        /// no entry matches, Remove(null) simply leaves the list unchanged.
        /// </summary>
        private static List<Patient> deletePatient(List<Patient> listpatient, Patient patient)
        {
            try
            {
                var found = listpatient.Find(i => i.FullName == patient.FullName);
                listpatient.Remove(found);
                return listpatient;
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible de supprimer un patient Not de la liste", ex);
                return listpatient;
            }
        }

        /// <summary>
        /// Returns false for any i.
        /// </summary>
        public static bool PatientIsSMS(int i)
        {
            return false;
        }
    }
}
