/*
 * Reads, inserts, updates and deletes the cabinet details record kept in the Btrieve file named by
 * BtrNetDALManager.FILE_CABDETAI_DAT. BtrHelper converts between the interop struct
 * InteropBtrieve.btrCabinetDetails and the CabinetDetails model. The public IGenericDataRepository
 * members only forward to private methods, and each private method opens its own BtrFileBase,
 * works on index 0 keyed by the record id, and closes the file before it returns or throws. No
 * file handle or record is kept between calls; the only shared member is the static logger. Open
 * failures and unexpected statuses become exceptions from BtrNetDALManager.GetBtrNetException, and
 * an id that converts to zero or less throws ConversionNetToBtrException before the file is
 * opened.
 */
using System;
using BtrNetLib;
using BtrNetLib.Btrieve;
using BtrNetLib.Converter;
using BtrNetLib.Interop;
using BtrNetModel.EntitiesV3;
using BtrNetDAL.BtrNetException;
using BtrNetDAL.Logging;
using BtrNetDAL.Interfaces;

namespace BtrNetDAL.Repository
{
    public class CabinetDetailsRepository : IGenericDataRepository<CabinetDetails>
    {
        private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

        /// <summary>
        /// Always looks up id 1, so callers get the record stored under that key, or null when the
        /// file has no record with id 1.
        /// </summary>
        public CabinetDetails GetCabinetDetails()
        {
            return getCabinetDetails(1);
        }

        public bool Add(CabinetDetails item)
        {
            return addCabinetDetails(item);
        }

        public bool Remove(CabinetDetails item)
        {
            return deleteCabinetDetails(item);
        }

        public bool Update(CabinetDetails item)
        {
            return updateCabinetDetails(item);
        }

        /// <summary>
        /// Fetches the record whose index-0 key equals id. A KeyNotFound status returns null
        /// instead of throwing; every other non-OK status is logged and thrown as a BtrNet
        /// exception.
        /// </summary>
        private CabinetDetails getCabinetDetails(uint id)
        {
            BtrErrorEnum status = BtrErrorEnum.OK;
            InteropBtrieve.btrCabinetDetails cabinetDetails = new InteropBtrieve.btrCabinetDetails();

            // création du BtrFile
            BtrFileBase<InteropBtrieve.btrCabinetDetails> cabinetDetailsFile =
                new BtrFileBase<InteropBtrieve.btrCabinetDetails>(BtrNetDALManager.FILE_CABDETAI_DAT);

            // Open returns a raw short status, and any non-zero value is cast to BtrErrorEnum so
            // the exception carries that code. No Close is needed on this path because the file
            // did not open.
            short btrOpenRet = cabinetDetailsFile.Open();
            if (btrOpenRet != 0)
            {
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)btrOpenRet,
                    $"Erreur getCabinetDetails: Open file {BtrNetDALManager.FILE_CABDETAI_DAT}");
            }
            // index primaire: id

            status = cabinetDetailsFile.Index(BtrOperationEnum.GetEqualNext,
                                         btrIndexNumber:           0,
                                         btrBufferObject:          ref cabinetDetails,
                                         objToPrepareForKeyBuffer: id);

            // For a read, a missing record is a normal outcome, so the file is closed and null is
            // returned; GetCabinetDetails passes this null on unchanged.
            if (status == BtrErrorEnum.KeyNotFound)
            {
                cabinetDetailsFile.Close();
                return null;
            }

            if (status != BtrErrorEnum.OK)
            {
                cabinetDetailsFile.Close();
                Logger.Error($"Erreur getCabinetDetails: get failed. {status.ToString()}");
                throw BtrNetDALManager.GetBtrNetException(status, $"Erreur getCabinetDetails: get failed. {status.ToString()}");
            }

            // The file is closed before conversion, so it is released even if ConversionBtrToNet
            // throws.
            cabinetDetailsFile.Close();

            return BtrHelper.ConversionBtrToNet<InteropBtrieve.btrCabinetDetails, CabinetDetails>(cabinetDetails);
        }

        /// <summary>
        /// Inserts the converted record. The key comes from the struct itself, so no key argument
        /// is passed to Index. Returns true on success and throws otherwise, so callers never
        /// receive false.
        /// </summary>
        private bool addCabinetDetails(CabinetDetails cabDetails)
        {
            BtrErrorEnum status = BtrErrorEnum.OK;

            InteropBtrieve.btrCabinetDetails cabinetDetails = BtrHelper.ConversionNetToBtr<CabinetDetails, InteropBtrieve.btrCabinetDetails>(cabDetails);

            // The id is checked on the converted struct rather than on the model. An id of 0 or
            // less after conversion counts as a conversion failure, and the method throws before
            // the file is opened.
            if (cabinetDetails.CabinetDetailsId <= 0)
            {
                Logger.Error("Erreur sur addCabinetDetails: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur addCabinetDetails: echec ConversionNetToBtr");
            }

            BtrFileBase<InteropBtrieve.btrCabinetDetails> cabinetDetailsFile =
                new BtrFileBase<InteropBtrieve.btrCabinetDetails>(BtrNetDALManager.FILE_CABDETAI_DAT);

            short btrOpenRet = cabinetDetailsFile.Open();
            if (btrOpenRet != 0)
            {
                Logger.Error($"Erreur addCabinetDetails: Open file {BtrNetDALManager.FILE_CABDETAI_DAT}");
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)btrOpenRet,
                   $"Erreur addCabinetDetails: Open file {BtrNetDALManager.FILE_CABDETAI_DAT}");
            }

            // Every non-OK insert status is logged, and the file is closed before throwing so the
            // handle is not left open.
            status = cabinetDetailsFile.Index(BtrOperationEnum.Insert,
                                             ref cabinetDetails);
            if (status != BtrErrorEnum.OK)
            {
                Logger.Error($"Erreur addCabinetDetails: insertion failed. {status.ToString()}");
                cabinetDetailsFile.Close();
                throw BtrNetDALManager.GetBtrNetException(status, $"Erreur addCabinetDetails: insertion failed. {status.ToString()}");
            }

            cabinetDetailsFile.Close();
            return true;
        }

        /// <summary>
        /// Overwrites the stored record with the converted model, and the record must already
        /// exist. The method reads the record by id first and throws if that read fails, then
        /// issues Update with the new buffer. Returns true or throws.
        /// </summary>
        private bool updateCabinetDetails(CabinetDetails cabDetails)
        {
            BtrErrorEnum status = BtrErrorEnum.OK;

            InteropBtrieve.btrCabinetDetails cabinetDetails = BtrHelper.ConversionNetToBtr<CabinetDetails, InteropBtrieve.btrCabinetDetails>(cabDetails);

            if (cabinetDetails.CabinetDetailsId <= 0)
            {
                Logger.Error("Erreur sur updateCabinetDetails: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur updateCabinetDetails: echec ConversionNetToBtr");
            }

            BtrFileBase<InteropBtrieve.btrCabinetDetails> cabinetDetailsFile =
                new BtrFileBase<InteropBtrieve.btrCabinetDetails>(BtrNetDALManager.FILE_CABDETAI_DAT);

            short btrOpenRet = cabinetDetailsFile.Open();
            if (btrOpenRet != 0)
            {
                Logger.Error($"Erreur updateCabinetDetails: Open file {BtrNetDALManager.FILE_CABDETAI_DAT}");
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)btrOpenRet,
                   $"Erreur updateCabinetDetails: Open file {BtrNetDALManager.FILE_CABDETAI_DAT}");
            }

            // Récupération du cabinet details à modifier
            // index primaire: id
            InteropBtrieve.btrCabinetDetails cabinetDetailsRead = new InteropBtrieve.btrCabinetDetails();
            // This read into a separate buffer positions the file on the record with the given id.
            // Only its status is used and its contents are discarded, so the Update below writes
            // the new values held in cabinetDetails.
            status = cabinetDetailsFile.Index(BtrOperationEnum.GetEqualNext,
                                              btrIndexNumber:           0,
                                              btrBufferObject:          ref cabinetDetailsRead,
                                              objToPrepareForKeyBuffer: cabDetails.CabinetDetailsId);

            // Unlike in getCabinetDetails, KeyNotFound is an error here: updating a record that
            // does not exist throws.
            if (status != BtrErrorEnum.OK)
            {
                Logger.Error($"Erreur updateCabinetDetails: cabinet details non trouvé. {status.ToString()}");
                cabinetDetailsFile.Close();
                throw BtrNetDALManager.GetBtrNetException(status,
                    $"Erreur updateCabinetDetails: cabinet details non trouvé. {status.ToString()}");
            }

            status = cabinetDetailsFile.Index(BtrOperationEnum.Update,
                                             btrIndexNumber:           0,
                                             btrBufferObject:          ref cabinetDetails,
                                             objToPrepareForKeyBuffer: cabDetails.CabinetDetailsId);
            if (status != BtrErrorEnum.OK)
            {
                Logger.Error($"Erreur updateCabinetDetails: update failed. {status.ToString()}");
                cabinetDetailsFile.Close();
                throw BtrNetDALManager.GetBtrNetException(status,
                    $"Erreur updateCabinetDetails: update failed. {status.ToString()}");
            }

            cabinetDetailsFile.Close();
            return true;
        }

        /// <summary>
        /// Deletes the record with the model's id. The record is read first, so it must exist at
        /// that moment and a failed read throws; after that, both OK and KeyNotFound from Delete
        /// count as success.
        /// </summary>
        private bool deleteCabinetDetails(CabinetDetails cabDetails)
        {
            BtrErrorEnum status = BtrErrorEnum.OK;

            InteropBtrieve.btrCabinetDetails cabinetDetails = BtrHelper.ConversionNetToBtr<CabinetDetails, InteropBtrieve.btrCabinetDetails>(cabDetails);

            if (cabinetDetails.CabinetDetailsId <= 0)
            {
                Logger.Error("Erreur sur deleteCabinetDetails: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur deleteCabinetDetails: echec ConversionNetToBtr");
            }

            BtrFileBase<InteropBtrieve.btrCabinetDetails> cabinetDetailsFile =
                new BtrFileBase<InteropBtrieve.btrCabinetDetails>(BtrNetDALManager.FILE_CABDETAI_DAT);

            short btrOpenRet = cabinetDetailsFile.Open();
            if (btrOpenRet != 0)
            {
                Logger.Error($"Erreur deleteCabinetDetails: Open file {BtrNetDALManager.FILE_CABDETAI_DAT}");
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)btrOpenRet,
                   $"Erreur deleteCabinetDetails: Open file {BtrNetDALManager.FILE_CABDETAI_DAT}");
            }

            // Récupération du cabinet details à supprimer
            // index primaire: id
            InteropBtrieve.btrCabinetDetails cabinetDetailsRead = new InteropBtrieve.btrCabinetDetails();
            status = cabinetDetailsFile.Index(BtrOperationEnum.GetEqualNext,
                                              btrIndexNumber:           0,
                                              btrBufferObject:          ref cabinetDetailsRead,
                                              objToPrepareForKeyBuffer: cabDetails.CabinetDetailsId);

            if (status != BtrErrorEnum.OK)
            {
                Logger.Error($"Erreur deleteCabinetDetails: cabinet details non trouvé. {status.ToString()}");
                cabinetDetailsFile.Close();
                throw BtrNetDALManager.GetBtrNetException(status, $"Erreur deleteCabinetDetails: cabinet details non trouvé. {status.ToString()}");
            }

            // Always true at this point, since every non-OK status has already thrown just above.
            if (status == BtrErrorEnum.OK)
            {
                status = cabinetDetailsFile.Index(BtrOperationEnum.Delete, 
                                                 btrIndexNumber:           0, 
                                                 btrBufferObject:          ref cabinetDetails, 
                                                 objToPrepareForKeyBuffer: cabDetails.CabinetDetailsId);
            }

            // KeyNotFound from Delete is reported as a successful delete; only other statuses are
            // logged and thrown, and the file is closed on every branch.
            switch (status)
            {
                case (BtrErrorEnum.OK):
                case (BtrErrorEnum.KeyNotFound):
                    cabinetDetailsFile.Close();
                    return true;
                default:
                    Logger.Error($"Erreur deleteCabinetDetails: cabinet details failed. {status.ToString()}");
                    cabinetDetailsFile.Close();
                    throw BtrNetDALManager.GetBtrNetException(status, $"Erreur deleteCabinetDetails: cabinet details à supprimer failed. {status.ToString()}");
            }
        }

    }
}
