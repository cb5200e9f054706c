/*
 * Serves one cabinet's appointments (RdvEvenement rows) to a sync client as Appointement objects.
 * It computes a change anchor, lists appointments changed since an anchor, and inserts, updates,
 * soft-deletes, fetches and finds appointments by external id. Every public data method calls
 * InitCabFromToken before reading _session, then scopes each query by the session cabinet's
 * CabinetId inside its own short-lived TorleZaContext. Incoming practitioner indexes,
 * per-practitioner chair (fauteuil) indexes and external patient ids are mapped to store keys
 * before anything is written. An anchor is the 8 bytes of a DateTime tick count from BitConverter,
 * and GetInternalChanges reads it back the same way.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using JaSyncProviderServices.Contract;
using System.ServiceModel;
using JaSyncProviderServices.Contract.Data;
using JaSyncProviderServices.Extensions;
using JaUtils;
using JaSyncProviderServices.Helpers;
using System.Windows.Media;
using Cyvelix.Core.Diagnostic;
using Cyvelix.Core.Extensions;
using TorleZa.JaModel;
using TorleZa.JaDAL;
using WcfCore.Helpers;
using System.Data.Entity;

namespace JaSyncProviderServices
{
    /// <summary>
    /// Implements IAppointementDataProvider on top of CabinetBase, which supplies InitCabFromToken
    /// and the _session holding the cabinet, its guid and the acting user guid.
    /// </summary>
    public class RDVDataProviderService : CabinetBase, IAppointementDataProvider
    {
        /// <summary>
        /// Returns null when there is no session or when the per-cabinet log file is absent, so
        /// that file acts as an on/off switch. Every caller uses ?. and logs nothing in that case.
        /// </summary>
        ILogManager ServiceLogger
        {
            get
            {
                if (_session == null)
                    return null;
                // The path is the common application data folder plus a fixed subfolder, with the
                // cabinet guid added to the file name.
                string fileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Cyvelix Software\WebAgendaSyncProvider\RDVDataProviderService" + _session.CabinetGuid.ToString() + ".log";
                if (System.IO.File.Exists(fileName))
                {
                    // Builds a new LogManager on every access, writing to the base name followed
                    // by the current time to the second. Calls made in different seconds therefore
                    // write to different files.
                    return new Cyvelix.Core.Diagnostic.LogManager(fileName + DateTime.Now.ToString("yyyy-MM-dd HH mm ss"));
                }

                return null;
            }
        }

        /// <summary>
        /// The anchor is the later of the newest DateUpdated and the newest DateCreated among the
        /// cabinet's non-all-day events, as ticks. For example, newest update ticks 500 and newest
        /// creation ticks 480 give BitConverter.GetBytes(500).
        /// </summary>
        public byte[] GetAnchor()
        {
            InitCabFromToken();

            Cabinet cab = null;
            if (_session != null && ((cab = _session.CabinetPrat) != null))
            {
                using (TorleZaContext context = new TorleZaContext())
                {
                    // Database.CommandTimeout is in seconds, so each query here may run for up to
                    // 160 seconds.
                    context.Database.CommandTimeout = 160;
                    // The query is only composed here; each of the two FirstOrDefault calls below
                    // runs its own round trip against it.
                    var queryCabinetEvents = context.RdvEvenements.Where(a => a.CabinetId == cab.CabinetId && !a.EstAllDay);
                    DateTime? dDateRdvMaju = queryCabinetEvents.OrderByDescending(a => a.DateUpdated).Select(a => a.DateUpdated).FirstOrDefault();
                    DateTime? dDateRdvMaci = queryCabinetEvents.OrderByDescending(a => a.DateCreated).Select(a => a.DateCreated).FirstOrDefault();

                    // Falls through to the current UTC time when neither date is found or the
                    // session check fails.
                    if (dDateRdvMaju.HasValue && dDateRdvMaci.HasValue)
                        return BitConverter.GetBytes((dDateRdvMaju.Value.Ticks > dDateRdvMaci.Value.Ticks) ? dDateRdvMaju.Value.Ticks : dDateRdvMaci.Value.Ticks);
                    else if(dDateRdvMaju.HasValue)
                        return BitConverter.GetBytes(dDateRdvMaju.Value.Ticks);
                    else if(dDateRdvMaci.HasValue)
                        return BitConverter.GetBytes(dDateRdvMaci.Value.Ticks);
                }
            }
            else
                ServiceLogger?.Warning("RDVDataProviderService.GetAnchor - session cabinet error!");

            return BitConverter.GetBytes(DateTime.UtcNow.Ticks);
        }

        /// <summary>
        /// A negative filter falls back to the cabinet-wide GetAnchor, including its UtcNow
        /// fallback. A non-negative filter matches the cabinet-local
        /// Praticien.IndexPraticienCabinet, not PraticienId, and returns null instead when nothing
        /// is found.
        /// </summary>
        public byte[] GetAppointementAnchor(int nDoctorFilter = -1)
        {
            if (nDoctorFilter < 0)
                return GetAnchor();
            
            InitCabFromToken();
            Cabinet cab = null;
            if (_session != null && ((cab = _session.CabinetPrat) != null))
            {
                using (TorleZaContext context = new TorleZaContext())
                {
                    context.Database.CommandTimeout = 160;
                    var queryCabinetEvents = context.RdvEvenements.Where(a => a.CabinetId == cab.CabinetId && !a.EstAllDay).Include(a => a.Praticien).Where(a => a.Praticien.IndexPraticienCabinet == nDoctorFilter);
                    // Null dates are filtered out explicitly before ordering, so FirstOrDefault
                    // yields a real date or null only when none exist.
                    DateTime? dDateRdvMaju = queryCabinetEvents.Where(a => a.DateUpdated != null).OrderByDescending(a => a.DateUpdated).Select(a => a.DateUpdated).FirstOrDefault();
                    DateTime? dDateRdvMaci = queryCabinetEvents.Where(a => a.DateCreated != null).OrderByDescending(a => a.DateCreated).Select(a => a.DateCreated).FirstOrDefault();

                    if (dDateRdvMaju.HasValue && dDateRdvMaci.HasValue)
                        return BitConverter.GetBytes((dDateRdvMaju.Value.Ticks > dDateRdvMaci.Value.Ticks) ? dDateRdvMaju.Value.Ticks : dDateRdvMaci.Value.Ticks);
                    else if(dDateRdvMaju.HasValue)
                        return BitConverter.GetBytes(dDateRdvMaju.Value.Ticks);
                    else if(dDateRdvMaci.HasValue)
                        return BitConverter.GetBytes(dDateRdvMaci.Value.Ticks);
                }
            }
            else
                ServiceLogger?.Warning("RDVDataProviderService.GetAppointementAnchor - session cabinet error!");

            return null;
        }

        /// <summary>
        /// Public entry for a practitioner-filtered change list; -1 means all practitioners.
        /// </summary>
        public List<Appointement> GetAppointementChange(byte[] anchor, int nDoctorFilter = -1)
        {
            return GetInternalChanges(anchor, nDoctorFilter);
        }

        /// <summary>
        /// With a readable anchor, returns events created or updated strictly after it. With a null
        /// anchor, or one whose ticks do not form a valid DateTime, returns every non-all-day event
        /// of the cabinet. Soft-deleted rows are not excluded, so a deletion shows up as a change.
        /// The result is never null.
        /// </summary>
        private List<Appointement> GetInternalChanges(byte[] anchor, int nDoctorFilter)
        {
            InitCabFromToken();

            List<Appointement> aAppointements = null;
            Cabinet cab = null;
            if (_session != null && ((cab = _session.CabinetPrat) != null))
            {
                // le nDoctorFilter permet de limiter la recherche aux seuls rdv d'un praticien spécifique
                using (TorleZaContext context = new TorleZaContext())
                {
                    if (anchor != null)
                    {
                        // The first 8 bytes are read back as ticks, mirroring
                        // BitConverter.GetBytes in the anchor methods.
                        var anchorValue = BitConverter.ToInt64(anchor, 0);
                        try
                        {
                            // new DateTime throws for ticks outside the DateTime range. The catch
                            // below turns that into a full resync instead of a failure.
                            DateTime dAnchor = new DateTime(anchorValue);
                            // The comparison is strict, so the event whose timestamp became the
                            // anchor is not returned again. Rows with a null DateUpdated can still
                            // match through DateCreated.
                            var queryResult = context.RdvEvenements.Where(p => p.CabinetId == cab.CabinetId && !p.EstAllDay && (dAnchor < p.DateUpdated.Value || dAnchor < p.DateCreated)).Include(r => r.Praticien);

                            // The test uses > -1, the same boundary as the < 0 check in
                            // GetAppointementAnchor, so both treat any negative filter as no
                            // filter.
                            if (nDoctorFilter > -1)
                                queryResult = queryResult.Where(r => r.Praticien.IndexPraticienCabinet == nDoctorFilter);

                            // The Includes load patient, chair, types and status before the
                            // context is disposed, since the conversion to Appointement reads them
                            // after the query has run.
                            aAppointements = queryResult.Include(r => r.Patient).Include(r => r.Fauteuil).Include(r => r.RdvTypes).Include(r => r.RdvStatus).ToList()?.ConvertAll(x => (Appointement)x);
                        }
                        catch
                        {
                            // Clearing the anchor makes the block below run the full query within
                            // the same context.
                            anchor = null;
                            ServiceLogger?.Warning("RDVDataProviderService.GetItemChanges - Corrupted anchor --> ask again with anchor set to null!");
                        }
                    }

                    // Also reached directly when the caller passes no anchor.
                    if(anchor == null)
                    {
                        //tous les rdv
                        var queryResult = context.RdvEvenements.Where(p => p.CabinetId == cab.CabinetId && !p.EstAllDay).Include(r => r.Praticien);

                        if (nDoctorFilter > -1)
                            queryResult = queryResult.Where(r => r.Praticien.IndexPraticienCabinet == nDoctorFilter);

                        aAppointements = queryResult.Include(r => r.Patient).Include(r => r.Fauteuil).Include(r => r.RdvTypes).Include(r => r.RdvStatus).ToList()?.ConvertAll(x => (Appointement)x);
                    }
                }
            }
            else
                ServiceLogger?.Warning("RDVDataProviderService.GetItemChanges - session cabinet error!");
            
            // A failed session check or query leaves the list null, and callers receive an empty
            // list instead.
            if (aAppointements == null)
            {
                ServiceLogger?.Warning("RDVDataProviderService.GetItemChanges - return list null -->create an empty one.");
                return new List<Appointement>();
            }

            return aAppointements;
        }

        /// <summary>
        /// Unfiltered change list; same as GetAppointementChange with -1.
        /// </summary>
        public List<Appointement> GetItemChanges(byte[] anchor)
        {
            return GetInternalChanges(anchor, -1);
        }

        /// <summary>
        /// Requires a session user. Maps the external ids on dataToInsert to store keys,
        /// overwriting its PatientId, PraticienId and FauteuilId. It creates the chair if none
        /// matches, computes types and status, saves, and returns the converted entity carrying its
        /// generated key. Returns null on a save failure or a failed session check; other failures
        /// are rethrown wrapped.
        /// </summary>
        public Appointement Insert(Appointement dataToInsert)
        {
            InitCabFromToken();

            Appointement appToInsert = null;
            Cabinet cab = null;
            if (_session != null && ((cab = _session.CabinetPrat) != null) && _session.UserGuid != Guid.Empty)
            {
                try
                {
                    using (TorleZaContext context = new TorleZaContext())
                    {
                        Patient mappedPatient = null;
                        // External patient ids are stored as strings, so PatientId 42 is matched
                        // against PatientIdExterne "42". Zero is treated as no patient.
                        if (dataToInsert.PatientId.HasValue && dataToInsert.PatientId != 0)
                            mappedPatient = context.Patients.Where(p => p.CabinetId == cab.CabinetId).FirstOrDefault(p => p.PatientIdExterne == dataToInsert.PatientId.ToString());

                        Praticien prat = null;
                        // Deleted practitioners are excluded here, and their chairs are loaded for
                        // the lookup below.
                        if (dataToInsert.PraticienId.HasValue && dataToInsert.PraticienId >= 0)
                            prat = context.Praticiens.Where(p => p.CabinetId == cab.CabinetId && !p.IsDeleted && p.IndexPraticienCabinet == dataToInsert.PraticienId).Include(p => p.Fauteuils).FirstOrDefault();

                        Fauteuil mappedFauteuil = null;
                        if (dataToInsert.FauteuilId > 0 && prat != null)
                        {
                            // The chair index is per practitioner, so it is first looked up among
                            // this practitioner's own chairs.
                            mappedFauteuil = prat.Fauteuils.FirstOrDefault(f => f.IndexFauteuilPerPraticienId == dataToInsert.FauteuilId);
                            if (mappedFauteuil == null)
                                mappedFauteuil = context.Fauteuils.Where(f => f.CabinetId == cab.CabinetId && !f.IsDeleted && f.IndexFauteuilPerPraticienId == dataToInsert.FauteuilId).Include(f => f.Praticien).FirstOrDefault(f => f.Praticien.IndexPraticienCabinet == dataToInsert.PraticienId);
                            if (mappedFauteuil != null)
                            {
                                try
                                {
                                    // Links the found chair to the practitioner and saves at once,
                                    // so a link failure is reported with the chair name before the
                                    // appointment is built.
                                    prat.Fauteuils.Add(mappedFauteuil);
                                    context.SaveChanges();
                                }
                                catch (Exception ex)
                                {
                                    throw new Exception(ex.Message + ", Unable to re link Praticien fauteuil " + mappedFauteuil.Nom + " - " + mappedFauteuil.Praticien?.IndexPraticienCabinet);
                                }
                            }
                        }
                        else
                            throw new Exception("Unable to find prat that match index prat " + dataToInsert.PraticienId + " or fauteuil index " + dataToInsert.FauteuilId + ".");

                        // From here on dataToInsert holds store keys; the caller's object is
                        // changed in place.
                        if(mappedPatient!=null)
                            dataToInsert.PatientId = mappedPatient.PatientId;
                        else
                            dataToInsert.PatientId = null;
                        // prat cannot be null at this point because the branch above throws
                        // otherwise.
                        if (prat != null)
                            dataToInsert.PraticienId = prat.PraticienId;
                        else
                            dataToInsert.PraticienId = null;

                        if (mappedFauteuil != null)
                            dataToInsert.FauteuilId = mappedFauteuil.FauteuilId;
                        else
                        {
                            // No matching chair exists for this practitioner, so one is created
                            // from the incoming index.
                            DateTime dCabTime = DateTime.Now.ToUniversalTime();

                            // Example: chair index 3 for a practitioner named N gives
                            // "Fauteuil_3_N". The chair gets a random palette color and is stamped
                            // with the session user and the UTC creation time.
                            mappedFauteuil = new Fauteuil() { Nom = $"Fauteuil_{dataToInsert.FauteuilId}_{prat.Nom}", IndexFauteuilPerPraticienId = dataToInsert.FauteuilId, CabinetId = cab.CabinetId, Couleur = PaletteHelper.GetRandomFColor(), UserIdCreated = _session.UserGuid, DateCreated = dCabTime, IsDeleted = false };
                            mappedFauteuil.Praticien = prat;
                            prat.Fauteuils.Add(mappedFauteuil);
                            try
                            {
                                context.SaveChanges();
                            }
                            catch (Exception ex)
                            {
                                throw new Exception(ex.Message + ", Unable to save " + mappedFauteuil.Nom + " for prat links : index prat " + mappedFauteuil.Praticien?.IndexPraticienCabinet);

                            }
                            
                            // Re-reads the saved chair to get its generated key. PraticienId
                            // already holds the store key set above, so it matches f.PraticienId.
                            mappedFauteuil = context.Fauteuils.Where(f => f.CabinetId == cab.CabinetId).FirstOrDefault(f => f.IndexFauteuilPerPraticienId == dataToInsert.FauteuilId && f.PraticienId == dataToInsert.PraticienId);
                            dataToInsert.FauteuilId = mappedFauteuil.FauteuilId;
                        }

                        //calculate rdvtypes
                        try
                        {
                            IList<RdvType> rdvTypes = null;
                            // The ColorCode is decoded into a palette of colors, which are matched
                            // to this practitioner's RdvType rows.
                            if ((dataToInsert.PraticienId) != null && dataToInsert.PraticienId.HasValue)
                            {
                                // Get the color palette 
                                CyvelixTypeActe typeActe = new CyvelixTypeActe(dataToInsert.ColorCode);
                                rdvTypes = GetRdvTypes(context, typeActe.Colors, dataToInsert.PraticienId.Value);

                                // An empty match leaves any types already on dataToInsert in
                                // place.
                                if (rdvTypes != null && rdvTypes.Count > 0)
                                    dataToInsert.RdvTypes = rdvTypes;
                            }
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.Message + ", Acte Exception!");
                        }

                        // The explicit conversion builds the store entity from the mapped keys; a
                        // null result aborts the insert.
                        RdvEvenement entityRdv = (RdvEvenement)dataToInsert; // on convertit au format store first - ensuite on mappe !
                        if(entityRdv == null)
                            throw new Exception("Invalid cast Appointement to RdvEvenement!");

                        entityRdv.CabinetId = cab.CabinetId;
                        // Creation time and creator are always set server-side in UTC, whatever
                        // the client sent.
                        entityRdv.DateCreated = DateTime.Now.ToUniversalTime();
                        entityRdv.UserIdCreated = _session.UserGuid;

                        try
                        {
                            // The encoded status is decoded, then the existing RdvStatus row with
                            // the same Status is attached rather than a new one.
                            var Status = dataToInsert.RdvStatusEncoded.ToRdvStatus();
                            if (Status != null)
                                entityRdv.RdvStatus = context.RdvStatus.Where(s => s.Status == Status.Status).FirstOrDefault();
                            else
                                entityRdv.RdvStatus = null;
                        }
                        catch (Exception ex)
                        {
                            throw new Exception(ex.Message + ", RdvStatus Exception! --> " + dataToInsert?.RdvStatusEncoded);
                        }

                        // When the new appointment is not urgent, every existing non-deleted,
                        // non-urgent appointment for the same practitioner, chair and exact DateRv
                        // is flagged urgent. For example, an existing 10:00 booking on chair 2
                        // becomes urgent when another non-urgent 10:00 booking is added to chair
                        // 2. The flags are written by the same SaveChanges as the insert.
                        if (dataToInsert.EstUrgence == false)
                        {
                            //on passe en urgent les rdv non urgents à la même heure pour ce fauteuil
                            foreach (var appNonUrgent in context.RdvEvenements.Where(r => r.CabinetId == cab.CabinetId && r.PraticienId == entityRdv.PraticienId && r.DateRv == entityRdv.DateRv && r.FauteuilId == entityRdv.FauteuilId && !(r.IsDeleted) && !r.EstUrgence))
                                appNonUrgent.EstUrgence = true;
                        }

                        // appToInsert is converted again after SaveChanges, once a key generated
                        // by the store has been filled in.
                        var p_entityRdv = context.RdvEvenements.Add(entityRdv);
                        if (p_entityRdv != null)
                        {
                            appToInsert = (Appointement)p_entityRdv;
                        }

                        try
                        {
                            // SaveChanges fills in the generated RdvEvenementId, so the entity is
                            // converted again to return it.
                            context.SaveChanges();
                            if (p_entityRdv != null)
                                appToInsert = (Appointement)p_entityRdv;
                        }
                        catch (Exception saveException)
                        {
                            // A save failure is logged and reported as null instead of being
                            // thrown.
                            ServiceLogger?.Error("RDVDataProviderService.Insert - Entity save error.", saveException);
                            return null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // By this point FauteuilId and PraticienId may already hold store keys rather
                    // than the incoming indexes.
                    throw new Exception(ex.Message + ", Unable to insert " + dataToInsert?.FauteuilId + " : index prat " + dataToInsert?.PraticienId);
                }
                finally
                {
                    // Runs on success and on failure; the label reads Update.
                    ServiceLogger?.Info($"RDVDataProviderService.Update - {_session.CabinetGuid.ToString()}/{_session.CabinetPrat.TimeZoneId}");
                }
            }
            else
                ServiceLogger?.Warning("RDVDataProviderService.Insert - session cabinet error!");

            // Null when the session check fails.
            return appToInsert;
        }

        /// <summary>
        /// Updates the appointment with store id nRdv in the session cabinet, or returns false if
        /// there is none. Incoming dates are converted from cabinet time to UTC. The chair is
        /// looked up only among the practitioner's own chairs and is never created. When the
        /// practitioner or chair is not found, the previous keys are kept.
        /// </summary>
        public bool Update(int nRdv, Appointement withAppointement)
        {
            InitCabFromToken();

            Cabinet cab = null;
            if (_session != null && ((cab = _session.CabinetPrat) != null) && _session.UserGuid != Guid.Empty)
            {
                RdvEvenement entityRdv = null;

                using (TorleZaContext context = new TorleZaContext())
                {
                    // Fetch existing Entity
                    entityRdv = context.RdvEvenements.Include(r => r.RdvTypes).FirstOrDefault(r => r.CabinetId == cab.CabinetId && r.RdvEvenementId == nRdv );
                    if(entityRdv==null)
                        return false; 
                        
                    entityRdv.CabinetId = cab.CabinetId;
                    entityRdv.DateRv = withAppointement.DateRv.FromCabinetToUtc();
                    // DateUpdated is set in UTC, which moves the row past existing anchors so
                    // change queries return it.
                    entityRdv.DateUpdated = DateTime.Now.ToUniversalTime();
                    entityRdv.EndRv = withAppointement.EndRv.FromCabinetToUtc();
                    entityRdv.EstRappelSMS = withAppointement.EstRappelSMS;
                    entityRdv.EstUrgence = withAppointement.EstUrgence;

                    // Both the navigation and the foreign key are set, and a null status clears
                    // both.
                    var Status = withAppointement.RdvStatusEncoded.ToRdvStatus();
                    if (Status != null)
                    {
                        entityRdv.RdvStatus = context.RdvStatus.Where(s => s.Status == Status.Status).FirstOrDefault();
                        entityRdv.RdvStatusId = entityRdv.RdvStatus?.RdvStatusId;
                    }
                    else
                    {
                        entityRdv.RdvStatusId = null;
                        entityRdv.RdvStatus = null;
                    }

                    entityRdv.ExterneId = withAppointement.ExterneId;
                    entityRdv.IsDeleted = withAppointement.IsDeleted;
                    entityRdv.Observation = withAppointement.Observation;

                    // Same string matching of the external patient id as in Insert; no match
                    // clears the patient.
                    var mappedPatient = context.Patients.Where(p => p.CabinetId == cab.CabinetId).FirstOrDefault(p => p.PatientIdExterne == withAppointement.PatientId.ToString());
                    if (mappedPatient != null)
                        entityRdv.PatientId = mappedPatient.PatientId;
                    else
                        entityRdv.PatientId = null;
    
                    // Unlike Insert, this lookup does not exclude deleted practitioners.
                    Praticien prat = context.Praticiens.Where(p => p.CabinetId == cab.CabinetId && (int)p.IndexPraticienCabinet == withAppointement.PraticienId).Include(p => p.Fauteuils).FirstOrDefault();
                    if (prat != null)
                        entityRdv.PraticienId = prat.PraticienId;

                    Fauteuil mappedFauteuil = null;
                    // This exception is not caught in Update and reaches the caller; the using
                    // block still disposes the context.
                    if (withAppointement.FauteuilId > 0 && prat != null)
                        mappedFauteuil = prat.Fauteuils.FirstOrDefault(f => f.IndexFauteuilPerPraticienId == withAppointement.FauteuilId);
                    else
                        throw new Exception("Unable to find prat that match index prat " + withAppointement.PraticienId + " or fauteuil index " + withAppointement.FauteuilId + ".");

                    if (mappedFauteuil != null)
                        entityRdv.FauteuilId = mappedFauteuil.FauteuilId;

                    entityRdv.Nom = withAppointement.Nom;
                    entityRdv.Prenom = withAppointement.Prenom;
                    // JaEntityState.Modified is set on the entity as well as the tracked changes.
                    entityRdv.EntityState = JaEntityState.Modified;
                    entityRdv.UserIdUpdated = _session.UserGuid;

                    //Recalculate RdvType on PraticienId != null
                    if (entityRdv.PraticienId != null)
                    {
                        // Get the color palette 
                        CyvelixTypeActe typeActe = new CyvelixTypeActe(withAppointement.ColorCode);
                        // GetRdvTypes returns an empty list on no match or on error, and that
                        // replaces the existing types.
                        IList<RdvType> rdvTypes = GetRdvTypes(context, typeActe.Colors, entityRdv.PraticienId.Value);
                        if (rdvTypes != null)
                            entityRdv.RdvTypes = rdvTypes;
                        else ServiceLogger?.Warning("RDVDataProviderService.Update - Unable to find rdvType for code: " + withAppointement.ColorCode.ToString() + ", prat: " + entityRdv.PraticienId + ". ");
                    }

                    ServiceLogger?.Info($"RDVDataProviderService.Update - {_session.CabinetGuid.ToString()}/{_session.CabinetPrat.TimeZoneId}");

                    try
                    {
                        context.SaveChanges();
                    }
                    catch (Exception saveException)
                    {
                        ServiceLogger?.Error("RDVDataProviderService.Update - Entity save error.", saveException);
                        // A save failure is logged and reported as false.
                        return false;
                    }
                }

                return true;
            }
            else
                ServiceLogger?.Warning("RDVDataProviderService.Update - session cabinet error!");

            return false;
        }

        /// <summary>
        /// Looks up a cabinet appointment by its external id and returns its store id through Id,
        /// or -1 when there is none or the session check fails. Delete clears ExterneId, so a
        /// soft-deleted row no longer matches its old external id.
        /// </summary>
        public bool Contains(string strExternalID, out int Id)
        {
            InitCabFromToken();

            Cabinet cab = null;
            if (_session != null && ((cab = _session.CabinetPrat) != null))
            {
                using (TorleZaContext context = new TorleZaContext())
                {
                    var existingRdv = context.RdvEvenements.Where(r => r.CabinetId == cab.CabinetId && r.ExterneId == strExternalID).FirstOrDefault();
                    if(existingRdv != null)
                    {
                        Id = existingRdv.RdvEvenementId;
                        return true;
                    }
                }
            }
            else
                ServiceLogger?.Warning("RDVDataProviderService.Contains - session cabinet error!");

            Id = -1;
            return false;
        }

        /// <summary>
        /// Returns the appointment with store id Id in the session cabinet, with related data
        /// loaded before conversion. Returns null when it is absent or the session check fails.
        /// </summary>
        public Appointement Get(int Id)
        {
            InitCabFromToken();

            Cabinet cab = null;
            Appointement app = null;

            if (_session != null && ((cab = _session.CabinetPrat) != null))
            {
                using (TorleZaContext context = new TorleZaContext())
                {
                    var p_existingRdv = context.RdvEvenements.Where(r => r.CabinetId == cab.CabinetId && r.RdvEvenementId == Id).Include(r => r.Patient).Include(r => r.Fauteuil).Include(r => r.Praticien).Include(r => r.RdvTypes).Include(r => r.RdvStatus).FirstOrDefault();
                    if (p_existingRdv != null)
                        app = (Appointement)p_existingRdv;

                    // The label reads Update although this is a read.
                    ServiceLogger?.Info($"RDVDataProviderService.Update - {_session.CabinetGuid.ToString()}/{_session.CabinetPrat.TimeZoneId}");
                }
            }
            else
                ServiceLogger?.Warning("RDVDataProviderService.Get - session cabinet error!");
            
            return app;
        }

        /// <summary>
        /// Soft delete: the row is kept, flagged IsDeleted, stamped with DateUpdated and the user,
        /// and its ExterneId is cleared. The DateUpdated stamp makes change queries after older
        /// anchors return it. Returns true also when no row matches the id; returns false on a save
        /// failure or a failed session check.
        /// </summary>
        public bool Delete(int nRdvId)
        {
            InitCabFromToken();

            Cabinet cab = null;
            if (_session != null && ((cab = _session.CabinetPrat) != null) && _session.UserGuid != Guid.Empty)
            {
                RdvEvenement entityRdv = null;
                using (TorleZaContext context = new TorleZaContext())
                {
                    entityRdv = context.RdvEvenements.Where(r => r.CabinetId == cab.CabinetId && r.RdvEvenementId == nRdvId).FirstOrDefault();
                   
                    if (entityRdv != null)
                    {
                        entityRdv.IsDeleted = true;
                        entityRdv.DateUpdated = DateTime.Now.ToUniversalTime();
                        entityRdv.ExterneId = "";
                        entityRdv.UserIdUpdated = _session.UserGuid;

                        try
                        {
                            context.SaveChanges();
                        }
                        catch (Exception ex)
                        {
                            // This error goes to CyvelixLog rather than ServiceLogger, so it is
                            // logged even when the per-cabinet log file is absent.
                            CyvelixLog.Error("RDVDataProviderService.Delete - Entity save error.", ex);
                            return false;
                        }
                        finally
                        {
                            ServiceLogger?.Info($"RDVDataProviderService.Update - {_session.CabinetGuid.ToString()}/{_session.CabinetPrat.TimeZoneId}");
                        }
                    }
                    
                    return true;
                }
            }
            else
                ServiceLogger?.Warning("RDVDataProviderService.Delete - session cabinet error!");

            return false;
        }

        /// <summary>
        /// Returns the full name of the Appointement type.
        /// </summary>
        public string GetModelType()
        {
            return typeof(Appointement).ToString();
        }

        /// <summary>
        /// Projects the palette colors to their integer values and returns this practitioner's
        /// RdvType rows whose Couleur is among them. For example, color values {A, B} select the
        /// types colored A or B. Any exception is logged and yields an empty list, never null.
        /// </summary>
        private IList<RdvType> GetRdvTypes(TorleZaContext context, IList<CyvelixColor> colors, int praticienId)
        {
            try
            {
                var codeColors = colors.Select(c => c.Value) as IEnumerable<Int32>;

                // Contains on the in-memory value list is translated into a set-membership test in
                // the store query.
                return context.RdvTypes.Where(t => t.PraticienId == praticienId && codeColors.Contains(t.Couleur)).ToList() as IList<RdvType>;
            }
            catch(Exception ex)
            {
                ServiceLogger?.Error("RDVDataProviderService.GetRdvTypes - RdvTypes code colors get unexpected exception.", ex);
                return new List<RdvType>();
            }
        }
    }
}
