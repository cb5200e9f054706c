/*
 * Stores care records split across two Btrieve files. The main part (Soin1V3 and btrSoinsData)
 * lives in FILE_SOINS_DAT, and the extra data (Soin2V3 and btrSoins2Data) lives in
 * FILE_SOINS2_DAT; the two are linked by care date and care number. Building the repository checks
 * the main file's specification and adds key 2, made of three segments, when it is missing;
 * reading, updating and deleting main records search on that key by client, date and number.
 * Adding numbers the new care after the last one on the same date, inserts it, then writes the
 * extra data under that number. Each private operation opens and closes its own file, and the
 * write helpers report failures by throwing.
 */
using System;
using System.Collections.Generic;
using BtrNetDAL.BtrNetException;
using BtrNetDAL.Logging;
using BtrNetLib;
using BtrNetLib.Btrieve;
using BtrNetLib.Converter;
using BtrNetLib.Interop;
using BtrNetModel.EntitiesV3;
using btrFileSpec = BtrNetLib.Interop.InteropBtrieve.btrFileSpec;
using btrKey = BtrNetLib.Interop.InteropBtrieve.btrKey;
using btrSoinsData = BtrNetLib.Interop.InteropBtrieve.btrSoinsData;
using btrSoins2Data = BtrNetLib.Interop.InteropBtrieve.btrSoins2Data;
using BtrNetDAL.Interfaces;

namespace BtrNetDAL.Repository
{
    public class SoinRepository : IGenericDataRepository<SoinV3>
    {
        private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

        #region constructeur

        /// <summary>
        /// Only code in the same assembly can build an instance. Each construction reruns the index
        /// check and ignores its result, so a failed creation shows only in the log.
        /// </summary>
        internal SoinRepository()
        {
            // Ajout de l'index maitre dans le fichier Soins.dat
            createIndexSoin();
        }
        /// <summary>
        /// Returns null rather than an empty list when the file cannot be opened or an exception
        /// occurs.
        /// </summary>
        public List<SoinV3> GetSoinsByPatientId(uint idPatient)
        {
            return getSoinsByPatientID(idPatient);
        }
        /// <summary>
        /// Nothing is caught here, so conversion, open, numbering and insert failures reach the
        /// caller as exceptions. True is returned once both files have been written.
        /// </summary>
        public bool Add(SoinV3 item)
        {
            return addSoin(item);
        }

        /// <summary>
        /// A failure on the main file returns false at once and leaves the Soins2 record untouched.
        /// A failure on the second file also yields false, but by then the main record is already
        /// deleted. Only BtrNetException.BtrNetException is caught; other exception types
        /// propagate.
        /// </summary>
        public bool Remove(SoinV3 item)
        {
            bool ret = true;
            try
            {
                removeSoin(item);
            }
            catch (BtrNetException.BtrNetException e)
            {
                Logger.ErrorException(e.Message, e);
                ret = false;
                return ret;
            }
            try
            {
                removeSoin2(item);
            }
            catch (BtrNetException.BtrNetException e)
            {
                Logger.ErrorException(e.Message, e);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Unlike Remove, both files are attempted even when the first fails, so one may be updated
        /// while the other is not. Any caught failure yields false.
        /// </summary>
        public bool Update(SoinV3 item)
        {
            bool ret = true;
            try
            {
                updateSoin(item);
            }
            catch (BtrNetException.BtrNetException e)
            {
                Logger.ErrorException(e.Message, e);
                ret = false;
            }
            try
            {
                updateSoin2(item);
            }
            catch (BtrNetException.BtrNetException e)
            {
                Logger.ErrorException(e.Message, e);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Counts the records of the main care file through BtrNetManager, without opening it
        /// through this class.
        /// </summary>
        public int GetNumberRecords()
        {
            return BtrNetManager.GetNumberRecords(BtrNetDALManager.FILE_SOINS_DAT);
        }

        #endregion

        #region Méthodes privées

        /// <summary>
        /// Returns true when the file opened and its specification was read, whether the index
        /// already existed or was just created. The outcome of CreateIndex is only logged and does
        /// not change the returned value.
        /// </summary>
        private bool createIndexSoin()
        {
            btrFileSpec btrFileSpec = new btrFileSpec();

            BtrFileBase<btrFileSpec> btrFile = new BtrFileBase<btrFileSpec>(BtrNetDALManager.FILE_SOINS_DAT);
            short status = btrFile.Open(0);
            if (status == (short)BtrErrorEnum.Success)
            {
                // GetFileSpecification fills btrFileSpec with the file's key descriptors. A NumKey
                // of 2 in arKeys[4] is taken as the sign that key 2 is already defined.
                if (btrFile.Index(BtrOperationEnum.GetFileSpecification, ref btrFileSpec) != BtrErrorEnum.Success)
                {
                    status = -1;
                }
                else
                {
                    if (btrFileSpec.arKeys[4].NumKey == 2)
                    {
                        Logger.Info("Le nouvel index existe deja.");
                    }
                    else
                    {
                        Logger.Info("Absence du nouvel index.");
                        // Creation du nouvel index
                        btrKey[] allKeys = new btrKey[3];
                        // Key 2 is built from three 4-byte segments at positions 7, 11 and 91, all
                        // tagged NumKey 2 so they form one key. The last segment's IndexFlag
                        // differs from the first two. Reads on this key pass client, date and care
                        // number in that order.
                        allKeys[0].Position = 7;
                        allKeys[0].Length = 4;
                        allKeys[0].Type = 14;
                        allKeys[0].IndexFlag = 279;
                        allKeys[0].NumKey = 2;
                        allKeys[1].Position = 11;
                        allKeys[1].Length = 4;
                        allKeys[1].Type = 14;
                        allKeys[1].IndexFlag = 279;
                        allKeys[1].NumKey = 2;
                        allKeys[2].Position = 91;
                        allKeys[2].Length = 4;
                        allKeys[2].Type = 14;
                        allKeys[2].IndexFlag = 263;	// Segment NoMedecin
                        allKeys[2].NumKey = 2;
                        BtrErrorEnum btrStatus = btrFile.CreateIndex(allKeys);
                        if (btrStatus != BtrErrorEnum.Success)
                            Logger.Error($"Creation de l'index à échouée, erreur: {btrStatus}");
                        else
                            Logger.Info("Creation de l'index réussie.");
                    }

                    btrFile.Close();
                }
            }
            return status == (short)BtrErrorEnum.Success;
        }

        /// <summary>
        /// Collects every care of one patient by stepping through key 2, and attaches to each the
        /// matching extra data read from the second file.
        /// </summary>
        private List<SoinV3> getSoinsByPatientID(uint idPatient)
        {
            List<SoinV3> ret = new List<SoinV3>();
            try
            {
                BtrErrorEnum error = BtrErrorEnum.Success;
                btrSoinsData donneesSoin = new btrSoinsData();

                // Ouverture fichier SoinsData
                BtrFileBase<btrSoinsData> btrFile = new BtrFileBase<btrSoinsData>(BtrNetDALManager.FILE_SOINS_DAT);
                if (btrFile.Open(0) != (short)BtrErrorEnum.Success)
                {
                    Logger.Error($"Erreur Open file:{BtrNetDALManager.FILE_SOINS_DAT}");
                    return null;
                }

                do
                {
                    // Each pass calls GetGreater with the patient id plus the date and number of
                    // the record read on the previous pass, so the search resumes just past that
                    // record. On the first pass those two fields come from a freshly built
                    // btrSoinsData. Example: after reading (patient 12, date D, care 3), the next
                    // call returns the first key above (12, D, 3).
                    error = btrFile.Index(BtrOperationEnum.GetGreater, 2, ref donneesSoin, idPatient, donneesSoin.date, donneesSoin.numSoin);
                    if (error == BtrErrorEnum.Success && donneesSoin.client == idPatient)
                    {
                        // ecriture dans la liste
                        SoinV3 soin = new SoinV3();
                        soin.Soin1 = BtrHelper.ConversionBtrToNet<btrSoinsData, Soin1V3>(donneesSoin);
                        // When conversion yields null, no extra data is fetched, but the SoinV3 is
                        // still added with a null Soin1.
                        if (soin.Soin1 != null)
                        {
                            // Every matching care opens and closes FILE_SOINS2_DAT once more
                            // through getSoin2.
                            soin.Soin2 = getSoin2(soin.Soin1.DateDuSoin, soin.Soin1.NumeroSoin);
                        }
                        ret.Add(soin);
                    }
                } while ((error == BtrErrorEnum.Success) && (donneesSoin.client == idPatient));

                btrFile.Close();
                return ret;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Erreur sur getSoinsByPatientID", ex);
                return null;
            }
        }

        /// <summary>
        /// Searches the second file on key 0 by care date and care number, and returns the
        /// conversion of whatever the buffer holds after that GetEqual. It returns null when the
        /// file cannot be opened or an exception is thrown.
        /// </summary>
        private Soin2V3 getSoin2(DateTime dateSoin, uint numSoin)
        {
            try
            {
                btrSoins2Data donnee = new btrSoins2Data();

                BtrFileBase<btrSoins2Data> btrFile = new BtrFileBase<btrSoins2Data>(BtrNetDALManager.FILE_SOINS2_DAT);
                if (btrFile.Open(0) != (short)BtrErrorEnum.Success)
                {
                    Logger.Error($"Erreur Open file:{BtrNetDALManager.FILE_SOINS2_DAT}");
                    return null;
                }
                btrFile.Index(BtrOperationEnum.GetEqual, 0, ref donnee, dateSoin, numSoin);
                btrFile.Close();
                return BtrHelper.ConversionBtrToNet<btrSoins2Data, Soin2V3>(donnee);
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Erreur sur getSoin2", ex);
                return null;
            }
        }

        /// <summary>
        /// Numbers and inserts the main record, then stores the extra data. A failure at any step
        /// closes the file if it was opened and throws, leaving records already written in place.
        /// </summary>
        private bool addSoin(SoinV3 soin)
        {
            BtrErrorEnum btrErrorEnum = BtrErrorEnum.Success;
            // Conversion en Btrieve
            btrSoinsData donnee = BtrHelper.ConversionNetToBtr<Soin1V3, btrSoinsData>(soin.Soin1);
            // A converted record whose client field renders as an empty string raises
            // ConversionNetToBtrException before any file is opened.
            if (string.IsNullOrEmpty(donnee.client.ToString()))
            {
                Logger.Error("Erreur sur addSoin: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur addSoin: echec ConversionNetToBtr");
            }

            BtrFileBase<btrSoinsData> btrFile = new BtrFileBase<btrSoinsData>(BtrNetDALManager.FILE_SOINS_DAT);
            short returnStatus = btrFile.Open(0);
            if (returnStatus != (short)BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur addSoin: Open file {BtrNetDALManager.FILE_SOINS_DAT}");
                // The raw open status is cast to BtrErrorEnum so that GetBtrNetException can
                // choose the exception to throw.
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)returnStatus, $"Erreur addSoin: Open file {BtrNetDALManager.FILE_SOINS_DAT}");
            }
            // Rechercher le dernier soin pour la numerotation du nouveau soin
            btrSoinsData soinTemp = new btrSoinsData();
            soinTemp.date = donnee.date;
            // Pairing the care's date with UInt16.MaxValue makes GetLessEqual on key 1 land on the
            // highest-numbered care of that date, or, if that date has none, on the last key
            // before it.
            soinTemp.numSoin = UInt16.MaxValue;
            btrErrorEnum = btrFile.Index(BtrOperationEnum.GetLessEqual, 1, ref soinTemp, soinTemp.date, soinTemp.numSoin);
            // When no key lies at or below the probe, this is the first care at or before that
            // date, so it gets number 0 and the flow continues as a success.
            if (btrErrorEnum == BtrErrorEnum.SpecifiedKeyNotFound || btrErrorEnum == BtrErrorEnum.EndOfFile)
            {
                donnee.numSoin = 0;
                btrErrorEnum = BtrErrorEnum.Success;
            }
            else if (btrErrorEnum != BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur addSoin: erreur lecture dernier numero de soin à la date {donnee.date} : {btrErrorEnum}");
                btrFile.Close();
                throw BtrNetDALManager.GetBtrNetException(btrErrorEnum, $"Erreur addSoin: erreur lecture dernier numero de soin à la date {donnee.date} : {btrErrorEnum}");
            }
            else
            {
                // NumerateSoin
                if (donnee.date != soinTemp.date)
                {
                    donnee.numSoin = 0;
                }
                else
                {
                    // Example: cares 0, 1 and 2 exist on date D, so the probe returns (D, 2) and
                    // the new care gets 3. A probe that lands on an earlier date means D has no
                    // care yet, so the number is 0.
                    donnee.numSoin = (uint)(soinTemp.numSoin + 1);
                }
            }
            // insertion du soin en premier position pour enregistrer le numero de soin
            btrErrorEnum = btrFile.Index(BtrOperationEnum.Insert, ref donnee);
            // Inserting the main record first makes its number taken in the file before the extra
            // data is written.
            if (btrErrorEnum != BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur addSoin: insertion failed. {btrErrorEnum}");
                btrFile.Close();
                throw BtrNetDALManager.GetBtrNetException(btrErrorEnum, $"Erreur addSoin: insertion failed. {btrErrorEnum}");
            }
            btrFile.Close();
            // Stocker le numero de soin du soin ajouté pour la suite des ajouts
            soin.Soin1.NumeroSoin = donnee.numSoin;
            // Both halves carry the same number, so addSoin2 keys the Soins2 record by the same
            // date and number that link it to the main record. If addSoin2 then throws, the main
            // record stays inserted.
            soin.Soin2.NumeroSoin = donnee.numSoin;
            // Ajout des données supplémentaires
            return addSoin2(soin);
        }

        /// <summary>
        /// Writes the extra data as an upsert: a lookup on key 0 decides between inserting and
        /// updating.
        /// </summary>
        private bool addSoin2(SoinV3 soin)
        {
            BtrErrorEnum status = BtrErrorEnum.Success;

            btrSoins2Data donnee = BtrHelper.ConversionNetToBtr<Soin2V3, btrSoins2Data>(soin.Soin2);
            if (string.IsNullOrEmpty(donnee.Date.ToString()))
            {
                Logger.Error("Erreur sur addSoin2: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur addPatient2: echec ConversionNetToBtr");
            }

            BtrFileBase<btrSoins2Data> btrFile = new BtrFileBase<btrSoins2Data>(BtrNetDALManager.FILE_SOINS2_DAT);
            short btrStatus = btrFile.Open(0);
            if (btrStatus != (short)BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur addSoin2: Open file {BtrNetDALManager.FILE_SOINS2_DAT}");
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)btrStatus, $"Erreur addSoin2: Open file {BtrNetDALManager.FILE_SOINS2_DAT}");
            }

            // verification si soin existe deja
            status = btrFile.Index(BtrOperationEnum.GetEqual, 0, ref donnee);
            // Key not found leads to an insert and success leads to an update. Any other lookup
            // status skips both branches and reaches the error block below, which throws.
            if (status == BtrErrorEnum.SpecifiedKeyNotFound)
            {
                // Soin non present on peut l'ajouter
                status = btrFile.Index(BtrOperationEnum.Insert, ref donnee);
            }
            else if (status == BtrErrorEnum.Success)
            {
                // il est trouvé on le met à jour
                status = btrFile.Index(BtrOperationEnum.Update, ref donnee);
            }
            if (status != BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur addSoin2: insertion failed. {status}");
                btrFile.Close();
                throw BtrNetDALManager.GetBtrNetException(status, $"Erreur addSoin2: insertion failed. {status}");
            }
            btrFile.Close();
            return true;
        }

        /// <summary>
        /// Confirms the record exists by client, date and number on key 2 before writing, so an
        /// update never creates a missing care; a missing record throws.
        /// </summary>
        private bool updateSoin(SoinV3 soin)
        {
            BtrErrorEnum btrErrorEnum = BtrErrorEnum.Success;
            // Conversion en Btrieve
            btrSoinsData donnee = BtrHelper.ConversionNetToBtr<Soin1V3, btrSoinsData>(soin.Soin1);
            if (string.IsNullOrEmpty(donnee.client.ToString()))
            {
                Logger.Error("Erreur sur updateSoin: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur updateSoin: echec ConversionNetToBtr");
            }

            BtrFileBase<btrSoinsData> btrFile = new BtrFileBase<btrSoinsData>(BtrNetDALManager.FILE_SOINS_DAT);
            var btrStatus = btrFile.Open(0);
            if (btrStatus != (short)BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur updateSoin: Open file {BtrNetDALManager.FILE_SOINS_DAT}");
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)btrStatus, $"Erreur updateSoin: Open file {BtrNetDALManager.FILE_SOINS_DAT}");
            }

            // verification si soin existe deja
            btrSoinsData temp = new btrSoinsData();
            // The lookup reads into a separate buffer so that donnee keeps the new values. As a
            // Btrieve update acts on the record positioned by the previous get, this lookup must
            // come first.
            btrErrorEnum = btrFile.Index(BtrOperationEnum.GetEqual, 2, ref temp, donnee.client, donnee.date, donnee.numSoin);
            if (btrErrorEnum != BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur updateSoin: soin non trouvé. {btrErrorEnum}");
                btrFile.Close();
                throw BtrNetDALManager.GetBtrNetException(btrErrorEnum, $"Erreur updateSoin: soin non trouvé. {btrErrorEnum}");
            }
            // il est trouvé on le met à jour
            btrErrorEnum = btrFile.Index(BtrOperationEnum.Update, 2, ref donnee, donnee.client, donnee.date, donnee.numSoin);
            if (btrErrorEnum != BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur updateSoin: update failed. {btrErrorEnum}");
                btrFile.Close();
                throw BtrNetDALManager.GetBtrNetException(btrErrorEnum, $"Erreur updateSoin: update failed. {btrErrorEnum}");
            }
            btrFile.Close();
            return true;
        }

        /// <summary>
        /// Same pattern as updateSoin for the extra data: convert, open FILE_SOINS2_DAT, confirm
        /// the record by date and number on key 0, then write it.
        /// </summary>
        private bool updateSoin2(SoinV3 soin)
        {
            BtrErrorEnum btrErrorEnum = BtrErrorEnum.Success;
            // Conversion en Btrieve
            btrSoins2Data donnee = BtrHelper.ConversionNetToBtr<Soin2V3, btrSoins2Data>(soin.Soin2);
            if (string.IsNullOrEmpty(donnee.Date.ToString()))
            {
                Logger.Error("Erreur sur updateSoin2: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur updateSoin2: echec ConversionNetToBtr");
            }

            BtrFileBase<btrSoins2Data> btrFile = new BtrFileBase<btrSoins2Data>(BtrNetDALManager.FILE_SOINS2_DAT);
            var btrStatus = btrFile.Open(0);
            if (btrStatus != (short)BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur updateSoin2: Open file {BtrNetDALManager.FILE_SOINS2_DAT}");
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)btrStatus, $"Erreur updateSoin2: Open file {BtrNetDALManager.FILE_SOINS2_DAT}");
            }

            // verification si soin existe deja
            btrSoins2Data temp = new btrSoins2Data();
            // Reading into temp keeps the converted values in donnee intact for the following
            // Update call.
            btrErrorEnum = btrFile.Index(BtrOperationEnum.GetEqual, 0, ref temp, donnee.Date, donnee.numSoin);
            if (btrErrorEnum != BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur updateSoin2: soin non trouvé. {btrErrorEnum}");
                btrFile.Close();
                throw BtrNetDALManager.GetBtrNetException(btrErrorEnum, $"Erreur updateSoin2: soin non trouvé. {btrErrorEnum}");
            }
            // il est trouvé on le met à jour
            btrErrorEnum = btrFile.Index(BtrOperationEnum.Update, 0, ref donnee);
            if (btrErrorEnum != BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur updateSoin2: update failed. {btrErrorEnum}");
                btrFile.Close();
                throw BtrNetDALManager.GetBtrNetException(btrErrorEnum, $"Erreur updateSoin2: update failed. {btrErrorEnum}");
            }
            btrFile.Close();
            return true;
        }

        /// <summary>
        /// Deletes the main record by client, date and number on key 2 after confirming it exists.
        /// Each failure closes the file and throws.
        /// </summary>
        private bool removeSoin(SoinV3 soin)
        {
            BtrErrorEnum btrErrorEnum = BtrErrorEnum.Success;
            // Conversion en Btrieve
            btrSoinsData donnee = BtrHelper.ConversionNetToBtr<Soin1V3, btrSoinsData>(soin.Soin1);

            BtrFileBase<btrSoinsData> btrFile = new BtrFileBase<btrSoinsData>(BtrNetDALManager.FILE_SOINS_DAT);
            short btrStatus = btrFile.Open(0);
            if (btrStatus != (short)BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur removeSoin: Open file {BtrNetDALManager.FILE_SOINS_DAT}");
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)btrStatus, $"Erreur removeSoin: Open file {BtrNetDALManager.FILE_SOINS_DAT}");
            }

            // verification si le soin existe
            btrSoinsData temp = new btrSoinsData();
            // The lookup uses a separate buffer and also positions the file on the record that
            // Delete will remove.
            btrErrorEnum = btrFile.Index(BtrOperationEnum.GetEqual, 2, ref temp, donnee.client, donnee.date, donnee.numSoin);
            if (btrErrorEnum != BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur removeSoin: soin à supprimer non trouvé. {btrErrorEnum}");
                btrFile.Close();
                throw BtrNetDALManager.GetBtrNetException(btrErrorEnum, $"Erreur removeSoin: soin à supprimer non trouvé. {btrErrorEnum}");
            }
            // il est trouvé on le supprime
            btrErrorEnum = btrFile.Index(BtrOperationEnum.Delete, 2, ref donnee, donnee.client, donnee.date, donnee.numSoin);
            if (btrErrorEnum != BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur removeSoin: suppression failed. {btrErrorEnum}");
                btrFile.Close();
                throw BtrNetDALManager.GetBtrNetException(btrErrorEnum, $"Erreur removeSoin: patient à supprimer failed. {btrErrorEnum}");
            }
            btrFile.Close();
            return true;

        }

        /// <summary>
        /// Deletes the extra data by date and care number on key 0. Each failure closes the file
        /// and throws.
        /// </summary>
        private bool removeSoin2(SoinV3 soin)
        {
            BtrErrorEnum status = BtrErrorEnum.Success;

            btrSoins2Data donnee = BtrHelper.ConversionNetToBtr<Soin2V3, btrSoins2Data>(soin.Soin2);

            BtrFileBase<btrSoins2Data> btrFile = new BtrFileBase<btrSoins2Data>(BtrNetDALManager.FILE_SOINS2_DAT);
            short btrStatus = btrFile.Open(0);
            if (btrStatus != (short)BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur removeSoin2: Open file {BtrNetDALManager.FILE_SOINS2_DAT}");
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)btrStatus, $"Erreur removeSoin2: Open file {BtrNetDALManager.FILE_SOINS2_DAT}");
            }

            // verification si le soin existe
            status = btrFile.Index(BtrOperationEnum.GetEqual, 0, ref donnee, donnee.Date, donnee.numSoin);
            if (status != BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur removeSoin2: soin à supprimer non trouvé. {status}");
                btrFile.Close();
                throw BtrNetDALManager.GetBtrNetException(status, $"Erreur removeSoin2: soin à supprimer non trouvé. {status}");
            }
            // il est trouvé on le supprime
            status = btrFile.Index(BtrOperationEnum.Delete, 0, ref donnee, donnee.Date, donnee.numSoin);
            if (status != BtrErrorEnum.Success)
            {
                Logger.Error($"Erreur removeSoin2: suppression failed. {status}");
                btrFile.Close();
                throw BtrNetDALManager.GetBtrNetException(status, $"Erreur removeSoin2: patient à supprimer failed. {status}");
            }
            btrFile.Close();
            return true;

        }

        #endregion
    }
}
