/*
 * Reads the agenda log. GetLogAgenda opens an AgendaLogBaseModel on the given connection and reads
 * the record for the start day. It then keeps asking the model for the next record until a call
 * fails, copying each record into a list, and closes the model in a finally block whatever
 * happens. UpdateLogType separately adds the absence-recording flag to a log type when the
 * installed version is recent enough.
 */
using Business.Data.BTR;
using InteropOW_C;
using System;
using System.Collections.Generic;

namespace Business.Data.Helpers
{
    public class AgendaLogModel
    {
        // Mise à jour du log agenda pour y stocker les absences si version >= 3.33.0.18
        public static void UpdateLogType(ref AgendaActionType typeLog)
        {
            int maj = 0, min = 0, rel = 0, sv = 0;
            if (CyvelixHelper.GetCyvelixVersion(ref maj, ref min, ref rel, ref sv))
            {
                if (maj > 3 || (maj == 3 && min > 33) || (maj == 3 && min == 33 && rel > 0) || (maj == 3 && min == 33 && rel == 0 && sv >= 18))
                    typeLog |= AgendaActionType.Enregistrement_Absences;
            }
        }

        /// <summary>
        /// The index argument is never read; it is overwritten before each NextIndexRecord call.
        /// </summary>
        public static IEnumerable<object> GetLogAgenda(string strConnection, DateTime startDate, object index = null)
        {
            AGENDALOG_M data;
            AGENDALOG_M log;
            List<object> rowList = new List<object>();
            AgendaLogBaseModel modelBtr = new AgendaLogBaseModel();
            modelBtr.SetConnectionPath(strConnection);
            try
            {
                StatusBtr sts = modelBtr.Open(OpenModeBtr.Normal);
                ushort jour = InteropOWUtils_C.DateTimeToDay(startDate);
                // The first record is found by exact match on the start day's number. If that day
                // has no log row nothing is added for it, but the loop below still runs when Open
                // succeeded.
                log = (AGENDALOG_M)modelBtr.GetBTRVRow(jour);
                if (log != null)
                {
                    // Each row is a new AGENDALOG_M with its fields copied, so the list holds its
                    // own objects rather than the instance the model returned.
                    data = new AGENDALOG_M()
                    {
                        CabDEP = log.CabDEP,
                        CloseAM = log.CloseAM,
                        ClosePM = log.ClosePM,
                        HeureLog = log.HeureLog,
                        JourDEP = log.JourDEP,
                        JourLog = log.JourLog,
                        JourRDV = log.JourRDV,
                        OpenAM = log.OpenAM,
                        OpenPM = log.OpenPM,
                        RDV = log.RDV,
                        RDVold = log.RDVold,
                        TypeLog = log.TypeLog
                    };
                    rowList.Add(data);
                }
                // The loop runs only when the file opened, and after the last record it stops
                // before the current row is copied again.
                while (sts == InteropOW_C.StatusBtr.InteropBtr_StsNoError)
                {
                    // index is reset to the start day on every pass and its written-back value is
                    // unused; the row added is whatever GetCurrentBTRVRow returns after the call.
                    index = jour;
                    sts = modelBtr.NextIndexRecord(ref index);
                    if (sts != InteropOW_C.StatusBtr.InteropBtr_StsNoError)
                        break;
                    log = new AGENDALOG_M();
                    log = (AGENDALOG_M)modelBtr.GetCurrentBTRVRow();
                    data = new AGENDALOG_M()
                    {
                        CabDEP = log.CabDEP,
                        CloseAM = log.CloseAM,
                        ClosePM = log.ClosePM,
                        HeureLog = log.HeureLog,
                        JourDEP = log.JourDEP,
                        JourLog = log.JourLog,
                        JourRDV = log.JourRDV,
                        OpenAM = log.OpenAM,
                        OpenPM = log.OpenPM,
                        RDV = log.RDV,
                        RDVold = log.RDVold,
                        TypeLog = log.TypeLog
                    };
                    if (data != null)
                    {
                        rowList.Add(data);
                    }
                }
                return rowList;
            }
            finally
            {
                modelBtr.Close();
            }

        }
        public static int SetLogAgenda(string strConnection)
        {
            return 0;
        }

    }
}
