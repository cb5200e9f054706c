/*
 * Gives a sync client access to the SMS reminder items of the session's cabinet: a change anchor,
 * a list of changes since an anchor, insert, update, soft delete, lookup by external id and fetch
 * by id. Every public method first calls InitCabFromToken and then needs _session and its
 * CabinetPrat; without them it returns null, false or -1 and touches nothing. Each call opens and
 * disposes its own TorleZaContext and limits every query to the cabinet's CabinetId. GetAnchor
 * produces the tick bytes that GetItemChanges decodes. Insert links a new item to a matching
 * appointment through SmsReminderId, and Update and Get follow that link back.
 */
using TorleZa.JaDAL;
using TorleZa.JaModel;
using JaSyncProviderServices.Contract.Data;
using TorleZa.JaUtils;
using JaSyncProviderServices.Extensions;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;

namespace JaSyncProviderServices
{
    public class SMSDataProviderService : CabinetBase, ISMSDataProvider
    {
        /// <summary>
        /// Takes the latest DateUpdated and the latest DateCreated among the cabinet's items and
        /// returns the larger one as the 8 bytes of its Ticks, using BitConverter's platform byte
        /// order, which ToInt64 in GetItemChanges reads back. Returns null when there is no session
        /// or cabinet, or when both maxima are null, for example for a cabinet with no items.
        /// </summary>
        public byte[] GetAnchor()
        {
            InitCabFromToken();

            Cabinet cab = null;
            if ((_session != null) && ((cab = _session.CabinetPrat) != null))
            {
                using (var ctx = new TorleZaContext())
                {
                    // EF6 CommandTimeout is in seconds; it applies to the two ordering queries
                    // below, which each scan all of the cabinet's items.
                    ctx.Database.CommandTimeout = 160;
                    var smsRequest = ctx.SmsItems.Where(a => a.CabinetId == cab.CabinetId);
                    DateTime? maxUpdated = smsRequest.OrderByDescending(a => a.DateUpdated).Select(a => a.DateUpdated).FirstOrDefault();
                    DateTime? maxNew = smsRequest.OrderByDescending(a => a.DateCreated).Select(a => a.DateCreated).FirstOrDefault();
                    // Example: latest update at 100 ticks and latest creation at 120 ticks gives
                    // an anchor of 120.
                    if ((maxUpdated != null) && (maxNew != null))
                        return BitConverter.GetBytes(Math.Max(maxUpdated.Value.Ticks, maxNew.Value.Ticks));
                    else if (maxUpdated != null)
                        return BitConverter.GetBytes(maxUpdated.Value.Ticks);
                    else if (maxNew != null)
                        return BitConverter.GetBytes(maxNew.Value.Ticks);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null, not an empty list, when there is no session or cabinet. Soft-deleted items
        /// are not filtered out, so deletions made by Delete are also reported as changes.
        /// </summary>
        public List<SmsDataContract> GetItemChanges(byte[] anchor)
        {
            InitCabFromToken();

            List<SmsDataContract> changes = null;
            Cabinet cab = null;
            if ((_session != null) && ((cab = _session.CabinetPrat) != null))
            {
                using (var ctx = new TorleZaContext())
                {

                    if (anchor == null)
                    {
                        // A null anchor means a full sync: every item of the cabinet. ToList runs
                        // first so that the explicit SmsItem-to-contract conversion runs in memory
                        // rather than inside the query.
                        changes = ctx.SmsItems.Where(p => p.CabinetId == cab.CabinetId).ToList().ConvertAll<SmsDataContract>(x => (SmsDataContract)x);
                    }
                    else
                    {
                        // The anchor must hold at least 8 bytes, or ToInt64 throws. The resulting
                        // DateTime has Kind Unspecified.
                        long lastAnchor = BitConverter.ToInt64(anchor, 0);
                        DateTime dAnchor = new DateTime(lastAnchor);

                        // The comparisons are strict, so an item whose time equals the anchor, the
                        // newest one when GetAnchor produced it, is not sent again. In the SQL
                        // translation a null DateUpdated makes its comparison unknown, so only
                        // DateCreated decides for such rows.
                        changes = ctx.SmsItems.Where(sms => sms.CabinetId == cab.CabinetId &&
                                                        (dAnchor < sms.DateUpdated.Value || dAnchor < sms.DateCreated)).ToList().ConvertAll<SmsDataContract>(x => (SmsDataContract)x);
                    }
                }
            }
            return changes;
        }

        /// <summary>
        /// Add an sms item from External Source
        /// </summary>
        public SmsDataContract Insert(SmsDataContract dataToInsert)
        {
            InitCabFromToken();

            SmsDataContract newSmsContract = null;
            Cabinet cab = null;
            if ((_session != null) && ((cab = _session.CabinetPrat) != null) &&
                _session.UserGuid != null && _session.UserGuid != Guid.Empty)
            {
                // Besides a session and cabinet, Insert needs a non-empty UserGuid. The item is
                // saved only when a praticien is found and a matching appointment exists that has
                // no reminder yet. In every other case nothing is written and null is returned.
                dataToInsert.CabinetId = cab.CabinetId;
                dataToInsert.DateCreated = DateTime.Now;
                dataToInsert.UserIdCreated = _session.UserGuid;

                using (var ctx = new TorleZaContext())
                {
                    Patient pat = null;

                    // The incoming PatientId is an external number matched as text against
                    // PatientIdExterne, so 42 looks for "42". A null or zero id skips the lookup.
                    if ((dataToInsert.PatientId != null) && (dataToInsert.PatientId != 0))
                        pat = ctx.Patients.Where(p => p.CabinetId == cab.CabinetId).FirstOrDefault(p => p.PatientIdExterne == dataToInsert.PatientId.ToString());

                    Praticien prat = null;
                    // The incoming PraticienId is the cabinet-level IndexPraticienCabinet, not the
                    // database key. Deleted praticiens are not matched.
                    if (dataToInsert.PraticienId > 0)
                        prat = ctx.Praticiens.Where(p => p.CabinetId == cab.CabinetId && !p.IsDeleted).Include(p => p.Fauteuils).FirstOrDefault(p => p.IndexPraticienCabinet == dataToInsert.PraticienId);


                    // From here on the contract holds internal keys; -1 marks "not found", and the
                    // appointment query below compares against these values.
                    if (pat != null)
                        dataToInsert.PatientId = pat.PatientId;
                    else
                        dataToInsert.PatientId = -1;

                    if (prat != null)
                        dataToInsert.PraticienId = prat.PraticienId;
                    else
                        dataToInsert.PraticienId = -1;

                    if (prat != null)
                    {
                        // Only the first configuration for the praticien is used. Without one, the
                        // 24-hour default stays.
                        SmsConfiguration smsConfing = ctx.SmsConfigurations.FirstOrDefault(sc => sc.PraticienId == prat.PraticienId);
                        // Default delay is 24 hours, so SendAt_utc is the appointment time in UTC
                        // minus 24 hours.
                        int reminderHour = 24;
                        if (smsConfing != null)
                            reminderHour = smsConfing.ReminderDelay_hour;

                        // Example: an appointment at 10:00 UTC with ReminderDelay_hour 48 gives
                        // SendAt_utc at 10:00 UTC two days earlier.
                        dataToInsert.SendAt_utc = dataToInsert.Rdv.ToUniversalTime().AddHours(-reminderHour);
                        // we add the new item that has just been recieved
                        SmsItem itemToInsert = dataToInsert;
                        itemToInsert.EntityState = JaEntityState.Added;// pour cascade

                        // Appointments are matched on an exact equality of DateRv with this UTC
                        // value, so a difference of any amount means no match.
                        DateTime univTime = dataToInsert.Rdv.ToUniversalTime();

                        // Try to find Rdv just after SmsItem creation
                        RdvEvenement rdv = ctx.RdvEvenements.Where(r => r.CabinetId == cab.CabinetId && !r.IsDeleted
                            && (r.DateRv == univTime
                            && r.PraticienId == dataToInsert.PraticienId
                            && (r.PatientId == dataToInsert.PatientId
                              || (r.PatientId == null && string.Compare(r.Nom, dataToInsert.PatientLastName, true) == 0 && string.Compare(r.Prenom, dataToInsert.PatientFirstName, true) == 0)))).Include(r => r.Fauteuil).FirstOrDefault();

                        // No appointment, or one that already has a reminder, leaves
                        // newSmsContract null and saves nothing.
                        if (rdv != null)
                        {
                            if (rdv.SmsReminderId == null)
                            {
                                dataToInsert.FauteuilId = rdv.FauteuilId;
                                Fauteuil fauteuil = rdv.Fauteuil;

                                var itemInserted = ctx.SmsItems.Add(itemToInsert);
                                // This first save generates SmsItemId, which must exist before it
                                // is written into rdv.SmsReminderId below.
                                ctx.SaveChanges();

                                newSmsContract = itemInserted;
                                rdv.SmsReminderId = itemInserted.SmsItemId;
                                // The appointment is flagged for SMS reminder unless the item is
                                // already cancelled by either side or confirmed.
                                rdv.EstRappelSMS = itemInserted.Status != ESmsStatus.cancel_Cabinet &&
                                                   itemInserted.Status != ESmsStatus.cancel_Patient &&
                                                   itemInserted.Status != ESmsStatus.confirmed;
                                rdv.Telephone = dataToInsert.Telephone;
                                rdv.DateUpdated = System.DateTime.Now.ToUniversalTime();
                                rdv.SmsItems.Add(itemInserted);
                                // This second save stores the appointment's link to the item, its
                                // phone number and its update time.
                                ctx.SaveChanges();

                                // We now fill the contract so that Caller gets the info of what are inserted
                                int parPatientExterneId = 0;
                                if ((pat != null) && (pat.PatientIdExterne != null))
                                    Int32.TryParse(pat.PatientIdExterne, out parPatientExterneId);

                                // The caller gets the external patient id back, or 0 when there is
                                // no patient or PatientIdExterne is not an integer, for example
                                // "A12".
                                newSmsContract.PatientId = parPatientExterneId;

                                newSmsContract.PatientFirstName = pat != null ? pat.Prenom : rdv.Prenom;
                                newSmsContract.PatientLastName = pat != null ? pat.Nom : rdv.Nom;
                                // The chair is reported by its per-praticien index, mirroring how
                                // the praticien is identified on input.
                                newSmsContract.FauteuilId = fauteuil.IndexFauteuilPerPraticienId;
                                newSmsContract.Telephone = rdv.Telephone;
                                newSmsContract.Rdv = rdv.DateRv;
                            }
                        }
                    }
                }
            }
            else
            {
                // Debug.Assert only runs in Debug builds, and there the second assert always fails
                // on this path; in Release both are removed and the method returns null.
                Debug.Assert(cab != null, "The cabinet was null when _session is not");
                Debug.Assert(false, "Find out why");
            }
            return newSmsContract;
        }

        public bool Update(int nId, SmsDataContract withDataContract)
        {
            // Needs a session, a cabinet and a non-empty UserGuid. Returns true once the changes
            // are saved.
            InitCabFromToken();

            Cabinet cab = null;
            if ((_session != null) && ((cab = _session.CabinetPrat) != null) &&
                _session.UserGuid != Guid.Empty)
            {
                SmsItem itemToUpdate = null;
                using (var ctx = new TorleZaContext())
                {
                    // An id not found in the current cabinet gives null here and the call
                    // returns false.
                    itemToUpdate = ctx.SmsItems.Where(sms => sms.CabinetId == cab.CabinetId).FirstOrDefault(sms => sms.SmsItemId == nId);
                    if (itemToUpdate == null)
                        return false;
                    itemToUpdate.SmsExterneId = withDataContract.SmsExterneId;
                    // The status is decoded from the contract's encoded code by the
                    // FromCyvelixStatusCode extension.
                    itemToUpdate.Status = withDataContract.CyvelixEncodedStatus.FromCyvelixStatusCode();
                    itemToUpdate.DelayBeforeEvent_hour = withDataContract.DelayBeforeEvent_hour;
                    itemToUpdate.SendAt_utc = withDataContract.SendAt_utc;
                    // A positive PatientId marks a reminder for an appointment; a null, zero or
                    // negative one such as -1 marks an informational SMS.
                    itemToUpdate.Nature = ((withDataContract.PatientId != null) && (withDataContract.PatientId > 0)) ? ESmsNature.ReminderRdv : ESmsNature.Informational;

                    //Update Rdv if present
                    RdvEvenement rdv = ctx.RdvEvenements.Where(r => r.CabinetId == cab.CabinetId && !r.IsDeleted && r.SmsReminderId == itemToUpdate.SmsItemId).FirstOrDefault();
                    if (rdv != null)
                    {
                        rdv.EstRappelSMS = itemToUpdate.Status != ESmsStatus.cancel_Cabinet &&
                                                                   itemToUpdate.Status != ESmsStatus.cancel_Patient &&
                                                                   itemToUpdate.Status != ESmsStatus.confirmed;
                        // A cancelled or confirmed status unlinks the appointment, so later Update
                        // or Get calls for this item no longer find it.
                        if (rdv.EstRappelSMS == false)
                            rdv.SmsReminderId = null;
                        rdv.DateUpdated = System.DateTime.Now.ToUniversalTime();
                    }

                    // One save commits the item and the appointment together.
                    ctx.SaveChanges();
                    return true;
                }
            }
            else
            {
                Debug.Assert(cab != null, "The cabinet was null when _session is not");
                Debug.Assert(false, "Find out why");
            }
            return false;
        }

        /// <summary>
        /// return if sms external id already known
        /// </summary>
        public bool Contains(string strExternalID, out int Id)
        {
            // Returns true with the item's SmsItemId when the external id is known in the cabinet,
            // otherwise false with Id set to -1.
            InitCabFromToken();

            Cabinet cab = null;
            if ((_session != null) && ((cab = _session.CabinetPrat) != null))
            {
                using (var ctx = new TorleZaContext())
                {
                    var request = ctx.SmsItems.Where(sms => sms.CabinetId == cab.CabinetId);
                    if (request != null)
                    {
                        // A non-deleted item is preferred; when only a soft-deleted one has this
                        // external id, it is still reported as known.
                        SmsItem sms = request.FirstOrDefault(s => s.SmsExterneId == strExternalID && s.IsDeleted == false);
                        if (sms == null)
                            sms = request.FirstOrDefault(s => s.SmsExterneId == strExternalID);
                        if (sms != null)
                        {
                            Id = sms.SmsItemId;
                            return true;
                        }
                    }
                }
            }

            Id = -1;
            return false;
        }

        /// <summary>
        /// Get SmsContract with Id
        /// </summary>
        public SmsDataContract Get(int Id)
        {
            // Returns null when there is no session or cabinet, or when the id does not belong to
            // the cabinet.
            InitCabFromToken();

            Cabinet cab = null;
            SmsDataContract smsContract = null;
            if ((_session != null) && ((cab = _session.CabinetPrat) != null))
            {
                using (var ctx = new TorleZaContext())
                {
                    smsContract = ctx.SmsItems.Where(sms => sms.CabinetId == cab.CabinetId).FirstOrDefault(sms => sms.SmsItemId == Id);

                    //Get Rdv if present
                    if (smsContract != null)
                    {
                        // Unlike Update, this lookup does not skip deleted appointments.
                        RdvEvenement rdv = ctx.RdvEvenements.Where(r => r.CabinetId == cab.CabinetId && r.SmsReminderId == smsContract.SmsItemId)
                           .Include(r => r.Fauteuil).Include(r => r.Praticien).Include(r => r.Patient).FirstOrDefault();
                        if (rdv != null)
                        {
                            // DateRv is stored in UTC and is returned in local time, the reverse
                            // of the conversion in Insert.
                            smsContract.Rdv = rdv.DateRv.ToLocalTime();
                            smsContract.FauteuilId = rdv.Fauteuil.IndexFauteuilPerPraticienId;
                            // Internal keys are replaced by the cabinet-level indexes, as on input
                            // to Insert.
                            smsContract.PraticienId = rdv.Praticien.IndexPraticienCabinet;
                            //ExternalParId
                            int parPatientExterneId = 0;
                            // When the appointment's patient has an integer external id, it
                            // replaces the stored PatientId; otherwise the stored value, possibly
                            // -1 from Insert, is kept.
                            if ((rdv.Patient != null) && Int32.TryParse(rdv.Patient.PatientIdExterne, out parPatientExterneId))
                                smsContract.PatientId = parPatientExterneId;

                            // The appointment's names are copied only when there is no patient id
                            // at all.
                            if (smsContract.PatientId == null)
                            {
                                smsContract.PatientLastName = rdv.Nom;
                                smsContract.PatientFirstName = rdv.Prenom;
                            }

                            smsContract.Telephone = rdv.Telephone;
                        }
                    }
                }
            }

            return smsContract;
        }

        /// <summary>
        /// Delete an sms item from its Id
        /// </summary>
        public bool Delete(int nId)
        {
            // Soft delete: the row stays, and only IsDeleted, DateUpdated and UserIdUpdated
            // change. The newer DateUpdated lets GetItemChanges report the deletion. Needs a
            // session User as well as a cabinet.
            InitCabFromToken();

            Cabinet cab = null;
            User user = null;
            if ((_session != null) && ((cab = _session.CabinetPrat) != null))
            {
                if ((user = _session.User) != null)
                {
                    using (var ctx = new TorleZaContext())
                    {
                        SmsItem smsToUpdate = ctx.SmsItems.Where(sms => sms.CabinetId == cab.CabinetId).FirstOrDefault(sms => sms.SmsItemId == nId);
                        if (smsToUpdate == null)
                            return false;
                        smsToUpdate.IsDeleted = true;
                        smsToUpdate.DateUpdated = System.DateTime.Now.ToUniversalTime();
                        smsToUpdate.UserIdUpdated = user.UserGuid;
                        ctx.SaveChanges();
                        return true;
                    }
                }
            }
            return false;
        }

        public string GetModelType()
        {
            // Returns the full type name of SmsDataContract, including its namespace.
            return typeof(SmsDataContract).ToString();
        }
    }
}
