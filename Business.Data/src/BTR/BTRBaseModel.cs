/*
 * Defines the common shape of a Btrieve file model. Subclasses create a connection in
 * SetConnectionPath and store it in _btrBase, after which the shared members for record count,
 * current record, open, close and sessions forward to it. Static InitBTRVCore and EndBTRVCore wrap
 * Init_btrieve and End_btrieve and report true only on B_NO_ERROR. BeginSession and EndSession
 * coordinate one session across all instances through the static _bSessionActive flag, so nested
 * operations reuse an open session instead of starting another.
 */
using System;
using Online.Framework;

namespace Business.Data.BTR
{
    /// <summary>
    /// Cette classe sert à définir l'objet de base de la plupart
    /// des fichiers btrieve.
    /// </summary>
    public abstract class BTRBaseModel
    {
        #region Variables membres
        protected InteropOW_C.InteropBtrBase_C _btrBase = null;
        /// <summary>
        /// True only on the instance whose BeginSession actually started the shared session; only
        /// that instance's EndSession stops it.
        /// </summary>
        protected bool _bSessionHandler = false;
        /// <summary>
        /// Static, so a single flag is shared by every instance of every subclass.
        /// </summary>
        protected static bool _bSessionActive = false;
        protected string _strConnectionPath = null;
        #endregion
        #region Propriétés
        /// <summary>
        /// Returns -1 when no connection has been set yet.
        /// </summary>
        public virtual Int32 NumberOfRecords
        {
            get
            {
                if (_btrBase == null)
                    return -1;
                return _btrBase.NumberOfRecords();
            }
        }
        public virtual object Record
        {
            get
            {
                if (_btrBase == null)
                    return null;
                return _btrBase.Record;
            }
            set
            {
                _btrBase.Record = value;
            }
        }

        public bool IsSessionHandler
        {
            get
            {
                return _bSessionHandler;
            }
        }

        public string ConnectionPath { get { return _strConnectionPath; } }
        #endregion
        #region Méthodes abstraites
        public abstract void SetConnectionPath(string strPath);
        public abstract InteropOW_C.StatusBtr NextIndexRecord(ref object index);
        public abstract object GetCurrentBTRVRow();
        public abstract object GetBTRVRow(object index);
        public abstract bool InsertBTRVRow(object rowModel, ref object index);
        public abstract bool UpdateBTRVRow(object rowModel);
        public abstract bool DeleteBTRVRow(object index);
        public abstract bool DeleteRow(object rowModel);
        #endregion
        #region Méthodes
        public static bool InitBTRVCore()
        {
            InteropOW_C.StatusBtr status = InteropOW_C.InteropBtrBase_C.Init_btrieve();
            if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                return true;
            return false;
        }
        public static bool EndBTRVCore()
        {
            InteropOW_C.StatusBtr status = InteropOW_C.InteropBtrBase_C.End_btrieve();
            if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                return true;
            return false;
        }
        /// <summary>
        /// Without a connection, Open and Close return B_FILE_NOT_OPEN instead of throwing.
        /// </summary>
        public virtual InteropOW_C.StatusBtr Open(InteropOW_C.OpenModeBtr mode = InteropOW_C.OpenModeBtr.NORMAL)
        {
            if (_btrBase != null)
                return _btrBase.Open(mode);
            return InteropOW_C.StatusBtr.B_FILE_NOT_OPEN;
        }
        public virtual InteropOW_C.StatusBtr Close()
        {
            if (_btrBase != null)
                return _btrBase.Close();
            return InteropOW_C.StatusBtr.B_FILE_NOT_OPEN;
        }
        
        public virtual InteropOW_C.StatusBtr StartSession()
        {
            if (_btrBase == null)
                return InteropOW_C.StatusBtr.B_ERROR;
            return _btrBase.BeginSession(); 
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="bAbort">Force la sortie de session si besoin</param>
        public virtual InteropOW_C.StatusBtr StopSession(bool bAbort = false)
        {
            InteropOW_C.StatusBtr status = InteropOW_C.StatusBtr.B_ERROR;
            if (_btrBase == null)
                return InteropOW_C.StatusBtr.B_ERROR;
            if (!bAbort)
                status = _btrBase.EndSession();
            else
                status = _btrBase.AbortSession();

            return status;
        }

        /// <summary>
        /// Starts a session only when none is marked active. If another instance already holds it,
        /// this returns B_NO_ERROR and leaves this instance a non-handler, so its later EndSession
        /// does nothing and the work joins the outer session. The flags are set only when
        /// StartSession succeeds.
        /// </summary>
        protected InteropOW_C.StatusBtr BeginSession()
        {
            Online.Framework.OnlineLog.Info("BTRV", "BTRBaseModel.BeginSession - Enter in session");
            InteropOW_C.StatusBtr status = InteropOW_C.StatusBtr.B_NO_ERROR;
            if(!_bSessionActive)
            {
                status = StartSession();
                if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                {
                    _bSessionActive = true;
                    _bSessionHandler = true;
                }
            }
            return status;
        }
        /// <summary>
        /// Stops the session only when this instance started it; otherwise returns B_NO_ERROR and
        /// changes nothing. bAbort selects AbortSession over EndSession. The flags are cleared only
        /// on success, so a failed stop leaves the session marked active.
        /// </summary>
        protected InteropOW_C.StatusBtr EndSession(bool bAbort = false)
        {
            InteropOW_C.StatusBtr status = InteropOW_C.StatusBtr.B_NO_ERROR;
            if (_bSessionActive && _bSessionHandler)
            {
                status = StopSession(bAbort);
                if (status == InteropOW_C.StatusBtr.B_NO_ERROR)
                {
                    _bSessionActive = false;
                    _bSessionHandler = false;
                }
            }
            Online.Framework.OnlineLog.Info("BTRV", "BTRBaseModel.BeginSession - Leave session");
            return status;
        }
        #endregion
    }
}
