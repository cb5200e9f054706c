/*
 * Converts patients, agenda appointments and SMS records between Btrieve-backed models and the
 * sync framework's ItemFieldDictionary or data contracts, in both directions. The generic
 * BTRBaseModel entry points test the model's exact runtime type and hand off to the typed helpers
 * below. Appointments and SMS are identified by BigInteger keys that pack appointment ticks, room,
 * doctor or cabinet, urgency and patient number. GenerateExternalId and the agenda item builder
 * pack these keys, and GetAppointement, ContainsAppoitement, ContainsSms and GetCyvelixSmsKey
 * unpack them, so all of them must share one bit layout. Several builders read the model's current
 * row, so the cursor must be positioned first, as NextIndexRecord does in
 * CreateItemFieldsDictionary.
 */
using Business.Data.BTR;
using Business.Data.Sync.Helpers;
using InteropOW_C;
using JaSyncProviderServices.Contract.Data;
using JaSyncProviderServices.Extensions;
using Microsoft.Synchronization.SimpleProviders;
using Online.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text;
using static Business.Data.Sync.Extensions;

namespace Business.Data.Sync
{
    /// <summary>
    /// Holds only constants and static extension methods, so every call works on the model instance
    /// it is given, including that model's current row position.
    /// </summary>
    public static class BTRVExtensions
    {
        #region SMS sync fields
        // ****************************************
        // SMS CYVELIX : Read only this BTRV
        // ****************************************
        public const uint SYNC_SMS_ID    = 1;
        /// <summary>
        /// Ids 1 to 10 are the field ids of the SMS item dictionary built by
        /// CreateItemFieldDictionary(SMSBaseModel, Type), which uses them directly instead of the
        /// CUSTOM_FIELD_* ids taken from the contract type; SYNC_SMS_PID carries the record's
        /// patient number, 0 when it has none.
        /// </summary>
        public const uint SYNC_SMS_PID   = 2;
        public const uint SYNC_SMS_CAB   = 3;
        /// <summary>
        /// Appointment time as ticks, rebuilt from the record's JourRDV day and HeureRDV hour
        /// numbers.
        /// </summary>
        public const uint SYNC_SMS_RDV   = 4;
        public const uint SYNC_SMS_ROOM  = 5;
        public const uint SYNC_SMS_STATE = 6;

        /// <summary>
        /// Send time as ticks of the local date and time parsed from the record's DateEnvoi and
        /// HeureEnvoi text, or 0 when that text does not parse.
        /// </summary>
        public const uint SYNC_SMS_SEND  = 7;

        /// <summary>
        /// These three carry the name and phone stored on the SMS record (NomSansFiche,
        /// PrenomSansFiche, NumTel); the builder fills them even when a patient number is present,
        /// with empty text when the record holds null.
        /// </summary>
        public const uint SYNC_SMS_NAME  = 8;
        public const uint SYNC_SMS_FNAME = 9;
        public const uint SYNC_SMS_TEL   = 10;

        #endregion

        #region Common BTRV extensions

        /// <summary>
        /// Get sync item external id from contract id provider.
        /// </summary>
        /// <returns></returns>
        public static object GetSyncId(this BTRBaseModel table, object row)
        {
            // Compares exact runtime types, so a subclass of a contract type falls through to the
            // default. Patients give their PatientId as a boxed uint, and appointments and SMS
            // give the BigInteger built by GenerateExternalId. A null or unknown row gives 0 boxed
            // as int, not uint.
            if (row != null)
            {
                if (row.GetType().Equals(typeof(PatientDataContract)))
                {
                    return (uint)(row as PatientDataContract).PatientId;
                }
                else if (row.GetType().Equals(typeof(Appointement)))
                {
                    // GenerateExternalId reads PraticienId.Value, so an appointment without a
                    // doctor throws InvalidOperationException here.
                    return (row as Appointement).GenerateExternalId();
                }
                else if (row.GetType().Equals(typeof(SmsDataContract)))
                {
                    return (row as SmsDataContract).GenerateExternalId();
                }
            }

            return 0;
        }



        /// <summary>
        /// Check if item exist in provider.
        /// </summary>
        /// <returns>True if exist.</returns>
        public static bool Contains(this BTRBaseModel table, object key, Type rowType)
        {
            // Each branch needs both the exact model type and the matching row type; any other
            // pairing ends at false. A patient key must be a boxed uint, so a boxed int fails the
            // is test and gives false.
            if (table.GetType().Equals(typeof(PatientBTRModel)))
            {
                PatientBTRModel patients = (PatientBTRModel)table;

                if (key is uint && rowType.Equals(typeof(PatientDataContract)))
                {
                    return patients.ContainsPatient((uint)key);
                }
            }

            if (table.GetType().Equals(typeof(AdvanceAgendaBaseModel)))
            {
                AdvanceAgendaBaseModel rdvs = (AdvanceAgendaBaseModel)table;

                // Bigint requested for rdv.
                BigInteger? rdvkey = (BigInteger)0;
                // rdvkey starts at 0, so a key that is neither BigInteger nor byte[] is looked up
                // as key 0. A byte[] is read as little-endian two's complement, the format
                // BigInteger.ToByteArray writes, so the id bytes stored in item fields convert
                // back to the same value.
                if (key is BigInteger)
                {
                    rdvkey = (BigInteger)key;
                }
                if (key is Byte[])
                {
                    rdvkey = new BigInteger(key as Byte[]);
                }

                // ContainsAppoitement then also rejects a key whose doctor byte differs from this
                // agenda's DoctorId.
                if (rdvkey.HasValue && rowType.Equals(typeof(Appointement)))
                {
                    return rdvs.ContainsAppoitement(rdvkey.Value);
                }
            }

            if (table.GetType().Equals(typeof(SMSBaseModel)))
            {
                SMSBaseModel smss = (SMSBaseModel)table;

                // Bigint requested for rdv.
                BigInteger? smskey = (BigInteger)0;
                // Same conversion as for appointments; ContainsSms then returns false for a key
                // whose low 64 bits hold no ticks.
                if (key is BigInteger)
                {
                    smskey = (BigInteger)key;
                }
                if (key is Byte[])
                {
                    smskey = new BigInteger(key as Byte[]);
                }

                if (smskey.HasValue && rowType.Equals(typeof(SmsDataContract)))
                {
                    return smss.ContainsSms(smskey.Value);
                }
            }

            return false;
        }

        /// <summary>
        /// Get BTRV model from key.
        /// </summary>
        /// <param name="key">Model key.</param>
        /// <param name="rowType">Model type.</param>
        /// <returns>Model object.</returns>
        public static object GetBTRVRow(this BTRBaseModel table, object key, Type rowType)
        {
            // Returns a PatientDataContract, Appointement or SmsDataContract rebuilt from the
            // stored record, or null when the type pair is unknown or nothing matches the key.
            if (table.GetType().Equals(typeof(PatientBTRModel)))
            {
                PatientBTRModel patients = (PatientBTRModel)table;

                if (key is uint && rowType.Equals(typeof(PatientDataContract)))
                {
                    return patients.GetPatientContract((uint)key);
                }
            }
            if (table.GetType().Equals(typeof(AdvanceAgendaBaseModel)))
            {
                AdvanceAgendaBaseModel rdvs = (AdvanceAgendaBaseModel)table;

                BigInteger rdvkey = (BigInteger)0;
                if (key is BigInteger)
                {
                    rdvkey = (BigInteger)key;
                }
                else if (key is Byte[])
                {
                    rdvkey = new BigInteger(key as Byte[]);
                }

                // Unlike Contains, a key of 0, which includes a key of an unsupported type, is
                // refused here and gives null.
                if (rdvkey != 0 && rowType.Equals(typeof(Appointement)))
                {
                    return rdvs.GetAppointement(rdvkey);
                }
            }

            if (table.GetType().Equals(typeof(SMSBaseModel)))
            {
                SMSBaseModel smss = (SMSBaseModel)table;

                BigInteger smskey = (BigInteger)0;
                if (key is BigInteger)
                {
                    smskey = (BigInteger)key;
                }
                else if (key is Byte[])
                {
                    smskey = new BigInteger(key as Byte[]);
                }

                if (smskey != 0 && rowType.Equals(typeof(SmsDataContract)))
                {
                    return smss.GetSmsDataContract(smskey);
                }
            }


            return null;
        }

        /// <summary>
        /// Create a model.
        /// </summary>
        /// <param name="rowModel">model to insert.</param>
        /// <returns>Success status</returns>
        public static bool InsertBTRVRow(this BTRBaseModel table, ref object rowModel)
        {

            // rowModel is passed by ref so the caller gets back the contract as the typed insert
            // left it. InsertPatient and InsertSms only change fields of the object they receive,
            // which rowModel already refers to; InsertAppointement takes its own ref, so its
            // result is written back explicitly.
            if (table.GetType().Equals(typeof(PatientBTRModel)))
            {
                PatientBTRModel patients = (PatientBTRModel)table;
                if (rowModel is PatientDataContract)
                {
                    PatientDataContract patient = rowModel as PatientDataContract;
                    return patients.InsertPatient(ref patient);
                }
            }
            if (table.GetType().Equals(typeof(AdvanceAgendaBaseModel)))
            {
                AdvanceAgendaBaseModel rdvs = (AdvanceAgendaBaseModel)table;
                if (rowModel is Appointement)
                {
                    Appointement rdv = rowModel as Appointement;
                    // InsertAppointement sets rdv.EstUrgence from the record it actually stored,
                    // and the caller sees that through rowModel.
                    bool status = rdvs.InsertAppointement(ref rdv);
                    rowModel = rdv;
                    return status;
                }
            }

            if (table.GetType().Equals(typeof(SMSBaseModel)))
            {
                SMSBaseModel smss = (SMSBaseModel)table;
                if (rowModel is SmsDataContract)
                {
                    SmsDataContract sms = rowModel as SmsDataContract;
                    return smss.InsertSms(ref sms);
                }
            }

            return false;
        }


        /// <summary>
        /// Delete a model.
        /// </summary>
        /// <param name="id">Model id.</param>
        /// <returns>Success status</returns>
        public static bool DeleteBTRVRowWithSyncId(this BTRBaseModel table, object id)
        {
            // Agenda and SMS ids must be byte[] or BigInteger. The conversion here only checks the
            // type: the original id is passed on, because DeleteAppointement and DeleteSms convert
            // it again themselves.
            if (table.GetType().Equals(typeof(AdvanceAgendaBaseModel)) && id != null)
            {
                AdvanceAgendaBaseModel rdvs = (AdvanceAgendaBaseModel)table;
                BigInteger? intid = null;
                if (id is Byte[])
                {
                    intid = new BigInteger(id as Byte[]);
                }
                else if (id is BigInteger)
                {
                    intid = (BigInteger)id;
                }

                if (intid != null)
                {
                    // DeleteAppointement returns true when no stored appointment matches the key,
                    // so a second delete of the same id still reports success.
                    return rdvs.DeleteAppointement(id);
                }
            }

            else if (table.GetType().Equals(typeof(SMSBaseModel)) && id != null)
            {
                SMSBaseModel smss = (SMSBaseModel)table;
                BigInteger? intid = null;
                if (id is Byte[])
                {
                    intid = new BigInteger(id as Byte[]);
                }
                else if (id is BigInteger)
                {
                    intid = (BigInteger)id;
                }

                if (intid != null)
                {
                    return smss.DeleteSms(id);
                }
            }

            else
            {
                // Every other model type, the patient model among them, uses the generic
                // DeleteBTRVRow with the id unchanged. A null id on an agenda or SMS model also
                // lands here, because the null test is part of the branch conditions above.
                return table.DeleteBTRVRow(id);
            }

            // Reached when an agenda or SMS id is neither byte[] nor BigInteger.
            return false;
        }

        /// <summary>
        /// Update a model.
        /// </summary>
        /// <param name="rowModel">Model content.</param>
        /// <param name="id">Model id.</param>
        /// <returns>Success status</returns>
        public static bool UpdateBTRVRow(this BTRBaseModel table, object rowModel, object id)
        {
            // The id is handed on untouched: UpdatePatient unboxes it as uint, while
            // UpdateAppointement and UpdateSms convert a byte[] or BigInteger again. A null id, or
            // a model or row type that matches no branch, gives false.
            if (table.GetType().Equals(typeof(PatientBTRModel)) && id != null)
            {
                PatientBTRModel patients = (PatientBTRModel)table;
                if (rowModel is PatientDataContract)
                {
                    // An id that is not a boxed uint makes the unboxing inside UpdatePatient throw
                    // InvalidCastException.
                    return patients.UpdatePatient((PatientDataContract)rowModel, id);
                }
            }

            else if (table.GetType().Equals(typeof(AdvanceAgendaBaseModel)) && id != null)
            {
                AdvanceAgendaBaseModel rdvs = (AdvanceAgendaBaseModel)table;
                BigInteger? intid = null;
                if (id is Byte[])
                {
                    intid = new BigInteger(id as Byte[]);
                }
                else if (id is BigInteger)
                {
                    intid = (BigInteger)id;
                }

                // The contract's IsDeleted flag turns this update into a delete inside
                // UpdateAppointement.
                if (intid != null && rowModel is Appointement)
                {
                    return rdvs.UpdateAppointement((Appointement)rowModel, id);
                }
            }

            if (table.GetType().Equals(typeof(SMSBaseModel)) && id != null)
            {
                SMSBaseModel smss = (SMSBaseModel)table;
                BigInteger? intid = null;
                if (id is Byte[])
                {
                    intid = new BigInteger(id as Byte[]);
                }
                else if (id is BigInteger)
                {
                    intid = (BigInteger)id;
                }

                if (intid != null && rowModel is SmsDataContract)
                {
                    return smss.UpdateSms((SmsDataContract)rowModel, id);
                }
            }

            return false;
        }

        /// <summary>
        /// Create item field dictionnary based on row model.
        /// </summary>
        /// <param name="rowModel"></param>
        /// <returns></returns>
        public static ItemFieldDictionary CreateItemFieldDictionary(this BTRBaseModel table, object rowModel)
        {
            // Patients and SMS are built from the model's current row, so rowModel only selects
            // the branch. Appointments are looked up from the contract's own date, room, urgency
            // and patient values. Any other combination is logged and raised as
            // NotImplementedException.
            if (table.GetType().Equals(typeof(PatientBTRModel)))
            {
                PatientBTRModel patients = (PatientBTRModel)table;
                if (rowModel is PatientDataContract)
                {
                    return patients.CreateItemFieldDictionary(typeof(PatientDataContract));
                }
            }

            if (table.GetType().Equals(typeof(AdvanceAgendaBaseModel)))
            {
                AdvanceAgendaBaseModel rdvs = (AdvanceAgendaBaseModel)table;
                if (rowModel is Appointement)
                {
                    // May return null when no stored appointment matches the contract.
                    return rdvs.CreateItemFieldDictionary((Appointement)rowModel);
                }
            }

            if (table.GetType().Equals(typeof(SMSBaseModel)))
            {
                SMSBaseModel smsBaseCyvelix = (SMSBaseModel)table;
                if (rowModel is SmsDataContract)
                {
                    return smsBaseCyvelix.CreateItemFieldDictionary(typeof(SmsDataContract));
                }
            }

            Exception ex = new NotImplementedException("unknow base model");
            OnlineLog.Error("CreateItemFieldDictionnary - Unable to create field dictionnary.", ex);
            throw ex;
        }


        /// <summary>
        /// Enumerates the whole store as item field dictionaries (the full enumeration of the
        /// Btrieve-side provider): every patient, every appointment of the agenda days from the
        /// reference day on, every SMS of the days from the reference day on.
        /// </summary>
        /// <param name="rowType">Contract type of the items.</param>
        /// <returns>Filled list. Not null.</returns>
        public static List<ItemFieldDictionary> CreateItemFieldsDictionary(this BTRBaseModel table, Type rowType)
        {
            // key is the cursor position that NextIndexRecord reads and rewrites. It starts as
            // null for patients and as a UInt16 day number for agenda and SMS.
            List<ItemFieldDictionary> listItem = new List<ItemFieldDictionary>();
            object key = null;

            if (table.GetType().Equals(typeof(PatientBTRModel)) && rowType.Equals(typeof(PatientDataContract)))
            {
                PatientBTRModel patients = (PatientBTRModel)table;
                // Each step hands back the number found, and the walk ends when none is left.
                while (patients.NextIndexRecord(ref key) == StatusBtr.B_NO_ERROR && key != null)
                {
                    // Builds from the row that NextIndexRecord has just positioned on, so the
                    // advance in the loop condition must come first.
                    listItem.Add(patients.CreateItemFieldDictionary(rowType));
                }
                return listItem;
            }

            if (table.GetType().Equals(typeof(AdvanceAgendaBaseModel)) && rowType.Equals(typeof(Appointement)))
            {
                AdvanceAgendaBaseModel rdvs = (AdvanceAgendaBaseModel)table;
                // Days before the reference day are not synchronised: the walk starts there.
                key = (UInt16)0;
                // Only the rewritten key matters here; the value IsBeforeWanted returns is not
                // used.
                rdvs.IsBeforeWanted(ref key);
                while (rdvs.NextIndexRecord(ref key) == StatusBtr.B_NO_ERROR && key != null)
                {
                    // One agenda record holds every appointment of a day, so its per-appointment
                    // items are appended with AddRange.
                    listItem.AddRange(rdvs.CreateItemFieldDictionary(rowType));
                }
                return listItem;
            }

            if (table.GetType().Equals(typeof(SMSBaseModel)) && rowType.Equals(typeof(SmsDataContract)))
            {
                SMSBaseModel smss = (SMSBaseModel)table;
                // Walked by day, from the reference day on.
                key = (UInt16)0;
                smss.IsBeforeWanted(ref key);
                while (smss.NextIndexRecord(ref key) == StatusBtr.B_NO_ERROR && key != null)
                {
                    // Each SMS record gives exactly one item.
                    listItem.Add(smss.CreateItemFieldDictionary(rowType));
                }
                return listItem;
            }

            // A model type paired with a row type it does not hold ends here instead of returning
            // an empty list.
            Exception ex = new NotImplementedException("unknow base model");
            OnlineLog.Error("CreateItemFieldsDictionary - Unable to enumerate the store.", ex);
            throw ex;
        }

        /// <summary>
        /// Create a datacontract dictionnary from a row model.
        /// </summary>
        /// <param name="rowModel">Btr row model.</param>
        /// <returns>Filled dictionnary, or null if no matching rdv is found.</returns>
        public static ItemFieldDictionary CreateItemFieldDictionary(this AdvanceAgendaBaseModel rdvs, Appointement app)
        {
            // The current row is only checked to be an AGENDA_M; the lookup itself goes through
            // Get, which loads the day record from the appointment's own date. Returns null, with
            // a warning, when nothing matches, and throws when the current row is not an agenda
            // record.
            AGENDA_M cyvelixFiche = rdvs.GetCurrentBTRVRow() as AGENDA_M;

            Exception ex = null;

            if (cyvelixFiche != null)
            {
                // A null PatientId becomes 0. Get compares this value with the record's Fiche, so
                // 0 matches appointments stored without a patient.
                uint f = (uint)(app.PatientId ?? 0);

                // filter if patientid is unknow : use external identifier from mobile device.
                if (f == 0 && BigInteger.TryParse(app.ExterneId, out BigInteger k))
                {
                    f = k.CyvelixPatientIdFromKey();
                }

                OnlineLog.Info($"Try to find rdv for Doc:{app.PraticienId}, Date: { app.DateRv.ToString() }, Fauteuil: { app.FauteuilId }, Urgence: { app.EstUrgence }, Patient: { f } ");

                // The cast keeps only the low byte of FauteuilId. Get needs an exact match of
                // start time, room, patient number and urgency, and the first match wins.
                var cfields = Get(rdvs, app.DateRv, (byte)app.FauteuilId, app.EstUrgence, f);
                if (cfields != null)
                {
                    // The item is built from the stored appointment that Get returned, not from
                    // the incoming contract.
                    return cfields.CreateItemFieldDictionary();
                }
                else
                {
                    OnlineLog.Warning($"No existing rdv found for Doc:{ app.PraticienId }, Date: { app.DateRv.ToString() }, Fauteuil: { app.FauteuilId }, Urgence: { app.EstUrgence }, Patient: { (uint)(app.PatientId ?? 0) } ");
                    return null;
                }
            }

            ex = new NotImplementedException("unknow rdv model");
            OnlineLog.Error("CreateItemFieldDictionnary - Unable to create field dictionnary for rdv.", ex);

            throw ex;
        }

        /// <summary>
        /// Create a datacontract dictionnary from a row model.
        /// </summary>
        /// <param name="rowModel">Btr row model.</param>
        /// <returns>Filled dictionnary. Not null.</returns>
        public static List<ItemFieldDictionary> CreateItemFieldDictionary(this AdvanceAgendaBaseModel rdvs, Type rowModelType)
        {
            // Walks the RDV list of the current day record and produces one item per appointment,
            // keyed by a BigInteger that packs start ticks, room, doctor, urgency and patient
            // number. Entries whose key repeats an earlier one are skipped, so every id in the
            // result is unique. A current row that is not an agenda record is logged and gives an
            // empty list rather than an exception.
            OnlineLog.Info("AdvanceAgendaBaseModel.CreateItemFieldDictionary - Begin.");

            AGENDA_M cyvelixFiche = rdvs.GetCurrentBTRVRow() as AGENDA_M;

            List<ItemFieldDictionary> listItem = new List<ItemFieldDictionary>();

            // keep trace of past item.
            BigInteger previousId = (BigInteger)0;

            Exception ex = null;

            if (cyvelixFiche != null)
            {
                foreach (var rdv in cyvelixFiche.RDV)
                {
                    if (rdv.Hour != null && rdv.Duration != null)
                    {
                        ItemFieldDictionary item = new ItemFieldDictionary();

                        // Hour and Duration are nullable and were just checked, so these casts
                        // cannot fail. dBegin and dEnd feed both the key and the DOA/DOE fields.
                        DateTime dBegin = (DateTime)rdv.Hour;
                        DateTime dEnd = (DateTime)rdv.Hour + (TimeSpan)rdv.Duration;

                        // external identifier : ticks
                        // convert in BigInteger
                        BigInteger extId = new BigInteger(dBegin.Ticks);
                        // add Room ( one octet )
                        extId = extId << 8 | (byte)rdv.Fauteuil;
                        // add Doc id ( one octet )
                        extId = extId << 8 | (byte)rdvs.DoctorId;
                        // add urgence flag 1 bit
                        extId = extId << 1 | ((rdv.Duree > 0) ? (BigInteger)0 : 1);
                        // add patient id : 4 octets
                        extId = extId << 32 | rdv.Fiche;

                        // skip an appointement identical to the previous one.
                        if (extId == previousId)
                        {
                            OnlineLog.Warning($"Ignored an appointement identical as past one. Date: { dBegin.ToString() }, Fauteuil: { rdv.Fauteuil }, Doc: { rdvs.DoctorId }, Urgence: { ((rdv.Duree > 0) ? 0 : 1) }, Fiche: { rdv.Fiche }");
                            continue;
                        }

                        // The key built above puts the patient number in bits 0–31, urgency in bit
                        // 32, the doctor in bits 33–40, the room in bits 41–48 and the start ticks
                        // from bit 49 up; GetAppointement and ContainsAppoitement decode this
                        // layout. Example: ticks T, room 3, doctor 2, urgent, patient 42 give
                        // T·2^49 + 3·2^41 + 2·2^33 + 2^32 + 42. ToByteArray gives the
                        // little-endian two's complement bytes stored in the id field.
                        byte[] extIdByteArray = extId.ToByteArray();

                        // filter unique item
                        var query = listItem.Where(i => i[rowModelType.CUSTOM_FIELD_ID()].Value.AreIdentical(extIdByteArray));
                        // The scan compares the id bytes of every item already built, so it also
                        // catches repeats that are not adjacent. previousId only catches a repeat
                        // of the entry just before.
                        if (query != null && query.Count() > 0)
                        {
                            OnlineLog.Warning($"Ignored an appointement identical as a recorded past one. Date: { dBegin.ToString() }, Fauteuil: { rdv.Fauteuil }, Doc: { rdvs.DoctorId }, Urgence: { ((rdv.Duree > 0) ? 0 : 1) }, Fiche: { rdv.Fiche }");
                            continue;
                        }

                        // The scan above reads this field back through CUSTOM_FIELD_ID, so both
                        // places must use the same field id.
                        item.Add(new ItemField(rowModelType.CUSTOM_FIELD_ID(), typeof(byte[]), extIdByteArray));

                        // first patient id of the rdv ( best match )
                        item.Add(new ItemField(rowModelType.CUSTOM_FIELD_FOLDER_ID(), typeof(uint), rdv.Fiche));

                        // string
                        string str = "";
                        // Names are cut to 20 characters, the phone to 18 and the remark to 4000
                        // before trimming. The stored text never exceeds the limit, and trailing
                        // spaces inside it are dropped.
                        if (rdv.nom != null)
                        {
                            str = rdv.nom.Substring(0, Math.Min(20, rdv.nom.Length)).Trim();
                        }
                        item.Add(new ItemField(rowModelType.CUSTOM_FIELD_LASTNAME(), typeof(string), str));

                        // string
                        str = "";
                        if (rdv.prenom != null)
                        {
                            str = rdv.prenom.Substring(0, Math.Min(20, rdv.prenom.Length)).Trim();
                        }
                        item.Add(new ItemField(rowModelType.CUSTOM_FIELD_FIRSTNAME(), typeof(string), str));

                        // string
                        str = "";
                        if (rdv.PhoneNumber != null)
                        {
                            str = rdv.PhoneNumber.Substring(0, Math.Min(18, rdv.PhoneNumber.Length)).Trim();
                        }
                        item.Add(new ItemField(rowModelType.CUSTOM_FIELD_PHONE(), typeof(string), str));

                        // Start and end are stored as the 8 bytes of BitConverter.GetBytes, which
                        // follow the machine's byte order, while BigInteger.ToByteArray is always
                        // little-endian.
                        item.Add(new ItemField(rowModelType.CUSTOM_FIELD_DOA(), typeof(byte[]), BitConverter.GetBytes(dBegin.Ticks)));

                        item.Add(new ItemField(rowModelType.CUSTOM_FIELD_DOE(), typeof(byte[]), BitConverter.GetBytes(dEnd.Ticks)));

                        // byte
                        byte rempSms = (rdv.Fiche > 0) ? (byte)0 : rdv.DelaiSms;
                        item.Add(new ItemField(rowModelType.CUSTOM_FIELD_IS_SMS_REMIND(), typeof(byte), rempSms));

                        item.Add(new ItemField(rowModelType.CUSTOM_FIELD_ROOM(), typeof(byte), (byte)rdv.Fauteuil));

                        // Same rule as the key's urgency bit: 1 when Duree is not positive.
                        item.Add(new ItemField(rowModelType.CUSTOM_FIELD_URGENCE(), typeof(byte), rdv.Duree > 0 ? (byte)0 : (byte)1));

                        str = "";
                        if (rdv.Remark != null)
                        {
                            str = rdv.Remark.Substring(0, Math.Min(4000, rdv.Remark.Length)).Trim();
                        }
                        item.Add(new ItemField(rowModelType.CUSTOM_FIELD_OBS(), typeof(string), str));

                        item.Add(new ItemField(rowModelType.CUSTOM_FIELD_ACTE_COLOR_CODE(), typeof(ushort), rdv.Colors));

                        // Flags is cast to byte, so a negative sbyte becomes its two's complement
                        // byte; for example -1 gives 255.
                        item.Add(new ItemField(rowModelType.CUSTOM_FIELD_STATUS(), typeof(byte), (byte)rdv.Flags));

                        // Only appointments that passed both duplicate checks are added, and each
                        // becomes the new previousId.
                        listItem.Add(item);

                        // update internal id tracker to avoid duplicate.
                        previousId = extId;
                    }
                    else
                    {
                        // Entries with no Hour or Duration are skipped, so the list can hold fewer
                        // items than RDV.
                        OnlineLog.Warning("AdvanceAgendaBaseModel.CreateItemFieldDictionary - Rdv hour null. probably corrupted btrieve data!");
                    }
                }

                OnlineLog.Info($"AdvanceAgendaBaseModel.CreateItemFieldDictionary - End with count {listItem.Count}.");

                return listItem;
            }

            // ex is built only to be logged. This overload returns the empty list instead of
            // throwing.
            ex = new NotImplementedException("unknow patient model");
            OnlineLog.Error("AdvanceAgendaBaseModel.CreateItemFieldDictionary - Unabel  to create field dictionnary.", ex);

            OnlineLog.Info("AdvanceAgendaBaseModel.CreateItemFieldDictionary - End.");

            return listItem;
        }

        /// <summary>
        /// Create a datacontract dictionnary from a row model.
        /// </summary>
        /// <param name="rowModel">Btr row model.</param>
        /// <returns>Filled dictionnary. Not null.</returns>
        public static ItemFieldDictionary CreateItemFieldDictionary(this PatientBTRModel patients, Type rowPatientModelType)
        {
            // Reads the model's current row, which must be a Client_M holding both the main (cli)
            // and index (cliIndx) parts; otherwise it throws NotImplementedException. Names,
            // civility and the first two phones come from the index part when it is non-empty and
            // fall back to the main part. The third phone exists only in the index part.
            object rowModel = patients.GetCurrentBTRVRow();
            if (!(rowModel is Client_M clientfull))
            {
                throw new NotImplementedException("unknow patient model");
            }

            Cli_M cliM = clientfull.cli;
            CliIndx_M cliIndx = clientfull.cliIndx;

            uint patientid = 0;

            if (cliM != null && cliIndx != null)
            {
                patientid = cliM.etCiv.numero;

                string nom = string.IsNullOrEmpty(cliIndx.Patient.nom) ? cliM.etCiv.nom : cliIndx.Patient.nom;
                string prenom = string.IsNullOrEmpty(cliIndx.Patient.prenom) ? cliM.etCiv.prenom : cliIndx.Patient.prenom;
                string civil = string.IsNullOrEmpty(cliIndx.Patient.civil) ? cliM.etCiv.civil : cliIndx.Patient.civil;
                string phone1 = string.IsNullOrEmpty(cliIndx.NumTel1) ? cliM.telPers : cliIndx.NumTel1;
                string phone2 = string.IsNullOrEmpty(cliIndx.NumTel2) ? cliM.telProf : cliIndx.NumTel2;
                string phone3 = cliIndx.NumTel3;

                // remove unwanted character.
                if (civil == null) { civil = ""; }
                // Null values become empty text. Civility is then cut to 3 characters, names to 20
                // and phones to 32 before trimming; for example, a 25-character last name keeps
                // its first 20 characters.
                civil = civil.Substring(0, Math.Min(3, civil.Length)).Trim();

                // assure clean string.
                if (nom == null) { nom = ""; }
                nom = nom.Substring(0, Math.Min(20, nom.Length)).Trim();

                // assure clean string.
                if (prenom == null) { prenom = ""; }
                prenom = prenom.Substring(0, Math.Min(20, prenom.Length)).Trim();

                // assure clean string.
                if (phone1 == null) { phone1 = ""; }
                phone1 = phone1.Substring(0, Math.Min(32, phone1.Length)).Trim();

                // assure clean string.
                if (phone2 == null) { phone2 = ""; }
                phone2 = phone2.Substring(0, Math.Min(32, phone2.Length)).Trim();

                // assure clean string.
                if (phone3 == null) { phone3 = ""; }
                phone3 = phone3.Substring(0, Math.Min(32, phone3.Length)).Trim();

                // Only PatientDataContract is supported; any other type reaches the throw below
                // even when the row is valid.
                if (rowPatientModelType.Equals(typeof(PatientDataContract)))
                {
                    // The id field is the patient number from the main part. Dates go out as the
                    // record's raw uint values, the flags as bytes, and the email field is always
                    // empty text.
                    return new ItemFieldDictionary
                    {
                        new ItemField(rowPatientModelType.CUSTOM_FIELD_ID(), typeof(uint), patientid),
                        new ItemField(rowPatientModelType.CUSTOM_FIELD_CIV(), typeof(string), civil),
                        new ItemField(rowPatientModelType.CUSTOM_FIELD_LASTNAME(), typeof(string), nom),
                        new ItemField(rowPatientModelType.CUSTOM_FIELD_FIRSTNAME(), typeof(string), prenom),
                        new ItemField(rowPatientModelType.CUSTOM_FIELD_DOB(), typeof(uint), cliM.dateNais),
                        new ItemField(rowPatientModelType.CUSTOM_FIELD_PHONE(), typeof(string), phone1),
                        new ItemField(rowPatientModelType.CUSTOM_FIELD_IS_SMS_REMIND(), typeof(byte), (byte)cliM.IsSMS),
                        new ItemField(rowPatientModelType.CUSTOM_FIELD_IS_TREATEMENT_PLANED(), typeof(byte), (byte)cliM.planTrait),
                        new ItemField(rowPatientModelType.CUSTOM_FIELD_QUOTATION_DATE(), typeof(uint), cliM.dateDevis),
                        new ItemField(rowPatientModelType.CUSTOM_FIELD_IS_CURRENTLY_IN_TREATEMENT(), typeof(byte), (byte)cliM.enTrait),
                        new ItemField(rowPatientModelType.CUSTOM_FIELD_IS_LAST_TREATEMENT_DATE(), typeof(uint), cliM.dateDernSoin),
                        new ItemField(rowPatientModelType.CUSTOM_FIELD_EMAIL(),  typeof(string), ""),
                        new ItemField(rowPatientModelType.CUSTOM_FIELD_PHONE2(), typeof(string), phone2),
                        new ItemField(rowPatientModelType.CUSTOM_FIELD_PHONE3(), typeof(string), phone3)
                    };
                }
            }

            throw new NotImplementedException("unknow patient model");
        }


        /// <summary>
        /// Create a SmsDataContract dictionnary from a row model.
        /// </summary>
        /// <param name="rowModel">Btr row model.</param>
        /// <returns>Filled dictionnary. Not null.</returns>
        public static ItemFieldDictionary CreateItemFieldDictionary(this SMSBaseModel smsBaseCyvelix, Type rowSmsType)
        {
            // Reads the model's current row, which must be an SMSClient_M, and turns it into an
            // item with the SYNC_SMS_* field ids. The id field holds the bytes of
            // GenerateExternalId(SMSClient_M). Names and phone are cut to 20 characters and
            // trimmed, and null text becomes empty.
            object rowModel = smsBaseCyvelix.GetCurrentBTRVRow();
            if (!(rowModel is SMSClient_M smsCyvelix))
            {
                throw new NotImplementedException("unknow sms model");
            }

            if (rowSmsType.Equals(typeof(SmsDataContract)))
            {
                BigInteger extId = smsCyvelix.GenerateExternalId();

                ItemFieldDictionary item = new ItemFieldDictionary();

                DateTime rdv = (DateTime)(InteropOWUtils_C.HourToDateTime(smsCyvelix.HeureRDV, InteropOWUtils_C.DayToDateTime( smsCyvelix.JourRDV)));
                long ticks = 0;
                ticks = rdv.Ticks;

                long sendDateTicks = 0;
                // The send text is parsed under the current culture, and text that does not parse
                // leaves 0 ticks. These ticks are local time, while GetSmsDataContract converts
                // the same text to UTC.
                if (DateTime.TryParse( smsCyvelix.DateEnvoi + " " + smsCyvelix.HeureEnvoi, out DateTime sendDate))
                {
                    sendDateTicks = sendDate.Ticks;
                }

                item.Add(new ItemField(SYNC_SMS_ID, typeof(byte[]), extId.ToByteArray()));

                item.Add(new ItemField(SYNC_SMS_PID, typeof(uint), smsCyvelix.Fiche));

                // CabinetId keeps its full ushort here, although the key holds only its low byte.
                item.Add(new ItemField(SYNC_SMS_CAB, typeof(ushort), smsCyvelix.CabinetId));

                item.Add(new ItemField(SYNC_SMS_RDV, typeof(ulong), (ulong)ticks));

                item.Add(new ItemField(SYNC_SMS_ROOM, typeof(byte), (byte)smsCyvelix.Fauteuil));

                item.Add(new ItemField(SYNC_SMS_STATE, typeof(byte), (byte)smsCyvelix.EtatSMS));

                item.Add(new ItemField(SYNC_SMS_SEND, typeof(ulong), (ulong)sendDateTicks));

                string str = "";
                if (smsCyvelix.NomSansFiche != null)
                {
                    str = smsCyvelix.NomSansFiche.Substring(0, Math.Min(20, smsCyvelix.NomSansFiche.Length)).Trim();
                }
                item.Add(new ItemField(SYNC_SMS_NAME, typeof(string), str));

                str = "";
                if (smsCyvelix.PrenomSansFiche != null)
                {
                    str = smsCyvelix.PrenomSansFiche.Substring(0, Math.Min(20, smsCyvelix.PrenomSansFiche.Length)).Trim();
                }
                item.Add(new ItemField(SYNC_SMS_FNAME, typeof(string), str));

                str = "";
                if (smsCyvelix.NumTel != null)
                {
                    str = smsCyvelix.NumTel.Substring(0, Math.Min(20, smsCyvelix.NumTel.Length)).Trim();
                }
                item.Add(new ItemField(SYNC_SMS_TEL, typeof(string), str));

                return item;
            }

            throw new NotImplementedException("unknow sms model");
        }

        /// <summary>
        /// Loads the record by patient number and maps it to a contract. Returns null when the
        /// record is missing, is not a Client_M, or lacks either part. Name and phone fields follow
        /// the same index-first fallback as the item builder, but without truncation or trimming.
        /// </summary>
        public static PatientDataContract GetPatientContract(this PatientBTRModel patients, uint key)
        {
            object okey = key;

            PatientDataContract patientDC = null;

            var rgpat = patients.GetBTRVRow(okey);

            if (rgpat is Client_M patient)
            {

                Cli_M cliMmodel = patient.cli;
                CliIndx_M cliIndx = patient.cliIndx;

                if (cliMmodel != null && cliIndx != null && cliMmodel != null)
                {
                    // The uint patient number is cast to int for PatientId.
                    patientDC = new PatientDataContract
                    {
                        PatientId = (int)cliMmodel.etCiv.numero,
                        DateNaissance = (DateTime?)cliMmodel.DateNaissance
                    };

                    // override name with cliIndx Index data if exist.
                    patientDC.Prenom = string.IsNullOrEmpty(cliIndx.Patient.prenom) ? cliMmodel.etCiv.prenom : cliIndx.Patient.prenom;
                    patientDC.Nom = string.IsNullOrEmpty(cliIndx.Patient.nom) ? cliMmodel.etCiv.nom : cliIndx.Patient.nom;
                    patientDC.Civilite = string.IsNullOrEmpty(cliIndx.Patient.civil) ? cliMmodel.etCiv.civil : cliIndx.Patient.civil;
                    patientDC.Telephone1 = string.IsNullOrEmpty(cliIndx.NumTel1) ? cliMmodel.telPers : cliIndx.NumTel1;
                    patientDC.Telephone2 = string.IsNullOrEmpty(cliIndx.NumTel2) ? cliMmodel.telProf : cliIndx.NumTel2;
                    patientDC.Telephone3 = cliIndx.NumTel3;

                    patientDC.EstRappelSMS = cliMmodel.IsSMS;
                    // A treatment flag is true only when the stored value equals 0x004F, the value
                    // InsertPatient and UpdatePatient write for true; they write 0x004E for false.
                    patientDC.EstPlanTraitement = (ushort)cliMmodel.planTrait == 0x004F;
                    // DateDevis and DateDernierSoin are copied only when set; otherwise the
                    // contract keeps its own default.
                    if (cliMmodel.DateDevis != null)
                    {
                        patientDC.DateDevis = (DateTime?)cliMmodel.DateDevis;
                    }
                    patientDC.EstEnCoursSoin = (ushort)cliMmodel.enTrait == 0x004F;
                    if (cliMmodel.DateDernierSoin != null)
                    {
                        patientDC.DateDernierSoin = (DateTime?)cliMmodel.DateDernierSoin;
                    }
                }
            }

            return patientDC;
        }

        /// <summary>
        /// Converts the date to the stored day number and loads that day's AGENDA_M. Returns the
        /// first appointment matching room, exact start time, patient number and urgency as a new
        /// Appointement, or null when none matches. Urgent means Duree == 0 and non-urgent means
        /// Duree &gt; 0, so an entry with a negative Duree matches neither.
        /// </summary>
        public static Appointement Get(this AdvanceAgendaBaseModel agenda, DateTime appointement, byte roomFilter, bool urgence, uint nFiche)
        {
            OnlineLog.Info("AdvanceAgendaBaseModel.Get - Begin.");

            ushort cyvelixDays = InteropOWUtils_C.DateTimeToDay(appointement);

            object rowModel = agenda.GetBTRVRow(cyvelixDays);
            if (rowModel != null && rowModel is AGENDA_M)
            {
                AGENDA_M cyvelixAgenda = (AGENDA_M)rowModel;
                if (cyvelixAgenda.RDV != null && cyvelixAgenda.NbRDV > 0)
                {

                    var orig = cyvelixAgenda.RDV.FirstOrDefault(rdv => rdv.Fauteuil == roomFilter
                                                           && (DateTime)rdv.Hour == appointement
                                                           && rdv.Fiche == nFiche
                                                           && (urgence ? rdv.Duree == 0 : rdv.Duree > 0));

                    if (orig != null && orig.Hour != null && orig.Duration != null)
                    {
                        OnlineLog.Info("AdvanceAgendaBaseModel.Get - End.");
                        // PraticienId comes from the agenda model, not the record. EstUrgence is
                        // Duree <= 0, the complement of the non-urgent test, so the flag gives the
                        // same urgency bit when the key builders run on it.
                        return new Appointement
                        {
                            PraticienId = agenda.DoctorId,
                            Nom = orig.nom,
                            Prenom = orig.prenom,
                            DateRv = (DateTime)orig.Hour,
                            EndRv = (DateTime)orig.Hour + (TimeSpan)orig.Duration,
                            EstRappelSMS = orig.DelaiSms > 0 && orig.Fiche < 1,
                            FauteuilId = (int)orig.Fauteuil,
                            PatientId = (int?)orig.Fiche,
                            Telephone = orig.PhoneNumber,
                            Observation = orig.Remark,
                            EstUrgence = orig.Duree <= 0,
                            ColorCode = orig.Colors,
                            RdvStatusEncoded = (byte)orig.Flags
                        };
                    }
                }
            }

            OnlineLog.Warning($"AdvanceAgendaBaseModel.Get - End Unable to find an appointement for date : { appointement.ToString() }, room : { roomFilter }, urgence : { urgence }, patient: { nFiche }, agenda: { agenda.ConnectionPath }.");

            return null;
        }

        /// <summary>
        /// Unpacks a key with the layout of GenerateExternalId(Appointement): ticks from bit 49 up,
        /// urgency at bit 32, and room, doctor and patient through CyvelixFauteuilFromKey,
        /// CyvelixDoctorIdFromKey and CyvelixPatientIdFromKey. A key whose doctor is not this
        /// agenda's DoctorId gives null, so only that doctor's agenda answers. The cast to long
        /// throws OverflowException when the upper part exceeds the range of long.
        /// </summary>
        public static Appointement GetAppointement(this AdvanceAgendaBaseModel agenda, BigInteger key)
        {
            long ticks = (long)(key >> 49);

            byte fauteuil = key.CyvelixFauteuilFromKey();

            byte docId = key.CyvelixDoctorIdFromKey();

            byte isurgence = (byte)((key >> 32) & 0x01);

            uint nFiche = key.CyvelixPatientIdFromKey();

            // filter unknow docId
            if (docId != agenda.DoctorId)
            {
                return null;
            }

            // new DateTime(ticks) has Kind Unspecified; Get compares it with the stored hour by
            // ticks.
            DateTime dt = new DateTime(ticks);

            var app = agenda.Get(dt, fauteuil, (isurgence > 0) ? true : false, nFiche);

            if (app != null)
            {
                // ExterneId keeps the decimal text of the key. InsertAppointement and the
                // single-appointment item builder parse it back to recover the patient and room.
                app.ExterneId = key.ToString();
            }

            return app;
        }

        /// <summary>
        /// Decodes the key with GetCyvelixSmsKey, reads the SMS record it names and maps that
        /// record to a contract. Returns null when the key has no ticks or no SMSClient_M is found.
        /// Only the low 112 bits take part in the lookup, so the name block of a key without a
        /// patient number is ignored here.
        /// </summary>
        public static SmsDataContract GetSmsDataContract(this SMSBaseModel sms, BigInteger key)
        {

            SmsKey smsKey = key.GetCyvelixSmsKey();
            if (smsKey == null)
            {
                OnlineLog.Warning($"GetSmsDataContract - unable to get cyvelix sms Key from {key.ToString()}!");
                return null;
            }
            SmsDataContract c = null;

            object obj = sms.GetBTRVRow(smsKey);
            if (obj is SMSClient_M r)
            {
                c = new SmsDataContract
                {
                    PraticienId = (int)r.CabinetId,
                    FauteuilId = (int)r.Fauteuil,
                    CyvelixEncodedStatus = (byte)r.EtatSMS,
                    Rdv = (DateTime)InteropOWUtils_C.HourToDateTime(r.HeureRDV, InteropOWUtils_C.DayToDateTime(r.JourRDV))
                };

                if (c != null)
                {
                    // A patient number above 0 fills PatientId. Otherwise PatientId stays null and
                    // the names and phone stored on the SMS are used.
                    if (r.Fiche > 0)
                    {
                        c.PatientId = (int)r.Fiche;
                    }
                    else
                    {
                        c.PatientId = null;
                        c.PatientLastName = r.NomSansFiche;
                        c.PatientFirstName = r.PrenomSansFiche;
                        c.Telephone = r.NumTel;
                    }

                    // The send text is parsed under the current culture as local time and
                    // converted to UTC. If it does not parse, SendAt_utc keeps its default.
                    if (DateTime.TryParse(r.DateEnvoi + " " + r.HeureEnvoi, out DateTime myDateTime))
                    {
                        c.SendAt_utc = myDateTime.ToUniversalTime();
                    }

                    c.SmsExterneId = key.ToString();
                }
            }

            return c;
        }

        /// <summary>
        /// Get patient from primary key id.
        /// </summary>
        /// <returns>True if the key exist.</returns>
        public static bool ContainsPatient(this PatientBTRModel patients, uint key)
        {
            // Existence test only: any non-null record for the boxed uint key counts as found.
            object okey = key;

            var obj = patients.GetBTRVRow(okey);

            return obj != null;
        }

        /// <summary>
        /// Get rdv from primary key id.
        /// </summary>
        /// <returns>True if the key exist.</returns>
        public static bool Contains(this AgendaBaseModel agenda, DateTime appointement, byte roomFilter = 0, bool bUrgence = false, int nFiche = -1)
        {
            // Loads the day record for the date and looks for appointments starting at exactly
            // that time; with roomFilter 0, any such appointment is enough. With a room given,
            // urgent lookups also need Duree == 0 and the same patient number, while non-urgent
            // lookups need only Duree > 0 and ignore the patient. The default nFiche of -1 never
            // equals a uint Fiche, because both are widened to long.
            ushort cyvelixDays = InteropOWUtils_C.DateTimeToDay(appointement);

            object rowModel = agenda.GetBTRVRow(cyvelixDays);
            if (rowModel != null && rowModel is AGENDA_M)
            {
                AGENDA_M cyvelixAgenda = (AGENDA_M)rowModel;
                if (cyvelixAgenda.RDV != null)
                {
                    var rdvs = cyvelixAgenda.RDV.FindAll(rdv => rdv.Hour.Equals(appointement));

                    if (rdvs == null || rdvs.Count <= 0)
                    {
                        return false;
                    }

                    // Example: at 10:00 there is one appointment in room 1 with Duree 30 and one
                    // urgent appointment in room 2 for patient 7. Room 1 non-urgent gives true,
                    // room 2 urgent for patient 7 gives true, and room 2 urgent for patient 8
                    // gives false.
                    if (roomFilter != 0)
                    {
                        var orig = rdvs.FindAll(rdv => rdv.Fauteuil == roomFilter
                                                   && (bUrgence ? (rdv.Duree == 0 && rdv.Fiche == nFiche) : (rdv.Duree > 0)));

                        if (orig == null || orig.Count <= 0)
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Get rdv from primary key id.
        /// </summary>
        /// <returns>True if the key exist.</returns>
        public static bool ContainsAppoitement(this AdvanceAgendaBaseModel agenda, BigInteger key)
        {
            // Uses the same unpacking as GetAppointement, then a date-based existence test through
            // Contains. Because Contains ignores the patient for non-urgent lookups, a non-urgent
            // key matches any non-urgent appointment at that time and room.
            long ticks = (long)(key >> 49);

            byte fauteuil = key.CyvelixFauteuilFromKey();

            byte docId = key.CyvelixDoctorIdFromKey();

            byte isurgence = (byte)((key >> 32) & 0x01);

            uint nFiche = key.CyvelixPatientIdFromKey();

            bool bisurgence = (isurgence > 0);

            // filter unknow docId
            if (docId != agenda.DoctorId)
            {
                OnlineLog.Warning("ContainsAppoitement - checking in wrong agenda.");
                return false;
            }

            DateTime dt = new DateTime(ticks);

            OnlineLog.Info($"ContainsAppoitement - Date: { dt.ToString() }, Doctor: { docId }, Fauteuil: { fauteuil }, Urgence: { isurgence }, Patient:{ nFiche }");

            // Patient numbers up to int.MaxValue keep their value through the int cast, since
            // Contains widens the number again for the comparison.
            return agenda.Contains(dt, fauteuil, bisurgence, (int)nFiche);
        }

        /// <summary>
        /// Existence test for an SmsKey that has already been decoded.
        /// </summary>
        public static bool Contains(this SMSBaseModel sms, SmsKey key)
        {

            object obj = sms.GetBTRVRow(key);

            return obj != null;
        }

        public static bool ContainsSms(this SMSBaseModel sms, BigInteger key)
        {

            // Same decoding as GetCyvelixSmsKey, written inline. A key without ticks reports false
            // instead of returning null.
            long ticks = (long)(key & 0xFFFFFFFFFFFFFFFF);

            if (ticks == 0)
            {
                OnlineLog.Warning("ContainsSms - no ticks date.");
                return false;
            }

            SmsKey cyvelixSmsKey = new SmsKey();

            cyvelixSmsKey.Rdv = new DateTime(ticks);

            // Only the low byte of the cabinet is kept, as GenerateExternalId writes it with a
            // byte cast; a cabinet of 300 comes back as 44.
            cyvelixSmsKey.Cabinet = (ushort)((key >> 64) & 0xFF);

            cyvelixSmsKey.FauteuilId = (byte)((key >> 72) & 0xFF);

            cyvelixSmsKey.Fiche = (uint)((key >> 80) & 0xFFFFFFFF);

            OnlineLog.Info($"ContainsSms- Date: { cyvelixSmsKey.Rdv.ToString() }, Doctor: { cyvelixSmsKey.Cabinet }, Fauteuil: { cyvelixSmsKey.FauteuilId }, Patient:{ cyvelixSmsKey.Fiche }");

            return sms.Contains(cyvelixSmsKey);
        }

        /// <summary>
        /// Update patient
        /// </summary>
        /// <param name="patient">Patient data to update.</param>
        /// <returns>True if updated.</returns>
        public static bool UpdatePatient(this PatientBTRModel patients, PatientDataContract patient, object id)
        {
            // Builds new main and index parts from the contract alone, with the patient number
            // taken from id, and writes them with UpdateBTRVRow. Fields not assigned here are
            // passed with the defaults of fresh Cli_M and CliIndx_M objects. A contract flagged
            // IsDeleted deletes the record by id instead. id must be a boxed uint, or the unboxing
            // throws InvalidCastException.
            uint patientid = 0;

            CliIndx_M btrCliIndx = new CliIndx_M();

            Cli_M btrCliM = new Cli_M();

            patientid = (uint)id;

            btrCliM.etCiv = new EtCivil_M
            {
                numero = patientid,
                nom = patient.Nom,
                prenom = patient.Prenom,
                civil = patient.Civilite
            };

            btrCliM.DateNaissance = patient.DateNaissance;

            btrCliIndx.Patient = new EtCivEx_M
            {
                numero = patientid,
                nom = patient.Nom,
                prenom = patient.Prenom,
                civil = patient.Civilite
            };

            Cli_M btrCliMcli = btrCliM;
            btrCliMcli.IsSMS = (sbyte)(patient.EstRappelSMS ?? 0);

            btrCliM.telPers = patient.Telephone1;
            btrCliM.telProf = patient.Telephone2;
            btrCliIndx.NumTel1 = patient.Telephone1;
            btrCliIndx.NumTel2 = patient.Telephone2;
            btrCliIndx.NumTel3 = patient.Telephone3;

            // Written as 0x004F for true and 0x004E for false, the pair that GetPatientContract
            // reads back.
            btrCliM.planTrait = (sbyte)(patient.EstPlanTraitement ? 0x004F : 0x004E);
            // Each date is set only when the contract has one; otherwise the new object's default
            // remains.
            if (patient.DateDevis != null)
            {
                btrCliM.DateDevis = patient.DateDevis;
            }

            btrCliM.enTrait = (sbyte)(patient.EstEnCoursSoin ? 0x004F : 0x004E);
            if (patient.DateDernierSoin != null)
            {
                btrCliM.DateDernierSoin = patient.DateDernierSoin;
            }

            // Needed for ehc creation :
            btrCliM.cabinet = 1;

            var Client_M = new Client_M
            {
                cli = btrCliM,
                cliIndx = btrCliIndx,
            };

            if (!patient.IsDeleted)
            {
                return patients.UpdateBTRVRow(Client_M);
            }
            else
            {
                // Deletion goes through the generic DeleteBTRVRow with the id as given.
                return patients.DeleteBTRVRow(id);
            }
        }

        /// <summary>
        /// Finds the stored appointment through the key in id and rebuilds it as pastRdv. Then it
        /// either replaces that appointment with the contract's values or deletes it when IsDeleted
        /// is set. Returns false when the contract's doctor is not this agenda's, when id is
        /// neither byte[] nor BigInteger, or when the key matches nothing stored.
        /// </summary>
        public static bool UpdateAppointement(this AdvanceAgendaBaseModel agenda, Appointement rdv, object id)
        {
            // not managed by this instance.
            if (agenda.DoctorId != rdv.PraticienId)
            {
                return false;
            }

            BigInteger? intid = null;
            if (id is Byte[])
            {
                intid = new BigInteger(id as Byte[]);
            }
            else if (id is BigInteger)
            {
                intid = (BigInteger)id;
            }

            if (intid == null)
            {
                return false;
            }

            // filter unknowed operation.
            var storedAppointment = agenda.GetAppointement(intid.Value);

            RV_AGENDA_M pastRdv = null;

            if (storedAppointment != null)
            {
                // pastRdv turns what Get returned back into record form. Because Get's
                // EstRappelSMS requires Fiche < 1, a stored DelaiSms of 5 on an appointment with a
                // patient comes back here as DelaiSms 0.
                pastRdv = new RV_AGENDA_M
                {
                    nom = storedAppointment.Nom,
                    prenom = storedAppointment.Prenom,
                    Hour = storedAppointment.DateRv,
                    Duration = storedAppointment.EndRv - storedAppointment.DateRv,
                    DelaiSms = storedAppointment.EstRappelSMS ? (byte)1 : (byte)0,
                    Fauteuil = (sbyte)storedAppointment.FauteuilId,
                    Fiche = (uint)storedAppointment.PatientId,
                    PhoneNumber = storedAppointment.Telephone,
                    Remark = storedAppointment.Observation,

                    Colors = storedAppointment.ColorCode,
                    Flags = (sbyte)storedAppointment.RdvStatusEncoded
                };
            }
            else
            {
                // operation already done.
                return false;
            }

            bool bSuccess = false;

            // A null PatientId is written as Fiche 0. An
            // urgent request is written with a zero Duration.
            RV_AGENDA_M btrRdv = new RV_AGENDA_M
            {
                nom = rdv.Nom,
                prenom = rdv.Prenom,
                Hour = rdv.DateRv,
                Duration = (rdv.EstUrgence) ? new TimeSpan(0) : rdv.EndRv - rdv.DateRv,
                DelaiSms = rdv.EstRappelSMS ? (byte)1 : (byte)0,
                Fauteuil = (sbyte)rdv.FauteuilId,
                Fiche = (uint)(rdv.PatientId ?? 0),
                PhoneNumber = rdv.Telephone,
                Remark = rdv.Observation,

                Colors = rdv.ColorCode,
                Flags = (sbyte)rdv.RdvStatusEncoded
            };

            if (!rdv.IsDeleted)
            {
                bSuccess = agenda.UpdateAppointement(pastRdv, btrRdv);
            }
            else
            {
                bSuccess = agenda.DeleteAppointement(pastRdv);
            }

            return bSuccess;
        }

        /// <summary>
        /// Reads the SMS record named by the key in id, overwrites its fields from the contract and
        /// writes it back with UpdateBTRVRow. Returns false when the id cannot be converted or
        /// decoded, or when no record is found.
        /// </summary>
        public static bool UpdateSms(this SMSBaseModel smsCyvelixBase, SmsDataContract smsContract, object id)
        {
            BigInteger? intid = null;
            if (id is Byte[])
            {
                intid = new BigInteger(id as Byte[]);
            }
            else if (id is BigInteger)
            {
                intid = (BigInteger)id;
            }

            if (intid == null)
            {
                OnlineLog.Error("UpdateSms - Try to update an sms with id type unexpected.");
                return false;
            }

            SmsKey smsKey = intid.Value.GetCyvelixSmsKey();

            if (smsKey == null)
            {
                OnlineLog.Warning($"UpdateSms - Unable to get cyvelix sms Key for {intid.ToString()}!");
                return false;
            }

            object obj = smsCyvelixBase.GetBTRVRow(smsKey);

            if (obj == null)
            {
                OnlineLog.Warning($"UpdateSms - Unable to find a sms for {intid.ToString()}!");
                return false;
            }

            if (obj is SMSClient_M smsModel)
            {
                smsModel.CabinetId = (ushort)smsContract.PraticienId;
                smsModel.Fauteuil = (sbyte)smsContract.FauteuilId;
                smsModel.EtatSMS = (sbyte)smsContract.CyvelixEncodedStatus;
                // DateTime.MinValue marks an unset date, so a contract without Rdv keeps the
                // stored day and hour.
                if (smsContract.Rdv > DateTime.MinValue)
                {
                    smsModel.HeureRDV = InteropOWUtils_C.DateTimeToHour(smsContract.Rdv);
                }
                if (smsContract.Rdv > DateTime.MinValue)
                {
                    smsModel.JourRDV = InteropOWUtils_C.DateTimeToDay(smsContract.Rdv);
                }

                // A null PatientId is stored as Fiche 0, which makes
                // GenerateExternalId(SMSClient_M) add the name block to the record's key. The
                // stored names and phone change only in that case, and only for non-empty contract
                // text.
                smsModel.Fiche = (uint)((smsContract.PatientId.HasValue) ? smsContract.PatientId.Value : 0);

                if (!smsContract.PatientId.HasValue)
                {
                    if (!string.IsNullOrEmpty(smsContract.PatientLastName))
                    {
                        smsModel.NomSansFiche = smsContract.PatientLastName;
                    }
                    if (!string.IsNullOrEmpty(smsContract.PatientFirstName))
                    {
                        smsModel.PrenomSansFiche = smsContract.PatientFirstName;
                    }
                    if (!string.IsNullOrEmpty(smsContract.Telephone))
                    {
                        smsModel.NumTel = smsContract.Telephone;
                    }
                }

                // SendAt_utc goes out as local date and time text. The '/' in the pattern is
                // replaced by the current culture's date separator, and GetSmsDataContract parses
                // the text back under the current culture.
                smsModel.DateEnvoi = smsContract.SendAt_utc.ToLocalTime().ToString("dd/MM/yyyy");
                smsModel.HeureEnvoi = smsContract.SendAt_utc.ToLocalTime().ToString("HH:mm");

                return smsCyvelixBase.UpdateBTRVRow(smsModel);
            }

            return false;
        }

        /// <summary>
        /// Create patient
        /// </summary>
        /// <param name="patient">Patient data to add and secondly uptaded in output.</param>
        /// <returns>True if created.</returns>
        public static bool InsertPatient(this PatientBTRModel patients, ref PatientDataContract patient)
        {
            // Builds main and index parts from the contract with patient number 0, links them by a
            // shared random jwCheck and inserts them. InsertBTRVRow hands the assigned number back
            // through tmpid, and it becomes the contract's PatientId on success. Treatment flags
            // and dates follow the same rules as UpdatePatient.
            uint patientid = 0;

            // random value to create link beetween cli_m and cliIndx data.
            ushort jwcheck = (ushort)new Random().Next(1, 65535);


            CliIndx_M btrCliIndx = new CliIndx_M
            {
                Patient = new EtCivEx_M
                {
                    numero = patientid,
                    nom = patient.Nom,
                    prenom = patient.Prenom,
                    civil = patient.Civilite
                },
                // link cli_m and cliIndx
                jwCheck = jwcheck
            };

            Cli_M btrCliM = new Cli_M
            {
                etCiv = new EtCivil_M
                {
                    numero = patientid,
                    nom = patient.Nom,
                    prenom = patient.Prenom,
                    civil = patient.Civilite
                },

                DateNaissance = patient.DateNaissance,
                // link cli_m and cliIndx
                jwCheck = jwcheck
            };

            Cli_M btrCliMcli = btrCliM;
            btrCliMcli.IsSMS = (sbyte)(patient.EstRappelSMS ?? 0);
            btrCliM.telPers = patient.Telephone1;
            btrCliM.telProf = patient.Telephone2;
            btrCliIndx.NumTel1 = patient.Telephone1;
            btrCliIndx.NumTel2 = patient.Telephone2;
            btrCliIndx.NumTel3 = patient.Telephone3;

            btrCliM.planTrait = (sbyte)(patient.EstPlanTraitement ? 0x004F : 0x004E);
            if (patient.DateDevis != null)
            {
                btrCliM.DateDevis = patient.DateDevis;
            }
            btrCliM.enTrait = (sbyte)(patient.EstEnCoursSoin ? 0x004F : 0x004E);
            if (patient.DateDernierSoin != null)
            {
                btrCliM.DateDernierSoin = patient.DateDernierSoin;
            }

            // Needed for ehc creation :
            btrCliM.cabinet = 1;

            object tmpid = patientid;

            var Client_M = new Client_M
            {
                cli = btrCliM,
                cliIndx = btrCliIndx,
            };

            bool bRetVal = patients.InsertBTRVRow(Client_M, ref tmpid);

            // tmpid starts as boxed 0 and is read back only if the insert succeeded and left a
            // uint in it; otherwise PatientId is unchanged.
            if (bRetVal && tmpid is uint)
            {
                patient.PatientId = (int)(uint)tmpid;
            }

            return bRetVal;
        }

        /// <summary>
        /// Create appointement
        /// </summary>
        /// <param name="patient">contract rdv to add and secondly uptaded in output.</param>
        /// <returns>True if created.</returns>
        public static bool InsertAppointement(this AdvanceAgendaBaseModel agenda, ref Appointement rdv)
        {
            // not managed by this instance.
            if (agenda.DoctorId != rdv.PraticienId)
            {
                OnlineLog.Error("InsertAppointement - Try to insert a rdv inside wrong Cyvelix agenda");
                return false;
            }

            // deleted agenda.
            if (rdv.IsDeleted)
            {
                OnlineLog.Warning("InsertAppointement - Try to insert a deleted Web agenda appointement.");
                return false;
            }

            // no explicit link get from mobile, try extid.
            uint patientid = (uint)(rdv.PatientId ?? 0);
            // The external key is the decimal BigInteger text written by GetAppointement. Text
            // that does not parse leaves the patient number at 0.
            if (patientid == 0 && BigInteger.TryParse(rdv.ExterneId, out BigInteger k))
            {
                // get fiche from external device
                patientid = k.CyvelixPatientIdFromKey();
            }

            // no explicit fauteuil reload id from external key.
            byte fauteuilid = (byte)rdv.FauteuilId;
            // A room below 1 is likewise taken from the external key. Without a parseable key, the
            // cast value of FauteuilId stays.
            if (rdv.FauteuilId < 1 && BigInteger.TryParse(rdv.ExterneId, out BigInteger l))
            {
                // get fauteuil from external device
                fauteuilid = l.CyvelixFauteuilFromKey();
            }

            // The record starts at DateRv. An urgent contract gets a zero Duration, otherwise
            // EndRv minus DateRv. The SMS reminder becomes DelaiSms 1 or 0.
            RV_AGENDA_M rdvCyvelix = new RV_AGENDA_M
            {
                nom = rdv.Nom,
                prenom = rdv.Prenom,
                Hour = rdv.DateRv,
                Duration = (rdv.EstUrgence) ? new TimeSpan(0) : rdv.EndRv - rdv.DateRv,
                DelaiSms = rdv.EstRappelSMS ? (byte)1 : (byte)0,
                Fauteuil = (sbyte)fauteuilid,
                Fiche = patientid,
                PhoneNumber = rdv.Telephone,
                Remark = rdv.Observation,

                Colors = rdv.ColorCode,
                Flags = (sbyte)rdv.RdvStatusEncoded
            };

            // Contains applies the lookup rules: with a room given, an urgent contract needs an
            // urgent entry of the same patient, and a non-urgent contract needs any entry with
            // Duree above 0 at that time and room. Example: a non-urgent contract for 10:00 in
            // room 2, while an appointment with positive Duree already sits there, makes isUpdate
            // true.
            bool isUpdate = agenda.Contains((DateTime)rdvCyvelix.Hour, (byte)rdvCyvelix.Fauteuil, rdv.EstUrgence, (int)patientid);
            if (isUpdate)
            {
                rdvCyvelix.Duration = TimeSpan.Zero;  // Mark a duration to 0 ( really rare to finish at 0:00. only if start at this time and duration is 24H ) .

                // Return failed if found a duplicated rdv.
                if (agenda.Get((DateTime)rdvCyvelix.Hour, (byte)rdvCyvelix.Fauteuil, true, rdvCyvelix.Fiche) != null)
                {
                    return false;
                }
            }

            OnlineLog.Info($"InsertAppointement - {rdvCyvelix.Hour.ToString()}, {rdvCyvelix.Fauteuil}, {rdvCyvelix.Duration.ToString()}, {rdvCyvelix.Fiche}");

            // After a successful insert, EstUrgence is set from the written record's Duree, so a
            // contract moved to zero Duration above reports the urgency that was actually stored.
            if (agenda.InsertAppointement(rdvCyvelix, false))
            {
                // keep track of the urgence flag.
                rdv.EstUrgence = rdvCyvelix.Duree > 0 ? false : true;

                return true;
            }

            return false;
        }

        public static bool InsertSms(this SMSBaseModel sms, ref SmsDataContract contract)
        {
            // deleted agenda.
            if (contract.IsDeleted)
            {
                OnlineLog.Warning("InsertSms - Try to insert a deleted Web smsItem.");
                return false;
            }

            // A contract missing its cabinet, its date, or both names when PatientId is 0 is
            // completed from the key in SmsExterneId; cabinet, date, patient and room are all
            // overwritten from it. A null PatientId does not count as 0 here, because the lifted
            // comparison is false. Without external id text the insert is refused. Text that does
            // not parse as BigInteger leaves the contract as it is.
            if (contract.PraticienId == 0 || contract.Rdv == DateTime.MinValue || (contract.PatientId == 0 && string.IsNullOrWhiteSpace(contract.PatientLastName) && string.IsNullOrWhiteSpace(contract.PatientFirstName)))
            {
                if (!string.IsNullOrWhiteSpace(contract.SmsExterneId))
                {
                    if (BigInteger.TryParse(contract.SmsExterneId, out BigInteger k))
                    {
                        var ks = k.GetCyvelixSmsKey();
                        if (ks == null)
                        {
                            OnlineLog.Warning("InsertSms - Try to insert a corrupted Web smsItem.");
                            return false;
                        }
                        contract.PraticienId = (int)ks.Cabinet;
                        contract.Rdv = ks.Rdv;
                        contract.PatientId = (int?)ks.Fiche;
                        contract.FauteuilId = (int)ks.FauteuilId;
                    }
                }
                else
                {
                    OnlineLog.Warning("InsertSms - Try to insert a corrupted Web smsItem.");
                    return false;
                }
            }

            // Record fields come straight from the contract. Date and hour use the stored day and
            // hour numbers, and the send time is local text, as in UpdateSms.
            SMSClient_M item = new SMSClient_M
            {
                CabinetId = (ushort)contract.PraticienId,
                Fauteuil = (sbyte)contract.FauteuilId,
                Fiche = (uint)(contract.PatientId ?? 0),
                EtatSMS = (sbyte)contract.CyvelixEncodedStatus,
                HeureRDV = InteropOWUtils_C.DateTimeToHour(contract.Rdv),
                JourRDV = InteropOWUtils_C.DateTimeToDay(contract.Rdv),
                DateEnvoi = contract.SendAt_utc.ToLocalTime().ToString("dd/MM/yyyy"),
                HeureEnvoi = contract.SendAt_utc.ToLocalTime().ToString("HH:mm")
            };

            if (item == null)
            {
                OnlineLog.Error("InsertSms - Try to insert a Null SMSClient_M --> conversion problem.");
                return false;
            }

            // Names and phone are stored whenever they are non-blank, whether or not the SMS has a
            // patient number.
            if (!string.IsNullOrWhiteSpace(contract.PatientLastName))
            {
                item.NomSansFiche = contract.PatientLastName;
            }
            if (!string.IsNullOrWhiteSpace(contract.PatientFirstName))
            {
                item.PrenomSansFiche = contract.PatientFirstName;
            }
            if (!string.IsNullOrWhiteSpace(contract.Telephone))
            {
                item.NumTel = contract.Telephone;
            }

            OnlineLog.Info($"InsertSms - {item.HeureRDV}, {item.JourRDV}, {item.Fauteuil}, {item.Fiche}");
            // A fresh SMSClientM_CLE is passed by ref for InsertBTRVRow; its value is not read
            // afterwards.
            object key = new SMSClientM_CLE();

            return sms.InsertBTRVRow(item, ref key);
        }

        /// <summary>
        /// Delete appointement
        /// </summary>
        /// <param name="patient">id rdv to erase</param>
        /// <returns>True if deleted</returns>
        public static bool DeleteAppointement(this AdvanceAgendaBaseModel agenda, object id)
        {
            BigInteger? intid = null;
            if (id is Byte[])
            {
                intid = new BigInteger(id as Byte[]);
            }
            else if (id is BigInteger)
            {
                intid = (BigInteger)id;
            }

            if (intid == null)
            {
                return false;
            }

            var storedAppointment = agenda.GetAppointement(intid.Value);

            RV_AGENDA_M rdv = null;

            // A key that matches nothing stored, including one whose doctor byte is not this
            // agenda's, counts as already deleted and gives true.
            if (storedAppointment != null)
            {
                if (agenda.DoctorId != storedAppointment.PraticienId)
                {
                    return false;
                }

                // Unlike in UpdateAppointement, the record built here leaves Colors and Flags at
                // their defaults.
                rdv = new RV_AGENDA_M
                {
                    nom = storedAppointment.Nom,
                    prenom = storedAppointment.Prenom,
                    Hour = storedAppointment.DateRv,
                    Duration = storedAppointment.EndRv - storedAppointment.DateRv,
                    DelaiSms = storedAppointment.EstRappelSMS ? (byte)1 : (byte)0,
                    Fauteuil = (sbyte)storedAppointment.FauteuilId,
                    Fiche = (uint)storedAppointment.PatientId,
                    PhoneNumber = storedAppointment.Telephone,
                    Remark = storedAppointment.Observation
                };
            }
            else
            {
                return true;
            }

            return agenda.DeleteAppointement(rdv);
        }

        public static bool DeleteSms(this SMSBaseModel sms, object id)
        {
            BigInteger? intid = null;
            if (id is Byte[])
            {
                intid = new BigInteger(id as Byte[]);
            }
            else if (id is BigInteger)
            {
                intid = (BigInteger)id;
            }

            if (intid == null)
            {
                return false;
            }

            SmsKey smsKey = intid.Value.GetCyvelixSmsKey();

            if (smsKey == null)
            {
                OnlineLog.Warning($"DeleteSms - Unable to get cyvelix sms Key for {intid.ToString()}!");
                return false;
            }

            // The decoded key alone names the record; the name block of the id plays no part.
            return sms.DeleteBTRVRow(smsKey);
        }

        /// <summary>
        /// Packs the same layout as the agenda item ids: start ticks, room byte, doctor byte, one
        /// urgency bit and 32 bits of patient number. PraticienId.Value throws
        /// InvalidOperationException when no doctor is set, and a missing PatientId becomes 0. For
        /// patient numbers up to int.MaxValue, an appointment returned by Get gets the same key as
        /// the item built from its record.
        /// </summary>
        public static BigInteger GenerateExternalId(this Appointement app)
        {
            BigInteger id =
                (((new BigInteger(app.DateRv.Ticks)                          // ticks.
                << 8 | (byte)app.FauteuilId)                                 // add room.
                << 8 | (byte)app.PraticienId.Value)                          // add doc.
                << 1 | (app.EstUrgence ? 1 : 0))                             // add isUrgence
                << 32 | (app.PatientId.HasValue ? app.PatientId.Value : 0);  // add patient id

            return id;
        }

        public static BigInteger GenerateExternalId(this SmsDataContract sms)
        {
            // Bit layout from high to low: a 160-bit name block, then patient id (32 bits), room
            // (8), cabinet (8) and appointment ticks (64). The name block is present only when
            // there is no patient id. Example: patient 42, room 2, cabinet 1, ticks T gives
            // 42·2^80 + 2·2^72 + 2^64 + T. GetCyvelixSmsKey reads the fields back at bits 64, 72
            // and 80.
            BigInteger id = 0;
            // A null or zero PatientId both add the name block. The last name is encoded into the
            // 20-byte buffer and held in id. The first name is then written over the start of that
            // same buffer, so after the shift the upper block holds the last name and the lower
            // 160 bits hold the buffer with the first name laid over it. ASCIIEncoding turns
            // non-ASCII characters into '?', so every byte stays below 0x80 and both values are
            // non-negative.
            if (!sms.PatientId.HasValue || (sms.PatientId.Value == 0))
            {
                Encoding encoding = new ASCIIEncoding();

                byte[] nameAndFirstname = new byte[20];
                if (!string.IsNullOrEmpty(sms.PatientLastName))
                {
                    encoding.GetBytes(sms.PatientLastName, 0, Math.Min(sms.PatientLastName.Length, 20), nameAndFirstname, 0);
                    id = new BigInteger(nameAndFirstname);
                }

                if (!string.IsNullOrEmpty(sms.PatientFirstName))
                {
                    encoding.GetBytes(sms.PatientFirstName, 0, Math.Min(sms.PatientFirstName.Length, 20), nameAndFirstname, 0);
                }

                // shift left to write other variables.
                id <<= 160;

                // write fristname and lastname
                id |= new BigInteger(nameAndFirstname);
            }

            // shift left to add patient id
            id <<= 32;

            // add patient id.
            id |= (sms.PatientId.HasValue ? sms.PatientId.Value : 0);

            // add fauteuil
            id <<= 8;
            // Room and cabinet keep only their low byte; for example, a FauteuilId of 258 is
            // stored as 2.
            id |= (byte)sms.FauteuilId;

            // add cabinet
            id <<= 8;
            id |= (byte)sms.PraticienId;

            // add rdv date
            id <<= 64;
            // Ticks fill the low 64 bits, the part GetCyvelixSmsKey reads first and rejects when
            // it is 0.
            id |= sms.Rdv.Ticks;

            return id;
        }

        public static BigInteger GenerateExternalId(this SMSClient_M sms)
        {
            BigInteger id = 0;
            // Builds the same layout from a stored record. Fiche 0 selects the name block, with
            // NomSansFiche and PrenomSansFiche overlaid the same way, and the date comes from
            // JourRDV and HeureRDV.
            if (sms.Fiche == 0)
            {
                Encoding encoding = new ASCIIEncoding();

                byte[] nameAndFirstname = new byte[20];
                if (!string.IsNullOrEmpty(sms.NomSansFiche))
                {
                    encoding.GetBytes(sms.NomSansFiche, 0, Math.Min(sms.NomSansFiche.Length, 20), nameAndFirstname, 0);
                    id = new BigInteger(nameAndFirstname);
                }

                if (!string.IsNullOrEmpty(sms.PrenomSansFiche))
                {
                    encoding.GetBytes(sms.PrenomSansFiche, 0, Math.Min(sms.PrenomSansFiche.Length, 20), nameAndFirstname, 0);
                }

                // shift left to write other variables.
                id <<= 160;

                // write fristname and lastname
                id |= new BigInteger(nameAndFirstname);
            }
            // shift left to add patient id
            id <<= 32;

            // add patient id.
            id |= sms.Fiche;

            // add fauteuil
            id <<= 8;
            id |= sms.Fauteuil;

            // add cabinet
            id <<= 8;
            id |= (byte)sms.CabinetId;

            // add rdv date
            DateTime myjulieTime = (DateTime)InteropOWUtils_C.HourToDateTime(sms.HeureRDV, InteropOWUtils_C.DayToDateTime(sms.JourRDV));
            id <<= 64;
            // The ticks are OR-ed as ulong. Valid DateTime ticks never reach the sign bit, so the
            // result equals the long OR used for contracts.
            id |= (ulong)myjulieTime.Ticks;

            return id;
        }

        /// <summary>
        /// Reads back the low 112 bits of an SMS key: ticks in bits 0–63, cabinet in 64–71, room in
        /// 72–79 and patient in 80–111. Higher bits, such as the name block, are ignored. Example:
        /// 42·2^80 + 2·2^72 + 2^64 + T yields Rdv from T, cabinet 1, room 2 and patient 42.
        /// </summary>
        public static SmsKey GetCyvelixSmsKey(this BigInteger key)
        {
            // The value is masked to 64 bits, so a value of 2^63 or more makes the long conversion
            // throw OverflowException; valid DateTime ticks stay below that.
            long ticks = (long)(key & 0xFFFFFFFFFFFFFFFF);

            if (ticks == 0)
            {
                OnlineLog.Warning("GetCyvelixSmsKey - no ticks date in key.");
                return null;
            }

            SmsKey cyvelixSmsKey = new SmsKey
            {
                Rdv = new DateTime(ticks)
            };

            cyvelixSmsKey.Cabinet = (ushort)((key >> 64) & 0xFF);

            cyvelixSmsKey.FauteuilId = (byte)((key >> 72) & 0xFF);

            cyvelixSmsKey.Fiche = (uint)((key >> 80) & 0xFFFFFFFF);

            return cyvelixSmsKey;
        }

        #endregion Btrv extensions
    }
}
