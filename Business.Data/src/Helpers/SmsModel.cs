/*
 * Reads and appends SMS history records through an SMSBaseModel opened on a connection string;
 * each method opens the model, acts, and closes it in a finally block. Reading steps through the
 * records with NextIndexRecord. Appending builds an SMSClient_M for one appointment and inserts it
 * under a key one past the current record count.
 */
using Business.Data.BTR;
using InteropOW_C;
using Online.Framework;
using System;
using System.Collections.Generic;



namespace Business.Data.Helpers
{
    public class SmsModel
    {
        /// <summary>
        /// Reads the NumberOfRecords records one after the other in the order of their appointment
        /// day; returns null if the file cannot be opened.
        /// </summary>
        public static List<SMSClient_M> GetAllSmsHistorique(string strConnection, int index = 0)
        {
            List<SMSClient_M> rowList = new List<SMSClient_M>();
            SMSBaseModel modelBtr = new SMSBaseModel();
            modelBtr.SetConnectionPath(strConnection);
            try
            {
                InteropOW_C.StatusBtr sts = modelBtr.Open(OpenModeBtr.Normal);
                if (sts == InteropOW_C.StatusBtr.InteropBtr_StsNoError)
                {
                    object day = null;
                    // The loop makes exactly NumberOfRecords calls, and a call that does not
                    // return B_NO_ERROR adds nothing, so the list can be shorter than the count.
                    // The index argument only appears in the error log.
                    for (int i = 1; i < modelBtr.NumberOfRecords + 1; ++i)
                    {
                        SMSClient_M a = modelBtr.NextIndexRecord(ref day) == StatusBtr.B_NO_ERROR ? (SMSClient_M)modelBtr.GetCurrentBTRVRow() : null;
                        if (a != null)
                            rowList.Add(a);
                    }
                    return rowList;
                }
                else
                    OnlineLog.Error("Unable to  open Agenda data for cabinet " + index + " - " + strConnection + " : " + sts);
                return null;
            }
            finally
            {
                modelBtr.Close();
            }
        }


        /// <summary>
        /// Returns true only when the file opens and the insert result is true; otherwise, or on
        /// an exception, yields false.
        /// </summary>
        public static bool HistoriserSMS(string strConnection, int indexPraticien, uint idPatient, DateTime heureRDV, DateTime JourRDV, string nomSansFiche = "", string prenomSansFiche = "", string numTel = "")
        {
            // Hour and day are converted before the try, so any exception from these conversions
            // is not turned into a false result below.
            ushort Statut = 1; ushort heureRDVUSHORT = InteropOWUtils_C.DateTimeToHour(heureRDV); ushort JourRDVUSHORT = InteropOWUtils_C.DateTimeToDay(JourRDV);
            object numero = null;

            if (nomSansFiche != "")
            {
                Statut = 1;
            }
            SMSClient_M data = new SMSClient_M() { CabinetId = (ushort)indexPraticien, Fiche = idPatient, NumTel = numTel, EtatRDV = 0, EtatSMS = 69, Fauteuil = 1, HeureRDV = heureRDVUSHORT,
                                                   JourRDV = JourRDVUSHORT, DateEnvoi = "", DelaiSansFiche = Statut, DureeRDV = 0, PrenomSansFiche = prenomSansFiche, NomSansFiche = nomSansFiche,
                                                   HeureEnvoi = "", JourPriseRDV = 0, reserve = "" };
            SMSBaseModel modelBtr = new SMSBaseModel();
            modelBtr.SetConnectionPath(strConnection);
            try {
                OnlineLog.Info("ok 2");
                InteropOW_C.StatusBtr sts = modelBtr.Open(OpenModeBtr.Normal);
                bool inserted = false;

                if (sts == InteropOW_C.StatusBtr.InteropBtr_StsNoError)
                {
                    // The new record's key is the record count plus one, e.g. 41 records give key
                    // 42. It also goes into the log line, where it stays null if the open failed.
                    numero = (uint)(modelBtr.NumberOfRecords + 1);
                    var a = modelBtr.InsertBTRVRow(data, ref numero);
                    inserted = a;
                }
                OnlineLog.Info("Agenda :" + indexPraticien + " -  - " + numero + strConnection + " : " + sts);
                return inserted;
            }
            catch (Exception ex)
            {
                // Exceptions from opening or inserting are logged and reported as false; Close
                // still runs afterwards in finally.
                OnlineLog.Error("SMS", "Impossible d'ajouter dans smsclient.dat :" + indexPraticien, ex);
                return false;
            }
            finally
            {
                modelBtr.Close();
            }
        }
    }
}
