/*
 * Manages SMS client records in a Btrieve file through an InteropBtrSms connection, with the
 * reference-date logic shared with the other DateReferenceManagement models. The type of the index
 * object picks the key. Int32 or UInt32 selects the fiche, DateTime (converted with DateTimeToDay)
 * or UInt16 the day, and byte the fauteuil. SmsKey or SMSClientM_CLE selects the full composite
 * key, with SmsKey converted through its explicit operator. Reads and NextIndexRecord work on the
 * connection's current smsInfo record. Update and delete rebuild the composite key from a row,
 * position on it and write inside the shared session from BTRBaseModel.
 */
using System;

namespace Business.Data.BTR
{
    /// <summary>
    /// Modèle de gestion du fichier btrieve
    /// </summary>
    public class SMSBaseModel : DateReferenceManagement, 
        System.IDisposable
    {
        #region Variables membres
        InteropOW_C.InteropBtrSms _SMSConnection = null;
        #endregion
        #region Destructeur
        ~SMSBaseModel()
        {
            if (_SMSConnection != null)
                _SMSConnection = null;
            _btrBase = null;
        }
        #endregion
        #region Implementation methods
        /// <summary>
        /// Sets the reference date before opening, so SyncSinceWhenDayIndex is ready for
        /// IsBeforeWanted.
        /// </summary>
        public void SetConnectionPath (string strPath, DateTime? sinceWhen)
        {
            SetReferenceDate(sinceWhen);
            SetConnectionPath(strPath);
        }

        /// <summary>
        /// Accepts a file or a directory; for a directory, the file name SMSCLIEN.DAT is combined
        /// onto it. File.GetAttributes throws when the path does not exist, so a missing path fails
        /// here before any connection is made.
        /// </summary>
        public override void SetConnectionPath(string strPath)
        {
            System.IO.FileAttributes attributes = System.IO.File.GetAttributes(strPath);
            if ((attributes & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
            {
                strPath = System.IO.Path.Combine(strPath, "SMSCLIEN.DAT");
            }
            _SMSConnection = new InteropOW_C.InteropBtrSms(strPath);
            _btrBase = _SMSConnection;
            _strConnectionPath = strPath;
        }

        public void Dispose()
        {
            _SMSConnection.Dispose();
        }
        /// <summary>
        /// A null index returns null. An Int32 is reinterpreted as UInt32 without a check, so -1
        /// becomes 4294967295. A byte is widened to UInt16, while a bare UInt16 matches no branch
        /// here and returns null. Any failed exact-match read also returns null.
        /// </summary>
        public override object GetBTRVRow(object index)
        {
            if (index == null)
                return null;
            InteropOW_C.OpBtr op = InteropOW_C.OpBtr.B_GET_EQUAL;
            // On prépare la clé
            if (index is Int32 || index is UInt32)
            {
                UInt32 fiche = index is Int32 ? (UInt32)(Int32)index : (UInt32)index;
                if (_SMSConnection.IndexSMS(op, fiche) == InteropOW_C.StatusBtr.B_NO_ERROR)
                    return _SMSConnection.smsInfo;
            }
            else if (index is DateTime)
            {
                UInt16 key = InteropOW_C.InteropOWUtils_C.DateTimeToDay((DateTime)index);
                if (_SMSConnection.IndexSMS(op, key) == InteropOW_C.StatusBtr.B_NO_ERROR)
                    return _SMSConnection.smsInfo;
            }
            else if (index is byte)
            {
                byte fauteuil = (byte)index;
                if (_SMSConnection.IndexSMS(op, (UInt16)fauteuil) == InteropOW_C.StatusBtr.B_NO_ERROR)
                    return _SMSConnection.smsInfo;
            }
            else if (index is SmsKey ||
                     index is InteropOW_C.SMSClientM_CLE)
            {
                InteropOW_C.SMSClientM_CLE key = null;
                if (index is SmsKey)
                    key = (InteropOW_C.SMSClientM_CLE)(SmsKey)index;
                else
                    key = (InteropOW_C.SMSClientM_CLE)index;

                if (_SMSConnection.IndexSMS(op, key) == InteropOW_C.StatusBtr.B_NO_ERROR)
                    return _SMSConnection.smsInfo;
            }
            return null;
        }
        /// <summary>
        /// Get current row, for iterating case
        /// </summary>
        public override object GetCurrentBTRVRow()
        {
            if (_SMSConnection != null)
                return _SMSConnection.smsInfo;
            return null;
        }

        /// <summary>
        /// Only acts when a reference day is set. For a DateTime or UInt16 index the day is
        /// compared, and an earlier one is replaced by the reference day as a UInt16, so a DateTime
        /// input comes back as UInt16. Example: reference 500 and a DateTime whose day is 420 yield
        /// index 500 and true; day 500 or later yields false.
        /// </summary>
        public override bool IsBeforeWanted(ref object index)
        {
            if (SyncSinceWhenDayIndex != null)
            {
                if (index is DateTime || index is UInt16)
                {
                    UInt16 dayIndex = 0;
                    if (index is DateTime)
                        dayIndex = InteropOW_C.InteropOWUtils_C.DateTimeToDay((DateTime)index);
                    else
                        dayIndex = (UInt16)index;
                    // Contrôle que la date de l'index est bien postérieur à la date de référence.
                    if (SyncSinceWhenDayIndex <= dayIndex)
                        return false;
                    // Sinon on met la valeur à la min
                    index = SyncSinceWhenDayIndex;
                    return true;
                }
                // For a composite key only JourRDV is compared and raised. An SMSClientM_CLE
                // passed in is modified in place, while an SmsKey is converted first, so index
                // comes back as a new SMSClientM_CLE. Fiche, fauteuil and other keys return false.
                if (index is SmsKey ||
                         index is InteropOW_C.SMSClientM_CLE)
                {
                    InteropOW_C.SMSClientM_CLE key = null;
                    if (index is SmsKey)
                        key = (InteropOW_C.SMSClientM_CLE)(SmsKey)index;
                    else
                        key = (InteropOW_C.SMSClientM_CLE)index;

                    // Contrôle que la date de l'index est bien postérieur à la date de référence.
                    if (SyncSinceWhenDayIndex <= key.JourRDV)
                        return false;
                    // Sinon on met la valeur à la minimum
                    key.JourRDV = (UInt16)SyncSinceWhenDayIndex;
                    // On est pas supposé modifier un index mais ils sont en param de référence
                    index = key;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// A null index starts as UInt16 0. On success index is replaced by the matching part of
        /// the found record, in a form the next call accepts for the fiche, DateTime, UInt16 and
        /// composite keys. On failure it becomes null to end iteration. Unsupported key types throw
        /// NotImplementedException.
        /// </summary>
        public override InteropOW_C.StatusBtr NextIndexRecord(ref object index)
        {
            if (index == null)
                index = (UInt16)0;

            InteropOW_C.StatusBtr status = InteropOW_C.StatusBtr.B_NO_ERROR;
            // On prépare la clé
            InteropOW_C.OpBtr op = InteropOW_C.OpBtr.B_GET_NEXT;
            if (index is Int32 || index is UInt32)
            {
                UInt32 fiche = index is Int32 ? (UInt32)(Int32)index : (UInt32)index;
                status = _SMSConnection.IndexSMS(op, fiche);
                if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                    index = _SMSConnection.smsInfo.Fiche;
            }
            else if (index is DateTime)
            {
                // A day of 0, or one that differs from the current record's JourRDV, switches to
                // B_GET_NEXT_EQUAL to position by key; the same day as the current record steps on
                // with B_GET_NEXT. The DateTime returned combines the record's day and HeureRDV,
                // so feeding it back keeps that day.
                UInt16 key = InteropOW_C.InteropOWUtils_C.DateTimeToDay((DateTime)index);
                // Si l'index est 0 on va à la 1er premier
                if (key == 0 || key != _SMSConnection.smsInfo.JourRDV)
                    op = InteropOW_C.OpBtr.B_GET_NEXT_EQUAL;

                status = _SMSConnection.IndexSMS(op, key);
                // On en profite pour avoir la date de réponse
                if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                    index = InteropOW_C.InteropOWUtils_C.HourToDateTime(_SMSConnection.smsInfo.HeureRDV,
                        InteropOW_C.InteropOWUtils_C.DayToDateTime(_SMSConnection.smsInfo.JourRDV));
            }
            else if (index is UInt16)
            {
                // Same rule as the DateTime branch. Example: index 420 while the current record's
                // JourRDV is 300 uses B_GET_NEXT_EQUAL. If the record found has JourRDV 421, index
                // becomes 421, and the next call, matching the current day, uses B_GET_NEXT.
                UInt16 key = (UInt16)index;
                // Si on a un index 0 on va à la 1er premier
                if (key == 0 || key != _SMSConnection.smsInfo.JourRDV)
                    op = InteropOW_C.OpBtr.B_GET_NEXT_EQUAL;

                status = _SMSConnection.IndexSMS(op, key);
                // On en profite pour avoir la date de réponse
                if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                    index = _SMSConnection.smsInfo.JourRDV;
            }
            else if (index is byte)
            {
                byte fauteuil = (byte)index;
                status = _SMSConnection.IndexSMS(op, (UInt16)fauteuil);
                if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                    index = _SMSConnection.smsInfo.Fauteuil;
            }
            else if (index is SmsKey || 
                     index is InteropOW_C.SMSClientM_CLE)
            {
                InteropOW_C.SMSClientM_CLE key = null;
                if (index is SmsKey)
                    key = (InteropOW_C.SMSClientM_CLE)(SmsKey)index;
                else
                    key = (InteropOW_C.SMSClientM_CLE)index;

                // The composite search uses plain B_GET_NEXT. Index comes back as a fresh
                // SMSClientM_CLE copied from the found record, even when an SmsKey was passed.
                status = _SMSConnection.IndexSMS(op, key);
                if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                    index = new InteropOW_C.SMSClientM_CLE()
                    {
                        Fauteuil = _SMSConnection.smsInfo.Fauteuil,
                        Fiche = _SMSConnection.smsInfo.Fiche,
                        JourRDV = _SMSConnection.smsInfo.JourRDV,
                        HeureRDV = _SMSConnection.smsInfo.HeureRDV,
                        CabinetId = _SMSConnection.smsInfo.CabinetId
                    };
            }
            else
            {
                throw new System.NotImplementedException("Key object for agenda observation should be UInt32");
            }
            if (status != InteropOW_C.StatusBtr.B_NO_ERROR)
                index = null;

            return status;
        }

        /// <summary>
        /// Loads the row into the connection's smsInfo, then issues B_INSERT through the IndexSMS
        /// overload picked by the index type. A null index becomes UInt32 0. A type with no branch
        /// here, such as UInt16, keeps B_INVALID_POSITION and returns false without inserting. No
        /// session is opened.
        /// </summary>
        public override bool InsertBTRVRow(object rowModel, ref object index)
        {
            if (rowModel is InteropOW_C.SMSClient_M)
            {
                InteropOW_C.StatusBtr status = InteropOW_C.StatusBtr.B_INVALID_POSITION;
                if (index == null)
                    index = (UInt32)0;
                InteropOW_C.OpBtr operation = InteropOW_C.OpBtr.B_INSERT;

                _SMSConnection.smsInfo = rowModel as InteropOW_C.SMSClient_M;

                if(index is Int32 || index is UInt32)
                {
                    UInt32 fiche = index is Int32 ? (UInt32)(Int32)index : (UInt32)index;
                    status = _SMSConnection.IndexSMS(operation, fiche);
                }
                else if(index is DateTime)
                {
                    UInt16 key = InteropOW_C.InteropOWUtils_C.DateTimeToDay((DateTime)index);
                    status = _SMSConnection.IndexSMS(operation, key);
                }
                else if(index is byte)
                {
                    byte fauteuil = (byte)index;
                    status = _SMSConnection.IndexSMS(operation, (UInt16)fauteuil);
                }
                else if (index is SmsKey ||
                         index is InteropOW_C.SMSClientM_CLE)
                {
                    InteropOW_C.SMSClientM_CLE key = null;
                    if (index is SmsKey)
                        key = (InteropOW_C.SMSClientM_CLE)(SmsKey)index;
                    else
                        key = (InteropOW_C.SMSClientM_CLE)index;

                    status = _SMSConnection.IndexSMS(operation, key);

                    // Converts the key back so a caller that passed an SmsKey still finds an
                    // SmsKey in index.
                    if (index is SmsKey)
                        index = (SmsKey)key;
                }
                return (status == InteropOW_C.StatusBtr.B_NO_ERROR);
            }

            return false;
        }
        /// <summary>
        /// Builds the composite key from the row's CabinetId, Fauteuil, Fiche, HeureRDV and JourRDV
        /// and positions on it with B_GET_EQUAL inside the shared session. B_UPDATE is issued only
        /// when UpdateExistingSMS returns true. A record not found aborts the session and returns
        /// false, as do non-SMSClient_M rows and a failed BeginSession.
        /// </summary>
        public override bool UpdateBTRVRow(object rowModel)
        {
            if (rowModel is InteropOW_C.SMSClient_M)
            {
                // Le mode est update
                InteropOW_C.OpBtr operation = InteropOW_C.OpBtr.B_GET_EQUAL;

                // On recupère le modèle
                InteropOW_C.SMSClient_M paramModelM = rowModel as InteropOW_C.SMSClient_M;
                InteropOW_C.SMSClientM_CLE key = new InteropOW_C.SMSClientM_CLE() {
                    CabinetId = paramModelM.CabinetId, 
                    Fauteuil = paramModelM.Fauteuil,
                    Fiche = paramModelM.Fiche,
                    HeureRDV = paramModelM.HeureRDV,
                    JourRDV = paramModelM.JourRDV
                };

                InteropOW_C.StatusBtr status = BeginSession();
                if(status == InteropOW_C.StatusBtr.B_NO_ERROR)
                {
                    // Update de l'enregistrement courant
                    status = _SMSConnection.IndexSMS(operation, key);
                    if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                    {
                        if (_SMSConnection.UpdateExistingSMS(paramModelM))
                        {
                            operation = InteropOW_C.OpBtr.B_UPDATE;
                            status = _SMSConnection.IndexSMS(operation, key);
                        }
                        EndSession();
                        return (status == InteropOW_C.StatusBtr.B_NO_ERROR);
                    }
                    else
                        EndSession(true);
                }  
            }
            return false;
        }
        /// <summary>
        /// Accepts only composite keys. Positions with B_GET_EQUAL, then deletes with B_DELETE.
        /// B_RECORD_NOT_FOUND aborts the session but returns true, so an already absent record
        /// counts as deleted; any other failure returns false.
        /// </summary>
        public override bool DeleteBTRVRow(object index)
        {
            InteropOW_C.OpBtr operation = InteropOW_C.OpBtr.B_GET_EQUAL;
            if (index is SmsKey || 
                index is InteropOW_C.SMSClientM_CLE)
            {
                InteropOW_C.SMSClientM_CLE key = null;
                if (index is SmsKey)
                    key = (InteropOW_C.SMSClientM_CLE)(SmsKey)index;
                else
                    key = (InteropOW_C.SMSClientM_CLE)index;

                InteropOW_C.StatusBtr status = BeginSession();
                if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                {
                    // Update de l'enregistrement courant
                    status = _SMSConnection.IndexSMS(operation, key);
                    if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                    {
                        operation = InteropOW_C.OpBtr.B_DELETE;
                        status = _SMSConnection.IndexSMS(operation, key);
                        EndSession();
                        return (status == InteropOW_C.StatusBtr.B_NO_ERROR);
                    }
                    EndSession(true);
                    if (status == InteropOW_C.StatusBtr.B_RECORD_NOT_FOUND)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the composite key from the row's fields and delegates to DeleteBTRVRow.
        /// </summary>
        public override bool DeleteRow(object rowModel)
        {
            if (rowModel is InteropOW_C.SMSClient_M)
            {
                InteropOW_C.SMSClient_M paramModelM = rowModel as InteropOW_C.SMSClient_M;
                InteropOW_C.SMSClientM_CLE key = new InteropOW_C.SMSClientM_CLE()
                {
                    CabinetId = paramModelM.CabinetId,
                    Fauteuil = paramModelM.Fauteuil,
                    Fiche = paramModelM.Fiche,
                    HeureRDV = paramModelM.HeureRDV,
                    JourRDV = paramModelM.JourRDV
                };
                return DeleteBTRVRow(key);
            }
            return false;
        }
        #endregion
    }
}
