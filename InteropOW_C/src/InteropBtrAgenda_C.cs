using System;
using System.Runtime.InteropServices;
using Online.Framework;

namespace InteropOW_C
{
    /// <summary>
    /// Wraps an agenda file (one per practitioner). Each row is one day, key 0 is the day number;
    /// rows have variable length: the fixed part, NbRDV appointments and 2 bytes.
    /// </summary>
    public class InteropBtrAgenda_C : InteropBtrBase_C
    {
        protected AGENDA_M m_DayM = null;

        public unsafe InteropBtrAgenda_C(string fileFullPath)
            : base()
        {
            try
            {
                // The largest row (150 appointments), so any day read fits.
                m_iRowDataLen = (UInt16)sizeof(AGENDA);
                Init(fileFullPath, (UInt16)sizeof(AGENDA));

                m_DayM = new AGENDA_M();
                m_record = m_DayM;
            }
            catch
            {
                Dispose(true);
                throw;
            }
        }

        /// <summary>
        /// Runs op on key 0 with the day number. Writes first copy Day into the row, sized to the
        /// appointments it holds; reads rebuild Day from the row on success.
        /// </summary>
        public unsafe StatusBtr IndexDay(OpBtr op, UInt16 day)
        {
            IntPtr pDay = (IntPtr)0;
            try
            {
                pDay = Marshal.AllocHGlobal(Marshal.SizeOf(day));
                Marshal.StructureToPtr(day, pDay, false);

                StatusBtr status = StatusBtr.NonDefini;
                if (op == OpBtr.BINSERT || op == OpBtr.BUPDATE || op == OpBtr.BCREATE)
                {
                    if ((m_DayM != null) && (m_pRowData != (IntPtr)0))
                    {
                        ReInitLength(m_DayM.RecordLength);
                        if (op == OpBtr.BINSERT)
                            InteropOWUtils_C.RAZNonManagedMem(m_pRowData);

                        if (m_DayM.Fill((AGENDA*)m_pRowData.ToPointer()) == false)
                        {
                            Marshal.FreeHGlobal(pDay);
                            return StatusBtr.NonDefini;
                        }
                    }
                    else
                    {
                        Marshal.FreeHGlobal(pDay);
                        return StatusBtr.NonDefini;
                    }
                }
                else
                {
                    // Reads go back to the largest row, so a shorter length left by a write does
                    // not truncate a day.
                    ReInitLength((UInt16)sizeof(AGENDA));
                }
                status = IndexBtr(op, 0, pDay);

                if ((status == StatusBtr.OK) && (op != OpBtr.BINSERT) && (op != OpBtr.BUPDATE) && (op != OpBtr.BCREATE))
                {
                    if (m_pRowData == (IntPtr)0)
                    {
                        status = StatusBtr.NonDefini;
                    }
                    else
                    {
                        m_DayM = (AGENDA_M)(AGENDA*)m_pRowData.ToPointer();
                        m_record = m_DayM;
                    }
                }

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
                OnlineLog.Error("BTRV", "InteropBtrAgenda_C::IndexDay - Unable to execute a btrieve operation on a record - " + m_btrFilepath, e);
                return StatusBtr.NonDefini;
            }
        }

        public AGENDA_M Day
        {
            get { return m_DayM; }
            set { m_DayM = value; m_record = value; }
        }

        public override Object Record
        {
            set
            {
                if (value.GetType() == typeof(AGENDA_M)) // On ne traite que les objet de ce type
                {
                    AGENDA_M obj = (AGENDA_M)value;
                    m_DayM = obj;
                    m_record = obj;
                }
            }
        }

        /// <summary>
        /// Copies the hours and appointments of _day into the current day when the days match,
        /// and returns true if any value changed. It does not write to the file.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool UpdateExistingDay(AGENDA_M _day)
        {
            if (_day == null) return false;
            AGENDA_M dayM = m_DayM;
            if (dayM == null) return false;

            if (_day.Jour == dayM.Jour)
            {
                bool b = false;
                if (_day.OpenAM != dayM.OpenAM) { dayM.OpenAM = _day.OpenAM; b = true; }
                if (_day.CloseAM != dayM.CloseAM) { dayM.CloseAM = _day.CloseAM; b = true; }
                if (_day.OpenPM != dayM.OpenPM) { dayM.OpenPM = _day.OpenPM; b = true; }
                if (_day.ClosePM != dayM.ClosePM) { dayM.ClosePM = _day.ClosePM; b = true; }
                if (_day.NbRDV != dayM.NbRDV) { dayM.NbRDV = _day.NbRDV; b = true; }
                if (_day.RDV != dayM.RDV) { dayM.RDV = _day.RDV; b = true; }
                return b;
            }
            return false;
        }
    }
}
