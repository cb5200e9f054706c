/*
 * Wraps BtrCore and BtrFileBase<T> in static helpers for starting the engine, reading records and
 * copying files. InitBtrieve stores the data directory in BtrieveDataPath. OpenFile, GetAllRecords
 * and GetAllBinaryRecords join bare file names to that directory, while GetNumberRecords,
 * CloneFile and CopyFile take full paths. Record walks go through GetNextData, which turns a
 * Btrieve status into a bool. CopyFile builds an empty clone through _cloneFile, loads every
 * source record as raw characters, inserts them one by one, then compares record counts.
 */
using BtrNetLib.Btrieve;
using BtrNetLib.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.IO;
using System.Threading;



namespace BtrNetLib
{
    public static class BtrNetManager
    {
        /// <summary>
        /// Shared static state set by InitBtrieve; until then it is null, and Path.Combine throws
        /// in the methods that join file names to it.
        /// </summary>
        public static string BtrieveDataPath { get; set; }

        #region Methodes principales d'accés aux données Btrieve

        /// <summary>
        /// The directory is only stored here, since BtrCore.InitBtrieve receives an empty string;
        /// the engine's status code is returned unchanged.
        /// </summary>
        public static short InitBtrieve(string btrDataPath)
        {
            BtrieveDataPath = btrDataPath;

            return BtrCore.InitBtrieve("");

        }

        public static short StopBtrieve()
        {
            return BtrCore.StopBtrieve();
        }

        public static bool CloneFile(string fileSource, string fileClone)
        {
            InteropBtrieve.btrFileSpec dataFile = new InteropBtrieve.btrFileSpec();
            return _cloneFile(fileSource, fileClone, ref dataFile);
        }

        /// <summary>
        /// Ouverture d'un fichier Btrieve avec un type BtrNET
        /// </summary>
        public static BtrFileBase<T> OpenFile<T>(string filename) where T : struct
        {
            // Nom complet du fichier
            string filenamePath = Path.Combine(BtrieveDataPath, filename);

            var btrFile = new BtrFileBase<T>(filenamePath);
            // Any non-zero Open status prints the bare name and returns null, so callers must test
            // for null and Close the file they get back.
            if ((BtrErrorEnum)btrFile.Open() != BtrErrorEnum.NO_ERROR)
            {
                Console.WriteLine("Erreur Open file:" + filename);
                return null;
            }

            return btrFile;
        }

        /// <summary>
        /// Positionne le fichier sur l'enreg suivant
        /// </summary>
        public static bool GetNextData<T>(BtrFileBase<T> btrFile, BtrOperationEnum operation, ref T data) where T : struct
        {
            return GetNextData<T>(btrFile, operation, 0, 0, ref data);
        }

        public static bool GetNextData<T>(BtrFileBase<T> btrFile, BtrOperationEnum operation, int cle, int cleVal, ref T data) where T : struct
        {
            bool ret = false;

            try
            {
                // Resetting data first means a read that does not fill it leaves default(T), which
                // the walks in GetAllRecords and GetAllBinaryRecords take as the end of the data.
                data = new T();
                if (btrFile.Index(operation, cle, ref data, new object[] { cleVal }) == BtrErrorEnum.NO_ERROR)
                    ret = true;
            }
            catch (Exception ex)
            {
                // An exception from Index is printed and reported as false, the same as a non-zero
                // status.
                Console.WriteLine(ex.Message);
            }

            return ret;
        }

        /// <summary>
        /// Takes a full path. Opens the file with btrFileSpec as its record type, fills that spec
        /// with BSTAT, closes the file and returns NumberRecords; -1 means either the open or BSTAT
        /// failed.
        /// </summary>
        public static int GetNumberRecords(string filename)
        {
            InteropBtrieve.btrFileSpec data = new InteropBtrieve.btrFileSpec();

            var currentFile = new BtrFileBase<InteropBtrieve.btrFileSpec>(filename);
            if ((BtrErrorEnum)currentFile.Open() == BtrErrorEnum.NO_ERROR)
            {

                var error = currentFile.Index(BtrOperationEnum.BSTAT, ref data);

                currentFile.Close();

                if (error == BtrErrorEnum.NO_ERROR)
                    return data.NumberRecords;
            }

            return -1; // Impossible d'ouvrir le fichier
        }

        public static List<T> GetAllRecords<T>(string filename) where T : struct
        {
            // Counted on the same path that OpenFile below builds from BtrieveDataPath.
            int nbRecords = GetNumberRecords(Path.Combine(BtrieveDataPath, filename));

            List<T> allRecords = new List<T>(10000);

            var btrFile = OpenFile<T>(filename);
            if (btrFile == null)
                return allRecords;
            T data = new T();

            var ctr = 0;
            // The first pass reads with BFIRST and later passes with BNEXT_4. Each result is added
            // before the stop test, so a failed read adds one default(T) entry, and a real record
            // equal to default(T) also ends the walk. Reads stop at nbRecords, but a count of -1
            // or 0 still allows one read. Example: nbRecords 3 with all reads good gives 3
            // records.
            do
            {
                GetNextData<T>(btrFile, ctr == 0 ? BtrOperationEnum.BFIRST : BtrOperationEnum.BNEXT_4, ref data);

                allRecords.Add(data);
                ctr++;
            } while (!EqualityComparer<T>.Default.Equals(data, default(T)) && ctr < nbRecords);

            btrFile.Close();

            return allRecords;
        }

        /// <summary>
        /// Walks a file like GetAllRecords but through the generic btrGeneric8Ko buffer, so no
        /// file-specific struct is needed; each entry is a new array holding the first
        /// ReadRecordLength characters of a record.
        /// </summary>
        public static List<char[]> GetAllBinaryRecords(string filename)
        {
            int nbRecords = GetNumberRecords(Path.Combine(BtrieveDataPath, filename));

            List<char[]> allRecords = new List<char[]>(10000);

            var btrFile = OpenFile<InteropBtrieve.btrGeneric8Ko>(filename);
            if (btrFile == null)
                return allRecords;
            InteropBtrieve.btrGeneric8Ko data = new InteropBtrieve.btrGeneric8Ko();

            var ctr = 0;
            do
            {
                GetNextData<InteropBtrieve.btrGeneric8Ko>(btrFile, ctr == 0 ? BtrOperationEnum.BFIRST : BtrOperationEnum.BNEXT_4, ref data);

                allRecords.Add(data.data.Take(btrFile.ReadRecordLength).ToArray());
                ctr++;
            } while (!EqualityComparer<InteropBtrieve.btrGeneric8Ko>.Default.Equals(data, default(InteropBtrieve.btrGeneric8Ko)) && ctr < nbRecords);

            btrFile.Close();

            return allRecords;
        }

        /// <param name="fileSource">Fichier complet source à copier</param>
        /// <param name="fileClone">Fichier complet destination</param>
        public static bool CopyFile(string fileSource, string fileClone)
        {
            return CopyFile(fileSource, fileClone, CancellationToken.None);
        }

        /// <summary>
        /// Source and clone are full paths. Throws if the structure cannot be cloned or the clone
        /// cannot be opened, closes the clone and rethrows on cancellation, and returns true only
        /// when the clone's record count matches the source count taken by BSTAT.
        /// </summary>
        public static bool CopyFile(string fileSource, string fileClone, CancellationToken cancellationToken)
        {
            InteropBtrieve.btrFileSpec dataFile = new InteropBtrieve.btrFileSpec();
            if (!_cloneFile(fileSource, fileClone, ref dataFile))
                throw new Exception(String.Format("Impossible de cloner la structure du fichier {0} vers {1}", fileSource, fileClone));

            var btrCloneFile = new BtrFileBase<InteropBtrieve.btrGeneric8Ko>(fileClone);
            var allRecords = BtrNetManager.GetAllBinaryRecords(fileSource);

            if ((BtrErrorEnum)btrCloneFile.Open() != BtrErrorEnum.NO_ERROR)
                throw new Exception(String.Format("Erreur Open file: {0}", fileClone));

            InteropBtrieve.btrGeneric8Ko data = new InteropBtrieve.btrGeneric8Ko();
            // One 8192-character buffer serves every insert; Array.Copy overwrites only the
            // current record's length, and that length is passed to Index along with the buffer.
            data.data = new char[8192];

            try
            {
                for (var r = 0; r < allRecords.Count; r++)
                {
                    Array.Copy(allRecords[r], data.data, allRecords[r].Length);
                    btrCloneFile.Index(BtrOperationEnum.BINSERT, 0, allRecords[r].Length, ref data, 0);
                    // Checked after each insert, so a cancelled copy leaves the records inserted
                    // so far in the clone.
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException ex)
            {
                btrCloneFile.Close();
                throw ex;
            }

            btrCloneFile.Close();

            // dataFile.NumberRecords again holds the source count, restored by _cloneFile after
            // the empty create, so any insert that did not land shows up here as a mismatch.
            return BtrNetManager.GetNumberRecords(fileClone) == dataFile.NumberRecords;
        }
        #endregion

        #region Methodes privées

        /// <param name="fileSource">Fichier complet source à copier</param>
        /// <param name="fileClone">Fichier complet destination</param>
        private static bool _cloneFile(string fileSource, string fileClone, ref InteropBtrieve.btrFileSpec dataFile)
        {
            BtrErrorEnum error;

            // Infos du fichier source
            var btrFileSource = new BtrFileBase<InteropBtrieve.btrFileSpec>(fileSource);
            if ((BtrErrorEnum)btrFileSource.Open() == BtrErrorEnum.NO_ERROR)
            {

                error = btrFileSource.Index(BtrOperationEnum.BSTAT, ref dataFile);

                btrFileSource.Close();

                if (error != BtrErrorEnum.NO_ERROR)
                    return false;
            }
            else
                return false;

            var btrFileClone = new BtrFileBase<InteropBtrieve.btrFileSpec>(fileClone);

            // On modifie les infos du fichier source <=> fichier clone
            int tmpRec = dataFile.NumberRecords;
            dataFile.NumberRecords = 0; // Fichier Clone Vide
            // BCREATE runs on a BtrFileBase that was never opened, with the clone path passed
            // again as the last argument.
            error = btrFileClone.Index(BtrOperationEnum.BCREATE, 0, ref dataFile, fileClone);
            if (error != BtrErrorEnum.NO_ERROR)
                return false;

            // Reached only after a successful create; if the create fails, dataFile keeps
            // NumberRecords at 0.
            dataFile.NumberRecords = tmpRec;

            return true;

        }
        #endregion
    }
}
