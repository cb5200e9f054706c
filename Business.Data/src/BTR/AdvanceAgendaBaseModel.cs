/*
 * Reads and writes one practitioner's appointment days in Btrieve files. Each day record in the
 * AGENDA file holds that day's appointment list. A remark is kept in a separate row of the
 * AGENDOBS file, linked from the appointment by RemarkNumberInAGENDOBS, and each insert, delete or
 * change also appends a line to the AGENLOG file. SetConnectionPath must run before anything else.
 * Each public write reloads opening hours from the CABINET ini file and opens a session. It then
 * calls a private Insert, Delete or Update, which locate the appointment through Contains and the
 * day row, then writes the log line and commits or rolls back. AllOpenSlots works out the free
 * intervals for each chair from the opening hours minus the booked appointments, and Contains uses
 * it to check whether a new appointment fits.
 */
using Business.Data.Helpers;
using Online.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using InteropOW_C;

namespace Business.Data.BTR
{
    /// <summary>
    /// Provide read and write function for BTrieve DB - Agenda
    /// Use Session
    /// </summary>
    public class AdvanceAgendaBaseModel : AgendaBaseModel
    {
        /// <summary>
        /// Opening hours for each weekday and the number of chairs, parsed from the CABINET ini
        /// file that SetConnectionPath names; null until that call.
        /// </summary>
        private Helpers.ProviderInfo ProviderInf { get; set; }
        /// <summary>
        /// The practitioner number given to SetConnectionPath, used in the file names and written,
        /// cast to sbyte, as CabDEP in the log lines.
        /// </summary>
        public int DoctorId { get; private set; }
        #region Life Cycle

        /// <summary>
        /// Tracks the ini file so that UpdateProviederInfo can compare its last write time; null
        /// until SetConnectionPath, so every method that reloads provider info needs that call
        /// first.
        /// </summary>
        private FileInfo _iniFileInfo = null;
        /// <summary>
        /// Reads and writes remark rows in AGENDOBS; it is opened and closed around each use, never
        /// left open.
        /// </summary>
        ObservationAgendaBaseModel _obs = new ObservationAgendaBaseModel();
        /// <summary>
        /// Appends history lines to this practitioner's AGENLOG file after each successful change.
        /// </summary>
        AgendaLogBaseModel _histoAgenda = new AgendaLogBaseModel();
        /// <summary>
        /// Last write time of the ini file when it was last parsed; null means it has never been
        /// parsed, which forces a reload.
        /// </summary>
        private DateTime? _lastModificationToIni = null;

        /// <summary>
        /// Only drops the references to the two helper models; their files are released by Dispose.
        /// </summary>
        ~AdvanceAgendaBaseModel()
        {
            _obs = null;
            _histoAgenda = null;
        }

        /// <summary>
        /// Disposes both helper models before the base, so all three files are released by one
        /// call.
        /// </summary>
        public override void Dispose()
        {
            if (_histoAgenda != null)
                _histoAgenda.Dispose();
            if (_obs != null)
                _obs.Dispose();
            base.Dispose();
        }
        #endregion

        /// <summary>
        /// Set Path of file
        /// </summary>
        /// <param name="strDBEmplacement"> path of file</param>
        /// <param name="nCyvelixCabDoc"> CyvelixDocId </param>
        public void SetConnectionPath(string strDBEmplacement, int nCyvelixCabDoc, DateTime? sinceWhen = null)
        {
            // The number is padded to two digits in the agenda and log names, for example 3 gives
            // AGENDA03.DAT and AGENLOG03.DAT, while the ini name is not padded: CABINET3.INI.
            string strAgendaFileName = string.Format("AGENDA{0:00}.DAT", nCyvelixCabDoc);
            string strObserFileName = "AGENDOBS.DAT";
            string strAgendaLogFileName = string.Format("AGENLOG{0:00}.DAT", nCyvelixCabDoc);
            string strIniFilename = string.Format("CABINET{0}.INI", nCyvelixCabDoc);
            // Set before the paths are built, so later log records carry this number.
            DoctorId = nCyvelixCabDoc;

            SetReferenceDate(sinceWhen);
            // The inherited one-argument overload points this model at the practitioner's agenda
            // file; the two helper models below get their own files in the same folder.
            SetConnectionPath(Path.Combine(strDBEmplacement, strAgendaFileName));
            _obs.SetConnectionPath(Path.Combine(strDBEmplacement, strObserFileName));
            _histoAgenda.SetConnectionPath(Path.Combine(strDBEmplacement, strAgendaLogFileName));

            // ProviderInf parses the ini file, while _iniFileInfo, built from the same path, only
            // watches its write time for UpdateProviederInfo.
            ProviderInf = new Helpers.ProviderInfo(Path.Combine(strDBEmplacement, strIniFilename), nCyvelixCabDoc);
            _iniFileInfo = new FileInfo(System.IO.Path.Combine(strDBEmplacement, strIniFilename));
        }

        #region Local Function

        /// <summary>
        /// Test (existance seulement) si un rendez-vous existe.
        /// </summary>
        public bool? Contains(RV_AGENDA_M rdvCyvelix, bool containsAvailableSlot = false)
        {
            try
            {
                // A missing Hour gives null rather than false; Insert treats null as a refusal,
                // and Delete treats it as nothing to delete.
                if (rdvCyvelix.Hour == null) { OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.Contains - Null rdv Date Time!"); return null; }

                DateTime appointement = (DateTime)rdvCyvelix.Hour;
                // A null Duration makes this cast throw; the catch below then returns null.
                DateTime end = (DateTime)rdvCyvelix.Hour + (TimeSpan)rdvCyvelix.Duration;

                OnlineLog.Info("BTRV", string.Format("AdvanceAgendaBaseModel.Contains - Begin date : {0} for room : {1}", appointement.ToString(), rdvCyvelix.Fauteuil));

                // The day number is the key of the day record read further down.
                ushort jour = InteropOWUtils_C.DateTimeToDay(appointement);

                if (containsAvailableSlot)
                {
                     OnlineLog.Info("BTRV", string.Format("AdvanceAgendaBaseModel.Contains(New) -  Begin date : {0} end  : {1}",appointement.ToString(),end.ToString()));
                    bool availableSlot = false;
                    // From and To are the same moment, so only that day's free intervals are
                    // computed; the chair is cast to byte, and chair 0 asks for every chair. If
                    // provider info cannot be loaded the list is null and no slot is found.
                    List<Slot> availableSlots = AllOpenSlots(appointement, appointement, (byte)rdvCyvelix.Fauteuil);
                    if (availableSlots != null && availableSlots.Count > 0)
                    {
                        foreach (Slot slot in availableSlots)
                        {
                            // The whole appointment must fall inside one free interval: with a
                            // free slot from 09:30 to 10:00, an appointment at 09:30 lasting 30
                            // minutes fits, but one lasting 45 minutes does not.
                            if (appointement >= slot.Starting &&  end <= slot.Stoping )
                            {
                                OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.Contains - Debut:" + appointement + "Fin:" + end + "");
                                availableSlot = true;
                            }
                        }
                    }
                    // Returning true here reports the time as taken, so Insert refuses an
                    // appointment that no free interval covers.
                    if (!availableSlot)
                    {
                        OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.Contains - Not Avaible slot for add rdv!");
                        return true;
                    }
                }

                // GetBTRVRow here is this class's override, so the day's appointments come back
                // with their remark text filled in.
                var topLine = GetBTRVRow(jour);
                if (topLine != null && topLine is AGENDA_M)
                {
                    AGENDA_M agenda = topLine as AGENDA_M;
                    if (agenda.RDV!=null)
                    {
                        ushort totalRow = Math.Min(agenda.NbRDV, (ushort)agenda.RDV.Count);
                        // Matching is on the exact start time; an appointment that merely overlaps
                        // is not counted.
                        List<RV_AGENDA_M> currentRowList = agenda.RDV.FindAll(rdv => rdv.Hour.Equals(appointement));
                        if (currentRowList == null || currentRowList.Count <= 0)
                        {
                            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.Contains - End does not exist");
                            return false;
                        }

                        // With chair 0 any appointment at that exact time counts as a match;
                        // otherwise the matches are narrowed step by step, and the search ends
                        // with false as soon as none remain.
                        if (rdvCyvelix.Fauteuil != 0)
                        {
                            currentRowList = currentRowList.FindAll(rdv => rdv.Fauteuil == rdvCyvelix.Fauteuil);
                            if (currentRowList == null || currentRowList.Count < 1)
                            {
                                OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.Contains - End does not exist");
                                return false;
                            }
                            // Duree is compared in its stored form, which is why Insert and Delete
                            // fill it from Duration before they call this method.
                            currentRowList = currentRowList.FindAll(rdv => rdv.Duree == rdvCyvelix.Duree);
                            if (currentRowList == null || currentRowList.Count < 1)
                            {
                                OnlineLog.Info("AdvanceAgendaBaseModel.Contains - End does not exist");
                                return false;
                            }
                            currentRowList = currentRowList.FindAll(rdv => rdv.Fiche == rdvCyvelix.Fiche);
                            if (currentRowList == null || currentRowList.Count < 1)
                            {
                                OnlineLog.Info("AdvanceAgendaBaseModel.Contains - End does not exist");
                                return false;
                            }
                            // Surname and first name are checked only when several appointments
                            // still share chair, time, duration and Fiche; a single remaining
                            // match is accepted without them.
                            if (currentRowList.Count > 1)
                            {
                                currentRowList = currentRowList.FindAll(rdv => rdv.nom == rdvCyvelix.nom);
                                if (currentRowList == null || currentRowList.Count < 1)
                                {
                                    OnlineLog.Info("AdvanceAgendaBaseModel.Contains - End does not exist");
                                    return false;
                                }

                                currentRowList = currentRowList.FindAll(rdv => rdv.prenom == rdvCyvelix.prenom);
                                if (currentRowList == null || currentRowList.Count < 1)
                                {
                                    OnlineLog.Info("AdvanceAgendaBaseModel.Contains - End does not exist");
                                    return false;
                                }
                            }
                        }

                        OnlineLog.Info("AdvanceAgendaBaseModel.Contains - End exist");
                        return true;
                    }
                }

                // Also reached when no record exists for that day or the record has no appointment
                // list.
                OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.Contains - End does not exist");
                return false;
            }
            catch (Exception ex)
            {
                // Any exception, for example from a null Duration, is logged and turned into null,
                // the same answer as a missing Hour.
                OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.Contains - End with error!", ex);
                return null;
            }
        }

        /// <summary>
        /// Test (existance seulement) si au moins un rendez-vous existe à la date donnée. Optionnellement on vérifie également si la 
        /// liste retournée a une longueur minimum.
        /// </summary>
        public bool? Contains(DateTime appointement, byte roomFilter = 0)
        {
            OnlineLog.Info("BTRV", string.Format("AdvanceAgendaBaseModel.Contains - Begin date : {0} for room : {1}", appointement.ToString(), roomFilter));

            try
            {
                // Uses the same day lookup and exact start time match as the appointment overload.
                ushort jour = InteropOWUtils_C.DateTimeToDay(appointement);
                var topLine = GetBTRVRow(jour);
                if (topLine != null && topLine is AGENDA_M)
                {
                    AGENDA_M agenda = topLine as AGENDA_M;
                    if (agenda.RDV != null)
                    {
                        ushort totalRow = Math.Min(agenda.NbRDV, (ushort)agenda.RDV.Count);
                        List<RV_AGENDA_M> currentRowList = agenda.RDV.FindAll(rdv => rdv.Hour.Equals(appointement));
                        if (currentRowList == null || currentRowList.Count <= 0)
                        {
                            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.Contains - End does not exist");
                            return false;
                        }

                        // With roomFilter 0 any appointment at that time counts; with a chair
                        // given, only appointments on that chair with a positive Duree count, so
                        // zero-length entries are ignored.
                        if (roomFilter != 0)
                        {
                            currentRowList = currentRowList.FindAll(rdv => rdv.Fauteuil == roomFilter);
                            if (currentRowList == null || currentRowList.Count < 1)
                            {
                                OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.Contains - End does not exist");
                                return false;
                            }
                            currentRowList = currentRowList.FindAll(rdv => rdv.Duree > 0);
                            if (currentRowList == null || currentRowList.Count < 1)
                            {
                                OnlineLog.Info("AdvanceAgendaBaseModel.Contains - End does not exist");
                                return false;
                            }
                        }

                        OnlineLog.Info("AdvanceAgendaBaseModel.Contains - End exist");
                        return true;
                    }
                }

                OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.Contains - End does not exist");
                return false;
            }
            catch (Exception ex)
            {
                OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.Contains - End with error!", ex);
                // Returns null on error, so callers can tell a failed check from a real false.
                return default(bool?);
            }
        }

        /// <summary>
        /// Saves the appointment's remark in AGENDOBS, rewriting the linked row or creating a new
        /// one; an empty or null remark leaves AGENDOBS untouched, including any row already
        /// linked.
        /// </summary>
        private void UpdateObservation(RV_AGENDA_M rdvCyvelix)
        {
            if (!string.IsNullOrEmpty(rdvCyvelix.Remark))
            {
                try
                {
                    StatusBtr status = _obs.Open(OpenModeBtr.Normal);
                    if (status == StatusBtr.Success)
                    {
                        OBSAGENDARDV_M remarkRow = null;
                        // The stored length is capped at short.MaxValue, so an overlong remark is
                        // recorded with length 32767.
                        short lenght = (short)((rdvCyvelix.Remark.Length > short.MaxValue) ? short.MaxValue : rdvCyvelix.Remark.Length);

                        // A non-zero row number means the appointment already has a remark row;
                        // when that row cannot be read, nothing is written.
                        if (rdvCyvelix.RemarkNumberInAGENDOBS != 0)
                        {
                            //is an update--> uptdate observation .
                            var obsRow = _obs.GetBTRVRow(rdvCyvelix.RemarkNumberInAGENDOBS);
                            if (obsRow != null && obsRow is OBSAGENDARDV_M)
                            {

                                remarkRow = ((OBSAGENDARDV_M)obsRow);
                                remarkRow.longueur = lenght;
                                remarkRow.Remark = rdvCyvelix.Remark;
                                // A failed rewrite is only logged; the caller goes on and stores
                                // the appointment anyway.
                                if (!_obs.UpdateBTRVRow(remarkRow))
                                {
                                    OnlineLog.Warning("BTRV", "AdvanceAgendaBaseModel.UpdateObservation : Unable to update Observation.");
                                }
                            }
                        }
                        else
                        {
                            //is an insert --> new rows in observation.
                            remarkRow = new OBSAGENDARDV_M()
                            {
                                longueur = lenght,
                                Remark = rdvCyvelix.Remark
                            };

                            // InsertBTRVRow returns the new row number through rowNumber. It is
                            // cast to uint and stored on the appointment, so the appointment,
                            // which is saved after this call, points to its remark.
                            object rowNumber = null;
                            if (!_obs.InsertBTRVRow(remarkRow, ref rowNumber))
                            {
                                OnlineLog.Warning("BTRV", "AdvanceAgendaBaseModel.UpdateObservation : Unable to insert Observation.");
                            }
                            else
                                rdvCyvelix.RemarkNumberInAGENDOBS = (uint)rowNumber;
                        }
                    }
                }
                catch (Exception ex)
                {
                    OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.UpdateObservation - Failed to set rdv observation because of unexpected exception.",ex);
                }
                finally
                {
                    // Runs whether or not the open succeeded or an exception was thrown, so
                    // AGENDOBS is never left open.
                    _obs.Close();
                }
            }
        }

        /// <summary>
        /// Insert new rdv in agenda.
        /// </summary>
        /// <param name="rdvCyvelix">RV_AGENDA Cyvelix</param>
        private bool Insert(RV_AGENDA_M rdvCyvelix, bool containsAvailableSlot = false)
        {
            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.Insert - Begin.");

            bool? rdvExist = null;
            try
            {
                // Duree is derived before Contains runs, because Contains compares Duree with the
                // stored appointments.
                if (rdvCyvelix.Duree == 0)
                    rdvCyvelix.Duree = InteropOWUtils_C.TimeSpanToDuration(rdvCyvelix.Duration);
                // With containsAvailableSlot set, Contains also answers true when no free interval
                // covers the appointment, which makes the insert be refused.
                rdvExist = Contains(rdvCyvelix, containsAvailableSlot);
            }
            catch (Exception ex)
            {
                OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.InsertAppointement - 'Contains'.", ex);
            }
            // The insert is refused when the check failed (null) or a matching appointment exists.
            // There is one exception: a match whose Duree is still 0 after the conversion above,
            // so a zero-length entry may be added at a time that is already taken.
            if (rdvExist == null || (rdvExist==true && rdvCyvelix.Duree>0))
            {
                OnlineLog.Warning("BTRV", "AdvanceAgendaBaseModel.InsertAppointement - End appointement already exist!"); return false;
            }
            else
            {
                // Runs before the appointment is put into the day, so a new remark row number is
                // already on the appointment when the day is written.
                UpdateObservation(rdvCyvelix);

                // Kept as an object because it is also passed by ref to InsertBTRVRow as the key
                // of a new day record.
                object jour = InteropOWUtils_C.DateTimeToDay(((DateTime)rdvCyvelix.Hour));
                var topLine = GetBTRVRow(jour);
                var hour = topLine as AGENDA_M;
                // No record exists for that day yet, so a new day record is built with the
                // provider's opening hours and this single appointment.
                if (hour == null)
                {
                    try
                    {
                        DateTime day = ((DateTime)rdvCyvelix.Hour).Date;
                        
                        List<Business.Data.Helpers.Slot> openSlots = new List<Business.Data.Helpers.Slot>();
                        // With no opening hours loaded the list stays empty and the new day has no
                        // open or close times set.
                        if (ProviderInf.OpenHours != null)
                            openSlots = ProviderInf.OpenHours[day.DayOfWeek];
                        
                        AGENDA_M newHour = new AGENDA_M()
                        {
                            Jour = InteropOWUtils_C.DateTimeToDay(day),
                            Date = day,

                        };

                        for (int i = 0; i < openSlots.Count; i++)
                        {
                            Business.Data.Helpers.Slot openSlot = openSlots[i];

                            // A slot starting before noon fills the morning fields and any later
                            // one the afternoon fields: 08:00-12:00 and 14:00-18:00 give
                            // OpenAM/CloseAM and OpenPM/ClosePM. When two slots fall in the same
                            // half, the later one in the list wins.
                            if (openSlot.Starting.TimeOfDay.Hours < 12)
                            {
                                newHour.OpenAM = InteropOWUtils_C.DateTimeToHour(openSlot.Starting);
                                newHour.CloseAM = InteropOWUtils_C.DateTimeToHour(openSlot.Stoping);
                            }
                            else
                            {
                                newHour.OpenPM = InteropOWUtils_C.DateTimeToHour(openSlot.Starting);
                                newHour.ClosePM = InteropOWUtils_C.DateTimeToHour(openSlot.Stoping);
                            }
                        }
                        if (newHour.RDV == null)
                            newHour.RDV = new List<RV_AGENDA_M>();
                        newHour.RDV.Add(rdvCyvelix);
                        // Set by hand because the count is stored with the record apart from the
                        // list.
                        newHour.NbRDV = 1;

                        // The day number is the key of the new record.
                        if (!InsertBTRVRow(newHour, ref jour))
                        {
                            OnlineLog.Warning("BTRV", string.Format(
                                "AdvanceAgendaBaseModel.InsertAppointement - End without " +
                                "unable to insert day {0}.",
                                (hour != null) ? hour.Date?.ToString() : null));
                            return false;
                        }

                    }
                    catch (Exception ex)
                    {
                        OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.InsertAppointement - Failed to insert rdv because of unexpected exception.",ex);
                        return false;
                    }
                }
                else
                {
                    try
                    {
                        // Heure is needed in its stored form for the placement searches below,
                        // since the appointments are ordered by chair and by Heure.
                        if (rdvCyvelix.Heure == 0)
                        {
                            rdvCyvelix.Heure = InteropOWUtils_C.DateTimeToHour(rdvCyvelix.Hour);
                        }
                        // Appointments are kept grouped by chair in ascending chair order, and in
                        // ascending Heure within a chair; the index chosen below keeps that order.
                        int lastFauteuilIndex = hour.RDV.FindLastIndex(r => r.Fauteuil == rdvCyvelix.Fauteuil);

                        int index = -1;
                        if (lastFauteuilIndex < 0)
                        {
                            // For a chair with no appointments yet, the new entry goes after the
                            // last entry of a lower chair: with chairs [1,1,3] a chair-2
                            // appointment gets index 2, before the chair-3 entry.
                            index = hour.RDV.FindLastIndex(r => r.Fauteuil < rdvCyvelix.Fauteuil)+1;
                        }
                        else
                        {
                            if (rdvCyvelix.Duree == 0)
                            {
                                // A zero-length entry is placed just before the chair's entry with
                                // the same Heure, if there is one.
                                index = hour.RDV.FindIndex(r => r.Fauteuil == rdvCyvelix.Fauteuil && rdvCyvelix.Heure == r.Heure);
                            }
                            // Otherwise the new entry goes before the first entry of that chair
                            // with a later Heure.
                            if (index < 0)
                                index = hour.RDV.FindIndex(r => r.Fauteuil == rdvCyvelix.Fauteuil && rdvCyvelix.Heure < r.Heure);
                        }
                        // When no later entry exists it goes right after the chair's last entry;
                        // if that position is past the end, it is appended below.
                        if (index < 0 && lastFauteuilIndex + 1 < hour.RDV.Count)
                            index = lastFauteuilIndex + 1;

                        if (index >= 0 && index < hour.RDV.Count)
                        {
                            hour.RDV.Insert(index, rdvCyvelix);
                        }
                        else
                        {
                            hour.RDV.Add(rdvCyvelix);
                        }
                        // The stored count goes up together with the list.
                        hour.NbRDV++;

                        // Rewrites the whole day record with the new list.
                        if (!UpdateRDV(hour))
                        {
                            OnlineLog.Warning("BTRV", string.Format(
                                "AdvanceAgendaBaseModel.InsertAppointement - End without " +
                                "insertion unable to update day {0}.",
                                (hour != null) ? hour.Date?.ToString() : null));
                            return false;
                        }
                    }
                    catch (Exception ex)
                    {
                        OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.InsertAppointement - Failed to insert rdv because of unexpected exception.",ex);
                        return false;
                    }
                }
                OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.InsertAppointement - End.");
                return true;
            }
        }

        public bool InsertAppointement(RV_AGENDA_M rdvCyvelix, bool containsAvailableSlot = false)
        {
            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.InsertAppointement - Begin.");
            // A missing ini file or a failed reload stops the insert before any session is opened.
            if (!UpdateProviederInfo()) return false;

            // Every path after a successful BeginSession ends it. As the comments below say,
            // EndSession(true) rolls back and EndSession(false) commits.
            StatusBtr status = BeginSession();
            if (status == StatusBtr.Success)
            {
                bool bResultInsert = Insert(rdvCyvelix, containsAvailableSlot);

                if (bResultInsert)
                {
                    try
                    {
                        // A log file that cannot be opened skips the log line but still lets the
                        // insert be committed.
                        if (_histoAgenda.Open(OpenModeBtr.Normal) == StatusBtr.Success)
                        {
                            DateTime runDateTime = DateTime.Now;
                            AgendaActionType runActionType = AgendaActionType.Ajout;
                            // The action type may be changed through the ref before it is stored
                            // as sbyte.
                            AgendaLogModel.UpdateLogType(ref runActionType);
                            AGENDALOG_M logRecord = new AGENDALOG_M()
                            {
                                JourLog = InteropOWUtils_C.DateTimeToDay(runDateTime),
                                HeureLog = runDateTime.ToString("HHmmss"),
                                TypeLog = (sbyte)runActionType,
                                JourRDV = InteropOWUtils_C.DateTimeToDay(rdvCyvelix.Hour),
                                RDV = rdvCyvelix
                            };
                            // outRowNumber carries the log day, the key the history line is inserted under.
                            object outRowNumber = logRecord.JourLog;
                            // A failed log write is only reported; unlike an exception, it does
                            // not undo the appointment.
                            if (!_histoAgenda.InsertBTRVRow(logRecord, ref outRowNumber))
                            {
                                OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.InsertAppointement - Failed to insert log line.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.InsertAppointement - Failed to insert rdv because of unexpected exception.", ex);
                        // The session is rolled back: the appointment written above is not kept.
                        EndSession(true);
                        return false;
                    }
                    finally
                    {
                        _histoAgenda.Close();
                    }

                    OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.InsertAppointement - End Insert OK.");
                }
                // EndSession(true) rolls back, EndSession(false) commits, so only a successful
                // insert is kept.
                EndSession(!bResultInsert);

                return bResultInsert;
            }
            else
            {
                OnlineLog.Warning("BTRV", 
                    String.Format("AdvanceAgendaBaseModel.InsertAppointement - End appointement without insert erreur btrv --> {0}", status.ToString()));
                return false;
            }
        }

        private bool Delete(RV_AGENDA_M rdvCyvelix)
        {
            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.Delete - Begin.");

            // A missing ini file or a failed reload ends the delete with false before the
            // appointment is looked up.
            if (!UpdateProviederInfo()) return false;

            bool? rdvExist = null;
            try
            {
                if (rdvCyvelix.Duree == 0)
                    rdvCyvelix.Duree = InteropOWUtils_C.TimeSpanToDuration(rdvCyvelix.Duration);
                // Duree is filled first so that Contains compares it with stored values; the
                // free-slot check is not used for deletes.
                rdvExist = Contains(rdvCyvelix, containsAvailableSlot:false);
            }
            catch (Exception ex)
            {
                OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.InsertAppointement - 'Contains'.", ex);
                return false;
            }
            // An appointment that is not found, or a check that gave null, counts as already
            // deleted: the result is true, and DeleteAppointement then logs and commits.
            if (rdvExist == null || !(bool)rdvExist)
            {
                return true;
            }
            // When Contains answered true it had just read the appointment's day through
            // GetBTRVRow, and the row read last is taken here in place of a second lookup.
            var topline = GetCurrentBTRVRow();
            var hour = topline as AGENDA_M;
            var date = InteropOWUtils_C.DateTimeToDay(((DateTime)rdvCyvelix.Hour));
            // When the row is not a day with appointments, the list is left as it is and only the
            // remark row is handled below.
            if (hour != null && hour.NbRDV > 0 && hour.RDV.Count > 0)
            {
                if (rdvCyvelix.Heure == 0)
                {
                    rdvCyvelix.Heure = InteropOWUtils_C.DateTimeToHour(rdvCyvelix.Hour);
                }
                if (rdvCyvelix.Duree == 0)
                {
                    rdvCyvelix.Duree = InteropOWUtils_C.TimeSpanToDuration(rdvCyvelix.Duration);
                }
                // Matches on all six fields, which is stricter than Contains (it skips the names
                // when one match remains). So an appointment Contains accepted can still end here
                // with false.
                var index = hour.RDV.FindIndex(r => rdvCyvelix.Heure == r.Heure && rdvCyvelix.Duree == r.Duree
                    && rdvCyvelix.Fauteuil == r.Fauteuil && rdvCyvelix.nom == r.nom && rdvCyvelix.prenom == r.prenom
                    && rdvCyvelix.Fiche == r.Fiche);

                if (index > -1)
                {
                    // NbRDV is not lowered here, so after a delete it can exceed the list length;
                    // readers clamp to the smaller value.
                    // The remark row deleted below is the stored appointment's.
                    rdvCyvelix.RemarkNumberInAGENDOBS = hour.RDV[index].RemarkNumberInAGENDOBS;
                    hour.RDV.RemoveAt(index);

                    // The whole day record is rewritten without the removed entry.
                    if (!UpdateRDV(hour))
                    {
                        OnlineLog.Warning("BTRV", string.Format(
                            "AdvanceAgendaBaseModel.Delete - End without delete {0} impossible to update day {1}.",
                            index, (hour != null) ? hour.Date?.ToString() : null));
                        return false;
                    }
                }
                else
                {
                    OnlineLog.Warning("BTRV", "AdvanceAgendaBaseModel.Delete - End without delete unable to find index.");
                    return false;
                }
            }

            try
            {
                //Delete observation
                StatusBtr status = _obs.Open(OpenModeBtr.Normal);
                if (status == StatusBtr.Success)
                {
                    // Row number 0 means there is no remark to delete.
                    if (rdvCyvelix.RemarkNumberInAGENDOBS != 0)
                    {
                        var obsRow = _obs.GetBTRVRow(rdvCyvelix.RemarkNumberInAGENDOBS);
                        if (obsRow != null && obsRow is OBSAGENDARDV_M)
                        {
                            if (!_obs.DeleteRow(obsRow))
                            {
                                OnlineLog.Warning("BTRV", "AdvanceAgendaBaseModel.Delete : Unable to delete Observation.");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OnlineLog.Error("BTRV", this.ToString() + "Failed delete observation.", ex);
            }
            finally
            {
                _obs.Close();
            }

            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.Delete - End delete OK.");

            return true;
        }

        public bool DeleteAppointement(RV_AGENDA_M rdvCyvelix)
        {
            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.DeleteAppointement - Begin.");

            // Checked before BeginSession, so a missing ini file opens no session.
            if (!UpdateProviederInfo()) return false;

            StatusBtr status = BeginSession();
            if (status == StatusBtr.Success)
            {
                bool bResultDelete = Delete(rdvCyvelix);

                if (bResultDelete)
                {
                    try
                    {
                        // When the log file cannot be opened, the log line is skipped and the
                        // delete is still committed.
                        StatusBtr statusLog = _histoAgenda.Open(OpenModeBtr.Normal);
                        if (statusLog == StatusBtr.Success)
                        {
                            DateTime runDateTime = DateTime.Now;
                            AgendaActionType runActionType = AgendaActionType.Suppression;
                            AgendaLogModel.UpdateLogType(ref runActionType);
                            AGENDALOG_M logRecord = new AGENDALOG_M()
                            {
                                CabDEP = (sbyte)DoctorId,
                                JourLog = InteropOWUtils_C.DateTimeToDay(runDateTime),
                                HeureLog = runDateTime.ToString("HHmmss"),
                                TypeLog = (sbyte)runActionType,
                                JourRDV = InteropOWUtils_C.DateTimeToDay(rdvCyvelix.Hour),
                                RDV = rdvCyvelix
                            };
                            object outRowNumber = logRecord.JourLog;
                            if (!_histoAgenda.InsertBTRVRow(logRecord, ref outRowNumber))
                            {
                                OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.Delete - Failed to insert log line.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.Delete - Failed to insert rdv because of unexpected exception.", ex);
                        // The session is rolled back: the appointment deleted above is kept.
                        EndSession(true);
                        return false;
                    }
                    finally
                    {
                        _histoAgenda.Close();
                    }

                    OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.DeleteAppointement - End delete OK.");
                }

                // Commits only when Delete returned true, which includes the case of an
                // appointment that was not found.
                EndSession(!bResultDelete);
                return bResultDelete;
            }
            else
            {
                OnlineLog.Warning("BTRV", 
                    String.Format("AdvanceAgendaBaseModel.DeleteAppointement - End without delete--> err Btrv {0}",status.ToString()));
                return false;
            }
        }


        /// <summary>
        /// Replaces an appointment in place within its day; UpdateAppointement calls it only when
        /// the old and new Hour are equal, so both belong to the day read here.
        /// </summary>
        private bool Update(RV_AGENDA_M rdvToModify, RV_AGENDA_M rdvCyvelix)
        {
            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.Update - Begin.");

            // The day comes from the new appointment's Hour, which equals the old one's on this
            // path.
            var jour = InteropOWUtils_C.DateTimeToDay(((DateTime)rdvCyvelix.Hour));

            var topline = GetBTRVRow(jour);
            // When no record exists for the day, hour is null and the FindIndex below throws;
            // UpdateAppointement catches that and rolls back.
            var hour = topline as AGENDA_M;

            // Heure is derived only when it is unset and the time is not midnight, and Duree only
            // when it is unset and the duration is not zero; an appointment at 00:00 keeps Heure
            // 0.
            if (rdvToModify.Heure < 1 && ((DateTime)rdvToModify.Hour).TimeOfDay.TotalSeconds > 0)
                rdvToModify.Heure = InteropOWUtils_C.DateTimeToHour((DateTime)rdvToModify.Hour);
            if (rdvToModify.Duree < 1 && ((TimeSpan)rdvToModify.Duration).TotalSeconds > 0)
                rdvToModify.Duree = InteropOWUtils_C.TimeSpanToDuration(rdvToModify.Duration);

            // The old appointment is found by the same six fields Delete uses.
            var index = hour.RDV.FindIndex(r => rdvToModify.Heure == r.Heure && rdvToModify.Duree == r.Duree
                    && rdvToModify.Fauteuil == r.Fauteuil && rdvToModify.nom == r.nom && rdvToModify.prenom == r.prenom
                    && rdvToModify.Fiche == r.Fiche);

            if (index > -1)
            {
                // The stored appointment's remark row is the one rewritten.
                rdvCyvelix.RemarkNumberInAGENDOBS = hour.RDV[index].RemarkNumberInAGENDOBS;
                // The new appointment takes over the stored remark row number first, so
                // UpdateObservation rewrites that row instead of creating another.
                hour.RDV[index] = rdvCyvelix;

                // Runs before UpdateRDV, so a newly created remark row number is already on the
                // appointment when the day is written.
                UpdateObservation(rdvCyvelix);

                if (UpdateRDV(hour))
                {
                    OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.Update - End Update OK.");
                    //Insert in log
                    try
                    {
                        // Equal to jour on this path, so the log's JourRDV and JourDEP hold the
                        // same day.
                        var jourNew = InteropOWUtils_C.DateTimeToDay(((DateTime)rdvToModify.Hour));
                        if (_histoAgenda.Open(OpenModeBtr.Normal) == StatusBtr.Success)
                        {
                            DateTime runDateTime = DateTime.Now;
                            AgendaActionType runActionType = AgendaActionType.Modification;
                            AgendaLogModel.UpdateLogType(ref runActionType);
                            AGENDALOG_M logRecord = new AGENDALOG_M()
                            {
                                CabDEP = (sbyte)DoctorId,
                                JourLog = InteropOWUtils_C.DateTimeToDay(runDateTime),
                                HeureLog = runDateTime.ToString("HHmmss"),
                                TypeLog = (sbyte)runActionType,
                                JourRDV = jour,
                                JourDEP = jourNew,
                                RDV = rdvCyvelix,
                                RDVold = rdvToModify
                            };
                            object outRowNumber = logRecord.JourLog;
                            if (!_histoAgenda.InsertBTRVRow(logRecord, ref outRowNumber))
                            {
                                OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.UpdateAppointement - Failed to insert log line.");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.UpdateAppointement - Failed to update rdv because of unexpected exception.", ex);
                    }
                    finally
                    {
                        _histoAgenda.Close();
                    }
                    // True once the day is written; a failed or thrown log write does not change
                    // the result.
                    return true;
                }
            }
            // Reached when no stored appointment matches rdvToModify or the day record could not
            // be rewritten.
            OnlineLog.Warning("BTRV", string.Format(
                "AdvanceAgendaBaseModel.Delete - End without Update {0} impossible to update day {1}.",
                index, (hour != null) ? hour.Date?.ToString() : null));
            return false;
        }

        public bool UpdateAppointement(RV_AGENDA_M rdvToModify, RV_AGENDA_M rdvCyvelix)
        {
            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.UpdateAppointement - Begin.");
            if (!UpdateProviederInfo()) return false;

            StatusBtr status = BeginSession();
            if (status == StatusBtr.Success)
            {
                // Hour is compared in full, so a new time on the same day also goes through delete
                // then insert rather than an in-place update.
                if (!rdvToModify.Hour.Equals(rdvCyvelix.Hour))
                {
                    try
                    {
                        //Delete with no Log
                        bool bResultDelete = Delete(rdvToModify);
                        //Insert with no Log.
                        bool bResultInsert = bResultDelete && Insert(rdvCyvelix);
                        // Insert runs only after a successful Delete, and without the free-slot
                        // check; neither step writes a log line, so one ModificationHoraireRDV
                        // line covers the move.
                        if (bResultInsert && bResultDelete)
                        {
                            //Insert in log.
                            try
                            {
                                // JourRDV receives the day of rdvCyvelix and JourDEP that of
                                // rdvToModify, the same assignment Update uses.
                                var jourOld = InteropOWUtils_C.DateTimeToDay(((DateTime)rdvCyvelix.Hour));
                                var jourNew = InteropOWUtils_C.DateTimeToDay(((DateTime)rdvToModify.Hour));
                                if (_histoAgenda.Open(OpenModeBtr.Normal) == StatusBtr.Success)
                                {
                                    DateTime runDateTime = DateTime.Now;
                                    AgendaActionType runActionType = AgendaActionType.ModificationHoraireRDV;
                                    AgendaLogModel.UpdateLogType(ref runActionType);
                                    AGENDALOG_M logRecord = new AGENDALOG_M()
                                    {
                                        CabDEP = (sbyte)DoctorId,
                                        JourLog = InteropOWUtils_C.DateTimeToDay(runDateTime),
                                        HeureLog = runDateTime.ToString("HHmmss"),
                                        TypeLog = (sbyte)runActionType,
                                        JourRDV = jourOld,
                                        JourDEP = jourNew,
                                        RDV = rdvCyvelix,
                                        RDVold = rdvToModify
                                    };
                                    object outRowNumber = logRecord.JourLog;
                                    if (!_histoAgenda.InsertBTRVRow(logRecord, ref outRowNumber))
                                    {
                                        OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.UpdateAppointement - Failed to insert log line.");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.UpdateAppointement - Failed to update rdv because of unexpected exception.", ex);
                            }
                            finally
                            {
                                _histoAgenda.Close();
                            }
                            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.UpdateAppointement - End Update (DELETE/INSERT) OK.");
                            // bResultInsert is true here, so this commits both the delete and the
                            // insert.
                            EndSession(!bResultInsert);

                            return bResultInsert;
                        }
                    }
                    catch (Exception ex)
                    {
                        OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.UpdateAppointement - Failed Update rdv.", ex);
                    }
                    // Reached when either step failed or threw; the rollback undoes a delete that
                    // had no matching insert.
                    EndSession(true);
                }
                else
                {

                    try
                    {
                        // Update returns false for a missing match or a failed write; exceptions
                        // such as a missing day record fall into the catch, and both end in the
                        // rollback below.
                        if (Update(rdvToModify, rdvCyvelix))
                        {
                            EndSession(false);

                            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.UpdateAppointement - End Update OK.");
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        OnlineLog.Error("BTRV", "AdvanceAgendaBaseModel.UpdateAppointement - Failed Update rdv.", ex);
                    }
                    EndSession(true);
                }
            }

            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.UpdateAppointement - End without Update.");
            return false;
        }

        /// <summary>
        /// Update des horaires de provider, a mettre en cache evntuelement.
        /// </summary>
        public bool UpdateProviederInfo(bool bForce = false)
        {
            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.UpdateProviederInfo - Begin.");
            // FileInfo keeps what it read first: refreshed so an edited ini file is seen.
            _iniFileInfo.Refresh();
            // Without the ini file every write and slot search returns false or null.
            if (!_iniFileInfo.Exists) return false;

            bool bSuccess = true;
            try
            {
                // The file is parsed again only when forced, never parsed before, or its last
                // write time has changed since the last parse.
                if (bForce || _lastModificationToIni == null || !_iniFileInfo.LastWriteTime.Equals(_lastModificationToIni))
                {
                    bSuccess = ProviderInf.Update();
                    // The time is recorded even when Update returned false, so the same file is
                    // not parsed again until it changes or bForce is set.
                    _lastModificationToIni = _iniFileInfo.LastWriteTime;
                }
            }
            catch (Exception ex)
            {
                OnlineLog.Error("BTRV", "AgendaBaseModel.UpdateProviederInfo - Probably corrupt date in ini file.", ex);
                // The time is not recorded on an exception, so the next call tries the parse
                // again.
                return false;
            }
            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.UpdateProviederInfo - End.");
            return bSuccess;
        }

        /// <summary>
        /// Returns all available day interval for that provider from <b>From</b> to <b>To</b>
        /// </summary>
        /// <param name="From">Search starting date</param>
        /// <param name="To">Search ending date</param>
        /// <returns>Return list of <b>Slot</b></returns>
        public List<Slot> AllOpenSlots(DateTime From, DateTime To, byte roomFilter = 0)
        {
            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.AllOpenSlots - Begin.");
            // From later than To returns null; otherwise at least one day is processed.
            if (!UpdateProviederInfo() || To < From)
                return null;

            // Both limits are day numbers; the times of day in From and To are ignored, and each
            // day yields its whole free intervals.
            ushort dStart = 0;
            ushort dStop = InteropOWUtils_C.DateTimeToDay(To);

            var nextDay = From.Date;
            List<Slot> openedSlot = new List<Slot>();
            // Walks day by day from From's date: From Monday 10:00 to Wednesday 09:00 processes
            // Monday, Tuesday and Wednesday, stopping after the day whose number reaches To's.
            do
            {
                dStart = InteropOWUtils_C.DateTimeToDay(nextDay);

                // An empty list means the practitioner is closed that day, and the day adds
                // nothing.
                List<Slot> providerOpeningSlot = ProviderInf.GetFinalOpenHours(nextDay);

                if (providerOpeningSlot.Count > 0)
                {
                    // Reads through this class's override, so remark text is loaded as well, and
                    // only day numbers work as keys.
                    var topline = GetBTRVRow(dStart);
                    AGENDA_M agenda = topline as AGENDA_M;
                    if (agenda != null && agenda.RDV != null)
                    {
                        // Chairs are numbered from 1 to NumberOfRoom; a chair filter narrows the
                        // loop to that single chair.
                        byte conslidateRoomIndex = 1;
                        byte roomNumber = ProviderInf.NumberOfRoom;
                        if (roomFilter != 0)
                        {
                            conslidateRoomIndex = roomFilter;
                            roomNumber = roomFilter;
                        }

                        for (byte room = conslidateRoomIndex; room <= roomNumber; room++)
                        {
                            // A copy for each chair: the midday rule below changes its afternoon
                            // slot, which must not reach the other chairs or the cached hours.
                            providerOpeningSlot = ProviderInf.GetFinalOpenHours(nextDay).Select(s => new Slot() { Room = s.Room, Starting = s.Starting, Stoping = s.Stoping }).ToList();
                            // Appointments are walked in list order, which Insert keeps ascending
                            // by Heure within each chair.
                            var Appoints = agenda.RDV.FindAll(r => r.Fauteuil == room);

                            // Reads no more than the stored day count even when the chair's list
                            // is longer.
                            ushort rowToRead = Math.Min((ushort)Appoints.Count, agenda.NbRDV);

                            // The start of the free time still open after the last appointment
                            // seen; null means no free interval has been started.
                            TimeSpan? newbeginSlot = null;
                            for (ushort currentRow = 0; currentRow < rowToRead; currentRow++)
                            {
                                var appoint = Appoints[currentRow];

                                DateTime? appointment = (DateTime?)appoint.Hour;
                                TimeSpan? duration = (TimeSpan?)appoint.Duration;
                                TimeSpan appointementTime = ((DateTime)appoint.Hour).TimeOfDay;

                                // With a morning and an afternoon slot, an appointment placed in
                                // the midday break moves the afternoon opening to its start time,
                                // for this chair only.
                                if (providerOpeningSlot.Count == 2)
                                {
                                    //Cas ou RDV après  la fermeture du midi et avant ouverture de l'après midi.
                                    if ((DateTime?)appointment > nextDay + providerOpeningSlot[0].Stoping.TimeOfDay
                                        && (DateTime?)appointment < nextDay + providerOpeningSlot[1].Starting.TimeOfDay)
                                        providerOpeningSlot[1].Starting = (DateTime)appoint.Hour;
                                }

                                // Each appointment is tested against every opening slot, in the
                                // order GetFinalOpenHours returns them.
                                foreach (var slotOpened in providerOpeningSlot)
                                {
                                    // The appointment starts inside this slot, with both ends of
                                    // the slot included.
                                    if (appointementTime.CompareTo(slotOpened.Starting.TimeOfDay) >= 0 && appointementTime.CompareTo(slotOpened.Stoping.TimeOfDay) <= 0)
                                    {
                                        // The free start is moved up to the slot's opening when it
                                        // is unset or earlier, so no time before the opening
                                        // counts as free.
                                        if (!newbeginSlot.HasValue || newbeginSlot.Value.CompareTo(slotOpened.Starting.TimeOfDay) < 0)
                                            newbeginSlot = slotOpened.Starting.TimeOfDay;

                                        // The gap between the free start and this appointment
                                        // becomes a free interval: with an 08:00-12:00 slot and a
                                        // first appointment at 09:00, 08:00-09:00 is added.
                                        if (newbeginSlot != null && appointementTime.CompareTo(newbeginSlot.Value) > 0)
                                        {
                                            //Add an empty slot
                                            openedSlot.Add(new Business.Data.Helpers.Slot()
                                            {
                                                Room = room,
                                                Starting = nextDay + newbeginSlot.Value,
                                                Stoping = nextDay + appointementTime
                                            });
                                        }

                                        //Last line of appointement.
                                        if (duration!=null)
                                        {
                                            // Free time then resumes at the appointment's end: an
                                            // appointment at 09:00 lasting 30 minutes moves the
                                            // free start to 09:30.
                                            var endTimeAppoint = appointementTime.Add((TimeSpan)duration);
                                            if (endTimeAppoint > slotOpened.Stoping.TimeOfDay && appointementTime.CompareTo(slotOpened.Stoping.TimeOfDay) > 0)
                                            {
                                                newbeginSlot = null;
                                            }
                                            else newbeginSlot = endTimeAppoint;
                                        }
                                        else newbeginSlot = appointementTime;
                                    }
                                    else
                                    {
                                        // With no free interval started, a slot that closes before
                                        // this appointment's start is added whole; with a first
                                        // appointment at 15:00, the 08:00-12:00 morning is added
                                        // as one interval.
                                        if (newbeginSlot == null)
                                        {
                                            if (appointementTime.CompareTo(slotOpened.Stoping.TimeOfDay) > 0)
                                            {
                                                openedSlot.Add(new Business.Data.Helpers.Slot()
                                                {
                                                    Room = room,
                                                    Starting = nextDay + slotOpened.Starting.TimeOfDay,
                                                    Stoping = nextDay + slotOpened.Stoping.TimeOfDay
                                                });
                                            }
                                        }
                                        else
                                        {
                                            // The free time from the current start to this slot's
                                            // close is added only when another appointment
                                            // follows, the current free start lies inside this
                                            // slot, and that next appointment's hour is past the
                                            // slot's closing hour.
                                            if (currentRow + 1 < rowToRead && newbeginSlot.HasValue && newbeginSlot.Value.CompareTo(slotOpened.Starting.TimeOfDay) >= 0 && newbeginSlot.Value.CompareTo(slotOpened.Stoping.TimeOfDay) < 0 && ((DateTime)Appoints[currentRow + 1].Hour).Hour > slotOpened.Stoping.Hour)
                                            {
                                                // Skips an interval that was already added with the
                                                // same start and end.
                                                if (openedSlot.Find(o => o.Starting == nextDay + newbeginSlot.Value && o.Stoping == nextDay + slotOpened.Stoping.TimeOfDay) == null)
                                                {
                                                    openedSlot.Add(new Business.Data.Helpers.Slot()
                                                    {
                                                        Room = room,
                                                        Starting = nextDay + newbeginSlot.Value,
                                                        Stoping = nextDay + slotOpened.Stoping.TimeOfDay
                                                    });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // After the last appointment, each slot is closed off: for opening
                            // hours of 08:00-12:00 and 14:00-18:00 with appointments at 09:00 (30
                            // min) and 10:00 (60 min), the result is 08:00-09:00, 09:30-10:00,
                            // 11:00-12:00 and 14:00-18:00.
                            foreach (var slot in providerOpeningSlot)
                            {
                                // A free start before this slot's opening, or no free start at
                                // all, is moved to the opening.
                                if (newbeginSlot == null || newbeginSlot.Value.CompareTo(slot.Starting.TimeOfDay) < 0)
                                    newbeginSlot = slot.Starting.TimeOfDay;
                                if (newbeginSlot.Value.CompareTo(slot.Starting.TimeOfDay) >= 0 && newbeginSlot.Value.CompareTo(slot.Stoping.TimeOfDay) < 0)
                                {
                                    openedSlot.Add(new Business.Data.Helpers.Slot()
                                    {
                                        Room = room,
                                        Starting = nextDay + newbeginSlot.Value,
                                        Stoping = nextDay + slot.Stoping.TimeOfDay
                                    });
                                    // Reset so the next slot starts at its own opening.
                                    newbeginSlot = null;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A day with no record or no appointment list is free for all its opening
                        // hours; the slots keep their own Room value rather than being split per
                        // chair.
                        foreach (Slot slot in providerOpeningSlot)
                        {
                            openedSlot.Add(new Business.Data.Helpers.Slot()
                            {
                                Room = slot.Room,
                                Starting = nextDay + slot.Starting.TimeOfDay,
                                Stoping = nextDay + slot.Stoping.TimeOfDay
                            });
                        }
                    }
                }
                // Midnight of the next day; the loop test uses the day number just processed.
                nextDay = nextDay.AddDays(1);
            } while (dStart < dStop);

            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.AllOpenSlots - End.");
            return openedSlot;
        }
        #endregion

        /// <summary>
        /// Returns the current row with remark text filled into its appointments.
        /// </summary>
        public override object GetCurrentBTRVRow()
        {
            var currentRow = base.GetCurrentBTRVRow();
            // The row's appointments are changed in place; the row object itself is not replaced.
            UpdateWithObservation(ref currentRow);

            return currentRow;
        }

        /// <summary>
        /// Copies each linked remark's text from AGENDOBS into its appointment; rows that are not
        /// day records pass through unchanged.
        /// </summary>
        private void UpdateWithObservation(ref object row)
        {
            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.UpdateWithObservation - Begin.");
            if (row is AGENDA_M)
            {
                var hour = row as AGENDA_M;
                if (hour.RDV != null)
                {
                    foreach (var rdv in hour.RDV)
                    {
                        // Row number 0 means no remark. AGENDOBS is opened and closed separately
                        // for each linked appointment.
                        if (rdv.RemarkNumberInAGENDOBS != 0)
                        {
                            //Update observation.
                            try
                            {
                                StatusBtr status = _obs.Open(OpenModeBtr.Normal);
                                if (status == StatusBtr.Success)
                                {
                                    OBSAGENDARDV_M remarkRow = null;
                                    var obs = _obs.GetBTRVRow(rdv.RemarkNumberInAGENDOBS);
                                    if (obs != null && obs is OBSAGENDARDV_M)
                                    {
                                        remarkRow = ((OBSAGENDARDV_M)obs);
                                        // The appointment's Remark changes only when the linked
                                        // row is found; otherwise it keeps what it had.
                                        rdv.Remark = remarkRow.Remark;
                                    }
                                }
                                else {
                                    OnlineLog.Warning("BTRV", "AdvanceAgendaBaseModel.GetBTRVRow : Unable to find Observation.");
                                }
                            }
                            catch (Exception ex)
                            {
                                OnlineLog.Error("BTRV", this.ToString() + "Failed to to set rdv observation.", ex);
                            }
                            finally
                            {
                                // Closed in finally, so a failed read or open never leaves
                                // AGENDOBS open before the next appointment.
                                _obs.Close();
                            }
                        }
                    }
                }
            }
            OnlineLog.Info("BTRV", "AdvanceAgendaBaseModel.UpdateWithObservation - End.");
        }

        public override object GetBTRVRow(object jour)
        {
            // Only a boxed UInt16 day number, as DateTimeToDay returns, is accepted: a boxed int
            // with the same value returns null.
            if ((jour == null) || !(jour is UInt16))
                return null;

            // The base read gives the stored day record, and the remark texts are then filled in
            // from AGENDOBS.
            var currentRow = base.GetBTRVRow(jour);
            UpdateWithObservation(ref currentRow);

            return currentRow;
        }
    }
}
