/*
 * Reads the btrQuestMed records of one patient from the Btrieve file FILE_QMEDICAL_DAT and
 * converts each one into a QMedicalV3. Writes through the generic repository interface are
 * rejected. GetQmPatient hands off to a private reader that opens the file and positions on key 1
 * at the patient. The reader then walks forward with GetNext while the client field still matches,
 * and closes the file.
 */
using System;
using System.Collections.Generic;
using BtrNetDAL.Logging;
using BtrNetLib;
using BtrNetLib.Btrieve;
using BtrNetLib.Converter;
using BtrNetLib.Interop;
using BtrNetModel.EntitiesV3;
using btrQuestMed = BtrNetLib.Interop.InteropBtrieve.btrQuestMed;
using BtrNetDAL.Interfaces;

namespace BtrNetDAL.Repository
{
    public class QMedicalRepository : IGenericDataRepository<QMedicalV3>
    {
        private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

        #region Interface IGenericDataRepository

        /// <summary>
        /// Add, Remove and Update all throw NotSupportedException, so callers can only read through
        /// this repository.
        /// </summary>
        public bool Add(QMedicalV3 item)
        {
            throw new NotSupportedException();
        }

        public bool Remove(QMedicalV3 item)
        {
            throw new NotSupportedException();
        }

        public bool Update(QMedicalV3 item)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Membres publics

        public List<QMedicalV3> GetQmPatient(int idPatient)
        {
            return getQmPatient(idPatient);
        }
        #endregion

        #region Membres privés

        /// <summary>
        /// Returns an empty list when the patient has no records, but null when the file cannot be
        /// opened or an exception is raised, so callers must test for null separately from empty.
        /// </summary>
        private List<QMedicalV3> getQmPatient(int idPatient)
        {
            List<QMedicalV3> ret = new List<QMedicalV3>();
            try
            {
                BtrErrorEnum error = BtrErrorEnum.Success;
                btrQuestMed donneesQMedical = new btrQuestMed();

                // Ouverture fichier QuestMedData
                BtrFileBase<btrQuestMed> btrFile = new BtrFileBase<btrQuestMed>(BtrNetDALManager.FILE_QMEDICAL_DAT);
                if (btrFile.Open(0) != (short)BtrErrorEnum.Success)
                {
                    Logger.Error($"Erreur Open file:{BtrNetDALManager.FILE_QMEDICAL_DAT}");
                    return null;
                }
                var noPlace = 0;
                // GetGreater on key 1 with the patient id and noPlace 0 lands on the first key
                // above that pair. If it fails, nothing is read and the empty list is returned.
                error = btrFile.Index(BtrOperationEnum.GetGreater, 1, ref donneesQMedical, idPatient, noPlace);
                if (error == BtrErrorEnum.Success)
                {
                    do
                    {
                        if ((error == BtrErrorEnum.Success) && (donneesQMedical.client == idPatient))
                        {
                            QMedicalV3 qm = BtrHelper.ConversionBtrToNet<btrQuestMed, QMedicalV3>(donneesQMedical);
                            ret.Add(qm);
                            // noPlace keeps the date of the last matching record and is passed to
                            // each following GetNext call.
                            noPlace = donneesQMedical.date;
                        }

                        // The loop ends at the first record of another client or on any
                        // non-success status, such as reaching the end of the file.
                        error = btrFile.Index(BtrOperationEnum.GetNext, 1, ref donneesQMedical, idPatient, noPlace);
                    } while ((error == BtrErrorEnum.Success) && (donneesQMedical.client == idPatient));
                }

                btrFile.Close();
                return ret;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Erreur sur getQmPatient", ex);
                return null;
            }
        }

        #endregion
    }
}
