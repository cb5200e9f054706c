/*
 * Treats a patient as a pair of records, one in CLIENTS.DAT and one in CLIEINDX.DAT in the same
 * directory, and exposes the pair through BTRBaseModel as a single Client_M value. PatientBTRModel
 * holds one PatientBaseModel and one PatientIndexBaseModel, both created by SetConnectionPath.
 * Until that has run with an existing directory, the two stay null and the guarded methods return
 * null, false, -1, 0 or an error status. Every write goes to CLIENTS first and CLIEINDX second
 * inside an outer BeginSession/EndSession pair. The two records are tied together by the same
 * number in cli.etCiv.numero and cliIndx.Patient.numero.
 */
using Online.Framework;
using System;
using System.IO;

namespace Business.Data.BTR {
    using InteropOW_C;
    /// <summary>
    /// A value type pairing one record from each file. Cli_M and CliIndx_M are reference types (the
    /// code applies as to them), so copying a Client_M copies references, and edits made through a
    /// copy change the caller's records.
    /// </summary>
    public struct Client_M {
        public Cli_M cli;
        public CliIndx_M cliIndx;
    }

    public class PatientBTRModel : BTRBaseModel, IDisposable {

        /// <summary>
        /// Both models are assigned together by SetConnectionPath and are null before it runs.
        /// </summary>
        PatientBaseModel _patientBaseModel = null;
        PatientIndexBaseModel _patientIndexBaseModel = null;

        ~PatientBTRModel() {
            if (_patientBaseModel != null)
                _patientBaseModel = null;
            if (_patientIndexBaseModel != null)
                _patientIndexBaseModel = null;
        }

        /// <summary>
        /// Reports the CLIENTS count. A different CLIEINDX count is only logged as a warning, and
        /// -1 signals that the files were never configured.
        /// </summary>
        public override int NumberOfRecords {
            get {
                if (_patientBaseModel == null || _patientIndexBaseModel == null) {
                    OnlineLog.Error("BTRV", "Patient Count: Unable to get number of record, probably no Patient Data file found");
                    return -1;
                }
                if (_patientBaseModel.NumberOfRecords != _patientIndexBaseModel.NumberOfRecords) {
                    string strError = string.Format("The number of records is not sync between CLIENTS{0}/CLIEINDX{1}", _patientBaseModel.NumberOfRecords, _patientIndexBaseModel.NumberOfRecords);
                    OnlineLog.Warning("BTRV", strError);
                }
                return _patientBaseModel.NumberOfRecords;
            }
        }

        /// <summary>
        /// Opens CLIENTS first and CLIEINDX only if that succeeded, returning the first failing
        /// status.
        /// </summary>
        public override StatusBtr Open(OpenModeBtr mode = OpenModeBtr.NORMAL) {
            if (_patientBaseModel != null && _patientIndexBaseModel != null) {
                StatusBtr iStatus = _patientBaseModel.Open(mode);
                if (iStatus == StatusBtr.successful)
                {
                    iStatus = _patientIndexBaseModel.Open(mode);
                }
                return iStatus;
            } else {
                OnlineLog.Error("BTRV", "Open Patient : Unable to Open Patient Data, probably no Patient Data file found");
                return StatusBtr.fileNotFound;
            }
        }

        /// <summary>
        /// Closes CLIEINDX even when closing CLIENTS failed, but then returns the CLIENTS status
        /// and drops the CLIEINDX one. Only the first model is null-checked, since
        /// SetConnectionPath creates both together.
        /// </summary>
        public override StatusBtr Close() {
            if (_patientBaseModel != null) {
                StatusBtr iStatus = _patientBaseModel.Close();
                if (iStatus != StatusBtr.successful)
                    _patientIndexBaseModel.Close();
                else
                {
                    iStatus = _patientIndexBaseModel.Close();
                }
                return iStatus;
            }

            return StatusBtr.fileNotFound;
        }

        /// <summary>
        /// Session control goes to the index model only; the CLIENTS model is checked for null but
        /// never receives the call.
        /// </summary>
        public override StatusBtr StartSession() {
            if (_patientBaseModel == null || _patientIndexBaseModel == null) return StatusBtr.invalidOp;

            return _patientIndexBaseModel.StartSession();
        }

        public override StatusBtr StopSession(bool bAbort = false) {
            if (_patientBaseModel == null || _patientIndexBaseModel == null) return StatusBtr.invalidOp;

            return _patientIndexBaseModel.StopSession(bAbort);
        }

        /// <summary>
        /// The argument is a directory: the two fixed file names are joined to it, and
        /// _strConnectionPath keeps the CLIENTS path. A missing directory is only logged and leaves
        /// any earlier models in place.
        /// </summary>
        public override void SetConnectionPath(string strDirectory) {
            if (Directory.Exists(strDirectory))
            {
                //CLient
                string strFile = @"CLIENTS.DAT";
                string strPath = System.IO.Path.Combine(strDirectory, strFile);
                _patientBaseModel = new PatientBaseModel();
                _patientBaseModel.SetConnectionPath(strPath);
                _strConnectionPath = strPath;

                //CliIndx
                strFile = @"CLIEINDX.DAT";
                strPath = System.IO.Path.Combine(strDirectory, strFile);
                _patientIndexBaseModel = new PatientIndexBaseModel();
                _patientIndexBaseModel.SetConnectionPath(strPath);
            } else
            {
                OnlineLog.Warning("BTRV", "PatientBTRModel.SetConnectionPath - Directory "+strDirectory+" does not exist.");
            }
        }

        /// <summary>
        /// Each read builds a new boxed Client_M from both models' Record values. The setter
        /// ignores any value that is not a Client_M, including null.
        /// </summary>
        public override object Record {
            get {
                if (_patientBaseModel.Record != null && _patientIndexBaseModel != null)
                    return new Client_M(){ cli = _patientBaseModel.Record as Cli_M, cliIndx = _patientIndexBaseModel.Record as CliIndx_M};

                return null;
            }

            set {
                if (value is Client_M)
                {
                    _patientBaseModel.Record = ((Client_M)value).cli;
                    _patientIndexBaseModel.Record = ((Client_M)value).cliIndx;
                }
            }
        }

        public void Dispose() {
            if (_patientBaseModel != null)
                _patientBaseModel.Dispose();
            if (_patientIndexBaseModel != null)
                _patientIndexBaseModel.Dispose();
        }

        /// <summary>
        /// Returns a boxed Client_M only when both halves are found. A uint key selects by record
        /// number in both files. A string key is searched through IndexNom in CLIENTS only, because
        /// PatientIndexBaseModel.GetBTRVRow does no lookup for strings and returns the record its
        /// connection is already on.
        /// </summary>
        public override object GetBTRVRow(object index) {
            OnlineLog.Info("BTRV", string.Format("PatientBTRModel.GetBTRVRow {0} - Begin", index!= null?index.ToString():null));

            if (_patientIndexBaseModel == null || _patientBaseModel == null || index == null || !(index is uint || index is string))
            {
                OnlineLog.Warning("BTRV", string.Format("PatientBTRModel.GetBTRVRow {0} - End because of null accessor.", index != null ? index.ToString() : null));
                return null;
            }

            Client_M client;
            var jwClient = _patientBaseModel.GetBTRVRow(index);
            if (jwClient == null) {
                OnlineLog.Warning("BTRV", string.Format("PatientBTRModel.GetBTRVRow {0} - End no record found.", index != null ? index.ToString() : null));
                return null;
            }
            client.cli = jwClient as Cli_M;

            var jwCliIndx = _patientIndexBaseModel.GetBTRVRow(index);
            if (jwCliIndx == null)
            {
                OnlineLog.Warning("BTRV", string.Format("PatientBTRModel.GetBTRVRow {0} - End no record found.", index != null ? index.ToString() : null));
                return null;
            }
            client.cliIndx = jwCliIndx as CliIndx_M;
            


            // Also catches rows of an unexpected type, since the as casts above yield null rather
            // than throwing.
            if (client.cli == null || client.cliIndx == null) {
                OnlineLog.Warning("BTRV", string.Format("PatientBTRModel.GetBTRVRow {0} - End no record found.", index != null ? index.ToString() : null));
                return null;
            }

            OnlineLog.Info("BTRV", string.Format("PatientBTRModel.GetBTRVRow {0} - End", index != null ? index.ToString() : null));
            return client;
        }
        /// <summary>
        /// Pairs whatever record each connection is positioned on, without checking that the two
        /// carry the same number.
        /// </summary>
        public override object GetCurrentBTRVRow() {
            OnlineLog.Info("BTRV", "PatientBTRModel.GetCurrentBTRVRow - Begin");
            if (_patientBaseModel == null || _patientIndexBaseModel == null)
            {
                OnlineLog.Warning("BTRV", "PatientBTRModel.GetCurrentBTRVRow - End because of null accessor.");
                return null;
            }

            Client_M client;
            client.cli = _patientBaseModel.GetCurrentBTRVRow() as Cli_M;
            client.cliIndx = _patientIndexBaseModel.GetCurrentBTRVRow() as CliIndx_M;

            if (client.cli == null || client.cliIndx == null) {
                OnlineLog.Warning("BTRV", "PatientBTRModel.GetCurrentBTRVRow  - End no record found.");
                return null;
            }

            OnlineLog.Info("BTRV", "PatientBTRModel.GetCurrentBTRVRow - End.");
            return client;
        }

        /// <summary>
        /// Steps CLIENTS through PatientBaseModel.NextIndexRecord, which rewrites index to the key
        /// it found, then looks that key up in CLIEINDX. For example, null steps to the first
        /// CLIENTS record, number 17, and index comes back as 17u; if CLIEINDX has no record 17,
        /// the result is eof with index still 17u. A failed CLIENTS step returns its own status,
        /// with index set to null.
        /// </summary>
        public override StatusBtr NextIndexRecord(ref object index) {
            OnlineLog.Info("BTRV", string.Format("PatientBTRModel.NextIndexRecord {0} - Begin", index?.ToString()));

            if (_patientBaseModel == null || _patientIndexBaseModel == null) {
                OnlineLog.Error("BTRV", "PatientBTRModel.NextIndexRecord : Unable to get next record, probably no Patient Data file found");
                return StatusBtr.invalidOp;
            }

            StatusBtr iStatus = StatusBtr.successful;
            iStatus = _patientBaseModel.NextIndexRecord(ref index);
            if (iStatus == StatusBtr.successful) {
                if (_patientIndexBaseModel.GetBTRVRow(index)==null) {
                    OnlineLog.Warning("BTRV", string.Format("PatientBTRModel.GetBTRVRow {0} - End with no record found.", index?.ToString()));
                    return StatusBtr.eof;
                }
            }

            OnlineLog.Info("BTRV", string.Format("PatientBTRModel.GetBTRVRow {0} - End", index?.ToString()));
            return iStatus;
        }

        /// <summary>
        /// Returns the next record number reported by the CLIENTS connection rather than a stored
        /// value, or 0 when the files were never configured; the count check only logs.
        /// </summary>
        public uint LastID {
            get {
                if (_patientBaseModel == null || _patientIndexBaseModel == null) {
                    OnlineLog.Error("BTRV", "Patient Count: Unable to get number of record, probably no Patient Data file found");
                    return 0;
                }

                if (_patientBaseModel.NumberOfRecords != _patientIndexBaseModel.NumberOfRecords) {
                    string strError = string.Format("The number of records is not sync between CLIENTS{0}/CLIEINDX{1}", _patientBaseModel.NumberOfRecords, _patientIndexBaseModel.NumberOfRecords);
                    OnlineLog.Warning("BTRV", strError);
                }
                return _patientBaseModel.GetNextFreeIndex();
            }
        }

        /// <summary>
        /// Checks that both halves and their etCiv and Patient parts exist, then settles one shared
        /// number, check value and numPerso for both. It inserts CLIENTS and then CLIEINDX inside
        /// one outer session. The halves are edited in place, so the caller's objects keep the
        /// assigned values even when the insert fails.
        /// </summary>
        public override bool InsertBTRVRow(object rowModel, ref object index) {
            OnlineLog.Info("BTRV", string.Format("PatientBTRModel.InsertBTRVRow {0} - Begin", index?.ToString()));

            if (_patientBaseModel == null || _patientIndexBaseModel == null) {
                OnlineLog.Warning("BTRV", "PatientBTRModel.InsertBTRVRow -  End because of null accessor.");
                return false;
            }

            if (rowModel == null || !(rowModel is Client_M)) {
                return false;
            }

            Client_M patient = (Client_M)rowModel;
            if (patient.cli == null || patient.cliIndx == null || patient.cli.etCiv == null || patient.cliIndx.Patient == null) {
                OnlineLog.Warning("BTRV", "PatientBTRModel.InsertBTRVRow -  End because of null row to insert param.");
                return false;
            }

            // A null index asks for a new number. Any other value must be a boxed uint, because
            // this cast sits outside the try blocks.
            uint iIndex = index != null ? (uint)index : 0;

            StatusBtr iStatus = BeginSession();
            if (iStatus == StatusBtr.successful) {
                if (iIndex == 0)
                {
                    try
                    {
                        // Only CLIENTS is asked for a free number. The same nonzero number is then
                        // passed to both sub-inserts, so neither allocates its own.
                        uint iPatientID = _patientBaseModel.GetNextFreeIndex();
                        iIndex = iPatientID;
                    } catch(Exception e)
                    {
                        OnlineLog.Error("BTRV", "PatientBTRModel.InsertBTRVRow - Unable to get free key.", e);
                        EndSession(true);
                        return false;
                    }
                }
                // 0 means no number could be had, for example when CLIENTS has no connection, so
                // the session is rolled back.
                if (iIndex == 0)    //Rollback
                {
                    EndSession(true);
                    return false;
                }

                // Both halves must share a nonzero jwCheck, so if either is zero a new value is
                // drawn for both. Random.Next excludes its upper bound, so the value lies in
                // 1..65534 and fits a ushort.
                if (patient.cli.jwCheck == 0 || patient.cliIndx.jwCheck == 0) {
                    Random r = new Random();
                    ushort rInt = (ushort) r.Next(1, 65535);

                    patient.cli.jwCheck = patient.cliIndx.jwCheck = rInt;
                }

                // The same number goes into both halves before either insert; the sub-models write
                // it again, which leaves it unchanged.
                patient.cli.etCiv.numero = iIndex;
                patient.cliIndx.Patient.numero = iIndex;

                // If both numPerso values are empty, both get the number right-aligned in six
                // characters (42 gives "    42"). If one is empty, it copies the other. If both
                // are set but differ, the session is rolled back and nothing is inserted.
                if (string.IsNullOrEmpty(patient.cli.numPerso) && string.IsNullOrEmpty(patient.cliIndx.numPerso))
                {
                    string strPatientNumber = string.Format("{0,6:" + "######" + "}", iIndex);
                    patient.cli.numPerso = strPatientNumber;
                    patient.cliIndx.numPerso = strPatientNumber;
                } else
                {
                    if (string.IsNullOrEmpty(patient.cli.numPerso))
                        patient.cli.numPerso = patient.cliIndx.numPerso;
                    else if (string.IsNullOrEmpty(patient.cliIndx.numPerso))
                        patient.cliIndx.numPerso = patient.cli.numPerso;
                    if (!patient.cliIndx.numPerso.Equals(patient.cli.numPerso))
                    {
                        EndSession(true);
                        OnlineLog.Warning("BTRV", "PatientBTRModel.InsertBTRVRow - numperso not sync between cli and cliIndx");
                        return false;
                    }
                }

                index = iIndex;
                OnlineLog.Info("BTRV", string.Format("PatientBTRModel.InsertBTRVRow - try to fill CLIENTS.DAT with {0}", index));
                // CLIEINDX is tried only after CLIENTS succeeds. Each sub-insert opens and ends
                // its own session inside this outer one.
                if (_patientBaseModel.InsertBTRVRow(patient.cli, ref index)) {
                    OnlineLog.Info("BTRV", string.Format("PatientBTRModel.InsertBTRVRow - try to fill CLIINDX.DAT with {0}", index));
                    if (_patientIndexBaseModel.InsertBTRVRow(patient.cliIndx, ref index)) {
                        EndSession(false);
                        OnlineLog.Info("BTRV", string.Format("PatientBTRModel.InsertBTRVRow {0} - End", index?.ToString()));
                        return true;
                    }
                }
                EndSession(true);

                
            }
            // Also reached when BeginSession failed, in which case iStatus holds that status.
            OnlineLog.Warning("BTRV", string.Format("PatientBTRModel.InsertBTRVRow {0}, btrv status {1} - End without insertion. ", index?.ToString(),iStatus.ToString()));
            return false;
        }
        /// <summary>
        /// Requires both halves, with equal numbers in cli.etCiv.numero and cliIndx.Patient.numero;
        /// a mismatch returns false before any session opens. CLIENTS is updated first and CLIEINDX
        /// only after it succeeds. The outer session commits only when both succeed; any other
        /// outcome, including an exception, rolls it back.
        /// </summary>
        public override bool UpdateBTRVRow(object rowModel) {
            OnlineLog.Info("BTRV", "PatientBTRModel.UpdateBTRVRow - Begin");

            if (_patientBaseModel == null || _patientIndexBaseModel == null) {
                OnlineLog.Warning("BTRV", "PatientBTRModel.UpdateBTRVRow - End because of null accessor.");
                return false;
            }

            if (rowModel != null && rowModel is Client_M) {
                Client_M patient = (Client_M)rowModel;

                if (patient.cli == null || patient.cli.etCiv == null || patient.cliIndx == null || patient.cliIndx.Patient == null) {
                    OnlineLog.Warning("BTRV", "PatientBTRModel.UpdateBTRVRow - End Record Bad parameter");
                    return false;
                }

                uint cliIndex = patient.cli.etCiv.numero;
                uint indxIndex = patient.cliIndx.Patient.numero;

                if (cliIndex != indxIndex)
                    return false;

                StatusBtr iStatus = BeginSession();
                if (iStatus == StatusBtr.successful) {
                    try
                    {
                        if (_patientBaseModel.UpdateBTRVRow(patient.cli)) {
                            if (_patientIndexBaseModel.UpdateBTRVRow(patient.cliIndx)) {
                                EndSession(false);

                                OnlineLog.Info("BTRV", "PatientBTRModel.UpdateBTRVRow - End");

                                return true;
                            }
                        }
                    }catch(Exception e)
                    {
                        EndSession(true);
                        OnlineLog.Error("BTRV", "PatientBTRModel.UpdateBTRVRow - End Record with unexpected error.", e);
                        return false;
                    }

                    EndSession(true);
                }
                OnlineLog.Warning("BTRV", string.Format("PatientBTRModel.UpdateBTRVRow - End without update btr status {0}", iStatus.ToString()));
                return false;
            }
            
            OnlineLog.Warning("BTRV", "PatientBTRModel.UpdateBTRVRow - End Record Bad parameter");
            return false;
        }
        /// <summary>
        /// Deletes the number from CLIENTS, then from CLIEINDX, within one outer session. Each
        /// sub-delete counts a record missing on lookup as success, so a number absent from both
        /// files still returns true. A non-uint key returns false without a session.
        /// </summary>
        public override bool DeleteBTRVRow(object index) {
            OnlineLog.Info("BTRV", string.Format("PatientBTRModel.DeleteBTRVRow {0} - Begin.", index != null ? index.ToString() : null));

            if (index is uint)
            {
                uint iIndex = (uint)index;

                StatusBtr iStatus = BeginSession();
                if (iStatus == StatusBtr.successful)
                {
                    try
                    {
                        if (_patientBaseModel.DeleteBTRVRow(iIndex))
                        {
                            if (_patientIndexBaseModel.DeleteBTRVRow(iIndex))
                            {
                                EndSession(false);

                                OnlineLog.Info("BTRV", string.Format("PatientBTRModel.DeleteBTRVRow {0} - End.", index != null ? index.ToString() : null));

                                return true;
                            }
                        }
                    } catch (Exception e) {
                        OnlineLog.Error("BTRV", string.Format("PatientBTRModel.DeleteBTRVRow {0} - End with error.", index != null ? index.ToString() : null), e);
                        EndSession(true);
                        return false;
                    }

                    EndSession(true);

                    OnlineLog.Warning("BTRV", string.Format("PatientBTRModel.DeleteBTRVRow {0} - End without delete patient.", index!=null?index.ToString():null));
                }
                else OnlineLog.Warning("BTRV", string.Format("PatientBTRModel.DeleteBTRVRow {0}, btrv staus {1} - Bad parameter.", index != null ? index.ToString() : null, iStatus.ToString()));
            }
            else {
                OnlineLog.Warning("BTRV", string.Format("PatientBTRModel.DeleteBTRVRow {0} - Bad parameter.", index != null ? index.ToString() : null));
            }

            return false;
        }
        /// <summary>
        /// Takes the number from the pair, requires both halves to agree on it, and delegates to
        /// DeleteBTRVRow; the other fields play no part.
        /// </summary>
        public override bool DeleteRow(object rowModel) {
            OnlineLog.Info("BTRV", "PatientBTRModel.DeleteRow - Begin");

            if (_patientBaseModel == null || _patientIndexBaseModel == null) {
                OnlineLog.Warning("BTRV", "PatientBTRModel.DeleteRow - End because of null accessor.");
                return false;
            }

            if (rowModel != null && rowModel is Client_M) {
                Client_M patient = (Client_M)rowModel;

                if (patient.cli == null || patient.cli.etCiv == null || patient.cliIndx == null || patient.cliIndx.Patient == null) {
                    OnlineLog.Warning("BTRV", "PatientBTRModel.DeleteRow - End Record Bad parameter");
                    return false;
                }

                uint cliIndex = patient.cli.etCiv.numero;
                uint indxIndex = patient.cliIndx.Patient.numero;

                if (cliIndex != indxIndex)
                    return false;

                if (DeleteBTRVRow(cliIndex))
                {
                    OnlineLog.Info("BTRV", "PatientBTRModel.DeleteRow - End");
                    return true;
                }

                OnlineLog.Warning("BTRV", string.Format("PatientBTRModel.DeleteRow - End without update."));
                return false;
            }
            OnlineLog.Warning("BTRV", "PatientBTRModel.DeleteRow - End Record Bad parameter");
            return false;
        }
    }
}
