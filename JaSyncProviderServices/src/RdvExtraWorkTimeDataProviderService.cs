/*
 * Serves the extra working time entries (RdvExtraWorkTimes rows) of the current session's cabinet
 * to a sync client. It provides an anchor built from the latest creation or update timestamp, the
 * rows changed since an anchor, and single-row insert, update, lookup and soft delete. Every
 * public method first calls InitCabFromToken and only does work when _session and its CabinetPrat
 * are set, scoping each query by CabinetId; the write methods also require a non-empty UserGuid.
 * Each call opens and disposes its own TorleZaContext, so no database state is shared between
 * calls. Contains maps a packed external ID to a row ID so callers can tell Insert from Update.
 */
using TorleZa.JaDAL;
using TorleZa.JaModel;
using JaSyncProviderServices.Contract.Data;
using JaUtils.Web.Cookies;
using Cyvelix.Core.Diagnostic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Numerics;


namespace JaSyncProviderServices
{
    /// <summary>
    /// Declares no fields of its own; the session and cabinet come from CabinetBase through
    /// InitCabFromToken and _session.
    /// </summary>
    public class RdvExtraWorkTimeDataProviderService : CabinetBase, IExtraWorkingTimeDataProvider
    {
        #region IDataProvider implementation

        /// <summary>
        /// Unfiltered anchor: the default -1 covers every practitioner of the cabinet.
        /// </summary>
        public byte[] GetAnchor()
        {
            return this.GetExtraWorkTimeAnchor();
        }

        /// <summary>
        /// The anchor is the later of the newest DateUpdated and the newest DateCreated over the
        /// cabinet's rows, as DateTime ticks packed into 8 bytes by BitConverter. Example: newest
        /// update at 10:00 and newest creation at 11:00 give the 11:00 ticks. An nDoctorFilter of 0
        /// or above limits the rows to chairs whose practitioner has that IndexPraticienCabinet.
        /// </summary>
        public byte[] GetExtraWorkTimeAnchor(int nDoctorFilter = -1)
        {
            InitCabFromToken();

            Cabinet cab = null;
            if (_session != null)
            {
                cab = _session.CabinetPrat;

                if (cab != null)
                {
                    using (var db = new TorleZa.JaDAL.TorleZaContext())
                    {
                        db.Database.CommandTimeout = 160; // the default 30 seconds CommandTimeout is sometimes too short, so SqlException is thrown (160 sec instead)
                        // The query is only composed here and nothing runs until the
                        // FirstOrDefault calls below, so the doctor filter becomes part of the
                        // same SQL.
                        var extraworks = (from xw in db.RdvExtraWorkTimes.Where(xw => xw.CabinetId == cab.CabinetId)
                        select xw);

                        if (extraworks != null)
                        {
                            if (nDoctorFilter > -1)
                            {
                                extraworks = from a in extraworks.Include(a => a.Fauteuil).Include(a => a.Fauteuil.Praticien)
                                             where a.Fauteuil.Praticien.IndexPraticienCabinet == nDoctorFilter
                                             select a;
                            }


                            // Null dates are excluded so the descending order yields the newest
                            // real value; FirstOrDefault gives null when no row has one.
                            DateTime? lastUpdatedTicks = (from xw in extraworks.Where(xw => xw.DateUpdated != null).OrderByDescending(xw => xw.DateUpdated) select xw.DateUpdated).FirstOrDefault();
                            DateTime? lastAddedTicks = (from xw in extraworks.Where(xw => xw.DateCreated != null).OrderByDescending(xw => xw.DateCreated) select xw.DateCreated).FirstOrDefault();

                            // When only one of the two dates exists, that one is used alone.
                            if(lastUpdatedTicks != null && lastAddedTicks != null)
                            {
                                return BitConverter.GetBytes(Math.Max(lastUpdatedTicks.Value.Ticks, lastAddedTicks.Value.Ticks));
                            } 
                            else if(lastUpdatedTicks != null)
                            {
                                return BitConverter.GetBytes(lastUpdatedTicks.Value.Ticks);
                            }
                            else if(lastAddedTicks != null)
                            {
                                return BitConverter.GetBytes(lastAddedTicks.Value.Ticks);
                            }
                        }
                    }
                }
            }

            // Reached when there is no session, no cabinet, or no row with either date.
            Cyvelix.Core.Diagnostic.CyvelixLog.Warning("RdvHoraireOuvertureDataProviderService.GetOpeningTimeAnchor - No items found --> so anchor is datetime.Now");

            // The fallback is the current UTC time, so a later change query with this anchor
            // returns only rows stamped after now.
            return BitConverter.GetBytes(DateTime.UtcNow.Ticks);
        }

        /// <summary>
        /// Il est suppossé recevoir en parammetre un ancre relié au practicien
        /// </summary>
        /// <param name="anchor"></param>
        /// <returns></returns>
        public List<ExtraWorkTimeDataContract> GetExtraWorkTimeChange(byte[] anchor, int nDoctorFilter = -1)
        {
            // Filtering by practitioner happens in memory, after GetItemChanges has loaded all of
            // the cabinet's changed rows; a negative nDoctorFilter keeps the whole list.
            InitCabFromToken();

            List<ExtraWorkTimeDataContract> listeToReturn = GetItemChanges(anchor);

            if (listeToReturn != null)
            {
                if (nDoctorFilter > -1)
                {
                    listeToReturn = listeToReturn.Where(a => a.PraticienId == nDoctorFilter).ToList();
                }
            }

            return listeToReturn;
        }

        /// <summary>
        /// Returns the cabinet's rows created or updated strictly after the anchor's time, with
        /// chair and practitioner loaded before conversion to contracts. A null anchor, or one
        /// whose ticks fall outside the DateTime range, returns every row of the cabinet. An empty
        /// list stands for no session, no cabinet or no rows; null is never returned.
        /// </summary>
        public List<ExtraWorkTimeDataContract> GetItemChanges(byte[] anchor)
        {
            InitCabFromToken();
            List<ExtraWorkTimeDataContract> listeToReturn = null;

            Cabinet cab = null;
            if (_session != null)
            {
                cab = _session.CabinetPrat;

                if (cab != null)
                {
                    using (var db = new TorleZa.JaDAL.TorleZaContext())
                    {
                        if (anchor != null)
                        {
                            // The anchor is read back as the 8-byte tick count written by
                            // GetExtraWorkTimeAnchor.
                            long ticks = BitConverter.ToInt64(anchor, 0);
                            try
                            {
                                // new DateTime throws for ticks outside its valid range, and the
                                // catch below turns that into a full reload.
                                DateTime dAnchor = new DateTime(ticks);

                                // The comparison is strict, so rows stamped exactly at the anchor
                                // time, such as the row the anchor was taken from, are not
                                // returned again. Deleted rows stay in the results because Delete
                                // only flags them and refreshes DateUpdated.
                                listeToReturn = (from p in db.RdvExtraWorkTimes.Where(p => p.CabinetId == cab.CabinetId && ((dAnchor < p.DateUpdated.Value) || (dAnchor < p.DateCreated))).
                                                                Include(h => h.Fauteuil).
                                                                Include(h => h.Fauteuil.Praticien)
                                                 select p).ToList().ConvertAll(x => (ExtraWorkTimeDataContract)x);
                            }
                            catch
                            {
                                // Clearing the anchor makes the next block run the unfiltered
                                // query.
                                anchor = null;
                            }
                        }

                        if (anchor == null)
                        {
                            listeToReturn = (from p in db.RdvExtraWorkTimes.
                                                                     Include(h => h.Fauteuil).
                                                                     Include(h => h.Fauteuil.Praticien).Where(p => p.CabinetId == cab.CabinetId)
                                             select p).ToList().ConvertAll(x => (ExtraWorkTimeDataContract)x);
                        }
                    }
                }
            }

            return listeToReturn != null ? listeToReturn : new List<ExtraWorkTimeDataContract>();
        }
        #endregion

        #region  IExtraWorkingTimeDataProvider implementation

        /// <summary>
        /// Stores a new entry for the chair identified by the practitioner's cabinet index
        /// (PraticienId) and the chair's per-practitioner index (FauteuilId), and returns the saved
        /// entry as a contract. Returns null when the session, cabinet, user or chair is missing,
        /// or when that chair already has an entry with the same IsClosed, start and end.
        /// </summary>
        public ExtraWorkTimeDataContract Insert(ExtraWorkTimeDataContract dataToInsert)
        {
            InitCabFromToken();

            ExtraWorkTimeDataContract objToReturn = null;
            Cabinet cab = null;

            if (_session != null)
            {
                cab = _session.CabinetPrat;

                if (cab != null && _session.UserGuid != Guid.Empty)
                {
                    // The caller's contract object is modified in place: cabinet, creation stamp
                    // and creator are overwritten here, and FauteuilId further down.
                    dataToInsert.CabinetId = cab.CabinetId;
                    dataToInsert.DateCreated = DateTime.Now.ToUniversalTime();
                    dataToInsert.UserIdCreated = _session.UserGuid;

                    // Start and end arrive in cabinet local time and are converted to UTC here for
                    // comparison with stored values. A null EndsAt stays null and then matches
                    // only stored rows that have no end.
                    DateTime? univEnd = dataToInsert.EndsAt != null ? JaUtils.TimeZoneExtension.FromCabinetToUtc(dataToInsert.EndsAt.GetValueOrDefault()) : (DateTime?)null;
                    DateTime univStart = JaUtils.TimeZoneExtension.FromCabinetToUtc(dataToInsert.StartsAt);

                    using (var db = new TorleZa.JaDAL.TorleZaContext())
                    {
                        Fauteuil fauteuil = db.Fauteuils.Where(f => f.CabinetId == cab.CabinetId && f.IndexFauteuilPerPraticienId == dataToInsert.FauteuilId).
                            Include(f => f.Praticien).Where(f => f.Praticien.IndexPraticienCabinet == dataToInsert.PraticienId).FirstOrDefault();

                        if (fauteuil != null)
                        {
                            // From here on FauteuilId holds the chair's database key instead of
                            // the per-practitioner index it arrived with.
                            dataToInsert.FauteuilId = fauteuil.FauteuilId;

                            var currExtraWorkTime = db.RdvExtraWorkTimes.Where(ewt => ewt.FauteuilId == fauteuil.FauteuilId &&
                                                                                      ewt.IsClosed == dataToInsert.IsClosed &&
                                                                                      ewt.StartsAt == univStart &&
                                                                                      ewt.EndsAt == univEnd);
                            // Count runs a query; any existing match skips the insert and leaves
                            // objToReturn null.
                            if ((currExtraWorkTime == null) || (currExtraWorkTime.Count() < 1))
                            {
                                RdvExtraWorkTime newItem = (RdvExtraWorkTime)dataToInsert;
                                newItem.EntityState = JaEntityState.Added;

                                db.RdvExtraWorkTimes.Add(newItem);
                                // The row is saved before conversion, so the returned contract is
                                // built from the stored entity.
                                db.SaveChanges();
                                objToReturn = (ExtraWorkTimeDataContract)newItem;
                            }
                        }
                    }
                }
            }

            return objToReturn;
        }

        /// <summary>
        /// Overwrites the title, the closed and deleted flags and both times of the row with ID
        /// nRdvExtraId in the current cabinet, stamping the updater and the UTC update time; the
        /// chair is left unchanged. Returns false when the session, cabinet or user is missing or
        /// no such row exists in this cabinet.
        /// </summary>
        public bool Update(int nRdvExtraId, ExtraWorkTimeDataContract withExtraWorkTime)
        {
            InitCabFromToken();

            Cabinet cab = null;
            if (_session != null)
            {
                cab = _session.CabinetPrat;

                if (cab != null && _session.UserGuid != Guid.Empty)
                {
                    DateTime? univEnd = withExtraWorkTime.EndsAt != null ? JaUtils.TimeZoneExtension.FromCabinetToUtc(withExtraWorkTime.EndsAt.GetValueOrDefault()) : (DateTime?)null;
                    DateTime univStart = JaUtils.TimeZoneExtension.FromCabinetToUtc(withExtraWorkTime.StartsAt);

                    using (var db = new TorleZa.JaDAL.TorleZaContext())
                    {
                        RdvExtraWorkTime extraWorkTime = db.RdvExtraWorkTimes.Where(r => r.CabinetId == cab.CabinetId).FirstOrDefault(r => r.RdvExtraWorkTimeId == nRdvExtraId);
                        if (extraWorkTime == null)
                        {
                            return false;
                        }
                        extraWorkTime.CabinetId = cab.CabinetId;
                        extraWorkTime.EntityState = JaEntityState.Modified;
                        extraWorkTime.UserIdUpdated = _session.UserGuid;
                        // Refreshing DateUpdated makes this row appear in the next GetItemChanges
                        // call and moves the anchor forward.
                        extraWorkTime.DateUpdated = DateTime.Now.ToUniversalTime();
                        extraWorkTime.IsDeleted = withExtraWorkTime.IsDeleted;
                        extraWorkTime.StartsAt = univStart;
                        extraWorkTime.EndsAt = univEnd;
                        extraWorkTime.IsClosed = withExtraWorkTime.IsClosed;
                        extraWorkTime.Title = withExtraWorkTime.Title;
                        db.SaveChanges();

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Decodes strExternalID as an integer with packed fields, then looks for a row on the
        /// matching chair with the same closed flag, start and end. Bits 0-3 hold the chair index,
        /// bits 8-15 the practitioner index, bits 24-27 the closed flag, bits 32-95 the end ticks
        /// and bits 96 and up the start ticks, both in cabinet local time. Returns true with Id set
        /// to the row's ID, otherwise false with Id -1; a string that does not parse as an integer
        /// also gives false.
        /// </summary>
        public bool Contains(string strExternalID, out int Id)
        {
            InitCabFromToken();

            Cabinet cab = null;

            if (_session != null)
            {
                cab = _session.CabinetPrat;

                if (cab != null)
                {
                    using (var db = new TorleZa.JaDAL.TorleZaContext())
                    {
                        BigInteger bi = 0;
                        if (BigInteger.TryParse(strExternalID, out bi))
                        {
                            // Example: low 32 bits of 16777731 (0x01000203) give chair 3,
                            // practitioner 2 and closed true.
                            byte fauteuilIndex = (byte)(bi & 15);
                            UInt16 praticienIndex = (UInt16)((bi >> 8) & 255);
                            bool bClosed = ((byte)((bi >> 24) & 15)) > 0;
                            Int64 ticks = (Int64)((bi >> 32) & UInt64.MaxValue);

                            DateTime? end = null;
                            // End ticks of zero mean no end, so only rows whose EndsAt is null
                            // will match.
                            if (ticks != 0)
                            {
                                end = JaUtils.TimeZoneExtension.FromCabinetToUtc(new DateTime(ticks)); 
                            }
                            ticks = (Int64)(bi >> 96);
                            // Both times are converted to UTC in the same way as in Insert, so
                            // they compare equal to stored values.
                            DateTime start = JaUtils.TimeZoneExtension.FromCabinetToUtc(new DateTime(ticks));

                            Fauteuil fauteuil = db.Fauteuils.Where(f => f.CabinetId == cab.CabinetId && fauteuilIndex == f.IndexFauteuilPerPraticienId).
                                Include(f => f.Praticien).Where(f => f.Praticien.IndexPraticienCabinet == praticienIndex).FirstOrDefault();

                            Id = -1;
                            if (fauteuil != null)
                            {
                                // This query has no CabinetId filter of its own; the chair found
                                // above already belongs to the current cabinet.
                                RdvExtraWorkTime extraWorkTime = db.RdvExtraWorkTimes.Where(ewt => ewt.IsClosed == bClosed &&
                                                                                          ewt.StartsAt == start && ewt.EndsAt == end).FirstOrDefault(r => r.FauteuilId == fauteuil.FauteuilId);
                                if (extraWorkTime != null)
                                {
                                    Id = extraWorkTime.RdvExtraWorkTimeId;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            Id = -1;
            return false;
        }

        /// <summary>
        /// Looks the row up by ID and CabinetId, so an ID from another cabinet is not found; chair
        /// and practitioner are loaded for the conversion. objReturn stays null when there is no
        /// session or cabinet.
        /// </summary>
        public ExtraWorkTimeDataContract Get(int Id)
        {
            InitCabFromToken();

            Cabinet cab = null;
            ExtraWorkTimeDataContract objReturn = null;

            if (_session != null)
            {
                cab = _session.CabinetPrat;

                if (cab != null)
                {
                    using (var db = new TorleZa.JaDAL.TorleZaContext())
                    {
                        objReturn = (ExtraWorkTimeDataContract)db.RdvExtraWorkTimes.
                            Where(r => (r.RdvExtraWorkTimeId == Id) && (r.CabinetId == cab.CabinetId)).
                            Include(h => h.Fauteuil).
                            Include(h => h.Fauteuil.Praticien).
                            FirstOrDefault();
                    }
                }
            }

            return objReturn;
        }

        /// <summary>
        /// Soft delete: the row is kept and only flagged IsDeleted, with a new DateUpdated so that
        /// GetItemChanges reports it to clients. Returns true whenever the session, cabinet and
        /// user are set, including when no row with nRdvId exists in the cabinet, and false
        /// otherwise.
        /// </summary>
        public bool Delete(int nRdvId)
        {
            InitCabFromToken();
            Cabinet cab = null;

            if (_session != null)
            {
                cab = _session.CabinetPrat;

                if (cab != null && _session.UserGuid != Guid.Empty)
                {
                    RdvExtraWorkTime extraWorkTime = null;
                    using (var db = new TorleZa.JaDAL.TorleZaContext())
                    {
                        extraWorkTime = db.RdvExtraWorkTimes.Where(r => r.CabinetId == cab.CabinetId).Include(r => r.Fauteuil).FirstOrDefault(r => r.RdvExtraWorkTimeId == nRdvId);

                        if(extraWorkTime != null)
                        {
                            extraWorkTime.IsDeleted = true;
                            extraWorkTime.DateUpdated = DateTime.Now.ToUniversalTime();
                            extraWorkTime.UserIdUpdated = _session.UserGuid;
                            
                            db.SaveChanges();
                        }

                        return true;
                    }                   
                }
            }

            return false;
        }

        public string GetModelType()
        {
            // The full name of the contract type, including its namespace.
            return typeof(ExtraWorkTimeDataContract).ToString();
        }
        #endregion
    }
}
