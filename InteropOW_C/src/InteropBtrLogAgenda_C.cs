/*
 * Reads and writes agenda log records of 206 bytes through the Btrieve calls of InteropBtrBase_C.
 * The protected IndexLog holds the shared logic: before a write it fills the native row from
 * m_AgendaLogM, then it runs the operation on the chosen key, and after a successful read it
 * converts the row into the model. The public IndexLog wraps it with a 2-byte day key on key 0,
 * and IndexRDV does the same on key 1. GetNextRecordNumber reads the high key, and RowDataMapping
 * copies the row field by field into the existing model.
 */
using System;
using System.Runtime.InteropServices;
using Online.Framework;

namespace InteropOW_C
{
    public class InteropBtrLogAgenda_C : InteropBtrBase_C
    {
        protected AGENDALOG_M m_AgendaLogM = null;

        public InteropBtrLogAgenda_C(string fileFullPath)
            : base()
        {
            try
            {
                m_iRowDataLen = 206;
                Init(fileFullPath, 206);

                m_AgendaLogM = new AGENDALOG_M();
                m_record = m_AgendaLogM;
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// A write needs both the row buffer and the model; if either is missing, or if Fill fails,
        /// NonDefini is returned before IndexBtr is called.
        /// </summary>
        protected StatusBtr IndexLog(OpBtr op, byte CleIndex, IntPtr KeyVal)
        {
            try
            {
                StatusBtr status = StatusBtr.NonDefini;
                switch (op)
                {
                    case OpBtr.BINSERT:
                    case OpBtr.BUPDATE:
                    case OpBtr.BCREATE:
                        if ((m_pRowData != (IntPtr)0) && (m_AgendaLogM != null))
                        {
                            unsafe
                            {
                                AGENDALOG* dataIn = (AGENDALOG*)m_pRowData.ToPointer();
                                // Only BINSERT passes the row through RAZNonManagedMem first;
                                // BUPDATE and BCREATE fill over the row as it stands.
                                if (op == OpBtr.BINSERT)
                                    InteropOWUtils_C.RAZNonManagedMem(new IntPtr(dataIn));

                                if (m_AgendaLogM.Fill(dataIn) == false)
                                {
                                    return StatusBtr.NonDefini;
                                }
                            }
                        }
                        else
                        {
                            return StatusBtr.NonDefini;
                        }
                        break;
                }
                status = IndexBtr(op, CleIndex, KeyVal);

                // Test du retour d'une operation de lecture et remplissage de l'objet AGENDALOG_M
                if (status == StatusBtr.OK && op != OpBtr.BINSERT && op != OpBtr.BUPDATE && op != OpBtr.BCREATE)
                {

                    unsafe
                    {
                        if (m_pRowData == (IntPtr)0)
                        {
                            status = StatusBtr.NonDefini;
                        }
                        else
                        {
                            AGENDALOG* dataIn = (AGENDALOG*)m_pRowData.ToPointer();
                            if (dataIn != null)
                            {
                                m_AgendaLogM = (AGENDALOG_M)dataIn;
                                m_record = m_AgendaLogM;
                            }
                            else
                            {
                                status = StatusBtr.NonDefini;
                            }
                        }

                    }

                }
                return status;
            }
            catch (Exception e)
            {
                OnlineLog.Error("InteropBtrLogAgenda_C::IndexLog - Unable to execute a btrieve operation on a record.", e);
                return StatusBtr.NonDefini;
            }
        }

        /// <summary>
        /// The day is placed in a 2-byte unmanaged buffer and used as the value for key 0; the
        /// buffer is freed whether the call returns or throws.
        /// </summary>
        public StatusBtr IndexLog(OpBtr op, UInt16 day)
        {
            IntPtr pDay = (IntPtr)0;
            try
            {
                pDay = Marshal.AllocHGlobal(Marshal.SizeOf(day));
                Marshal.StructureToPtr(day, pDay, false);

                StatusBtr status = IndexLog(op, (byte)0, pDay);

                if (pDay != (IntPtr)0)
                {
                    Marshal.FreeHGlobal(pDay);
                    pDay = (IntPtr)0;
                }

                return status;
            }
            catch (Exception e)
            {
                if (pDay != (IntPtr)0)
                {
                    Marshal.FreeHGlobal(pDay);
                    pDay = (IntPtr)0;
                }
                OnlineLog.Error("BTRV", "InteropBtrAgenda_C::IndexLog - Unable to execute a btrieve operation on a record.", e);
                return StatusBtr.NonDefini;
            }
        }

        /// <summary>
        /// Works the same way as the public IndexLog, except that the day is looked up on key 1.
        /// </summary>
        public StatusBtr IndexRDV(OpBtr op, UInt16 day)

        {
            IntPtr pDay = (IntPtr)0;
            try
            {
                pDay = Marshal.AllocHGlobal(Marshal.SizeOf(day));
                Marshal.StructureToPtr(day, pDay, false);

                StatusBtr status = IndexLog(op, (byte)1, pDay);

                if (pDay != (IntPtr)0)
                {
                    Marshal.FreeHGlobal(pDay);
                    pDay = (IntPtr)0;
                }
                return status;
            }
            catch (Exception e)
            {
                if (pDay != (IntPtr)0)
                {
                    Marshal.FreeHGlobal(pDay);
                    pDay = (IntPtr)0;
                }
                OnlineLog.Error("BTRV", "InteropBtrAgenda_C::IndexLog - Unable to execute a btrieve operation on a record.", e);
                return StatusBtr.NonDefini;
            }
        }

        public uint GetNextRecordNumber()
        {
            UInt16 NextID = 0;
            try
            {
                // BGETHI on key 0 leaves a key in m_kbuf. Four bytes are read and cast to UInt16,
                // which keeps only the low 16 bits: a read value of 70000 returns 4464 (70000 −
                // 65536). The value is returned as read, with no one added, and any non-OK status
                // gives 0.
                if (IndexBtr(OpBtr.BGETHI, 0, m_kbuf) == StatusBtr.OK)
                {
                    NextID = (UInt16)Marshal.ReadInt32(m_kbuf, 0);
                }
                else
                {
                    NextID = 0;
                }
                InteropOWUtils_C.RAZNonManagedMem(m_kbuf);

                return (uint)NextID;
            }
            catch (Exception e)
            {
                OnlineLog.Error("BTRV", "InteropBtrObsAgenda_C::GetNextRecordNumber() - Failed to get last record number - " + m_btrFilepath, e);
                return 0;
            }
        }

        public AGENDALOG_M AgendaLog
        {
            get { return m_AgendaLogM; }
            // The setter puts the same object in m_AgendaLogM and m_record, so the next write
            // through IndexLog fills the row from it.
            set { m_AgendaLogM = value; m_record = value; }
        }

        public override Object Record
        {
            set
            {
                if (value.GetType() == typeof(AGENDALOG_M)) // On ne traite que les objet de ce type
                {
                    AGENDALOG_M obj = (AGENDALOG_M)value;
                    m_AgendaLogM = obj;
                    m_record = obj;
                }
            }
        }

        /// <summary>
        /// Copies the native AGENDALOG fields one by one into the existing m_AgendaLogM instead of
        /// replacing it. HeureLog takes exactly six chars from the native array, and RDV and RDVold
        /// go through the explicit conversion to RV_AGENDA_M. A null row buffer returns false, and
        /// any exception, including one from a null m_AgendaLogM, is logged and returns false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected unsafe bool RowDataMapping()
        {
            string numDos = "";
            try
            {
                if (m_pRowData == (IntPtr)0)
                {
                    return false;
                }

                AGENDALOG* pAgendalogLog = (AGENDALOG*)m_pRowData.ToPointer();
                m_AgendaLogM.JourLog = pAgendalogLog->JourLog;
                m_AgendaLogM.HeureLog = new string(pAgendalogLog->HeureLog, 0, 6);
                m_AgendaLogM.JourRDV = pAgendalogLog->JourRDV;

                m_AgendaLogM.JourDEP = pAgendalogLog->JourDEP;
                m_AgendaLogM.CabDEP = pAgendalogLog->CabDEP;
                m_AgendaLogM.OpenAM = pAgendalogLog->OpenAM;
                m_AgendaLogM.CloseAM = pAgendalogLog->CloseAM;
                m_AgendaLogM.OpenPM = pAgendalogLog->OpenPM;
                m_AgendaLogM.ClosePM = pAgendalogLog->ClosePM;
                m_AgendaLogM.TypeLog = pAgendalogLog->TypeLog;
                m_AgendaLogM.RDV = (RV_AGENDA_M)(pAgendalogLog->RDV);
                m_AgendaLogM.RDVold = (RV_AGENDA_M)(pAgendalogLog->RDVold);

                return true;
            }
            catch (Exception e)
            {
                OnlineLog.Error("BTRV", "InteropBtrLogAgenda_C::RowDataMapping - Failed to map native structure to managed one for " + m_btrFilepath + " (numéro dossier = " + numDos + ")", e);
                return false;
            }
        }
    }
}
