using System;
using InteropOW_C;
using Online.Framework;

namespace Business.Data.BTR
{
    public class ObservationAgendaBaseModel : BTRBaseModel, IDisposable
    {
        /// <summary>
        /// Destructor.
        /// </summary>
        ~ObservationAgendaBaseModel()
        {
            if (null != _agendaObsConnection)
                _agendaObsConnection = null;
            _btrBase = null;
        }

        public override void SetConnectionPath(string strPath)
        {
            // A new connection replaces any earlier one; _btrBase and _agendaObsConnection always
            // refer to the same object afterwards.
            _agendaObsConnection = new InteropBtrObsAgenda_C(strPath);
            _btrBase = _agendaObsConnection;
            _strConnectionPath = strPath;
        }

        #region IDisposable Membres

        public void Dispose()
        {
            if (null != _agendaObsConnection)
                _agendaObsConnection.Dispose();
        }

        #endregion

        /// <summary>
        /// Retourne la structure courante en fonction de son index reçu en paramètre. Null en cas d'échec.
        /// </summary>
        /// <param name="index">Index (obligatoirement de type UInt32) de la structure à retourner.</param>
        /// <returns></returns>
        public override object GetBTRVRow(object index)
        {
            // Any key that is not a UInt32, for example an int, gives null instead of a cast
            // exception.
            if (null == index || !(index is UInt32))
                return null;
            OpBtr btvOp = OpBtr.B_GET_EQUAL;
            UInt32 observationNumber = (UInt32)index;
            if (StatusBtr.S_OKAY == _agendaObsConnection.IndexNumeroObs(btvOp, observationNumber))
                return _agendaObsConnection.Observation;
            return null;
        }

        /// <summary>
        /// Get the current structure defined by the Btrieve position index. Null in case of error.
        /// </summary>
        /// <returns></returns>
        public override object GetCurrentBTRVRow()
        {
            if (null != _agendaObsConnection)
                return _agendaObsConnection.Observation;
            return null;
        }

        /// <summary>
        /// Se positionne sur l'enregistrement suivant de la table Observation Agenda.
        /// </summary>
        /// <param name="index">Index de l'enregistrement dans la table</param>
        /// <returns></returns>
        public override StatusBtr NextIndexRecord(ref object index)
        {
            if (null == index)
                index = (UInt32)0;
            // Unlike GetBTRVRow, a key of the wrong type throws here instead of returning null.
            if (!(index is UInt32))
                throw new NotImplementedException(@"Key object for agenda observation should be UInt32");
            StatusBtr status = StatusBtr.S_OKAY;
            OpBtr btvOp = OpBtr.B_GET_NEXT;
            UInt32 observationNumber = (UInt32)index;
            // A number of 0 means no position yet: B_GET_GE starts from the lowest number, while
            // any other value uses B_GET_NEXT.
            if (0 == observationNumber)
                btvOp = OpBtr.B_GET_GE;
            status = _agendaObsConnection.IndexNumeroObs(btvOp, observationNumber);
            if (StatusBtr.S_OKAY == status)
                index = _agendaObsConnection.Observation.numero;
            else
            {
                // A null index tells the caller the walk has ended or failed; the returned status
                // says which.
                index = null;
            }
            return status;
        }

        /// <summary>
        /// Insert an agenda observation row in Btrieve file.
        /// </summary>
        /// <param name="rowModel">Model to use to insert row</param>
        /// <param name="index">Logical id to use (UInt32); receives the new id when none is given.</param>
        /// <returns></returns>
        public override bool InsertBTRVRow(Object rowModel, ref object index)
        {
            if (rowModel is OBSAGENDARDV_M)
            {
                UInt32 observationNumber = 0;
                if (null != index && index is UInt32)
                {   // Use logical id provided in parameter...
                    observationNumber = (UInt32)index;
                }
                // A missing, non-UInt32 or zero index takes a new number from the file, and that
                // number is written back to the caller through index.
                if (0 == observationNumber)
                    index = observationNumber = _agendaObsConnection.GetNextRecordNumber();
                // Zero here means no new number could be obtained, so nothing is inserted.
                if (0 == observationNumber)
                {
                    OnlineLog.Warning("BTRV", "ObservationAgendaBaseModel.InsertBTRVRow : Unable to get new record index.");
                    return false;
                }
                /// Write data.
                OpBtr btvOp = OpBtr.B_INSERT;
                // The caller's model becomes the connection's current Observation, and its numero
                // is changed in place.
                _agendaObsConnection.Observation = rowModel as OBSAGENDARDV_M;
                // The key field is overwritten with the chosen number, so any number already in
                // the model is ignored.
                _agendaObsConnection.Observation.numero = observationNumber;
                return _agendaObsConnection.IndexNumeroObs(btvOp, observationNumber) == StatusBtr.S_OKAY;

            }
            return false;
        }

        /// <summary>
        /// Update the given structure if it exists.
        /// </summary>
        /// <param name="rowModel">Model to use to update row</param>
        /// <returns></returns>
        public override bool UpdateBTRVRow(Object rowModel)
        {
            if (rowModel is OBSAGENDARDV_M)
            {
                OpBtr btvOp = OpBtr.B_GET_EQUAL;
                OBSAGENDARDV_M observation = rowModel as OBSAGENDARDV_M;
                UInt32 observationNumber = observation.numero;
                StatusBtr status = BeginSession();
                if (StatusBtr.S_OKAY == status)
                {
                    // B_GET_EQUAL reads the stored row by its number first, so the B_UPDATE that
                    // follows acts on that record.
                    status = _agendaObsConnection.IndexNumeroObs(btvOp, observationNumber);
                    if (StatusBtr.S_OKAY == status)
                    {
                        // The B_UPDATE runs only when the merge into the row just read returns
                        // true; otherwise no write is made.
                        if (_agendaObsConnection.UpdateExistingObservation(observation))
                        {
                            btvOp = OpBtr.B_UPDATE;
                            status = _agendaObsConnection.IndexNumeroObs(btvOp, observationNumber);
                        }
                        EndSession(false);
                        // The row's session is closed with false after the lookup succeeds,
                        // whether or not the merge and write succeeded; the return value carries
                        // the write status, or the lookup status when the merge returned false.
                        return status == StatusBtr.S_OKAY; 
                    }
                    // Reached only when the lookup failed: the session is closed with true and the
                    // method returns false.
                    EndSession(true);
                }
            }
            return false;
        }

        /// <summary>
        /// Delete the row identified by the given index.
        /// </summary>
        /// <param name="index">Index of the key row to delete (UInt32).</param>
        /// <returns></returns>
        public override bool DeleteBTRVRow(object index)
        {
            OpBtr btvOp = OpBtr.B_GET_EQUAL;
            if (index is UInt32)
            {
                UInt32 observationNumber = (UInt32)index;
                StatusBtr status = BeginSession();
                if (StatusBtr.S_OKAY == status)
                {
                    // The row is read with B_GET_EQUAL before B_DELETE so that the delete acts on
                    // that record.
                    status = _agendaObsConnection.IndexNumeroObs(btvOp, observationNumber);
                    if (StatusBtr.S_OKAY == status)
                    {   // Delete row
                        btvOp = OpBtr.B_DELETE;
                        status = _agendaObsConnection.IndexNumeroObs(btvOp, observationNumber);
                        // The session is closed with false whatever status the delete returned;
                        // the method returns true only on S_OKAY.
                        EndSession(false);
                        return status == StatusBtr.S_OKAY;
                    }
                    EndSession(true);
                    if (StatusBtr.S_KEY_VALUE_NOT_FOUND == status)
                        return false;
                }
            }
            return false;
        }


        /// <summary>
        /// Delete the row given in parameters.
        /// </summary>
        /// <param name="rowModel">Model of row to delete</param>
        /// <returns></returns>
        public override bool DeleteRow(Object rowModel)
        {
            if (rowModel is OBSAGENDARDV_M)
            {
                OBSAGENDARDV_M information = rowModel as OBSAGENDARDV_M;
                UInt32 observationNumber = information.numero;
                // Delegates to DeleteBTRVRow, which looks the row up again by its number inside
                // its own session.
                return DeleteBTRVRow(observationNumber);
            }
            return false;
        }

        private InteropBtrObsAgenda_C _agendaObsConnection = null;
    }
}
