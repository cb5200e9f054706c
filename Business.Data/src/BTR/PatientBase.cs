/*
 * Wraps one interop client connection to a patient data file behind the BTRBaseModel record
 * interface. SetConnectionPath must run first: it creates the connection and hands it to the base
 * class as _btrBase, and several other methods use it without a null check. A key is either a uint
 * record number, searched through IndexNumeroFiche, or a string, searched through IndexNom. A
 * successful lookup leaves the connection's m_cliM on the found record, and that object is what
 * gets returned. Insert, update and delete put their connection calls between BeginSession and
 * EndSession, where an argument of true marks a rollback.
 */
using System;
using InteropOW_C;
using Online.Framework;

namespace Business.Data.BTR {
    public class PatientBaseModel : BTRBaseModel, IDisposable {

        /// <summary>
        /// Created by SetConnectionPath and also held by the base class as _btrBase; its m_cliM
        /// field carries rows in both directions.
        /// </summary>
        InteropBtrClient_C _patientConnection = null;

        /// <summary>
        /// The finalizer only drops references and does not dispose the connection; releasing it is
        /// left to Dispose.
        /// </summary>
        ~PatientBaseModel() {
            if (_patientConnection != null)
                _patientConnection = null;
            _btrBase = null;
        }

        public override void SetConnectionPath(string strPath) {
            _patientConnection = new InteropBtrClient_C(strPath);
            _btrBase = _patientConnection;
            _strConnectionPath = strPath;
        }

        public virtual void Dispose() {
            if (_patientConnection != null)
                _patientConnection.Dispose();
        }

        /// <summary>
        /// Moves to the first record whose number is after the patient's own number; a null
        /// patient or one without civil data starts from the first record, and on success the ref
        /// argument is replaced by the connection's current record.
        /// </summary>
        public bool GetNext(ref Cli_M patient) {
            // Boxed as uint on purpose: NextIndexRecord treats only null or a uint as a record
            // number, and 0 selects the first record in ascending order.
            object iIndex = 0u;
            if (patient!=null && patient.etCiv != null) {
                iIndex = patient.etCiv.numero;
            }

            // The key rewritten into iIndex is discarded. On success the ref argument is pointed
            // at the connection's m_cliM; on failure patient is left as it was.
            StatusBtr iStatus = NextIndexRecord(ref iIndex);
            if (iStatus == StatusBtr.successful) {
                patient = _patientConnection.m_cliM;
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Exact-match lookup that returns the connection's m_cliM. A null key, or one that is
        /// neither uint nor string, returns null without touching the connection.
        /// </summary>
        public override object GetBTRVRow(object index) {
            if (index == null || !((index is uint)||(index is string)))
                return null;

            StatusBtr iStatus = StatusBtr.successful;
            OpBtr iFindOp = OpBtr.equal;

            if (index is uint)
            {
                uint iIndex = (uint)index;
                iStatus = _patientConnection.IndexNumeroFiche(iFindOp, iIndex);
            } else
            {
                string strIndex = (string)index;
                iStatus = _patientConnection.IndexNom(iFindOp, strIndex);
            }

            if (iStatus == StatusBtr.successful) {
                return _patientConnection.m_cliM;
            }
            return null;
        }

        /// <summary>
        /// Unlike the lookups, this tolerates a missing connection. Otherwise it returns whatever
        /// record the last positioning call left in m_cliM.
        /// </summary>
        public override object GetCurrentBTRVRow() {
            if (_patientConnection == null)
                return null;
            return _patientConnection.m_cliM;
        }

        /// <summary>
        /// Positions on the first record after the given key and rewrites the key to the one
        /// found, or to null on failure, so callers can loop by passing it back; a null or zero
        /// number starts from the first record in ascending order.
        /// </summary>
        public override StatusBtr NextIndexRecord(ref object index) {
            StatusBtr iStatus = StatusBtr.successful;
            // greaterEq is used for every nonzero number and every string. Only a zero number
            // switches to firstAsc, e.g. null becomes 0u, firstAsc finds record 17, and index
            // comes back as 17u. A key of any other type returns fail with index untouched.
            OpBtr iOp = OpBtr.greaterEq;
            if (index == null || index is uint)
            {
                if (index == null)
                {
                    index = 0u;
                }
                uint iIndex = (uint)index;
                if (iIndex == 0)
                    iOp = OpBtr.firstAsc;
                iStatus = _patientConnection.IndexNumeroFiche(iOp, iIndex);
                if (iStatus == StatusBtr.successful)
                {
                    // The key is rewritten from the record just found, keeping the uint type that
                    // the next call expects.
                    index = _patientConnection.m_cliM.etCiv.numero;
                }
                else
                {
                    index = null;
                }
            } else if (index is string)
            {
                string strIndex = (string)index;
                iStatus = _patientConnection.IndexNom(iOp, strIndex);
                if (iStatus == StatusBtr.successful)
                {
                    // String keys stay strings: the key becomes the found record's etCiv.nom, so
                    // the next call continues on the IndexNom search.
                    index = _patientConnection.m_cliM.etCiv.nom;
                }
                else
                {
                    index = null;
                }
            }
            else return StatusBtr.fail;

            return iStatus;
        }

        public override bool InsertBTRVRow(object rowModel, ref object index) {
            StatusBtr iStatus = StatusBtr.successful;
            OpBtr iOp = OpBtr.insert;
            if (rowModel is Cli_M) {
                // The row is handed to the connection before the session starts. IndexNumeroFiche
                // receives only the operation and the number, so the row to write travels through
                // m_cliM.
                _patientConnection.m_cliM = rowModel as Cli_M;

                iStatus = BeginSession();
                if (iStatus == StatusBtr.successful) {
                    try {
                        // index must be a boxed uint; null or another type makes this cast throw,
                        // and the catch turns that into a rollback and false. Zero asks
                        // GetNextFreeIndex for a number.
                        uint iIndex = (uint)index;
                        if (iIndex == 0)
                        {
                            iIndex = GetNextFreeIndex();
                        }

                        // GetNextFreeIndex also returns 0 when there is no connection, so 0 here
                        // means no number could be had.
                        if (iIndex == 0)    //Rollback
                        {
                            EndSession(true);
                            return false;
                        }

                        _patientConnection.m_cliM.etCiv.numero = iIndex;
                        // numPerso is filled only when empty. The format right-aligns the number
                        // in at least six characters: 42 gives "    42", while 1234567 keeps all
                        // seven digits.
                        if (string.IsNullOrEmpty(_patientConnection.m_cliM.numPerso))
                        {
                            string strPatientNumber = string.Format("{0,6:" + "######" + "}", iIndex);
                            _patientConnection.m_cliM.numPerso = strPatientNumber;
                        }

                        // The number actually used is written back through the ref argument before
                        // the insert, so the caller sees it even when the insert then fails.
                        index = iIndex;
                        OnlineLog.Info("BTRV", string.Format("PatientBaseModel.InsertBTRVRow - Ask Insert with {0}", iIndex));

                        iStatus = _patientConnection.IndexNumeroFiche(iOp, iIndex);
                        EndSession(iStatus == StatusBtr.successful ? false : true);
                    }
                    catch (Exception e)
                    {
                        OnlineLog.Error("BTRV", "PatientBaseModel.InsertBTRVRow - Crash unexpected", e);
                        EndSession(true);   //Rollback
                        return false;
                    }
                }

                // A failed BeginSession also ends here with false, without EndSession being
                // called.
                return iStatus == StatusBtr.successful ? true : false;
            }

            return false;
        }

        /// <summary>
        /// Looks the record up by etCiv.numero, passes cliM to UpdateExistingCliM, and writes with
        /// the upDate operation only when that returns true. Once the lookup has succeeded, the
        /// session is ended without rollback. The result is then the upDate status, or true when no
        /// write was tried, because iStatus still holds the lookup's success.
        /// </summary>
        public override bool UpdateBTRVRow(object rowModel) {
            StatusBtr iStatus = StatusBtr.successful;

            if (rowModel is Cli_M)
            {
                Cli_M cliM = rowModel as Cli_M;
                if (cliM.etCiv == null)
                    return false;

                uint iIndex = cliM.etCiv.numero;
                OpBtr iOp = OpBtr.equal;
                iStatus = BeginSession();
                if (iStatus == StatusBtr.successful)
                {
                    // A failed lookup rolls the session back and returns false. A failed
                    // BeginSession returns false without ending any session.
                    iStatus = _patientConnection.IndexNumeroFiche(iOp, iIndex);
                    if (iStatus == StatusBtr.successful)
                    {
                        if (_patientConnection.UpdateExistingCliM(cliM))
                        {
                            iOp = OpBtr.upDate;
                            iStatus = _patientConnection.IndexNumeroFiche(iOp, iIndex);
                        }

                        EndSession(false);
                        return iStatus == StatusBtr.successful ? true : false;
                    }
                    else EndSession(true);
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the record by number, then deletes it; a record that is already absent (key not
        /// found on lookup) counts as deleted.
        /// </summary>
        public override bool DeleteBTRVRow(object index) {
            OpBtr iOp = OpBtr.equal;
            // Only a boxed uint is accepted; any other key, including null, returns false without
            // opening a session.
            if (index is uint)
            {
                uint iIndex = (uint)index;
                StatusBtr iStatus = BeginSession();
                if (iStatus == StatusBtr.successful)
                {
                    iStatus = _patientConnection.IndexNumeroFiche(iOp, iIndex);
                    if (iStatus == StatusBtr.successful)
                    {
                        iOp = OpBtr.delete;
                        iStatus = _patientConnection.IndexNumeroFiche(iOp, iIndex);
                        // Once the record was found, the session ends without rollback even if the
                        // delete itself failed; the delete status alone decides the result.
                        EndSession(false);
                        return iStatus == StatusBtr.successful ? true : false;
                    }
                    else {
                        EndSession(true);
                        if (iStatus == StatusBtr.B_RECORD_NOT_FOUND)
                            return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Deletes by the row's etCiv.numero, so the other fields of the passed object play no
        /// part; a row without etCiv returns false.
        /// </summary>
        public override bool DeleteRow(object rowModel) {
            if (rowModel is Cli_M)
            {
                Cli_M cliM = rowModel as Cli_M;
                if (cliM.etCiv == null)
                    return false;
                uint iIndex = cliM.etCiv.numero;
                return DeleteBTRVRow(iIndex);
            }
            return false;
        }

        /// <summary>
        /// Asks the connection for its next record number and returns 0 without a connection; the
        /// insert code takes 0 as the signal to roll back.
        /// </summary>
        public uint GetNextFreeIndex() {
            OnlineLog.Info("BTRV", string.Format("PatientBTRModel.InsertBTRVRow - Get next free Index"));
            if (_patientConnection != null)
                return _patientConnection.GetNextRecordNumber();
            else {
                OnlineLog.Warning("BTRV", "PatientBaseModel.GetNextFreeIndex - No patient connection.");
                return 0;
            }
        }
    }
}
