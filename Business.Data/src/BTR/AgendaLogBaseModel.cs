/*
 * Reads, scans and inserts agenda log records in a Btrieve file through an InteropBtrLogAgenda_C
 * connection, keyed by a UInt16 day value, with the reference-date check inherited from
 * DateReferenceManagement. SetConnectionPath must run first. It creates the connection and also
 * stores it in the base _btrBase field, so the inherited open, close, record and session members
 * act on the same file. Callers walk the file by feeding the index returned by NextIndexRecord
 * back into it.
 */
using System;

namespace Business.Data.BTR
{
    /// <summary>
    /// Modèle de gestion du fichier btrieve d'échanges
    /// </summary>
    public class AgendaLogBaseModel : DateReferenceManagement,
        System.IDisposable
    {
        #region Variables membres
        protected InteropOW_C.InteropBtrLogAgenda_C _agendaLogConnection = null;
        #endregion
        #region Destructeur
        ~AgendaLogBaseModel()
        {
            if (_agendaLogConnection != null)
                _agendaLogConnection = null;
            _btrBase = null;
        }
        #endregion
        #region Implementation methods
        public override void SetConnectionPath(string strPath)
        {
            _agendaLogConnection = new InteropOW_C.InteropBtrLogAgenda_C(strPath);
            _btrBase = _agendaLogConnection;
            _strConnectionPath = strPath;
        }

        /// <summary>
        /// Acts only when a reference day is set and index is a boxed UInt16; otherwise returns
        /// false. An index at or after the reference day returns false. An earlier one is replaced
        /// by the reference day and true is returned. Example: reference 500 and index 420 give
        /// index 500 and true; index 600 gives false.
        /// </summary>
        public override bool IsBeforeWanted(ref object index)
        {
            if (SyncSinceWhenDayIndex != null)
            {
                if (index is UInt16)
                {
                    // Contrôle que la date de l'index est bien postérieur à la date de référence.
                    if (SyncSinceWhenDayIndex <= (ushort)index)
                        return false;
                    // Sinon on met la valeur à la min
                    index = SyncSinceWhenDayIndex;
                    return true;
                }
            }
            return false;
        }

        public virtual void Dispose()
        {
            if (_agendaLogConnection != null)
                _agendaLogConnection.Dispose();
        }

        /// <summary>
        /// Exact match with B_GET_EQUAL, where a DateTime is converted to its UInt16 day first.
        /// Returns the connection's AgendaLog on success and null on any other status. A null or
        /// other-typed index throws NotImplementedException.
        /// </summary>
        public override object GetBTRVRow(object index)
        {
            InteropOW_C.OpBtr op = InteropOW_C.OpBtr.B_GET_EQUAL;
            // On prépare la clé
            if (index is DateTime)
            {
                UInt16 key = InteropOW_C.InteropOWUtils_C.DateTimeToDay((DateTime)index);
                if (_agendaLogConnection.IndexLog(op, key) == InteropOW_C.StatusBtr.B_NO_ERROR)
                    return _agendaLogConnection.AgendaLog;
            }
            else if (index is UInt16)
            {
                if (_agendaLogConnection.IndexLog(op, (ushort)index) == InteropOW_C.StatusBtr.B_NO_ERROR)
                    return _agendaLogConnection.AgendaLog;
            }
            else
            {
                // On ne gère rien pour les  autres.
                throw new System.NotImplementedException("Key object for agenda log not allowed");
            }
            return null;
        }

        /// <summary>
        /// Get current row, for iterating case
        /// </summary>
        public override object GetCurrentBTRVRow()
        {
            if (_agendaLogConnection != null)
                return _agendaLogConnection.AgendaLog;
            return null;
        }

        /// <summary>
        /// Uses B_GET_NEXT and writes the found record's JourLog back into index, ready for the
        /// next call. It comes back as a DateTime when a DateTime came in and as a UInt16
        /// otherwise. A null index starts at UInt16 0. On failure index becomes null, ending
        /// iteration.
        /// </summary>
        public override InteropOW_C.StatusBtr NextIndexRecord(ref object index)
        {
            if (index == null)
                index = (UInt16)0;

            InteropOW_C.StatusBtr status = InteropOW_C.StatusBtr.B_NO_ERROR;
            // On prépare la clé
            InteropOW_C.OpBtr op = InteropOW_C.OpBtr.B_GET_NEXT;
            if (index is DateTime)
            {
                UInt16 key = InteropOW_C.InteropOWUtils_C.DateTimeToDay((DateTime)index);
                status = _agendaLogConnection.IndexLog(op, key);
                // On en profite pour avoir la date de réponse
                if(status == InteropOW_C.StatusBtr.B_NO_ERROR)
                    index = InteropOW_C.InteropOWUtils_C.DayToDateTime(_agendaLogConnection.AgendaLog.JourLog);
            }
            else if (index is UInt16)
            {
                status = _agendaLogConnection.IndexLog(op, (ushort)index);
                // On en profite pour avoir la date de réponse
                if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                    index = _agendaLogConnection.AgendaLog.JourLog;
            }
            else
            {
                throw new System.NotImplementedException("Key object for agenda log not allowed");
            }
            if (status != InteropOW_C.StatusBtr.B_NO_ERROR)
                index = null;

            return status;
        }

        /// <summary>
        /// The row is copied into the connection's AgendaLog first because B_INSERT writes that
        /// current record. A null index becomes UInt16 0. Any non-UInt16 index keeps
        /// B_INVALID_POSITION, so false is returned without inserting, and no session is opened
        /// here.
        /// </summary>
        public override bool InsertBTRVRow(object rowModel, ref object index)
        {
            if (rowModel is InteropOW_C.AGENDALOG_M)
            { 
                InteropOW_C.StatusBtr status = InteropOW_C.StatusBtr.B_INVALID_POSITION;
                InteropOW_C.OpBtr operation = InteropOW_C.OpBtr.B_INSERT;

                _agendaLogConnection.AgendaLog = rowModel as InteropOW_C.AGENDALOG_M;

                if(index == null)
                    index = (UInt16)0;

                if (index is UInt16)
                {
                    UInt16 key = (UInt16)index;
                    status = _agendaLogConnection.IndexLog(operation, key);
                }
                return (status == InteropOW_C.StatusBtr.B_NO_ERROR);
            }
            return false;
        }

        public override bool UpdateBTRVRow(object rowModel)
        {
            return false;
        }

        public override bool DeleteBTRVRow(object index)
        {
            return false;
        }

        public override bool DeleteRow(object index)
        {
            return false;
        }
        #endregion

    }
}
