/*
 * Holds a patient summary built from a Client_M row and decides whether it matches a filter of the
 * same type. All opens the patient file at strConnection, converts every row read in index order,
 * and keeps only the matching ones when a filter is given.
 */
using Business.Data.BTR;
using InteropOW_C;
using System;
using System.Collections.Generic;

namespace Business.Data.Helpers
{
    public class PatientHelper
    {
        public uint PatientId { get; set; }
        public string FirstName { get; set; }
        public string Civ { get; set; }
        public string Name { get; set; }
        public DateTime DOB { get; set; }

        /// <summary>
        /// The first rule that applies decides. An equal PatientId matches outright. Otherwise a
        /// non-empty filter FirstName is a case-insensitive substring test on FirstName, and Name
        /// is then ignored. Otherwise a non-empty filter Name is a substring test on Name.
        /// Otherwise the date parts of DOB are compared, unless the filter DOB is MinValue. For
        /// example, filter FirstName "an" matches "Jeanne" whatever the names. A patient with id 0
        /// matches any filter whose PatientId is left at 0.
        /// </summary>
        public bool IsMatching(PatientHelper info)
        {
            if (info == null)
                return false;

            if (PatientId == info.PatientId )
                return true;

            if (!string.IsNullOrEmpty(info.FirstName))
            {
                return FirstName.IndexOf(info.FirstName, StringComparison.InvariantCultureIgnoreCase) >=0;
            }

            if (!string.IsNullOrEmpty(info.Name))
            {
                return Name.IndexOf(info.Name, StringComparison.InvariantCultureIgnoreCase) >= 0;
            }

            if (info.DOB != DateTime.MinValue && DOB.Date.CompareTo(info.DOB.Date) == 0)
                return true;

                return false;
        }

        public static explicit operator PatientHelper(Client_M clientStruct)
        {
             return new PatientHelper()
             {
                 PatientId = clientStruct.cliIndx.Patient.numero,
                 FirstName = clientStruct.cliIndx.Patient.prenom,
                 Name = clientStruct.cliIndx.Patient.nom,
                 Civ = clientStruct.cliIndx.Patient.civil,
                 DOB = clientStruct.cli.DateNaissance != null ? clientStruct.cli.DateNaissance.Value : DateTime.MinValue
             };

        }

        /// <summary>
        /// Returns null when the open fails. Exceptions from reading are not caught here, but the
        /// finally block still closes the model. Rows that do not read back ALL_RIGHT are skipped.
        /// </summary>
        public static List<PatientHelper> All(string strConnection, PatientHelper filterWith )
        {
            List<PatientHelper> list = null;
            PatientBTRModel m_pClientsModel = new PatientBTRModel();

            try
            {
                m_pClientsModel.SetConnectionPath(strConnection);
                if (m_pClientsModel.Open() == StatusBtr.ALL_RIGHT)
                {
                    list = new List<PatientHelper>();

                    int i;
                    int NumberOfRecords = m_pClientsModel.NumberOfRecords;
                    object index = null;
                    for (i = 0; i < NumberOfRecords; i++)
                    {
                        StatusBtr returnFromBtr = m_pClientsModel.NextIndexRecord(ref index);

                        if (returnFromBtr == StatusBtr.ALL_RIGHT)
                        {
                            // index must hold a boxed uint, or this unboxing cast throws.
                            Client_M row = (Client_M)m_pClientsModel.GetBTRVRow((uint)index);
                            PatientHelper info = (PatientHelper)row;

                            if (info != null)
                                list.Add(info);
                        }
                    }

                    if (filterWith != null )
                        return list.FindAll(p => p.IsMatching(filterWith));

                    return list;
                }
            }
            finally
            {
                m_pClientsModel.Close();
            }

            return null;
        }
    }
}
