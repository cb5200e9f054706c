/*
 * Exposes agenda days through DateReferenceManagement. Records are AGENDA_M days keyed by a UInt16
 * day number. Each operation sets an OpBtr code and calls IndexDay on an InteropBtrAgenda_C
 * connection, treating any status but InteropBtr_StsNoError as failure. SetConnectionPath must run
 * before the record methods, since it creates that connection and also hands it to the base as
 * _btrBase. The connection's Day property is the shared current record: reads return it, inserts
 * fill it first, and NextIndexRecord compares against it to choose between stepping and seeking.
 * Keyed update and delete run between BeginSession and EndSession.
 */
using Online.Framework;
using InteropOW_C;
using System;

namespace Business.Data.BTR
{
    public class AgendaBaseModel : DateReferenceManagement, IDisposable
    {
        protected InteropBtrAgenda_C _agendaConnection = null;

        /// <summary>
        /// The finalizer only drops references; releasing the connection is done in Dispose.
        /// </summary>
        ~AgendaBaseModel()
        {
            if (_agendaConnection != null)
                _agendaConnection = null;
            _btrBase = null;
        }

        public override void SetConnectionPath(string strPath)
        {
            _agendaConnection = new InteropBtrAgenda_C(strPath);
            _btrBase = _agendaConnection;
            _strConnectionPath = strPath;
        }

        /// <summary>
        /// Moves a too-early UInt16 start key up to SyncSinceWhenDayIndex. With a sync day of 100,
        /// an index of 90 is rewritten to 100 and true is returned, while 100 or 120 leaves index
        /// unchanged and returns false. A null sync day or a non-UInt16 index also returns false.
        /// </summary>
        public override bool IsBeforeWanted(ref object index)
        {
            if (SyncSinceWhenDayIndex != null)
            {
                if (index is System.UInt16)
                {
                    if (SyncSinceWhenDayIndex <= (System.UInt16)index)
                        return false;
                    index = SyncSinceWhenDayIndex;
                    return true;
                }
            }
            return false;
        }
        public virtual void Dispose()
        {
            if (_agendaConnection != null)
                _agendaConnection.Dispose();
        }



        #region btrBase
        /// <summary>
        /// Null, non-UInt16 and not-found keys all give null; otherwise the exact-match lookup
        /// leaves the day in Day, which is returned.
        /// </summary>
        public override object GetBTRVRow(object jour)
        {
            if (jour == null)
                return null;
            if (!(jour is System.UInt16))
                return null;
            OpBtr op = OpBtr.GetEqual;
            System.UInt16 jj = (System.UInt16)jour;
            if ((_agendaConnection.IndexDay(op, jj) != StatusBtr.InteropBtr_StsNoError))
                return null;
            return _agendaConnection.Day;
        }
        public override object GetCurrentBTRVRow()
        {
            if (_agendaConnection != null) return _agendaConnection.Day;
            return null;
        }

        public override StatusBtr NextIndexRecord(ref object jour)
        {
            if (jour == null)
                jour = (UInt16)0;
            if (!(jour is System.UInt16))
                throw new System.NotImplementedException("Key object for agenda should be UInt16");
            StatusBtr sts = StatusBtr.InteropBtr_StsNoError;
            OpBtr op = OpBtr.GetNext;
            System.UInt16 sKey = (System.UInt16)jour;
            // GetNext steps from the record the connection is on. A zero key, or a key other than
            // the current Day.Jour, instead seeks the first day at or after the key. Example:
            // positioned on day 10, key 10 steps to the following day, while key 5 lands on the
            // first day >= 5.
            if (sKey == 0 || sKey != _agendaConnection.Day.Jour)
                op = OpBtr.GetGreaterOrEqual;
            sts = _agendaConnection.IndexDay(op, sKey);
            if (sts != StatusBtr.InteropBtr_StsNoError)
            {
                // After a lost position the method seeks from the key instead; the retry's status
                // is returned unchanged and jour is still set from Day.
                if (sts == StatusBtr.InteropBtr_StsInvalidPositioning)
                {
                    op = OpBtr.GetGreaterOrEqual;
                    sts = _agendaConnection.IndexDay(op, sKey);
                }
                else
                {
                    // Any other error clears jour and returns that status.
                    jour = null;
                    return sts;
                }
            }
            jour = _agendaConnection.Day.Jour;
            return sts;
        }

        public override bool InsertBTRVRow(object rowModel, ref object jour)
        {
            // Anything else returns false without touching the connection.
            if ((rowModel is AGENDA_M) && (jour is System.UInt16))
            {
                OpBtr op = OpBtr.Insert;
                _agendaConnection.Day = rowModel as AGENDA_M;
                System.UInt16 jj = (System.UInt16)jour;
                return (_agendaConnection.IndexDay(op, jj) == StatusBtr.InteropBtr_StsNoError);
            }
            return false;
        }

        public override bool UpdateBTRVRow(object rowModel)
        {
            if (rowModel is AGENDA_M)
            {
                OpBtr op = OpBtr.GetEqual;
                AGENDA_M d = rowModel as AGENDA_M;
                ushort jk = d.Jour;
                // If the session cannot begin, false is returned with no EndSession call.
                StatusBtr sts = BeginSession();
                if (sts == StatusBtr.InteropBtr_StsNoError)
                {
                    sts = _agendaConnection.IndexDay(op, jk);
                    if (sts == StatusBtr.InteropBtr_StsNoError)
                    {
                        if (_agendaConnection.UpdateExistingDay(d))
                        {
                            op = OpBtr.Update;
                            sts = _agendaConnection.IndexDay(op, jk);
                        }
                        // EndSession(false) follows a found day and EndSession(true) a failed
                        // lookup; DeleteBTRVRow uses the same pattern.
                        EndSession(false);
                        return (sts == StatusBtr.InteropBtr_StsNoError);
                    }
                    else
                        EndSession(true);
                }
            }
            return false;
        }

        public override bool DeleteBTRVRow(object index)
        {
            OpBtr op = OpBtr.GetEqual;
            if (index is System.UInt16)
            {
                UInt16 keyindex = (UInt16)index;
                StatusBtr sts = BeginSession();
                if (sts == StatusBtr.InteropBtr_StsNoError)
                {
                    sts = _agendaConnection.IndexDay(op, keyindex);
                    if (sts == StatusBtr.InteropBtr_StsNoError)
                    {
                        op = OpBtr.Delete;
                        sts = _agendaConnection.IndexDay(op, keyindex);
                        EndSession(false);
                        return (sts == StatusBtr.InteropBtr_StsNoError);
                    }
                    else
                    {
                        EndSession(true);
                        // A missing day counts as deleted, so deleting the same day twice still
                        // returns true.
                        if (sts == StatusBtr.InteropBtr_StsNoRecord)
                            return true;
                    }
                }
            }
            return false;
        }
        public override bool DeleteRow(object rowModel)
        {
            if (rowModel is AGENDA_M)
            {
                AGENDA_M agendaModel = rowModel as AGENDA_M;
                UInt16 keyindex = agendaModel.Jour;
                return DeleteBTRVRow(keyindex);
            }
            return false;
        }

        public bool UpdateRDV(object rowModel)
        {
            if (rowModel is AGENDA_M)
            {
                OpBtr op = OpBtr.GetEqual;
                AGENDA_M d = rowModel as AGENDA_M;
                ushort jk = d.Jour;
                StatusBtr sts = StatusBtr.InteropBtr_StsNoError;
                bool updateDay = true;
                // Unlike UpdateBTRVRow, no session is used. When d.Equals reports a match with the
                // current Day, Update goes straight to that record. Otherwise the day is found
                // with GetEqual and passed to UpdateExistingDay, and a failed lookup skips the
                // Update and returns false.
                if (!d.Equals(_agendaConnection.Day))
                {
                    sts = _agendaConnection.IndexDay(op, jk);
                    if (sts == StatusBtr.InteropBtr_StsNoError)
                    {
                        updateDay = _agendaConnection.UpdateExistingDay(d);
                    }
                    else
                        updateDay = false;
                }
                if (updateDay)
                {
                    op = OpBtr.Update;
                    sts = _agendaConnection.IndexDay(op, jk);
                }
                return (sts == StatusBtr.InteropBtr_StsNoError);
            }
            return false;
        }
        #endregion btrBase
    }
}
