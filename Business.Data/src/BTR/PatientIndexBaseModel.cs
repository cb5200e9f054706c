/*
 * Wraps the interop connection to the patient index file behind BTRBaseModel, in the same shape as
 * PatientBaseModel, but for CliIndx records keyed by Patient.numero. SetConnectionPath must run
 * first, since it creates the connection and hands it to the base class as _btrBase. Most other
 * members use the connection without a null check. String keys pass the type checks but trigger no
 * lookup or step: GetBTRVRow then returns the current record, and NextIndexRecord returns
 * successful with the key unchanged.
 */
using System;
using InteropOW_C;
using Online.Framework;

namespace Business.Data.BTR {
    public class PatientIndexBaseModel : BTRBaseModel, IDisposable {

        /// <summary>
        /// Its CliIndx field carries rows both ways: inserts set it before the operation, and
        /// lookups read it afterwards.
        /// </summary>
        InteropBtrClieIndx_C _patientConnection = null;

        ~PatientIndexBaseModel() {
            if (_patientConnection != null)
                _patientConnection = null;
            _btrBase = null;
        }

        public override void SetConnectionPath(string strPath) {
            _patientConnection = new InteropBtrClieIndx_C(strPath);
            _btrBase = _patientConnection;
            _strConnectionPath = strPath;
        }

        public virtual void Dispose() {
            if (_patientConnection != null)
                _patientConnection.Dispose();
        }

        /// <summary>
        /// Returns the connection's CliIndx after an exact-number lookup. It returns null when the
        /// lookup fails, or when the key is null or neither uint nor string.
        /// </summary>
        public override object GetBTRVRow(object index) {
            if (index == null || !(index is uint || index is string))
                return null;

            StatusBtr iStatus = StatusBtr.successful;
            OpBtr iFindOp = OpBtr.equal;
            if (index is uint)
            {
                uint iIndex = (uint)index;
                iStatus = _patientConnection.IndexNumeroFiche(iFindOp, iIndex);
            }

            if (iStatus == StatusBtr.successful)
            {
                return _patientConnection.CliIndx;
            }

            return null;
        }

        public override object GetCurrentBTRVRow() {

            return _patientConnection.CliIndx;
        }

        public override StatusBtr NextIndexRecord(ref object index) {
            // A null key becomes 0u, which selects firstAsc and so the first record; any nonzero
            // number uses greaterEq. On success index is rewritten to the found Patient.numero; on
            // failure it becomes null.
            if (index == null) index = 0u;

            if (!(index is uint || index is string)) return StatusBtr.fail;

            StatusBtr iStatus = StatusBtr.successful;
            OpBtr iOp = OpBtr.greaterEq;
            if (index is uint)
            {
                uint iIndex = (uint)index;
                if (iIndex == 0)
                    iOp = OpBtr.firstAsc;
                iStatus = _patientConnection.IndexNumeroFiche(iOp, iIndex);
                if (iStatus==StatusBtr.successful) {
                    index = _patientConnection.CliIndx.Patient.numero;
                }
                else
                {
                    index = null;
                }
            }
            return iStatus;
        }

        /// <summary>
        /// Follows the same flow as PatientBaseModel.InsertBTRVRow. The difference is that an
        /// exception sets a fail status instead of returning early, so the final comparison yields
        /// false.
        /// </summary>
        public override bool InsertBTRVRow(object rowModel, ref object index) {
            StatusBtr iStatus = StatusBtr.successful;
            OpBtr iOp = OpBtr.insert;
            if (rowModel is CliIndx_M) {
                _patientConnection.CliIndx = rowModel as CliIndx_M;

                iStatus = BeginSession();
                if (iStatus == StatusBtr.successful) {
                    try {
                        // index must be a boxed uint; null or another type throws here and is
                        // handled by the catch.
                        uint iIndex = (uint)index;
                        if (iIndex == 0)
                        {
                            iIndex = GetNextFreeIndex();
                        }

                        if (iIndex == 0)    //Rollback
                        {
                            EndSession(true);
                            return false;
                        }

                        _patientConnection.CliIndx.Patient.numero = iIndex;
                        if (string.IsNullOrEmpty(_patientConnection.CliIndx.numPerso))
                        {
                            string strPatientNumber = string.Format("{0,6:" + "######" + "}", iIndex);
                            _patientConnection.CliIndx.numPerso = strPatientNumber;
                        }

                        index = iIndex;

                        iStatus = _patientConnection.IndexNumeroFiche(iOp, iIndex);
                        // Commit only on a successful insert; an exception rolls back and is
                        // reported as a failure.
                        EndSession(iStatus == StatusBtr.successful ? false : true);
                    }
                    catch (Exception e)
                    {
                        OnlineLog.Error("BTRV", "PatientIndexBaseModel.Insert - Crash unexpected", e);
                        EndSession(true);   //Rollback
                        iStatus = StatusBtr.fail;
                    }
                }

                return iStatus == StatusBtr.successful ? true : false;
            }

            return false;
        }

        /// <summary>
        /// Opens no session of its own; PatientBTRModel.UpdateBTRVRow calls it inside its outer
        /// session. After a successful lookup it returns true without writing when
        /// UpdtaExistingCliIndx returns false; otherwise the upDate status decides.
        /// </summary>
        public override bool UpdateBTRVRow(object rowModel) {
            StatusBtr iStatus = StatusBtr.successful;
            if (rowModel is CliIndx_M)
            {
                CliIndx_M cliIndx = rowModel as CliIndx_M;

                uint iIndex = cliIndx.Patient.numero;
                OpBtr iOp = OpBtr.equal;
                iStatus = _patientConnection.IndexNumeroFiche(iOp, iIndex);

                if (iStatus == StatusBtr.successful)
                {
                    if (_patientConnection.UpdtaExistingCliIndx(cliIndx))
                    {
                        iOp = OpBtr.upDate;
                        iStatus = _patientConnection.IndexNumeroFiche(iOp, iIndex);
                        return iStatus == StatusBtr.successful ? true : false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// As in PatientBaseModel, a record missing on lookup rolls the session back and still
        /// returns true.
        /// </summary>
        public override bool DeleteBTRVRow(object index) {
            OpBtr iOp = OpBtr.equal;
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
                        EndSession(false);
                        return iStatus == StatusBtr.successful ? true : false;
                    }
                    else
                    {
                        EndSession(true);
                        if (iStatus == StatusBtr.B_RECORD_NOT_FOUND)
                            return true;
                    }
                }

            }
            return false;
        }

        /// <summary>
        /// Deletes by cliIndx.Patient.numero alone.
        /// </summary>
        public override bool DeleteRow(object rowModel) {
            if (rowModel is CliIndx_M) {
                CliIndx_M cliIndx = rowModel as CliIndx_M;
                uint iIndex = cliIndx.Patient.numero;
                return DeleteBTRVRow(iIndex);
            }
            return false;
        }

        /// <summary>
        /// Returns 0 without a connection, which the insert paths treat as no number and roll back.
        /// </summary>
        public uint GetNextFreeIndex() {
            if (_patientConnection != null) {
                return _patientConnection.GetNextRecordNumber();
            }
            return 0;
        }
    }
}
