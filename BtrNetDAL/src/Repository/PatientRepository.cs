/*
 * Reads and writes patients stored across five Btrieve files: a main client file, plus Clients2,
 * Clients3, Clients4 and mutual-insurance files that hold further parts of the same patient. Each
 * private helper works on one file. It opens its own BtrFileBase, runs key-0 operations, and
 * closes the file on each status path before returning or throwing. Reads build a PatientV3 from
 * the main record first and then from each linked file. Add, Update and Remove always touch the
 * main file first, then the linked files in a fixed order. Add undoes a partial insert through
 * Remove, while Update and Remove attempt every file and fold the per-file outcomes into one
 * boolean. The only state shared between calls is the static logger; the file names come from
 * BtrNetDALManager constants.
 */
using BtrNetDAL.BtrNetException;
using BtrNetDAL.Interfaces;
using BtrNetDAL.Logging;
using BtrNetLib.Interop;
using static BtrNetLib.Interop.InteropBtrieve;
using BtrNetModel.EntitiesV3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using BtrNetLib.Btrieve;
using BtrNetLib;
using BtrNetLib.Converter;


namespace BtrNetDAL.Repository
{
    /// <summary>
    /// Repository for PatientV3, keyed by patient number. Lookups and deletes in every file use the
    /// number taken from Client.EtatCivil.Numero. Each update instead keys on the number held in
    /// its own part: Client2.EtatCivilPatient.Numero, Client3.Patient.Numero and
    /// Client4.NumeroPatient. These numbers must therefore agree with the main record's number for
    /// a patient to stay consistent across files.
    /// </summary>
    public class PatientRepository : IGenericDataRepository<PatientV3>
    {
        /// <summary>
        /// Number of slices that GetAllPatients cuts the main-file record list into, each converted
        /// by its own task. The last slice also takes the remainder of the integer division.
        /// </summary>
        private const int NUMBER_OF_THREADS = 10;

        /// <summary>
        /// One logger per class, shared by all instances. Helpers log a failure before throwing,
        /// and the public methods log the caught exception again, so one failure usually produces
        /// two log entries.
        /// </summary>
        private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

        #region constructor

        /// <summary>
        /// The repository keeps no per-instance data; every call reopens the files it needs. Any
        /// two instances therefore behave the same.
        /// </summary>
        internal PatientRepository()
        {
        }

        #endregion region constructor

        #region IRepository

        /// <summary>
        /// Fails fast with DALNotInitializeException when the DAL manager is not initialised. Apart
        /// from that case, it never throws for file problems: getPatient turns a missing record, an
        /// open failure or any exception into null.
        /// </summary>
        public PatientV3 GetPatientById(uint idPatient)
        {
            if (!BtrNetDALManager.IsInit) throw new DALNotInitializeException("Erreur sur GetPatientById");
            return getPatient(idPatient);
        }

        /// <summary>
        /// Uses the same initialisation check and message text as GetPatientById. Soins are fetched
        /// with the requested id, not with the number read back from the record; getPatient finds
        /// the record by that id, so the two agree.
        /// </summary>
        public PatientV3 GetPatientByIdWithSoins(uint idPatient)
        {
            if (!BtrNetDALManager.IsInit) throw new DALNotInitializeException("Erreur sur GetPatientById");

            var p = getPatient(idPatient);
            // Soins are loaded only when a patient was found, so a null result never triggers a
            // query in the soins file.
            if (p != null)
                p.Soins = BtrNetDALManager.SoinRepo.GetSoinsByPatientId(idPatient);

            return p;
        }

        /// <summary>
        /// Ajoute un client
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Add(PatientV3 item)
        {
            // Returns false in two distinct cases. The first is a refused main insert, where
            // nothing was written. The second is a helper throwing BtrNetException, which happens
            // after addPatient has already attempted its rollback. Only BtrNetException is caught
            // here; any other exception type leaves this method unhandled.
            try
            {
                // A false return from addPatient means the main insert was refused and no linked
                // file was touched.
                if (!addPatient(item))
                    return false;
            }
            catch (BtrNetException.BtrNetException ex)
            {
                Logger.ErrorException(ex.Message, ex);
                // Rollback is done in addPatient, only once its main insert has succeeded. Remove
                // keys on Client.EtatCivil.Numero, so that number must be set before Add is called.
                // The linked deletes accept a missing row, so files that were never written do not
                // make the rollback fail.
                return false;
            }
            return true;
        }
        /// <summary>
        /// Deletes a patient from all five files by Client.EtatCivil.Numero. The main file goes
        /// first, and deletePatient throws when the record is missing. In that case this method
        /// returns false at once and leaves every linked file unchanged. Once the main delete
        /// succeeds, each linked delete runs whatever happened to the earlier ones. Example: if
        /// deletePatient3 throws, ret becomes false, but deletePatient4 and deletePatientMutuelle
        /// still run.
        /// </summary>
        public bool Remove(PatientV3 item)
        {
            bool ret = true;
            // A null Client or EtatCivil raises NullReferenceException here, outside every try
            // block, so it propagates to the caller instead of returning false.
            uint numPatient = item.Client.EtatCivil.Numero;
            try { 
                // The main delete's result becomes the starting value for the AND chain below.
                ret = deletePatient(numPatient);
            }
            catch (BtrNetException.BtrNetException ex)
            {
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
            try { 
                // The compound &= on bool does not short-circuit, so the right-hand delete is
                // called even when ret is already false.
                ret &= deletePatient2(numPatient);
            }
            catch (BtrNetException.BtrNetException ex)
            {
                Logger.ErrorException(ex.Message, ex);
                ret = false;
            }
            // Clients3 is attempted after Clients2 whatever Clients2's outcome, because each step
            // has its own try block.
            try { 
                ret &= deletePatient3(numPatient);
            }
            catch (BtrNetException.BtrNetException ex)
            {
                Logger.ErrorException(ex.Message, ex);
                ret = false;
            }
            try { 
                ret &= deletePatient4(numPatient);
            }
            catch (BtrNetException.BtrNetException ex)
            {
                Logger.ErrorException(ex.Message, ex);
                ret = false;
            }
            try { 
                // The mutuelle delete runs even for patients that never had one.
                // deletePatientMutuelle treats a missing row as success, so that case leaves ret
                // unchanged.
                ret &= deletePatientMutuelle(numPatient);
            }
            catch (BtrNetException.BtrNetException ex)
            {
                Logger.ErrorException(ex.Message, ex);
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Rewrites the patient's existing rows in each file. Unlike Remove, a failure on the main
        /// file does not stop the linked updates. Every step runs and ret is the AND of all of
        /// them. No step is undone when a later one fails, so a false result can leave some files
        /// updated and others not. The update helpers never create rows: a part with no stored row
        /// throws "non trouvé" and makes the result false.
        /// </summary>
        public bool Update(PatientV3 item)
        {
            var ret = true;
            try
            {
                // updatePatient also right-pads nothing; it left-pads numPerso with spaces before
                // writing (see that method). An IndexOutOfRangeException from that padding would
                // not be caught here, since only BtrNetException is handled.
                ret = updatePatient(item);
            }
            catch (BtrNetException.BtrNetException ex)
            {
                Logger.ErrorException(ex.Message, ex);
                ret = false;
            }
            try { 
                // Runs even if the main update failed, because ret is combined with &= only after
                // the call returns.
                ret &= updatePatient2(item);
            }
            catch (BtrNetException.BtrNetException ex)
            {
                Logger.ErrorException(ex.Message, ex);
                ret = false;
            }
            try { 
                ret &= updatePatient3(item);
            }
            catch (BtrNetException.BtrNetException ex)
            {
                Logger.ErrorException(ex.Message, ex);
                ret = false;
            }
            try { 
                ret &= updatePatient4(item);
            }
            catch (BtrNetException.BtrNetException ex)
            {
                Logger.ErrorException(ex.Message, ex);
                ret = false;
            }
            try { 
                // With no ClientMut the mutuelle step is skipped and counts as success, so any
                // mutuelle row already stored stays as it was. This matches getClientMutuelle,
                // which leaves ClientMut null for patients without a mutuelle row.
                if (item.ClientMut != null)
                    ret &= updatePatientMutuelle(item);
            }
            catch (BtrNetException.BtrNetException ex)
            {
                Logger.ErrorException(ex.Message, ex);
                ret = false;
            }

            return ret;
        }

        #endregion

        #region methods

        /// <summary>
        /// Returns 0 for an empty main file, an open failure or an exception alike, so 0 cannot
        /// tell these cases apart.
        /// </summary>
        public uint GetLastIdPatient()
        {
            return getLastIdPatient();
        }

        /// <summary>
        /// Counts the records of the main client file only; the linked files are not counted.
        /// </summary>
        public int GetNumberRecords()
        {
            return BtrNetManager.GetNumberRecords(BtrNetDALManager.FILE_CLIENTS_DAT);
        }

        /// <summary>
        /// Loads every main-file record in one call, then converts each one into a PatientV3
        /// holding only Client. Client2, Client3, Client4 and ClientMut stay as a new PatientV3
        /// leaves them. Unlike GetPatientById, this method does not check BtrNetDALManager.IsInit.
        /// </summary>
        public async Task<List<PatientV3>> GetAllPatients()
        {
            var _listePatientV3 = BtrNetManager.GetAllRecords<btrClientsData>(BtrNetDALManager.FILE_CLIENTS_DAT);

            int len = _listePatientV3.Count;
            // Integer division sets the slice size. With 25 records, range is 2, so slices 0 to 8
            // cover [0,2) up to [16,18) and the last slice covers [18,25). With 7 records, range
            // is 0, every slice but the last is empty, and the last takes [0,7). With 0 records,
            // all slices are empty and an empty list is returned.
            int range = len / NUMBER_OF_THREADS;

            Task<List<PatientV3>>[] arTask = new Task<List<PatientV3>>[NUMBER_OF_THREADS];

            for (int i = 0; i < NUMBER_OF_THREADS; i++)
            {
                // deb and fin are declared inside the loop body, so each lambda captures its own
                // pair. Variables shared across iterations would give every task the final bounds.
                int deb = i * range;
                // Only the last slice stretches to len, so the records that the division leaves
                // over are not dropped.
                int fin = i + 1 == NUMBER_OF_THREADS ? len : (i + 1) * range;

                // The lambda itself returns Task.FromResult(l), so StartNew yields a task of a
                // task. Awaiting it unwraps one level and stores the completed inner task in
                // arTask. Each slice is therefore fully converted before the loop starts the next
                // one.
                arTask[i] = await Task.Factory.StartNew(() =>
                {
                    var l = new List<PatientV3>(fin - deb);
                    for (int j = deb; j < fin; j++)
                    {
                        var p = new PatientV3();
                        p.Client = _listePatientV3[j].ConversionBtrToNet<btrClientsData, ClientV3>();
                        l.Add(p);
                    }
                    return Task.FromResult(l);
                });
            }

            // WhenAll returns the slice lists in arTask order. That order follows the index
            // ranges, so concatenating them keeps the order that GetAllRecords produced.
            var ret = await Task.WhenAll(arTask);

            List<PatientV3> returnListe = new List<PatientV3>();
            // All is used only for its side effect. The lambda always returns true, so every slice
            // list is appended and none is skipped.
            ret.All(x => { returnListe.AddRange(x); return true; });

            return returnListe;
        }

        #region get

        /// <summary>
        /// Get un client à partir de son id
        /// </summary>
        /// <param name="idPatient"></param>
        /// <returns></returns>
        private PatientV3 getPatient(uint idPatient)
        {
            // Returns null for a missing record, a failed open or any exception. Callers cannot
            // tell these cases apart, except through the log.
            try
            {
                btrClientsData record = new btrClientsData();

                // A new BtrFileBase per call means the handle is not shared with other threads or
                // with the linked reads below.
                BtrFileBase<btrClientsData> fileDat = new BtrFileBase<btrClientsData>(BtrNetDALManager.FILE_CLIENTS_DAT);
                short s = fileDat.Open();
                if (s != (short)BtrErrorEnum.Ok)
                {
                    Logger.Error(string.Format("Erreur Open file:{0}. Code {1}", BtrNetDALManager.FILE_CLIENTS_DAT, s));
                    return null;
                }
                // Exact-match lookup on key 0 with the patient number. The result lands in record
                // only when the status is Ok.
                var btrOp = fileDat.Index(BtrOperationEnum.GetEqual, 0, ref record, idPatient);
                // The main file is closed before the status is checked and before the linked
                // getters open their own files, so only one file is open at a time.
                fileDat.Close();
                // Any status other than Ok, including key-not-found, skips this block and reaches
                // the final return null.
                if (btrOp == BtrErrorEnum.Ok)
                {
                    var patient = new PatientV3();
                    patient.Client = record.ConversionBtrToNet<btrClientsData, ClientV3>();
                    // When conversion yields no Client, a PatientV3 with every part unset is
                    // returned rather than null.
                    if (patient.Client != null)
                    {
                        // Populate
                        patient.Client2 = getClient2(patient.Client.EtatCivil.Numero);
                        patient.Client3 = getClient3(patient.Client.EtatCivil.Numero);
                        patient.Client4 = getClient4(patient.Client.EtatCivil.Numero);
                        // ClientMut stays null when the mutuelle file has no row for this number.
                        // Update and addPatient rely on that null to skip the mutuelle step.
                        patient.ClientMut = getClientMutuelle(patient.Client.EtatCivil.Numero);
                    }
                    return patient;
                }
            }
            catch (Exception ex)
            {
                // The catch covers the main read and all four linked reads. In practice it mostly
                // catches the main read and conversion, because the linked getters already handle
                // their own errors.
                Logger.ErrorException("Erreur sur getPatient", ex);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Obtiens les données du PDS
        /// </summary>
        /// <param name="numPatient"></param>
        /// <returns></returns>
        private Client2V3 getClient2(uint numPatient)
        {
            try
            {
                btrClients2Data record = new btrClients2Data();

                BtrFileBase<btrClients2Data> btr = new BtrFileBase<btrClients2Data>(BtrNetDALManager.FILE_CLIENTS2_DAT);
                // An open failure is logged without a status code, unlike getPatient, and gives a
                // null Client2.
                if (btr.Open() != (short)BtrErrorEnum.Ok)
                {
                    Logger.Error(string.Format("Erreur Open file:{0}", BtrNetDALManager.FILE_CLIENTS2_DAT));
                    return null;
                }
                var ret = btr.Index(BtrOperationEnum.GetEqual, 0, ref record, numPatient);
                btr.Close();
                var model = record.ConversionBtrToNet<btrClients2Data, Client2V3>();
                if (model != null)
                {
                    // Runs only on a non-null model, so a failed conversion is returned as null
                    // unchanged.
                    ClientZoneVariable.GetDataZoneVariable(model);
                }
                return model;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Erreur sur getPatient2", ex);
                return null;
            }
        }

        /// <summary>
        /// Obtiens les données de la table Clients3
        /// </summary>
        /// <param name="numPatient"></param>
        /// <returns></returns>
        private Client3V3 getClient3(uint numPatient)
        {
            try
            {
                btrClients3Data record = new btrClients3Data();

                BtrFileBase<btrClients3Data> btr = new BtrFileBase<btrClients3Data>(BtrNetDALManager.FILE_CLIENTS3_DAT);
                if (btr.Open() != (short)BtrErrorEnum.Ok)
                {
                    Logger.Error(string.Format("Erreur Open file:{0}", BtrNetDALManager.FILE_CLIENTS3_DAT));
                    return null;
                }
                var ret = btr.Index(BtrOperationEnum.GetEqual, 0, ref record, numPatient);
                btr.Close();
                return record.ConversionBtrToNet<btrClients3Data, Client3V3>();
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Erreur sur getPatient3", ex);
                return null;
            }
        }

        /// <summary>
        /// Obtiens les données du PDS
        /// </summary>
        /// <param name="numPatient"></param>
        /// <returns></returns>
        private Client4V3 getClient4(uint numPatient)
        {
            try
            {
                btrClients4Data record = new btrClients4Data();

                BtrFileBase<btrClients4Data> btr = new BtrFileBase<btrClients4Data>(BtrNetDALManager.FILE_CLIENTS4_DAT);
                if (btr.Open() != (short)BtrErrorEnum.Ok)
                {
                    Logger.Error(string.Format("Erreur Open file:{0}", BtrNetDALManager.FILE_CLIENTS4_DAT));
                    return null;
                }
                var ret = btr.Index(BtrOperationEnum.GetEqual, 0, ref record, numPatient);
                btr.Close();
                return record.ConversionBtrToNet<btrClients4Data, Client4V3>();
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Erreur sur getPatient4", ex);
                return null;
            }
        }

        /// <summary>
        /// Obtiens le données de la mutuelle
        /// </summary>
        /// <param name="numPatient"></param>
        /// <returns></returns>
        private ClientMutuelleV3 getClientMutuelle(uint numPatient)
        {
            try
            {
                btrClientMutuelle record = new btrClientMutuelle();

                BtrFileBase<btrClientMutuelle> btr = new BtrFileBase<btrClientMutuelle>(BtrNetDALManager.FILE_CLIEMUT_DAT);
                if (btr.Open() != (short)BtrErrorEnum.Ok)
                {
                    Logger.Error(string.Format("Erreur Open file:{0}", BtrNetDALManager.FILE_CLIEMUT_DAT));
                    return null;
                }
                var ret = btr.Index(BtrOperationEnum.GetEqual, 0, ref record, numPatient);
                btr.Close();
                // A missing key means the patient has no mutuelle, and it gives null rather than a
                // converted empty buffer. Any other status still goes on to conversion.
                if (ret == BtrErrorEnum.KeyDoNotExist)
                {
                    return null;
                }
                else
                {
                    return record.ConversionBtrToNet<btrClientMutuelle, ClientMutuelleV3>();
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Erreur sur getClientMutuelle", ex);
                return null;
            }
        }

        /// <summary>
        /// Obtiens le dernier numero de patient
        /// </summary>
        /// <returns></returns>
        private static uint getLastIdPatient()
        {
            try
            {
                btrClientsData record = new btrClientsData();

                BtrFileBase<btrClientsData> btr = new BtrFileBase<btrClientsData>(BtrNetDALManager.FILE_CLIENTS_DAT);
                if (btr.Open() != (short)BtrErrorEnum.Ok)
                {
                    Logger.Error(string.Format("Erreur Open file:{0}", BtrNetDALManager.FILE_CLIENTS_DAT));
                    return 0;
                }
                uint idPatient = 0;
                // Only an Ok status copies a number. An empty file leaves idPatient at 0.
                if (btr.Index(BtrOperationEnum.GetLast, 0, ref record, 0) == BtrErrorEnum.Ok)
                {
                    idPatient = record.etCiv.numero;
                }
                // The file is closed only after the number has been copied out of record.
                btr.Close();
                return idPatient;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Erreur sur getClientMutuelle", ex);
                return 0;
            }
        }

        #endregion

        #region add

        /// <summary>
        /// Action à faire pour l'AddNew dans la table CLIENTS.DAT
        /// </summary>
        /// <param name="patient"></param>
        /// <returns></returns>
        private bool addPatient(PatientV3 patient)
        {
            BtrErrorEnum ret = BtrErrorEnum.Ok;

            btrClientsData record = patient.Client.ConversionNetToBtr<ClientV3, btrClientsData>();
            if (string.IsNullOrEmpty(record.numPerso.ToString()))
            {
                Logger.Error("Erreur sur addPatient: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur addPatient: echec ConversionNetToBtr");
            }

            BtrFileBase<btrClientsData> btr = new BtrFileBase<btrClientsData>(BtrNetDALManager.FILE_CLIENTS_DAT);
            short s = btr.Open();
            if (s != (short)BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur addPatient: Open file {0}", BtrNetDALManager.FILE_CLIENTS_DAT));
                // Thrown before any write. Add catches it and returns false, and no Remove is
                // called, because the rollback lives only in the later try block.
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)s, string.Format("Erreur addPatient: Open file {0}", BtrNetDALManager.FILE_CLIENTS_DAT));
            }
            
            // The main file is closed before the linked inserts start; each linked helper opens
            // its own file.
            ret = btr.Index(BtrOperationEnum.Insert, ref record);
            if (ret != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur addPatient: insertion failed. {0}", ret.ToString()));
                // A refused insert (a number already taken) wrote nothing: false, so that Add
                // does not roll back, by number, the patient already there.
                btr.Close();
                return false;
            }
            btr.Close();

            // From here on the main record exists. A failure in any linked insert must therefore
            // delete it again, together with any linked rows already written.
            try
            {
                // The order is fixed: Clients2, then Clients3, then Clients4, then the mutuelle
                // file. When a step throws, the steps after it are never attempted.
                addPatient2(patient);
                addPatient3(patient);
                addPatient4(patient);
                // Patients without a mutuelle get no row in the mutuelle file, which matches the
                // null that getClientMutuelle returns for them.
                if (patient.ClientMut != null)
                {
                    addPatientMutuelle(patient);
                }
            }
            catch (BtrNetException.BtrNetException)
            {
                // Rollback of the record inserted above.
                Remove(patient);
                // A bare throw rethrows the original exception with its stack. Add then logs the
                // actual linked-file error rather than a wrapper.
                throw;
            }
            return true;
        }

        /// <summary>
        /// Action à faire après l'AddNew dans la table CLIENTS2.DAT
        /// </summary>
        /// <param name="patient"></param>
        /// <returns></returns>
        private bool addPatient2(PatientV3 patient)
        {
            BtrErrorEnum ret = BtrErrorEnum.Ok;

            ClientZoneVariable.SetDataZoneVariable(patient.Client2);
            btrClients2Data record = patient.Client2.ConversionNetToBtr<Client2V3, btrClients2Data>();
            if (string.IsNullOrEmpty(record.etCiv.numero.ToString()))
            {
                Logger.Error("Erreur sur addPatient2: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur addPatient2: echec ConversionNetToBtr");
            }

            BtrFileBase<btrClients2Data> btr = new BtrFileBase<btrClients2Data>(BtrNetDALManager.FILE_CLIENTS2_DAT);
            short s = btr.Open();
            if (s != (short)BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur addPatient2: Open file {0}", BtrNetDALManager.FILE_CLIENTS2_DAT));
                // An open failure throws a status-based exception, so addPatient rolls back the
                // main record.
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)s, string.Format("Erreur addPatient2: Open file {0}", BtrNetDALManager.FILE_CLIENTS2_DAT));
            }
            ret = btr.Index(BtrOperationEnum.Insert, ref record);
            if (ret != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur addPatient2: insertion failed. {0}", ret.ToString()));
                // The file is closed before throwing. Remove, called by addPatient's rollback, can
                // then reopen Clients2 without a handle from this attempt still open.
                btr.Close();
                throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur addPatient2: insertion failed. {0}", ret.ToString()));
            }

            btr.Close();

            return true;
        }

        /// <summary>
        /// Action à faire après un AddNew dans la table CLIENTS3.DAT
        /// </summary>
        /// <param name="patient"></param>
        /// <returns></returns>
        private bool addPatient3(PatientV3 patient)
        {
            BtrErrorEnum ret = BtrErrorEnum.Ok;

            btrClients3Data record = patient.Client3.ConversionNetToBtr<Client3V3, btrClients3Data>();
            if (string.IsNullOrEmpty(new string(record.numPerso)))
            {
                Logger.Error("Erreur sur addPatient3: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur addPatient3: echec ConversionNetToBtr");
            }

            BtrFileBase<btrClients3Data> btr = new BtrFileBase<btrClients3Data>(BtrNetDALManager.FILE_CLIENTS3_DAT);
            short s = btr.Open();
            if (s != (short)BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur addPatient3: Open file {0}", BtrNetDALManager.FILE_CLIENTS_DAT));
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)s, string.Format("Erreur addPatient3: Open file {0}", BtrNetDALManager.FILE_CLIENTS3_DAT));
            }

            ret = btr.Index(BtrOperationEnum.Insert, ref record);
            if (ret != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur addPatient3: insertion failed. {0}", ret.ToString()));
                btr.Close();
                // A refused Clients3 insert throws after closing, so the rollback in addPatient
                // deletes both the main and the Clients2 rows.
                throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur addPatient3: insertion failed. {0}", ret.ToString()));
            }
            btr.Close();
            return true;
        }

        /// <summary>
        /// Action à faire après un AddNew dans la table CLIENTS4.DAT
        /// </summary>
        /// <param name="patient"></param>
        /// <returns></returns>
        private bool addPatient4(PatientV3 patient)
        {
            BtrErrorEnum ret = BtrErrorEnum.Ok;

            btrClients4Data record = patient.Client4.ConversionNetToBtr<Client4V3, btrClients4Data>();
            if (string.IsNullOrEmpty(record.numero.ToString()))
            {
                Logger.Error("Erreur sur addPatient4: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur addPatient4: echec ConversionNetToBtr");
            }

            BtrFileBase<btrClients4Data> btr = new BtrFileBase<btrClients4Data>(BtrNetDALManager.FILE_CLIENTS4_DAT);
            short s = btr.Open();
            if (s != (short)BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur addPatient4: Open file {0}", BtrNetDALManager.FILE_CLIENTS4_DAT));
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)s, string.Format("Erreur addPatient4: Open file {0}", BtrNetDALManager.FILE_CLIENTS4_DAT));
            }

            ret = btr.Index(BtrOperationEnum.Insert, ref record);
            if (ret != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur addPatient4: insertion failed. {0}", ret.ToString()));
                btr.Close();
                throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur addPatient4: insertion failed. {0}", ret.ToString()));
            }
            btr.Close();

            return true;
        }

        /// <summary>
        /// Action à faire après un AddNew dans la table ClientMutuelle.dat
        /// </summary>
        /// <param name="patient"></param>
        /// <returns></returns>
        private bool addPatientMutuelle(PatientV3 patient)
        {
            BtrErrorEnum ret = BtrErrorEnum.Ok;

            btrClientMutuelle record = patient.ClientMut.ConversionNetToBtr<ClientMutuelleV3, btrClientMutuelle>();
            if (string.IsNullOrEmpty(record.numero.ToString()))
            {
                Logger.Error("Erreur sur addPatientMutuelle: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur addPatientMutuelle: echec ConversionNetToBtr");
            }

            BtrFileBase<btrClientMutuelle> btr = new BtrFileBase<btrClientMutuelle>(BtrNetDALManager.FILE_CLIEMUT_DAT);
            short s = btr.Open();
            if (s != (short)BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur addPatientMutuelle: Open file {0}", BtrNetDALManager.FILE_CLIEMUT_DAT));
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)s, string.Format("Erreur addPatientMutuelle: Open file {0}", BtrNetDALManager.FILE_CLIEMUT_DAT));
            }

            ret = btr.Index(BtrOperationEnum.Insert, ref record);
            if (ret != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur addPatientMutuelle: insertion failed. {0}", ret.ToString()));
                btr.Close();
                throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur addPatientMutuelle: insertion failed. {0}", ret.ToString()));
            }
            btr.Close();
            return true;
        }

        #endregion

        #region update

        /// <summary>
        /// Action à faire pour l'Update dans la table CLIENTS.DAT
        /// </summary>
        /// <param name="patient"></param>
        /// <returns></returns>
        private bool updatePatient(PatientV3 patient)
        {
            BtrErrorEnum ret = BtrErrorEnum.Ok;

            btrClientsData record = patient.Client.ConversionNetToBtr<ClientV3, btrClientsData>();
            if (string.IsNullOrEmpty(record.numPerso.ToString()))
            {
                Logger.Error("Erreur sur updatePatient: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur updatePatient: echec ConversionNetToBtr");
            }

            // Remplir le numero partner avec des espaces
            var i = patient.Client.NumeroClient.Length;
            // numPerso must hold at least 6 characters, because the final pass writes slot 5. A
            // null NumeroClient fails here with NullReferenceException.
            var lenSpaceStr = 6 - i;
            while (lenSpaceStr > 0)
            {
                for (int j = i; j > 0; j--)
                {
                    record.numPerso[j] = record.numPerso[j - 1];
                }
                record.numPerso[0] = ' ';
                i++;
                lenSpaceStr--;
            }

            BtrFileBase<btrClientsData> btr = new BtrFileBase<btrClientsData>(BtrNetDALManager.FILE_CLIENTS_DAT);
            short s = btr.Open();
            if (s != (short)BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur updatePatient: Open file {0}", BtrNetDALManager.FILE_CLIENTS_DAT));
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)s, string.Format("Erreur updatePatient: Open file {0}", BtrNetDALManager.FILE_CLIENTS_DAT));
            }

            // Il faut avoir le GetDirect dans le cadre pour lancer le update 
            // (de plus on ne peut pas passer getDirect à l'extérieur de l'objet sinon on perd le lock)
            btrClientsData record2 = new btrClientsData();
            // The lookup reads into a separate buffer, record2, so the new data in record is not
            // overwritten. It also positions the file on the row that the following Update
            // replaces.
            ret = btr.Index(BtrOperationEnum.GetEqual, 0, ref record2, patient.Client.EtatCivil.Numero);
            if (ret != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur updatePatient: patient non trouvé. {0}", ret.ToString()));
                btr.Close();
                throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur updatePatient: patient non trouvé. {0}", ret.ToString()));
            }

            // The update passes the full marshalled size of the record as the data length, key 0,
            // and the patient number from Client.
            ret = btr.Index(BtrOperationEnum.Update, 0, Marshal.SizeOf(record), ref record, patient.Client.EtatCivil.Numero);
            if (ret != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur updatePatient: update failed. {0}", ret.ToString()));
                btr.Close();
                throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur updatePatient: update failed. {0}", ret.ToString()));
            }
            btr.Close();
            return true;
        }

        /// <summary>
        /// Action à faire pour l'Update dans la table CLIENTS2.DAT
        /// </summary>
        /// <param name="patient"></param>
        /// <returns></returns>
        private bool updatePatient2(PatientV3 patient)
        {
            BtrErrorEnum ret = BtrErrorEnum.Ok;

            ClientZoneVariable.SetDataZoneVariable(patient.Client2);
            btrClients2Data record = patient.Client2.ConversionNetToBtr<Client2V3, btrClients2Data>();
            if (string.IsNullOrEmpty(record.etCiv.numero.ToString()))
            {
                Logger.Error("Erreur sur updatePatient2: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur updatePatient2: echec ConversionNetToBtr");
            }

            BtrFileBase<btrClients2Data> btr = new BtrFileBase<btrClients2Data>(BtrNetDALManager.FILE_CLIENTS2_DAT);
            short s = btr.Open();
            if (s != (short)BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur updatePatient2: Open file {0}", BtrNetDALManager.FILE_CLIENTS2_DAT));
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)s, string.Format("Erreur updatePatient2: Open file {0}", BtrNetDALManager.FILE_CLIENTS2_DAT));
            }
            // Il faut avoir le GetDirect dans le cadre pour lancer le update 
            // (de plus on ne peut pas passer getDirect à l'extérieur de l'objet sinon on perd le lock)
            btrClients2Data record2 = new btrClients2Data();
            // The positioning read uses the number inside Client2, not the one in Client. A
            // Client2 carrying another number would update that other patient's row.
            ret = btr.Index(BtrOperationEnum.GetEqual, 0, ref record2, patient.Client2.EtatCivilPatient.Numero);
            if (ret != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur updatePatient2: patient non trouvé. {0}", ret.ToString()));
                btr.Close();
                throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur updatePatient2: patient non trouvé. {0}", ret.ToString()));
            }
            // Same replace step as updatePatient, sized by the marshalled Clients2 record.
            ret = btr.Index(BtrOperationEnum.Update, 0, Marshal.SizeOf(record), ref record, patient.Client2.EtatCivilPatient.Numero);
            if (ret != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur updatePatient2: update failed. {0}", ret.ToString()));
                btr.Close();
                throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur updatePatient2: update failed. {0}", ret.ToString()));
            }
            btr.Close();
            return true;
        }

        /// <summary>
        /// Action à faire pour l'Update dans la table CLIENTS3.DAT
        /// </summary>
        /// <param name="patient"></param>
        /// <returns></returns>
        private bool updatePatient3(PatientV3 patient)
        {
            BtrErrorEnum rs = BtrErrorEnum.Ok;

            btrClients3Data record = patient.Client3.ConversionNetToBtr<Client3V3, btrClients3Data>();
            if (string.IsNullOrEmpty(record.Patient.numero.ToString()))
            {
                Logger.Error("Erreur sur updatePatient3: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur updatePatient3: echec ConversionNetToBtr");
            }
            BtrFileBase<btrClients3Data> btr = new BtrFileBase<btrClients3Data>(BtrNetDALManager.FILE_CLIENTS3_DAT);
            short s = btr.Open();
            if (s != (short)BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur updatePatient3: Open file {0}", BtrNetDALManager.FILE_CLIENTS3_DAT));
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)s, string.Format("Erreur updatePatient3: Open file {0}", BtrNetDALManager.FILE_CLIENTS3_DAT));
            }
            // Il faut avoir le GetDirect dans le cadre pour lancer le update 
            // (de plus on ne peut pas passer getDirect à l'extérieur de l'objet sinon on perd le lock)
            btrClients3Data record2 = new btrClients3Data();
            rs = btr.Index(BtrOperationEnum.GetEqual, 0, ref record2, patient.Client3.Patient.Numero);
            if (rs != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur updatePatient3: patient non trouvé. {0}", rs.ToString()));
                btr.Close();
                throw BtrNetDALManager.GetBtrNetException(rs, string.Format("Erreur updatePatient3: patient non trouvé. {0}", rs.ToString()));
            }
            // The update is sized by Marshal.SizeOf of the Clients3 record and keyed by the number
            // read from Client3.
            rs = btr.Index(BtrOperationEnum.Update, 0, Marshal.SizeOf(record), ref record, patient.Client3.Patient.Numero);
            if (rs != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur updatePatient3: update failed. {0}", rs.ToString()));
                btr.Close();
                throw BtrNetDALManager.GetBtrNetException(rs, string.Format("Erreur updatePatient3: update failed. {0}", rs.ToString()));
            }
            btr.Close();
            return true;
        }

        /// <summary>
        /// Action à faire pour l'Update dans la table CLIENTS4.DAT
        /// </summary>
        /// <param name="patient"></param>
        /// <returns></returns>
        private bool updatePatient4(PatientV3 patient)
        {
            BtrErrorEnum rs = BtrErrorEnum.Ok;

            btrClients4Data record = patient.Client4.ConversionNetToBtr<Client4V3, btrClients4Data>();
            if (string.IsNullOrEmpty(record.numero.ToString()))
            {
                Logger.Error("Erreur sur updatePatient4: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur updatePatient4: echec ConversionNetToBtr");
            }

            BtrFileBase<btrClients4Data> btr = new BtrFileBase<btrClients4Data>(BtrNetDALManager.FILE_CLIENTS4_DAT);
            short s = btr.Open();
            if (s != (short)BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur updatePatient4: Open file {0}", BtrNetDALManager.FILE_CLIENTS4_DAT));
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)s, string.Format("Erreur updatePatient4: Open file {0}", BtrNetDALManager.FILE_CLIENTS4_DAT));
            }

            // Il faut avoir le GetDirect dans le cadre pour lancer le update 
            // (de plus on ne peut pas passer getDirect à l'extérieur de l'objet sinon on perd le lock)
            btrClients4Data record2 = new btrClients4Data();
            rs = btr.Index(BtrOperationEnum.GetEqual, 0, ref record2, patient.Client4.NumeroPatient);
            if (rs != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur updatePatient4: patient non trouvé. {0}", rs.ToString()));
                btr.Close();
                throw BtrNetDALManager.GetBtrNetException(rs, string.Format("Erreur updatePatient4: patient non trouvé. {0}", rs.ToString()));
            }
            rs = btr.Index(BtrOperationEnum.Update, 0, Marshal.SizeOf(record), ref record, patient.Client4.NumeroPatient);
            if (rs != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur updatePatient4: update failed. {0}", rs.ToString()));
                btr.Close();
                throw BtrNetDALManager.GetBtrNetException(rs, string.Format("Erreur updatePatient4: update failed. {0}", rs.ToString()));
            }
            btr.Close();
            return true;
        }

        /// <summary>
        /// Action à faire pour l'Update dans la table ClientMutuelle.dat
        /// </summary>
        private bool updatePatientMutuelle(PatientV3 patient)
        {
            BtrErrorEnum rs = BtrErrorEnum.Ok;

            btrClientMutuelle record = patient.ClientMut.ConversionNetToBtr<ClientMutuelleV3, btrClientMutuelle>();
            if (string.IsNullOrEmpty(record.numero.ToString()))
            {
                Logger.Error("Erreur sur updatePatientMutuelle: echec ConversionNetToBtr");
                throw new ConversionNetToBtrException("Erreur sur updatePatientMutuelle: echec ConversionNetToBtr");
            }

            BtrFileBase<btrClientMutuelle> btr = new BtrFileBase<btrClientMutuelle>(BtrNetDALManager.FILE_CLIEMUT_DAT);
            short s = btr.Open();
            if (s != (short)BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur updatePatientMutuelle: Open file {0}", BtrNetDALManager.FILE_CLIEMUT_DAT));
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)s, string.Format("Erreur updatePatientMutuelle: Open file {0}", BtrNetDALManager.FILE_CLIEMUT_DAT));
            }

            // Il faut avoir le GetDirect dans le cadre pour lancer le update 
            // (de plus on ne peut pas passer getDirect à l'extérieur de l'objet sinon on perd le lock)
            btrClientMutuelle record2 = new btrClientMutuelle();
            rs = btr.Index(BtrOperationEnum.GetEqual, 0, ref record2, patient.Client4.NumeroPatient);
            if (rs != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur updatePatientMutuelle: patient non trouvé. {0}", rs.ToString()));
                btr.Close();
                throw BtrNetDALManager.GetBtrNetException(rs, string.Format("Erreur updatePatientMutuelle: patient non trouvé. {0}", rs.ToString()));
            }
            // This Update call passes no explicit data length, unlike the other four update
            // helpers.
            rs = btr.Index(BtrOperationEnum.Update, 0, ref record, patient.Client4.NumeroPatient);
            if (rs != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur updatePatientMutuelle: update failed. {0}", rs.ToString()));
                btr.Close();
                throw BtrNetDALManager.GetBtrNetException(rs, string.Format("Erreur updatePatientMutuelle: update failed. {0}", rs.ToString()));
            }
            btr.Close();
            return true;
        }

        #endregion

        #region delete

        /// <summary>
        /// Action à faire pour un Delete dans la table CLIENTS.DAT
        /// </summary>
        /// <param name="numPatient"></param>
        /// <returns></returns>
        private bool deletePatient(uint numPatient)
        {
            BtrErrorEnum ret = BtrErrorEnum.Ok;
            
            btrClientsData record;
            record = new btrClientsData();

            BtrFileBase<btrClientsData> btr = new BtrFileBase<btrClientsData>(BtrNetDALManager.FILE_CLIENTS_DAT);
            short s = btr.Open();
            if (s != (short)BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur deletePatient: Open file {0}", BtrNetDALManager.FILE_CLIENTS_DAT));
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)s, string.Format("Erreur deletePatient: Open file {0}", BtrNetDALManager.FILE_CLIENTS_DAT));
            }
            // Il faut avoir le GetDirect dans le cadre pour lancer le update 
            // (de plus on ne peut pas passer getDirect à l'extérieur de l'objet sinon on perd le lock)
            ret = btr.Index(BtrOperationEnum.GetEqual, 0, ref record, numPatient);
            if (ret != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur deletePatient: patient à supprimer non trouvé. {0}", ret.ToString()));
                btr.Close();
                throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur deletePatient: patient à supprimer non trouvé. {0}", ret.ToString()));
            }

            // Any status other than Ok, including key-not-found, closes the file and throws.
            ret = btr.Index(BtrOperationEnum.Delete, 0, ref record, numPatient);
            if (ret != BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur deletePatient: suppression failed. {0}", ret.ToString()));
                btr.Close();
                throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur deletePatient: patient à supprimer failed. {0}", ret.ToString()));
            }
            btr.Close();
            return true;
        }

        /// <summary>
        /// Action à faire avant un Delete dans la table CLIENTS2.DAT
        /// </summary>
        /// <param name="numPatient"></param>
        /// <returns></returns>
        private bool deletePatient2(uint numPatient)
        {
            BtrErrorEnum ret = BtrErrorEnum.Ok;

            btrClients2Data record = new btrClients2Data();

            BtrFileBase<btrClients2Data> btr = new BtrFileBase<btrClients2Data>(BtrNetDALManager.FILE_CLIENTS2_DAT);
            short s = btr.Open();
            if (s != (short)BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur deletePatient2: Open file {0}", BtrNetDALManager.FILE_CLIENTS2_DAT));
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)s, string.Format("Erreur deletePatient2: Open file {0}", BtrNetDALManager.FILE_CLIENTS2_DAT));
            }
            // Il faut avoir le GetDirect dans le cadre pour lancer le update 
            // (de plus on ne peut pas passer getDirect à l'extérieur de l'objet sinon on perd le lock)
            ret = btr.Index(BtrOperationEnum.GetEqual, 0, ref record, numPatient);
            // Ok and KeyDoNotExist share a case label, and only Ok goes on to delete.
            // KeyDoNotExist falls to break and returns true; every other status closes the file
            // and throws.
            switch (ret)
            {
                case BtrErrorEnum.Ok:
                case BtrErrorEnum.KeyDoNotExist:
                    if (ret == BtrErrorEnum.Ok)
                    {
                        // Deletes the row that the lookup just positioned on. Key-not-found is
                        // tolerated here as well.
                        ret = btr.Index(BtrOperationEnum.Delete, 0, ref record, numPatient);
                        switch (ret)
                        {
                            case BtrErrorEnum.Ok:
                            case BtrErrorEnum.KeyDoNotExist: // Ok, pas d'enregistrement
                                break;

                            default:
                                Logger.Error(string.Format("Erreur deletePatient2: suppression failed. {0}", ret.ToString()));
                                btr.Close();
                                throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur deletePatient2: patient à supprimer failed. {0}", ret.ToString()));
                        }
                    }
                    break;

                // Errors other than a missing key, such as a locked or unreadable file, still fail
                // the step.
                default:
                    Logger.Error(string.Format("Erreur deletePatient2: patient à supprimer non trouvé. {0}", ret.ToString()));
                    btr.Close();
                    throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur deletePatient2: patient à supprimer non trouvé. {0}", ret.ToString()));
            }
            btr.Close();
            return true;
        }

        /// <summary>
        /// Action à faire avant un Delete dans la table CLIENTS3.DAT
        /// </summary>
        /// <param name="numPatient"></param>
        /// <returns></returns>
        private bool deletePatient3(uint numPatient)
        {
            BtrErrorEnum ret = BtrErrorEnum.Ok;

            btrClients3Data record = new btrClients3Data();

            BtrFileBase<btrClients3Data> btr = new BtrFileBase<btrClients3Data>(BtrNetDALManager.FILE_CLIENTS3_DAT);
            short s = btr.Open();
            if (s != (short)BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur deletePatient3: Open file {0}", BtrNetDALManager.FILE_CLIENTS3_DAT));
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)s, string.Format("Erreur deletePatient3: Open file {0}", BtrNetDALManager.FILE_CLIENTS3_DAT));
            }
            // Il faut avoir le GetDirect dans le cadre pour lancer le update 
            // (de plus on ne peut pas passer getDirect à l'extérieur de l'objet sinon on perd le lock)
            ret = btr.Index(BtrOperationEnum.GetEqual, 0, ref record, numPatient);
            // Only an Ok lookup leads to a delete; key-not-found ends the method with true.
            switch (ret)
            {
                case BtrErrorEnum.Ok:
                case BtrErrorEnum.KeyDoNotExist:
                    if (ret == BtrErrorEnum.Ok)
                    {
                        ret = btr.Index(BtrOperationEnum.Delete, 0, ref record, numPatient);
                        switch (ret)
                        {
                            case BtrErrorEnum.Ok:
                            case BtrErrorEnum.KeyDoNotExist: // Ok, pas d'enregistrement
                                break;

                            default:
                                Logger.Error(string.Format("Erreur deletePatient3: suppression failed. {0}", ret.ToString()));
                                btr.Close();
                                throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur deletePatient3: suppression failed. {0}", ret.ToString()));
                        }
                    }
                    break;

                default:
                    Logger.Error(string.Format("Erreur deletePatient3: patient à supprimer non trouvé. {0}", ret.ToString()));
                    btr.Close();
                    throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur deletePatient3: patient à supprimer non trouvé. {0}", ret.ToString()));
            }
            btr.Close();
            return true;
        }

        /// <summary>
        /// Action à faire avant un Delete dans la table CLIENTS4.DAT
        /// </summary>
        /// <param name="numPatient"></param>
        /// <returns></returns>
        private bool deletePatient4(uint numPatient)
        {
            BtrErrorEnum ret = BtrErrorEnum.Ok;

            btrClients4Data record = new btrClients4Data();

            BtrFileBase<btrClients4Data> btr = new BtrFileBase<btrClients4Data>(BtrNetDALManager.FILE_CLIENTS4_DAT);
            short s = btr.Open();
            if (s != (short)BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur deletePatient4: Open file {0}", BtrNetDALManager.FILE_CLIENTS4_DAT));
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)s, string.Format("Erreur deletePatient4: Open file {0}", BtrNetDALManager.FILE_CLIENTS4_DAT));
            }

            // Il faut avoir le GetDirect dans le cadre pour lancer le update 
            // (de plus on ne peut pas passer getDirect à l'extérieur de l'objet sinon on perd le lock)
            ret = btr.Index(BtrOperationEnum.GetEqual, 0, ref record, numPatient);
            // Ok deletes, KeyDoNotExist skips the delete, and any other status closes the file and
            // throws.
            switch (ret)
            {
                case BtrErrorEnum.Ok:
                case BtrErrorEnum.KeyDoNotExist:
                    if (ret == BtrErrorEnum.Ok)
                    {
                        ret = btr.Index(BtrOperationEnum.Delete, 0, ref record, numPatient);
                        switch (ret)
                        {
                            case BtrErrorEnum.Ok:
                            case BtrErrorEnum.KeyDoNotExist: // Ok, pas d'enregistrement
                                break;

                            default:
                                Logger.Error(string.Format("Erreur deletePatient4: suppression failed. {0}", ret.ToString()));
                                btr.Close();
                                throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur deletePatient4: suppression failed. {0}", ret.ToString()));
                        }
                    }
                    break;

                default:
                    Logger.Error(string.Format("Erreur deletePatient4: patient à supprimer non trouvé failed. {0}", ret.ToString()));
                    btr.Close();
                    throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur deletePatient4: patient à supprimer non trouvé. {0}", ret.ToString()));
            }
            btr.Close();
            return true;
        }

        /// <summary>
        /// Action à faire avant un Delete dans la table ClientMutuelle.dat
        /// </summary>
        /// <param name="numPatient"></param>
        /// <returns></returns>
        private bool deletePatientMutuelle(uint numPatient)
        {
            BtrErrorEnum ret = BtrErrorEnum.Ok;

            btrClientMutuelle record = new btrClientMutuelle();

            BtrFileBase<btrClientMutuelle> btr = new BtrFileBase<btrClientMutuelle>(BtrNetDALManager.FILE_CLIEMUT_DAT);
            short s = btr.Open();
            if (s != (short)BtrErrorEnum.Ok)
            {
                Logger.Error(string.Format("Erreur deletePatientMutuelle: Open file {0}", BtrNetDALManager.FILE_CLIEMUT_DAT));
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)s, string.Format("Erreur deletePatientMutuelle: Open file {0}", BtrNetDALManager.FILE_CLIEMUT_DAT));
            }

            ret = btr.Index(BtrOperationEnum.GetEqual, 0, ref record, numPatient);
            // The same two-level status switch as the other linked deletes: lookup first, then
            // delete only after an Ok lookup.
            switch (ret)
            {
                case BtrErrorEnum.Ok:
                case BtrErrorEnum.KeyDoNotExist:
                    if (ret == BtrErrorEnum.Ok)
                    {
                        ret = btr.Index(BtrOperationEnum.Delete, 0, ref record, numPatient);
                        switch (ret)
                        {
                            case BtrErrorEnum.Ok:
                            case BtrErrorEnum.KeyDoNotExist: // Ok, pas d'enregistrement
                                break;

                            default:
                                Logger.Error(string.Format("Erreur deletePatientMutuelle: suppression failed. {0}", ret.ToString()));
                                btr.Close();
                                throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur deletePatientMutuelle: suppression failed. {0}", ret.ToString()));
                        }
                    }
                    break;

                default:
                    Logger.Error(string.Format("Erreur deletePatientMutuelle: patient à supprimer non trouvé failed. {0}", ret.ToString()));
                    btr.Close();
                    throw BtrNetDALManager.GetBtrNetException(ret, string.Format("Erreur deletePatientMutuelle: patient à supprimer non trouvé. {0}", ret.ToString()));
            }
            // Reached both when a row was deleted and when there was none to delete.
            btr.Close();
            return true;
        }

        #endregion

        #endregion methods
    }
}
