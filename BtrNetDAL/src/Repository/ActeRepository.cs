/*
 * Reads procedure data from two Btrieve files: procedure families from the families file and
 * procedure parameters from the parameters file, converting each native record to its V3 model
 * through BtrHelper. Families can be read synchronously or through an async variant that converts
 * the records in slices. Procedures are read either by cabinet and family through key 1, or by
 * filtering all records on a list of CCAM codes and a cabinet. Read errors are logged and reported
 * as a null return rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BtrNetLib;
using BtrNetLib.Btrieve;
using BtrNetLib.Converter;
using BtrNetLib.Interop;
using static BtrNetLib.Interop.InteropBtrieve;
using BtrNetModel.EntitiesV3;
using BtrNetDAL.Logging;
using BtrNetDAL.Interfaces;

namespace BtrNetDAL.Repository
{
    public class ActeRepository : IGenericDataRepository<ActeParamV3>
    {
        /// <summary>
        /// Number of slices the families list is split into in getFamillesActesAsync.
        /// </summary>
        const int NUMBER_OF_THREADS = 10;
        private static readonly BtrNetDAL.Logging.ILog Logger = BtrNetDAL.Logging.LogProvider.GetCurrentClassLogger();
        public bool Add(ActeParamV3 item)
        {
            throw new NotImplementedException();
        }

        public bool Remove(ActeParamV3 item)
        {
            throw new NotImplementedException();
        }

        public bool Update(ActeParamV3 item)
        {
            throw new NotImplementedException();
        }

        #region Méthodes FAMILLES d'ACTES
        /// <summary>
        /// Loads all family records and splits the index range into NUMBER_OF_THREADS slices of len
        /// / NUMBER_OF_THREADS items, the last slice taking the remainder. Each slice is converted
        /// in a task and the slices are joined in order. Example: 25 records give range 2, slices
        /// 0-2, 2-4 … 16-18, and 18-25 for the last. With fewer than 10 records range is 0, so the
        /// last slice converts everything.
        /// </summary>
        public async Task<List<ActeFamilleV3>> getFamillesActesAsync()
        {
            try
            {
                var _listeFamActesV3 = BtrNetManager.GetAllRecords<btrFamilleActe>(BtrNetDALManager.FILE_FAMILLESACTES_DAT);

                int len = _listeFamActesV3.Count;
                int range = len / NUMBER_OF_THREADS;
                Task<List<ActeFamilleV3>>[] arTask = new Task<List<ActeFamilleV3>>[NUMBER_OF_THREADS];
                for (var i = 0; i < NUMBER_OF_THREADS; i++)
                {
                    int deb = i * range;
                    int fin = (i + 1 == NUMBER_OF_THREADS) ? len : (i + 1) * range;
                    // Awaiting StartNew yields the inner task from Task.FromResult, which is what
                    // gets stored; each slice is awaited before the next loop iteration starts, so
                    // the slices are converted one after another.
                    arTask[i] = await Task.Factory.StartNew(() =>
                   {
                       var _listeFamActes = new List<ActeFamilleV3>(fin - deb);
                       for (int j = deb; j < fin; j++)
                           _listeFamActes.Add(BtrHelper.ConversionBtrToNet<btrFamilleActe, ActeFamilleV3>(_listeFamActesV3[j]));
                       return Task.FromResult(_listeFamActes);
                   });
                }
                var returnListe = new List<ActeFamilleV3>();
                var tab = await Task.WhenAll(arTask);
                // All is used only for its side effect: the lambda appends each slice and returns
                // true, so every slice is visited.
                tab.All(x => { returnListe.AddRange(x); return true; });
                return returnListe;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Erreur sur getFamilles", ex);
                return null;
            }
        }
        /// <summary>
        /// Synchronous variant; returns an empty list when the file has no records and null on
        /// error.
        /// </summary>
        public List<ActeFamilleV3> getFamillesActes()
        {
            var listeFamActes = new List<ActeFamilleV3>();
            try
            {
                var _listeFamActesV3 = BtrNetManager.GetAllRecords<btrFamilleActe>(BtrNetDALManager.FILE_FAMILLESACTES_DAT);
                if (_listeFamActesV3 != null && _listeFamActesV3.Count > 0)
                    foreach (var agList in _listeFamActesV3)
                        listeFamActes.Add(BtrHelper.ConversionBtrToNet<btrFamilleActe, ActeFamilleV3>(agList));
                return listeFamActes;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Erreur sur getFamilles", ex);
                return null;
            }
        }
        #endregion

        #region Méthodes ACTES
        /// <summary>
        /// Positions on the first record whose key 1 equals cabinet and codeFam, then walks forward
        /// with B_GET_NEXT while records still match both. The result is the run of matching
        /// records in key order: an empty list when nothing matches, and null when the file cannot
        /// be opened or an exception occurs.
        /// </summary>
        public List<ActeParamV3> getActes(string codeFam, ushort cabinet)
        {
            var ListeActesV3 = new List<ActeParamV3>();
            try
            {
                var retOP = BtrErrorEnum.ERR_NO;
                var Acte = new btrParamActe();

                var btrActes = new BtrFileBase<btrParamActe>(BtrNetDALManager.FILE_ACTESPARAM_DAT);
                var retOp = btrActes.Open();
                if ((short)retOp != (short)BtrErrorEnum.ERR_NO)
                {
                    Logger.Error(string.Format("Erreur Open file:{0}", BtrNetDALManager.FILE_ACTESPARAM_DAT));
                    return null;
                }
                retOP = btrActes.Index(BtrOperationEnum.B_GET_EQUAL, 1, ref Acte, cabinet, codeFam);
                // The fields are compared again after positioning, so a success status alone never
                // adds a record that does not match.
                if (retOP == BtrErrorEnum.ERR_NO && Acte.cabinet == cabinet && string.Compare(new string(Acte.Fam), codeFam) == 0)
                {
                    do
                    {
                        ListeActesV3.Add(BtrHelper.ConversionBtrToNet<btrParamActe, ActeParamV3>(Acte));
                        retOP = btrActes.Index(BtrOperationEnum.B_GET_NEXT, 1, ref Acte, cabinet, codeFam);
                    } while (retOP == BtrErrorEnum.ERR_NO && (Acte.cabinet == cabinet && string.Compare(new string(Acte.Fam), codeFam) == 0));
                }
                btrActes.Close();
                return ListeActesV3;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Erreur sur getActes", ex);
                return null;
            }
        }
        /// <summary>
        /// Scans every record of the parameters file, keeping those of the given cabinet whose CCAM
        /// code, with zero characters removed, appears in LCodesCCAM. For example, a code field
        /// holding "ABC" followed by two zero characters is compared as "ABC", exactly and
        /// case-sensitively.
        /// </summary>
        public List<ActeParamV3> getActesFromCodes(List<string> LCodesCCAM, ushort cabinet, bool bypassStrTrim = false)
        {
            var actes = new List<ActeParamV3>();
            // The trim setting is a static on BtrHelper, so it applies to every conversion running
            // meanwhile; it is reset to false after the conversion loop.
            BtrHelper.bBypassStrTrim = bypassStrTrim;
            try
            {
                var query = BtrNetManager.GetAllRecords<btrParamActe>(BtrNetDALManager.FILE_ACTESPARAM_DAT).Where(Acte =>
                    LCodesCCAM.Contains(new string((Acte.depasCMU.CodeCCAM.Where(x => x != 0)).ToArray())) &&
                    Acte.cabinet == cabinet);

                var tmp = query.ToList();
                if (tmp != null)
                    foreach (var it in tmp)
                        actes.Add(BtrHelper.ConversionBtrToNet<btrParamActe, ActeParamV3>(it));
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Erreur sur getActesFromCodes", ex);
                return null;
            }
            BtrHelper.bBypassStrTrim = false;
            return actes;
        }
        #endregion


    }
}
