/*
 * Holds the process-wide state of the data layer: the Btrieve data directory, the full path of
 * each data file built from it, and the last error message. Either Initialize overload sets up
 * Serilog file logging, checks the directory and starts the Btrieve manager, and DisposeBtrieve
 * stops it. The path properties depend on PathBtrieve having been set by Initialize. The class
 * also hands out repository instances and turns Btrieve status codes into typed exceptions. It
 * also offers file-level helpers to read a file's specification, create a file from one, and clone
 * the client index file.
 */
using BtrNetDAL.BtrNetException;
using BtrNetLib.Btrieve;
using BtrNetLib.Converter;
using BtrNetLib.Interop;
using static BtrNetLib.Interop.InteropBtrieve;
using BtrNetDAL.Logging;
using BtrNetDAL.Repository;
using BtrNetModel.EntitiesV3;
using Serilog;
using System;
using System.IO;
using BtrNetLib;

namespace BtrNetDAL
{
    public static class BtrNetDALManager
    {
        /// <summary>
        /// Shared last-error text, written by Initialize and ProcessException and returned by
        /// GetLastError; there is one value for the whole process, so each new error overwrites the
        /// previous one.
        /// </summary>
        static string _lastError = String.Empty;
        private static readonly BtrNetDAL.Logging.ILog Logger = BtrNetDAL.Logging.LogProvider.GetCurrentClassLogger();
        #region Infos
        /// <summary>
        /// True as soon as PathBtrieve holds any non-empty text; the registry-based Initialize
        /// clears it when the directory is missing, so a failed directory check there leaves this
        /// false.
        /// </summary>
        public static bool IsInit
        {
            get { return (!String.IsNullOrEmpty(PathBtrieve)); }
        }
        /// <summary>
        /// Root directory of the data files; every FILE_* property below is combined with it, so
        /// reading them while it is null makes Path.Combine throw.
        /// </summary>
        public static string PathBtrieve { get; set; }
        public static string FILE_CLIENTS_DAT
        {
            get { return Path.Combine(PathBtrieve, @"Clients.dat"); }
        }
        public static string FILE_CLIENTS2_DAT
        {
            get { return Path.Combine(PathBtrieve, @"Clients2.dat"); }
        }
        public static string FILE_CLIENTS3_DAT
        {
            get { return Path.Combine(PathBtrieve, @"Clieindx.dat"); }
        }
        public static string FILE_CLIENTS4_DAT
        {
            get { return Path.Combine(PathBtrieve, @"Clients4.dat"); }
        }
        public static string FILE_CLIEMUT_DAT
        {
            get { return Path.Combine(PathBtrieve, @"Cliemut.dat"); }
        }
        public static string FILE_SOINS_DAT
        {
            get { return Path.Combine(PathBtrieve, @"Soins.dat"); }
        }
        public static string FILE_SOINS2_DAT
        {
            get { return Path.Combine(PathBtrieve, @"Soins2.dat"); }
        }
        public static string FILE_CABDETAI_DAT
        {
            get { return Path.Combine(PathBtrieve, @"cabdetai.dat"); }
        }
        public static string FILE_CONST_DAT
        {
            get { return Path.Combine(PathBtrieve, @"const_w.dat"); }
        }
        public static string FILE_CONST2_DAT
        {
            get { return Path.Combine(PathBtrieve, @"const_w2.dat"); }
        }
        public static string FILE_AGENDA_DAT
        {
            // Contains a composite format placeholder, so callers must pass the result through
            // String.Format with a number, e.g. 3 gives agenda03.dat and 12 gives agenda12.dat.
            get { return Path.Combine(PathBtrieve, @"agenda{0:00}.dat"); }
        }
        public static string FILE_FAMILLESACTES_DAT
        {
            get { return Path.Combine(PathBtrieve, @"famactes.dat"); }
        }
        public static string FILE_ACTESPARAM_DAT
        {
            get { return Path.Combine(PathBtrieve, @"paract.dat"); }
        }
        public static string FILE_DEVIS_DAT
        {
            get { return Path.Combine(PathBtrieve, @"devis.dat"); }
        }
        public static string FILE_DEVIS2_DAT
        {
            get { return Path.Combine(PathBtrieve, @"devis2.dat"); }
        }
        public static string FILE_OBSDEVIS_DAT
        {
            get { return Path.Combine(PathBtrieve, @"obsdevis.dat"); }
        }
        public static string FILE_QMEDICAL_DAT
        {
            get { return Path.Combine(PathBtrieve, @"question.dat"); }
        }
        #endregion

        #region Méthodes d'intialisation
        /// <summary>
        /// Reads the data directory from the Datas value of the local-machine registry key, checks
        /// that it exists on disk and starts the Btrieve manager on it; every failure ends in a
        /// false return with the reason in _lastError instead of an exception.
        /// </summary>
        public static bool Initialize()
        {
            // Replaces the global Serilog logger with one writing debug level and above to a daily
            // rolling file under the common application data folder; both overloads do this, so
            // calling either again reconfigures logging.
            Serilog.Log.Logger = new Serilog.LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo
                .RollingFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Cyvelix Software\BtrNetDAL\Log_BtrNetDAL-{Date}.txt")
                .CreateLogger();
            Serilog.Log.Logger.Information("############ BtrNetDALManager ############");
            try
            {
                var keyCyvelix = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Cyvelix\\Cyvelix");
                // A missing key or an empty value is thrown and caught below, so both end in the
                // same false return with the message stored in _lastError.
                if (keyCyvelix == null)
                    throw new Exception("Clé de registre Cyvelix non trouvée.");
                PathBtrieve = (string)keyCyvelix.GetValue("Datas", "");
                if (String.IsNullOrEmpty(PathBtrieve))
                    throw new Exception("Clé de registre 'Datas' de Cyvelix vide ou non trouvée.");
                if (!Directory.Exists(PathBtrieve))
                {
                    // Cleared so that IsInit reports false when the configured directory does not
                    // exist.
                    PathBtrieve = String.Empty;
                    _lastError = "Répertoires des données Cyvelix inexistant.";
                    Logger.Error(_lastError);
                    return false;
                }
                // Btrieve manager
                BtrNetManager.InitBtrieve(PathBtrieve);
                return true;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                Logger.ErrorException(ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Same as the parameterless overload but takes the data directory directly; on an empty or
        /// missing path it returns false without touching PathBtrieve, so any earlier value
        /// remains.
        /// </summary>
        public static bool Initialize(string pathCyvelixDatas)
        {
            Serilog.Log.Logger = new Serilog.LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo
                .RollingFile(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Cyvelix Software\BtrNetDAL\Log_BtrNetDAL-{Date}.txt")
                .CreateLogger();
            Serilog.Log.Logger.Information("############ BtrNetDALManager ############");

            if (String.IsNullOrEmpty(pathCyvelixDatas) || !Directory.Exists(pathCyvelixDatas))
            {
                _lastError = "Répertoires des données Cyvelix inexistant.";
                Logger.Error(_lastError);
                return false;
            }

            // Assigned only after validation, then handed to the Btrieve manager.
            PathBtrieve = pathCyvelixDatas;
            // Btrieve manager
            BtrNetManager.InitBtrieve(PathBtrieve);

            return true;
        }
        /// <summary>
        /// Stops the Btrieve manager started by Initialize.
        /// </summary>
        public static void DisposeBtrieve()
        {
            BtrNetManager.StopBtrieve();
        }

        #endregion

        #region Accesseurs aux objets correspondant aux fichiers btrieve
        static PatientRepository _patientRepo = null;
        public static PatientRepository PatientRepo
        {
            // Returns the field if it is set; otherwise it builds a new repository on each call
            // without storing it. Every accessor in this region follows the same pattern.
            get { return _patientRepo ?? new PatientRepository(); }
        }
        static CabinetDetailsRepository _cabdetailsRepo = null;
        public static CabinetDetailsRepository CabDetailsRepo
        {
            get { return _cabdetailsRepo ?? new CabinetDetailsRepository(); }
        }
        static CabinetRepository _cabinetRepo = null;
        public static CabinetRepository CabinetRepo
        {
            get { return _cabinetRepo ?? new CabinetRepository(); }
        }
        static SoinRepository _soinRepo = null;
        public static SoinRepository SoinRepo
        {
            get { return _soinRepo ?? new SoinRepository(); }
        }
        static AgendaRepository _agendaRepo = null;
        public static AgendaRepository AgendaRepo
        {
            get { return _agendaRepo ?? new AgendaRepository(); }
        }
        static ActeRepository _actesRepo = null;
        public static ActeRepository ActesRepo
        {
            get { return _actesRepo ?? new ActeRepository(); }
        }
        static DevisRepository _devisRepo = null;
        public static DevisRepository DevisRepo
        {
            get { return _devisRepo ?? new DevisRepository(); }
        }
        static QMedicalRepository _qmedicalRepo = null;
        public static QMedicalRepository QMedicalRepo
        {
            get { return _qmedicalRepo ?? new QMedicalRepository(); }
        }
        #endregion

        #region Gestion des exceptions
        /// <summary>
        /// Enregistre les messages de l'exception
        /// Nettoyage du message d'erreur des données
        /// </summary>
        public static void ProcessException(System.Exception ex)
        {
            // When the message mentions both "inner" and "exception" (case-insensitive), the text
            // is taken from InnerException, or from one level deeper if the inner message also
            // mentions both words; otherwise the exception's own message is kept. The full
            // exception is logged with that text either way.
            if (ex.Message.ToLower().Contains("inner") && ex.Message.ToLower().Contains("exception"))
            {
                //InnerException
                if (ex.InnerException.Message.ToLower().Contains("inner") && ex.InnerException.Message.ToLower().Contains("exception"))
                    // InnerException.InnerException
                    _lastError = ex.InnerException.InnerException.Message;
                else
                    // InnerException
                    _lastError = ex.InnerException.Message;
            }
            else
                _lastError = ex.Message;
            Logger.ErrorException(_lastError, ex);
        }

        public static string GetLastError()
        {
            // Empty until an error has been recorded.
            return _lastError;
        }

        public static BtrNetException.BtrNetException GetBtrNetException(BtrErrorEnum error, string msg)
        {
            // Maps a Btrieve status code to the matching typed exception carrying msg, which the
            // caller then throws. Codes without a dedicated type fall to a generic BtrNetException
            // whose text is "Erreur: <code name>, <msg>".
            switch (error)
            {
                case BtrErrorEnum.ERR_BUFFER_INIT:
                    return new BtrieveErrorBufferInitException(msg);
                case BtrErrorEnum.ERR_IO:
                    return new BtrieveErrorIOException(msg);
                case BtrErrorEnum.ERR_NOT_OPEN:
                    return new BtrieveFileNotOpenException(msg);
                case BtrErrorEnum.ERR_KEY_NOT_FOUND:
                    return new BtrieveKeyNotFoundException(msg);
                case BtrErrorEnum.ERR_DUPLICATE_KEY_VALUE:
                    return new BtrieveDuplicateKeyValueException(msg);
                case BtrErrorEnum.ERR_INVALID_KEY_NUM:
                    return new BtrieveInvalideKeyNumberException(msg);
                case BtrErrorEnum.ERR_DIFF_KEY_NUM:
                    return new BtrieveDifferentKeyNumberException(msg);
                case BtrErrorEnum.ERR_INVALID_POS:
                    return new BtrieveInvalidPositioningException(msg);
                case BtrErrorEnum.ERR_EOF:
                    return new BtrieveEOFException(msg);
                case BtrErrorEnum.ERR_MOD_KEY_VALUE:
                    return new BtrieveModifKeyValueErrorException(msg);
                case BtrErrorEnum.ERR_INVALID_FILENAME:
                    return new BtrieveInvalideFileNameException(msg);
                case BtrErrorEnum.ERR_FILE_NOT_FOUND:
                    return new BtrieveFileNotFoundException(msg);
                case BtrErrorEnum.ERR_DATA_BUF_LEN:
                    return new BtrieveDataBufferLengthException(msg);
                default:
                    return new BtrNetException.BtrNetException(String.Format("Erreur: {0}, {1}", error.ToString(), msg));
            }
        }
        #endregion

        public static BtrieveFileInfo GetInfoFileBtrieve(string fileFullName)
        {
            // Opens the file and issues B_GET_STAT with key number -1 to fill a btrFileSpec, then
            // converts it to BtrieveFileInfo. Returns null when the open or the stat call fails.
            // Any exception is rethrown as DALInfoFileBtrieveException carrying only the original
            // message.
            try
            {
                BtrieveFileInfo info = null;
                var data = new btrFileSpec();
                var btrFile = new BtrFileBase<btrFileSpec>(fileFullName);
                if ((short)BtrErrorEnum.ERR_NO == btrFile.Open())
                {
                    if (BtrErrorEnum.ERR_NO == btrFile.Index(BtrOperationEnum.B_GET_STAT, -1, ref data, null))
                    {
                        info = BtrHelper.ConversionBtrToNet<btrFileSpec, BtrieveFileInfo>(data);
                    }
                    // Runs whether or not the stat call succeeded, but only when the open
                    // succeeded.
                    btrFile.Close();
                }
                return info;
            }
            catch (System.Exception ex2)
            {
                throw new DALInfoFileBtrieveException(ex2.Message);
            }
        }

        public static bool CopyClient3Btrieve()
        {
            // Clones the client index file into Clone.dat in the data directory through the
            // Btrieve manager, then opens and closes a client file as the comment below describes.
            // Returns the clone result, and Clone.dat is deleted afterwards unless the open
            // throws.
            string FileClone = Path.Combine(BtrNetDALManager.PathBtrieve, "Clone.dat");
            bool ret = BtrNetManager.CloneFile(FILE_CLIENTS3_DAT, FileClone);
            if (ret)
            {
                // CLOSE / REOPEN ==> reconstruction INDEX
                BtrFileBase<btrClients3Data> btrF = new BtrFileBase<btrClients3Data>(BtrNetDALManager.FILE_CLIENTS_DAT);
                var retOp = btrF.Open();
                if (retOp != (short)BtrErrorEnum.ERR_NO)
                {
                    Logger.Error(string.Format("Erreur addPatient3: Open file {0}", BtrNetDALManager.FILE_CLIENTS_DAT));
                    // Open failures are logged, then thrown as the typed exception for the
                    // returned status.
                    throw GetBtrNetException((BtrErrorEnum)retOp, string.Format("Erreur addPatient3: Open file {0}", BtrNetDALManager.FILE_CLIENTS_DAT));
                }
                btrF.Close();
            }
            if (File.Exists(FileClone))
                File.Delete(FileClone);
            return ret;
        }

        /// <summary>
        /// Crée un fichier à partir d'une structure d'info fichier
        /// </summary>
        public static bool CreateNewFile(string fileName, BtrieveFileInfo fileInfos)
        {
            // A null or empty name, a null specification or an already existing file is rejected
            // before anything is created. After that, either the file is created and true
            // returned, or the Btrieve status is thrown as a typed exception, so false is never
            // returned.
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            if (fileInfos == null)
                throw new ArgumentNullException("fileInfos");

            if (System.IO.File.Exists(fileName))
                throw new ArgumentException("Le fichier existe déjà");

            // Converts the .NET specification to the native btrFileSpec layout used by the create
            // call.
            var data = BtrHelper.ConversionNetToBtr<BtrieveFileInfo, btrFileSpec>(fileInfos);
            var retOp = BtrErrorEnum.ERR_NO;
            var file = new BtrFileBase<btrFileSpec>(fileName);
            retOp = file.CreateNewFile(data);
            if (retOp != BtrErrorEnum.ERR_NO)
                throw GetBtrNetException(retOp, string.Format("Erreur sur la création du fichier {0}", fileName));

            return true;
        }
    }
}
