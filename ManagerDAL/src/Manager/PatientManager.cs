/*
 * Reads patient records from the Btrieve store under PathManager.PathCyvelix and keeps a separate
 * list of unwanted patients as a JSON file in PathManager.PathDirectoryJSon. GetAllPatient is the
 * only read path into the store, and IfExist and PatientIsSMS each reload the full list and scan
 * it. SetPatientNot and DeletePatientNot each load the JSON list through GetPatientNot and check
 * membership by FullName with ContainsPerso. They then change the list in memory and rewrite the
 * whole file. Most errors are logged through CyvelixLog and become neutral results (0, false or
 * null) instead of exceptions.
 */
using JsonModel;
using Business.Data.Helpers;
using System.IO;
using Cyvelix.Core.Diagnostic;
using System.Runtime.Serialization.Json;
using Business.Data.BTR;
using InteropOW_C;
using System.Collections.Generic;
using System;
using System.Text;
using ManagerDAL.Converters;

namespace ManagerDAL.Manager
{
    public class PatientManager
    {
        /// <summary>
        /// Returns the PatientId of the first patient in record order whose last and first names
        /// both match after ToUpper, so "martin" matches "MARTIN"; 0 means either no match or a
        /// failure, and callers cannot tell the two apart.
        /// </summary>
        public static int IfExist(string Nom, string Prenom, string DateDeNaissance)
        {
            try
            {
                DateTime date;
                DateTime.TryParse(DateDeNaissance, out date);

                // Each call loads every patient from the store before comparing.
                foreach (Patient patient in GetAllPatient())
                {
                    if (patient.Nom.ToUpper() == Nom.ToUpper() && patient.Prenom.ToUpper() == Prenom.ToUpper())
                    {
                        return patient.PatientId;
                    }
                }
            }
            catch (System.Exception ex)
            {
                CyvelixLog.Error("Impossible de déterminer si le patient est existant", ex);
                return 0;
            }
            return 0;
        }


        /// <summary>
        /// Opens the patient file, walks it through its index and converts each readable record
        /// into a Patient. It returns null, not an empty list, when the file cannot be opened, so
        /// callers must handle both.
        /// </summary>
        public static List<Patient> GetAllPatient()
        {
            List<Patient> listpatient = new List<Patient>();
            var patientBtrieve = new PatientBTRModel();
            try
            {
                patientBtrieve.SetConnectionPath(PathManager.PathCyvelix);
                var status = patientBtrieve.Open();
                if (status == StatusBtr.Success)
                {
                    // The loop runs exactly NumberOfRecords times. A step whose NextIndexRecord
                    // fails is skipped but still counts, so that record is left out of the result
                    // and not retried.
                    int totalNumberPatient = patientBtrieve.NumberOfRecords;
                    // Starts null and is passed by ref so NextIndexRecord can advance from the
                    // previous position; its value is then used as the row key for GetBTRVRow.
                    object index = null;


                    for (int i = 0; i < totalNumberPatient; i++)
                    {
                        if (patientBtrieve.NextIndexRecord(ref index) == StatusBtr.Success)
                        {
                            var row = (Client_M)patientBtrieve.GetBTRVRow((uint)index);
                            // Explicit conversion from the raw row; a null result skips the
                            // record. The SMS flag passed to the converter comes from the raw
                            // row's cli part, not from the helper.
                            PatientHelper patientHelper = (PatientHelper)row;
                            if (patientHelper != null) listpatient.Add(ManagerDAL.Converters.ConverterObjBtrieve.ConversionPatientHelperToPatient(patientHelper, row.cli.IsSMS));
                        }
                    }

                    return listpatient;
                }

                return null;
            }
            finally
            {
                // Runs after success, after a failed open and on exceptions alike, so the file is
                // closed before any exception reaches the caller.
                patientBtrieve.Close();
            }
        }


        /// <summary>
        /// Ajout patient à la liste des patients indésirables
        /// </summary>
        public static bool SetPatientNot(Patient patient)
        {
            if (patient == null) return false;

            // Returns false without writing when the patient is null or a patient with the same
            // FullName is already listed, so this path never adds duplicates to the file.
            List<Patient> listpatient = GetPatientNot();

            if (ContainsPerso(listpatient, patient))
                return false;

            listpatient.Add(patient);

            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<Patient>));
                // File.Create truncates the existing file, so the whole list, old entries plus the
                // new one, is written back each time.
                using (FileStream fs = System.IO.File.Create(PathManager.PathDirectoryJSon + "\\ListPatientNot.json"))
                {
                    serializer.WriteObject(fs, listpatient);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                CyvelixLog.Error("Impossible de modifier la liste des patients indésirables", ex);
                return false;
            }
        }


        /// <summary>
        /// Membership is by FullName equality alone, so two distinct Patient objects with the same
        /// FullName count as the same entry.
        /// </summary>
        private static bool ContainsPerso(List<Patient> listpatient, Patient patient)
        {

            Patient patientfind = listpatient.Find(i => i.FullName == patient.FullName);
            if (patientfind != null)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns an empty list when ListPatientNot.json does not exist and null when reading or
        /// deserializing fails, so an absent file and a failure are distinguishable.
        /// </summary>
        public static List<Patient> GetPatientNot()
        {
            try
            {
                if (File.Exists(PathManager.PathDirectoryJSon + "\\ListPatientNot.json"))
                {

                    List<Patient> listpatient = new List<Patient>();

                    DataContractJsonSerializer jsonSerializer = new DataContractJsonSerializer(typeof(List<Patient>));

                    using (FileStream fileStream = new FileStream(PathManager.PathDirectoryJSon + "\\ListPatientNot.json", FileMode.OpenOrCreate))
                    {
                        StreamReader reader = new StreamReader(fileStream);
                        // The file text is read whole and re-encoded as UTF-8 bytes into a memory
                        // stream, which the JSON serializer then reads.
                        MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(reader.ReadToEnd()));


                        listpatient = (List<Patient>)jsonSerializer.ReadObject(ms);
                    }

                    return listpatient;
                }
                else return new List<Patient>();
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Impossible de récupérer la liste des patients indésirables", ex);
                return null;
            }
        }


        /// <summary>
        /// Suppression patient à la liste des patients indésirables
        /// </summary>
        public static bool DeletePatientNot(Patient patient)
        {
            if (patient == null) return false;

            List<Patient> listpatient = GetPatientNot();

            // Returns false and leaves the file untouched when no entry with the same FullName
            // exists.
            if (!ContainsPerso(listpatient, patient))
                return false;

            listpatient = deletePatient(listpatient, patient);

            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(List<Patient>));
                using (FileStream fs = System.IO.File.Create(PathManager.PathDirectoryJSon + "\\ListPatientNot.json"))
                {
                    serializer.WriteObject(fs, listpatient);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                CyvelixLog.Error("Impossible de modifier la liste des patients indésirables", ex);
                return false;
            }
        }


        /// <summary>
        /// Removes only the first entry whose FullName matches and changes the passed list in
        /// place, returning that same list. On an exception the list is returned as it was left.
        /// </summary>
        private static List<Patient> deletePatient(List<Patient> listpatient, Patient patient)
        {
            try
            {
                Patient patientfind = listpatient.Find(i => i.FullName == patient.FullName);

                listpatient.Remove(patientfind);

                return listpatient;
            }
            catch (System.Exception ex)
            {
                CyvelixLog.Error("Impossible de supprimer un patient Not de la liste", ex);
                return listpatient;
            }
        }

        public static bool PatientIsSMS(int i)
        {
            // Id 0 answers false at once without loading the store.
            if (i == 0) return false;

            try
            {
                // Loads every patient to look up one id; the ?. yields null when GetAllPatient
                // returns null. Any exception during the lookup is logged and answered with false.
                var patient = GetAllPatient()?.Find(j => j.PatientId == i);
                if (patient.EstRappelSMS)
                    return true;
            }
            catch (System.Exception ex)
            {
                CyvelixLog.Error("Impossible de déterminer si le patient est existant", ex);
                return false;
            }
            return false;
        }
    }
}
