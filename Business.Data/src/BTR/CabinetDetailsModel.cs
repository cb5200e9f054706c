/*
 * Maps cabinet detail records, keyed by an int id, onto an InteropBtrCabinetDetails connection
 * created by SetConnectionPath. Reads position by id with B_GET_EQUAL or walk the file through
 * NextIndexRecord, which GetNext wraps to hand back the next CabinetDetails_M. Insert, update and
 * delete each call BeginSession from BTRBaseModel, position on the record by id and issue the
 * write. They then end the session normally on success or abort it on failure. Insert takes a
 * fresh id from GetNextFreeIndex when given 0.
 */
using System;
using Online.Framework;

namespace Business.Data.BTR
{
    public class CabinetDetailsModel : BTRBaseModel,
        System.IDisposable
    {
        #region Variables membres
        InteropOW_C.InteropBtrCabinetDetails _cabinetDetails = null;
        #endregion

        #region Destructeur
        ~CabinetDetailsModel()
        {
            if (_cabinetDetails != null)
                _cabinetDetails = null;
            _btrBase = null;
        }
        #endregion
        #region Implementation methods
        public void Dispose()
        {
            _cabinetDetails.Dispose();
        }
        public override void SetConnectionPath(string strPath)
        {
            _cabinetDetails = new InteropOW_C.InteropBtrCabinetDetails(strPath);
            _btrBase = _cabinetDetails;
            _strConnectionPath = strPath;
        }

        /// <summary>
        /// Retourne le cabinet détails d'id supérieur, ou le premier
        /// </summary>
        /// <param name="cabinet">Cabinet is as input or output</param>
        /// <returns>true if we have a cabinet after current idx</returns>
        public bool GetNext(ref InteropOW_C.CabinetDetails_M cabinet)
        {
            // Boxed as int because NextIndexRecord accepts only int keys. A null cabinet starts
            // from 0, which reads the first record. On success the ref parameter is replaced by
            // the connection's CabDetails; on failure it keeps its value and a warning is logged.
            object index = 0;
            if (cabinet != null)
            {
                index = cabinet.CabinetDetailsId;
            }
            InteropOW_C.StatusBtr status = NextIndexRecord(ref index);
            if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
            {
                cabinet = _cabinetDetails.CabDetails;
                return true;
            }
            string msg = string.Format("CabinetDetailsBaseModel.GetNext - Unable to go next: {0}", status.ToString());
            OnlineLog.Warning("BTRV", msg);
            return false;
        }
        
        /// <summary>
        /// Only a boxed int is accepted. Null or any other type, such as a long, returns null
        /// without a log entry. A failed exact-match read logs a warning and also returns null.
        /// </summary>
        public override object GetBTRVRow(object index)
        {
            if (index == null)
                return null;

            // Seul le type entier est autorisé pour le cabinet de détails
            if (!(index is int))
                return null;

            InteropOW_C.StatusBtr status = InteropOW_C.StatusBtr.B_NO_ERROR;
            InteropOW_C.OpBtr op = InteropOW_C.OpBtr.B_GET_EQUAL;
            if (index is int)
            {
                //Chargement ecploration du cabinet detail
                int id = (int)index;
                status = _cabinetDetails.IndexCabinetId(op, id);
                if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                {
                    return _cabinetDetails.CabDetails;
                }
            };
            OnlineLog.Warning("BTRV", string.Format("CabinetDetailsBaseModel.GetBTRVRow - Unable to get Cabinet Details for id = {0}", index.ToString()));
            return null;
        }
        public override object GetCurrentBTRVRow()
        {
            if (_cabinetDetails == null)
                return null;
            return _cabinetDetails.CabDetails;
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="index">Index du cabinet le cabinet à utiliser, position du courant retournée</param>
        public override InteropOW_C.StatusBtr NextIndexRecord(ref object index)
        {
            // Valeur par défaut
            if (index == null)
                index = 0;

            // A non-int key returns B_NOT_A_KEY_VALUE and leaves index unchanged, unlike a failed
            // read, which sets it to null.
            if (!(index is int))
                return InteropOW_C.StatusBtr.B_NOT_A_KEY_VALUE;

            InteropOW_C.StatusBtr status = InteropOW_C.StatusBtr.B_NO_ERROR;
            InteropOW_C.OpBtr op = InteropOW_C.OpBtr.B_GET_NEXT; ;
            if (index is int)
            {
                // Id 0 means starting from the origin, so B_GET_NEXT_EQUAL is used to reach the
                // first record; any other id uses B_GET_NEXT. On success index becomes the found
                // record's id, ready for the next call; on failure it becomes null.
                int id = (int)index;
                // Si on est à l'origine
                if (id == 0)
                    // On passe en premier
                    op = InteropOW_C.OpBtr.B_GET_NEXT_EQUAL;
                status = _cabinetDetails.IndexCabinetId(op, id);
                if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                {
                    index = _cabinetDetails.CabDetails.CabinetDetailsId;
                }
                else
                {
                    OnlineLog.Warning("BTRV", string.Format("CabinetDetailsBaseModel.NextIndexRecord - Unable to find a record after index {0}", index.ToString()));
                    index = null;
                }
            }
            return status;
        }
        /// <summary>
        /// Retourne le prochain index disponible pour cette table
        /// </summary>
        /// <returns>Index 0 if error</returns>
        public int GetNextFreeIndex()
        {
            // 0 is the failure value, which InsertBTRVRow treats as no id available.
            if (_cabinetDetails != null)
                return _cabinetDetails.GetNextCabinetDetailsId();
            OnlineLog.Warning("BTRV", string.Format("CabinetDetailsBaseModel.GetNextFreeIndex - No cabinet details connection."));
            return 0;
        }

        /// <summary>
        /// The row is loaded into the connection before the session starts because B_INSERT writes
        /// the connection's current CabDetails. If BeginSession fails, no insert happens and false
        /// is returned.
        /// </summary>
        public override bool InsertBTRVRow(object rowModel, ref object index)
        {
            InteropOW_C.StatusBtr status = InteropOW_C.StatusBtr.B_NO_ERROR;
            InteropOW_C.OpBtr operation = InteropOW_C.OpBtr.B_INSERT;

            if (rowModel is InteropOW_C.CabinetDetails_M)
            {
                _cabinetDetails.CabDetails = rowModel as InteropOW_C.CabinetDetails_M;

                status = BeginSession();
                if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                {
                    // The unboxing below needs a boxed int. A null or other-typed index throws,
                    // and the catch aborts the session and returns false.
                    try
                    {
                        // Recupération de l'id
                        int i = (int)index;
                        // 0 asks for the next free id. Example: index 0 with GetNextFreeIndex
                        // returning 12 gives id 12, written into the row and back into index.
                        if (i == 0)
                        {
                            i = GetNextFreeIndex();
                        }
                        if (i == 0)
                        {
                            EndSession(true);
                            return false;
                        }
                        // Update des id dans le rowModel
                        _cabinetDetails.CabDetails.CabinetDetailsId = i;
                        index = i;
                        status = _cabinetDetails.IndexCabinetId(operation, i);
                        // Aborts the session when the insert failed and ends it normally
                        // otherwise. When another instance holds the session, this call changes
                        // nothing.
                        EndSession(status != InteropOW_C.StatusBtr.B_NO_ERROR);
                    }
                    catch (Exception e)
                    {
                        OnlineLog.Error("BTRV", "CabinetDetailsBaseModel.InsertBTRVRow - Crash unexpected", e);
                        EndSession(true);
                        return false;
                    }
                }
                return (status == InteropOW_C.StatusBtr.B_NO_ERROR);
            }
            return false;
        }
        /// <summary>
        /// Reads the stored record by the row's id with B_GET_EQUAL and lets
        /// UpdateExistingCabinetDetails apply the row to it. B_UPDATE is issued only when that
        /// returns true. A record not found aborts the session, logs a warning and returns false.
        /// </summary>
        public override bool UpdateBTRVRow(object rowModel)
        {
            InteropOW_C.StatusBtr status = InteropOW_C.StatusBtr.B_NO_ERROR;
            if (rowModel is InteropOW_C.CabinetDetails_M)
            {
                // On recupère le modèle
                InteropOW_C.CabinetDetails_M cabinetDetailM = rowModel as InteropOW_C.CabinetDetails_M;
                if (cabinetDetailM == null)
                    return false;

                int cabinetDetailsId = cabinetDetailM.CabinetDetailsId;
                // Le mode est update
                InteropOW_C.OpBtr operation = InteropOW_C.OpBtr.B_GET_EQUAL;

                status = BeginSession();
                if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                {
                    // Update de l'enregistrement courant
                    status = _cabinetDetails.IndexCabinetId(operation, cabinetDetailsId);
                    if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                    {
                        if (_cabinetDetails.UpdateExistingCabinetDetails(cabinetDetailM))
                        {
                            operation = InteropOW_C.OpBtr.B_UPDATE;
                            status = _cabinetDetails.IndexCabinetId(operation, cabinetDetailsId);
                        }
                        EndSession(false);
                        return (status == InteropOW_C.StatusBtr.B_NO_ERROR);
                    }
                    EndSession(true);
                }
            }
            OnlineLog.Warning("BTRV", string.Format("CabinetDetailsBaseModel.UpdateBTRVRow - Unable to update Cabinet Details."));
            return false;
        }
        /// <summary>
        /// Positions on the id with B_GET_EQUAL, then deletes with B_DELETE. B_RECORD_NOT_FOUND
        /// aborts the session but returns true, so deleting an absent id counts as success. Other
        /// failures and non-int keys log a warning and return false.
        /// </summary>
        public override bool DeleteBTRVRow(object index)
        {
            InteropOW_C.OpBtr operation = InteropOW_C.OpBtr.B_GET_EQUAL;
            if (index is int)
            {
                int id = (int)index;
                InteropOW_C.StatusBtr status = BeginSession();
                if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                {
                    status = _cabinetDetails.IndexCabinetId(operation, id);
                    if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                    {
                        operation = InteropOW_C.OpBtr.B_DELETE;
                        status = _cabinetDetails.IndexCabinetId(operation, id);
                        EndSession(false);
                        return (status == InteropOW_C.StatusBtr.B_NO_ERROR);
                    }
                    EndSession(true);
                    if (status == InteropOW_C.StatusBtr.B_RECORD_NOT_FOUND)
                        return true;
                }
            }
            OnlineLog.Warning("BTRV", "CabinetDetailsBaseModel.DeleteBTRVRow - Unable to delete Cabinet Details.");
            return false;
        }

        /// <summary>
        /// Deletes by the row's CabinetDetailsId through DeleteBTRVRow, under the same rules.
        /// </summary>
        public override bool DeleteRow(object rowModel)
        {
            if(rowModel is InteropOW_C.CabinetDetails_M)
            {
                InteropOW_C.CabinetDetails_M cabinet = rowModel as InteropOW_C.CabinetDetails_M;
                if (cabinet == null)
                    return false;
                int id = cabinet.CabinetDetailsId;
                return DeleteBTRVRow(id);
            }
            OnlineLog.Warning("BTRV", "CabinetDetailsBaseModel.DeleteRow - Unable to delete Cabinet Details.");
            return false;
        }
        #endregion
    }
}
