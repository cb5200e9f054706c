/*
 * Reads quotes from the Btrieve file FILE_DEVIS_DAT and rebuilds each DevisV3 from its line
 * records. A quote is the run of consecutive records on index 0 that share cabinet, patient and
 * quote number, and each record becomes a DevisLigneV3. getDevisByNumero returns one quote and
 * also attaches each line's Devis2 and observation records, fetched by the full six-part key from
 * their own files. getAllDevis walks the whole file and keeps only the Devis1 part. Open failures
 * and exceptions are logged and yield null, and the write members throw NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BtrNetDAL.Logging;
using BtrNetLib;
using BtrNetLib.Btrieve;
using BtrNetLib.Converter;
using BtrNetLib.Interop;
using BtrNetModel.EntitiesV3;
using BtrNetDAL.Interfaces;

namespace BtrNetDAL.Repository
{
    public class DevisRepository : IGenericDataRepository<DevisV3>
    {
        private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

        internal DevisRepository()
        {
        }

        public bool Add(DevisV3 item)
        {
            throw new NotImplementedException();
        }

        public bool Remove(DevisV3 item)
        {
            throw new NotImplementedException();
        }

        public DevisV3 GetDevisByNumero(short cabinetId, int clientId, short numDevis)
        {
            return getDevisByNumero(cabinetId, clientId, numDevis);
        }

        public List<DevisV3> GetAllDevis()
        {
            return getAllDevis();
        }

        public bool Update(DevisV3 item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns an empty DevisV3 when no record matches, and null when the file cannot be opened
        /// or anything throws.
        /// </summary>
        private DevisV3 getDevisByNumero(short cabinetId, int clientId, short numDevis)
        {
            DevisV3 devis = new DevisV3();
            BtrErrorEnum status;
            InteropBtrieve.btrDevis devisRead = new InteropBtrieve.btrDevis();
            try
            {
                BtrFileBase<InteropBtrieve.btrDevis> devisFile =
                    new BtrFileBase<InteropBtrieve.btrDevis>(BtrNetDALManager.FILE_DEVIS_DAT);
                short result = devisFile.Open(0);

                if (result != 0)
                {
                    Logger.Error($"Erreur Open file:{BtrNetDALManager.FILE_DEVIS_DAT}");
                    return null;
                }

                // Each Next call passes the requested cabinet, patient and quote number plus the
                // proposition, date and line of the last record read, so the key follows the
                // previous position. The loop ends at the first non-OK status or the first record
                // that belongs to another quote.
                do
                {
                    status = devisFile.Index(BtrOperationEnum.Next, 0, ref devisRead, cabinetId, clientId, numDevis, devisRead.numProp, devisRead.date, devisRead.numLigne);
                    if (status == BtrErrorEnum.OK && devisRead.cabinet == cabinetId && devisRead.numPatient == clientId && devisRead.numDev == numDevis)
                    {
                        // converti en structure C#
                        Devis1V3 d1 = BtrHelper.ConversionBtrToNet<InteropBtrieve.btrDevis, Devis1V3>(devisRead);
                        Devis2V3 d2 = null;
                        DevisObsV3 obs = null;

                        // The extra lookups run only when conversion succeeded, and each one
                        // opens, reads and closes its own file for every line.
                        if (d1 != null)
                        {
                            // recupere les informations de Devis2 et DevisObs
                            d2 = getDevis2(devisRead.cabinet, devisRead.numPatient, devisRead.numDev, devisRead.numProp, devisRead.date, devisRead.numLigne);
                            obs = getDevisObs(devisRead.cabinet, devisRead.numPatient, devisRead.numDev, devisRead.numProp,
                                devisRead.date, devisRead.numLigne);
                        }

                        // Classe les Devis1 par proposition
                        DevisPropositionV3 prop = devis.Propositions.Where(x => x.NumeroProposition == d1.NumeroProposition).FirstOrDefault();
                        if (devis.Propositions.Count == 0 || prop == null)
                        {
                            prop = new DevisPropositionV3();
                            devis.Propositions.Add(prop);
                        }

                        prop.Lignes.Add(new DevisLigneV3()
                        {
                            Devis1 = d1,
                            Devis2 = d2,
                            DevisObs = obs
                        });
                    }
                } while (status == BtrErrorEnum.OK && (devisRead.cabinet == cabinetId && devisRead.numPatient == clientId && devisRead.numDev == numDevis));

                devisFile.Close();
                return devis;
            }
            catch (Exception e)
            {
                Logger.ErrorException("Erreur sur getDevisByNumero", e);
                return null;
            }
        }

        /// <summary>
        /// Walks FILE_DEVIS_DAT and splits it into quotes. Returns an empty list when the first
        /// read fails, and null when the file cannot be opened or an exception is thrown.
        /// </summary>
        private List<DevisV3> getAllDevis()
        {
            List<DevisV3> devisList = new List<DevisV3>();
            BtrErrorEnum status;
            InteropBtrieve.btrDevis devisRead = new InteropBtrieve.btrDevis();
            try
            {
                BtrFileBase<InteropBtrieve.btrDevis> devisFile =
                    new BtrFileBase<InteropBtrieve.btrDevis>(BtrNetDALManager.FILE_DEVIS_DAT);
                short result = devisFile.Open(0);

                if (result != 0)
                {
                    Logger.Error($"Erreur Open file:{BtrNetDALManager.FILE_DEVIS_DAT}");
                    return null;
                }

                // The first Next uses a key of zero cabinet, patient and quote number, along with
                // the buffer's default proposition, date and line values.
                short cabinetId = 0;
                uint clientId = 0;
                short numDevis = 0;

                status = devisFile.Index(BtrOperationEnum.Next, 0, ref devisRead, cabinetId, clientId, numDevis, devisRead.numProp, devisRead.date, devisRead.numLigne);

                if (status == BtrErrorEnum.OK)
                {
                    do
                    {
                        DevisV3 devis = new DevisV3();
                        // The last record read sets the key of the quote being built. On later
                        // passes, that record is the one that ended the inner loop, which is the
                        // first record of the next quote.
                        cabinetId = devisRead.cabinet;
                        clientId = devisRead.numPatient;
                        numDevis = devisRead.numDev;

                        // Date and line are reset so the key sent with the inner loop's first Next
                        // holds zeros in those parts; numProp keeps the value from the last record
                        // read.
                        devisRead.date = 0;
                        devisRead.numLigne = 0;

                        do
                        {
                            status = devisFile.Index(BtrOperationEnum.Next, 0, ref devisRead, cabinetId, clientId, numDevis, devisRead.numProp, devisRead.date, devisRead.numLigne);
                            // Only records of the current quote become lines. Only Devis1 is
                            // filled here; Devis2 and DevisObs stay unset.
                            if (status == BtrErrorEnum.OK && (devisRead.cabinet == cabinetId && devisRead.numPatient == clientId && devisRead.numDev == numDevis))
                            {
                                // converti en structure C#
                                Devis1V3 d1 = BtrHelper.ConversionBtrToNet<InteropBtrieve.btrDevis, Devis1V3>(devisRead);

                                // Classe les Devis1 par proposition
                                DevisPropositionV3 prop = devis.Propositions.Where(x => x.NumeroProposition == d1.NumeroProposition).FirstOrDefault();
                                if (devis.Propositions.Count == 0 || prop == null)
                                {
                                    prop = new DevisPropositionV3();
                                    devis.Propositions.Add(prop);
                                }

                                prop.Lignes.Add(new DevisLigneV3()
                                {
                                    Devis1 = d1
                                });
                            }
                        } while (status == BtrErrorEnum.OK && (devisRead.cabinet == cabinetId && devisRead.numPatient == clientId && devisRead.numDev == numDevis));

                        // The quote is added even if no line matched it. The outer loop keeps
                        // going while the last status is OK, so it stops at the first failed read.
                        devisList.Add(devis);
                    } while (status == BtrErrorEnum.OK);
                }

                devisFile.Close();

                return devisList;
            }
            catch (Exception e)
            {
                Logger.ErrorException("Erreur sur getDevisByNumero", e);
                return null;
            }
        }

        /// <summary>
        /// Reads the Devis2 record with the exact six-part key of a Devis1 line. An open failure or
        /// an exception gives null; otherwise the buffer is converted after the lookup and
        /// returned.
        /// </summary>
        private Devis2V3 getDevis2(short cabinetId, uint clientId, short numDevis, short numPropo, int date, short numLigne)
        {
            try
            {
                InteropBtrieve.btrDevis2 devis2Read = new InteropBtrieve.btrDevis2();
                BtrFileBase<InteropBtrieve.btrDevis2> devis2File =
                    new BtrFileBase<InteropBtrieve.btrDevis2>(BtrNetDALManager.FILE_DEVIS2_DAT);

                short result = devis2File.Open();
                if (result != 0)
                {
                    Logger.Error($"Erreur Open file:{BtrNetDALManager.FILE_DEVIS2_DAT}");
                    return null;
                }

                // recupere devis2
                devis2File.Index(BtrOperationEnum.GetEqualNext, 0, ref devis2Read, cabinetId, clientId, numDevis, numPropo, date, numLigne);
                devis2File.Close();

                // converti en structure C#
                return BtrHelper.ConversionBtrToNet<InteropBtrieve.btrDevis2, Devis2V3>(devis2Read);
            }
            catch (Exception e)
            {
                Logger.ErrorException("Erreur sur getDevis2", e);
                return null;
            }
        }

        /// <summary>
        /// Follows the same steps as getDevis2 against FILE_OBSDEVIS_DAT and returns the line's
        /// observation record.
        /// </summary>
        private DevisObsV3 getDevisObs(short cabinetId, uint clientId, short numDevis, short numPropo, int date, short numLigne)
        {
            try
            {
                InteropBtrieve.btrDevisObservation obsRead = new InteropBtrieve.btrDevisObservation();
                BtrFileBase<InteropBtrieve.btrDevisObservation> obsFile =
                    new BtrFileBase<InteropBtrieve.btrDevisObservation>(BtrNetDALManager.FILE_OBSDEVIS_DAT);

                short result = obsFile.Open();
                if (result != 0)
                {
                    Logger.Error($"Erreur Open file:{BtrNetDALManager.FILE_OBSDEVIS_DAT}");
                    return null;
                }

                //recupère observation
                obsFile.Index(BtrOperationEnum.GetEqualNext, 0, ref obsRead, cabinetId, clientId, numDevis, numPropo, date, numLigne);
                obsFile.Close();

                // converti en structure C#
                return BtrHelper.ConversionBtrToNet<InteropBtrieve.btrDevisObservation, DevisObsV3>(obsRead);
            }
            catch (Exception e)
            {
                Logger.ErrorException("Erreur sur getDevisObs", e);
                return null;
            }
        }
    }
}
