/*
 * Serves a cabinet's weekly RdvHoraireOuverture rows to a sync client, always limited to the
 * cabinet held by the current session. Every public method that touches data calls
 * InitCabFromToken first, then reads _session.CabinetPrat, and write methods also read
 * _session.UserGuid; when either is missing, no query runs and a neutral result is returned. The
 * anchor is the newest creation or update time of the rows, stored as eight bytes of ticks.
 * GetItemChanges turns that anchor back into a DateTime and returns the rows stamped after it, so
 * a client keeps the anchor and passes it in on its next call. Each call opens its own
 * TorleZaContext and disposes it before returning.
 */
namespace JaSyncProviderServices {
	#region [using]

	using System;
	using System.Data.Entity;
	using System.Linq;
	using System.Collections.Generic;
	using TorleZa.JaDAL;
	using TorleZa.JaModel;
	using JaSyncProviderServices.Contract.Data;
	using Cyvelix.Core.Data;
	using Cyvelix.Core.Diagnostic;

	#endregion

    /// <summary>
    /// CLASS RdvHoraireOuvertureDataProviderService   
    /// </summary>
    public class RdvHoraireOuvertureDataProviderService : CabinetBase, IOpeningTimeDataProvider {

        #region IOpeningTimeDataProvider Membres

        /// <summary>
        /// Gets the anchor.
        /// </summary>
        /// <returns>returns the anchor</returns>
        public byte[] GetAnchor() {
            // Passes -1, so the anchor covers every row of the cabinet, whatever its practitioner.
            return (GetOpeningTimeAnchor(-1));
        }

        #endregion

        #region IOpeningTimeDataProvider Membres

        /// <summary>
        /// Gets the RdvHoraireOuverture anchor.
        /// </summary>
        /// <returns>returns the anchor</returns>
        public byte[] GetOpeningTimeAnchor(Int32 nDoctorFilter = -1) {

            // Runs before _session is read below; every method here keeps this order.
            this.InitCabFromToken();

            Cabinet cab = null;
            if (this._session != null) {
                cab = this._session.CabinetPrat;
                if (cab != null) {
                    using (TorleZaContext _dataContext = new TorleZaContext()) {
                        // Allows 160 seconds per command for the two latest-date queries that
                        // follow.
                        _dataContext.Database.CommandTimeout = 160;
                        var queryOt = _dataContext.RdvHoraireOuvertures.Where(ot => ot.CabinetId == cab.CabinetId);
                        // The filter applies only for values of 0 or more, so -1 or any negative
                        // value keeps all of the cabinet's rows; it matches IndexPraticienCabinet,
                        // not a database key.
                        if (nDoctorFilter > -1) {
                            queryOt = queryOt.Include(ot => ot.Fauteuil)
                                             .Include(ot => ot.Fauteuil.Praticien)
                                             .Where(ot => ot.Fauteuil.Praticien.IndexPraticienCabinet == nDoctorFilter);
                        }
                        // Takes the latest DateUpdated and gets null when no row has one; the same
                        // pattern then runs on DateCreated.
                        var lastUpdatedDate = queryOt.Where(ot => ot.DateUpdated != null)
                                                            .OrderByDescending(ot => ot.DateUpdated)
                                                            .Select(ot => ot.DateUpdated).FirstOrDefault();
                        var lastCreatedDate = queryOt.Where(ot => ot.DateCreated != null)
                                                          .OrderByDescending(ot => ot.DateCreated)
                                                          .Select(ot => ot.DateCreated).FirstOrDefault();
                        // Takes the later of the two dates. Example: updated ticks
                        // 638000000000000000 and created ticks 637900000000000000 give an anchor
                        // of 638000000000000000.
                        if (lastUpdatedDate.HasValue && lastCreatedDate.HasValue) {
                            // GetBytes on a long yields eight bytes in machine byte order;
                            // GetItemChanges reads them back with ToInt64 at offset 0.
                            return BitConverter.GetBytes(Math.Max(lastUpdatedDate.Value.Ticks, lastCreatedDate.Value.Ticks));
                        }
                        else {
                            if (lastUpdatedDate.HasValue) {
                                return BitConverter.GetBytes((long)lastUpdatedDate.Value.Ticks);
                            }
                            else if (lastCreatedDate.HasValue) {
                                return BitConverter.GetBytes((long)lastCreatedDate.Value.Ticks);
                            }
                        }
                    }
                }
            }
            // Reached when there is no session, no cabinet, or no row with either date. Using the
            // current UTC time means a later change query only returns rows stamped after this
            // moment.
            CyvelixLog.Warning("RdvHoraireOuvertureDataProviderService.GetOpeningTimeAnchor - No items found --> so anchor is datetime.Now");
            return BitConverter.GetBytes((long)DateTime.UtcNow.Ticks);
        }

        /// <summary>
        /// Fetches all of the cabinet's changes, then filters in memory on the contract's
        /// PraticienId; a negative filter returns the full change list.
        /// </summary>
        public List<OpeningTimeDataContract> GetOpeningTimeChange(Byte[] anchor, Int32 nDoctorFilter = -1) {
            this.InitCabFromToken();

            var lstOt = this.GetItemChanges(anchor);
            if (lstOt != null && nDoctorFilter > -1) {
                lstOt = lstOt.Where(a => a.PraticienId == nDoctorFilter).ToList();
            }

            return lstOt;
        }

        /// <summary>
        ///  Get items changes of a cabinet.
        /// </summary>
        /// <param name="anchor">[in] the anchor</param>
        /// <returns>returns a list of OpeningTime</returns>
        public List<OpeningTimeDataContract> GetItemChanges(Byte[] anchor) {
            this.InitCabFromToken();

            List<OpeningTimeDataContract> lstOT = null;
            Cabinet cab = null;
            if (this._session != null) {
                cab = this._session.CabinetPrat;
                if (cab != null) {
                    using (TorleZaContext _dataContext = new TorleZaContext()) {
                        // A null anchor skips the delta query and falls through to the full load
                        // below.
                        if (anchor != null) {
                            // Reads the first eight bytes, the same layout GetOpeningTimeAnchor
                            // writes.
                            Int64 ticks = BitConverter.ToInt64(anchor, 0);
                            try {
                                // The DateTime constructor throws for ticks outside its range,
                                // such as negative values. The catch then sets anchor to null, so
                                // the full list is loaded instead. Any error from the query is
                                // handled the same way.
                                var dAnchor = new DateTime(ticks);
                                // The comparison is strict, so a row stamped exactly at the anchor
                                // tick is not returned again. IsDeleted is not filtered, so
                                // soft-deleted rows come back too. That is how Delete reaches the
                                // client.
                                lstOT = _dataContext.RdvHoraireOuvertures.Where(p => p.CabinetId == cab.CabinetId
                                                                                   && (dAnchor < p.DateUpdated.Value || dAnchor < p.DateCreated))
                                                               .Include(h => h.Fauteuil)
                                                               .Include(h => h.Fauteuil.Praticien)
                                                               .ToList()
                                                               .ConvertAll(x => (OpeningTimeDataContract)x);
                            }
                            catch { anchor = null; }
                        }

                        // Full load of every cabinet row, including soft-deleted ones, with
                        // Fauteuil and Praticien loaded for the conversion.
                        if(anchor==null) {
                            lstOT = _dataContext.RdvHoraireOuvertures.Where(p => p.CabinetId == cab.CabinetId)
                                                            .Include(h => h.Fauteuil)
                                                            .Include(h => h.Fauteuil.Praticien)
                                                            .ToList()
                                                            .ConvertAll(x => (OpeningTimeDataContract)x);
                        }
                    }
                }
            }
            // Callers get an empty list rather than null when there is no session or cabinet.
            if (lstOT == null) {
                return new List<OpeningTimeDataContract>();
            }
            return lstOT;
        }


        /// <summary>
        /// Inserts the specified opening time.
        /// </summary>
        /// <param name="dataToInsert">The opening time to insert.</param>
        /// <returns>returns the inserted RdvHoraireOuverture</returns>
        public OpeningTimeDataContract Insert(OpeningTimeDataContract dataToInsert) {

            this.InitCabFromToken();

            OpeningTimeDataContract dataInserted = null;
            Cabinet cab = null;
            if (this._session != null) {
                cab = this._session.CabinetPrat;
                // Writes need a non-empty user guid; otherwise the method returns null.
                if (cab != null && this._session.UserGuid != Guid.Empty) {
                    // Overwrites the caller's CabinetId and creation stamps on the object that was
                    // passed in.
                    dataToInsert.CabinetId = cab.CabinetId;
                    dataToInsert.DateCreated = DateTime.Now.ToUniversalTime();
                    dataToInsert.UserIdCreated = this._session.UserGuid;
                    using (TorleZaContext _dataContext = new TorleZaContext()) {
                        // The incoming FauteuilId and PraticienId are per-practitioner and
                        // per-cabinet indexes. Example: FauteuilId 2 and PraticienId 1 select the
                        // chair with IndexFauteuilPerPraticienId 2 of the practitioner with
                        // IndexPraticienCabinet 1. The next line replaces the index with that
                        // chair's database FauteuilId.
                        var fauteuil = _dataContext.Fauteuils
                                                     .Where(f => f.CabinetId == cab.CabinetId && f.IndexFauteuilPerPraticienId == dataToInsert.FauteuilId)
                                                     .Include(f => f.Praticien)
                                                     .Where(f => f.Praticien.IndexPraticienCabinet == dataToInsert.PraticienId)
                                                     .FirstOrDefault();
                        if (fauteuil != null) {
                            dataToInsert.FauteuilId = fauteuil.FauteuilId;

                            //Verifier si l'horaire existe deja
                            var existingOt = _dataContext.RdvHoraireOuvertures.Where(ot => ot.FauteuilId == fauteuil.FauteuilId && ot.JourSemaine == dataToInsert.JourSemaine);
                            // Allows only one row per chair and JourSemaine. Count runs a query,
                            // and a soft-deleted row for the same day still blocks the insert.
                            if (existingOt == null || existingOt.Count() < 1) {
                                var newOt = (RdvHoraireOuverture)dataToInsert;
                                newOt.EntityState = JaEntityState.Added;
                                _dataContext.RdvHoraireOuvertures.Add(newOt);
                                _dataContext.SaveChanges();
                                // The contract is built from the entity after SaveChanges, so it
                                // reflects the values saved to the database.
                                dataInserted = (OpeningTimeDataContract)newOt;
                            }
                        }
                    }
                }
            }
            // Null when the session, cabinet or user is missing, when no chair matches, or when
            // the day already exists.
            return dataInserted;
        }

        /// <summary>
        /// Updates the specified identifier.
        /// </summary>
        /// <param name="nRdvHoraireOuvertureId">The identifier.</param>
        /// <param name="withHoraireOuverture">The with horaire ouverture.</param>
        /// <returns>returns true if succeeded; otherwise false</returns>
        public bool Update(int nRdvHoraireOuvertureId, OpeningTimeDataContract withHoraireOuverture) {
            this.InitCabFromToken();

            Cabinet cab = null;
            if (this._session != null) {
                cab = this._session.CabinetPrat;
                if (cab != null && this._session.UserGuid != Guid.Empty) {

                    using (TorleZaContext _dataContext = new TorleZaContext()) {
                        // The lookup is limited to the session's cabinet, so an id belonging to
                        // another cabinet yields false.
                        var rdvHor = _dataContext.RdvHoraireOuvertures.Where(ho => ho.CabinetId == cab.CabinetId && ho.RdvHoraireOuvertureId == nRdvHoraireOuvertureId)
                                                                 .Include(rH => rH.Fauteuil)
                                                                 .FirstOrDefault();
                        if (rdvHor == null) {
                            return false;
                        }

                        rdvHor.CabinetId = cab.CabinetId;
                        rdvHor.EntityState = JaEntityState.Modified;
                        rdvHor.DateUpdated = DateTime.Now.ToUniversalTime();
                        rdvHor.UserIdUpdated = this._session.UserGuid;
                        // Every schedule field is copied from the argument, IsDeleted included, so
                        // an update can also restore a deleted row.
                        rdvHor.IsDeleted = withHoraireOuverture.IsDeleted;
                        rdvHor.JourSemaine = withHoraireOuverture.JourSemaine;
                        rdvHor.EstSemainePaire = withHoraireOuverture.EstSemainePaire;
                        rdvHor.EstJourneeContinue = withHoraireOuverture.EstJourneeContinue;
                        rdvHor.EstJourneeFermee = withHoraireOuverture.EstJourneeFermee;
                        rdvHor.OuvertureAM = withHoraireOuverture.OuvertureAM;
                        // A missing FermetureAM or OuverturePM is stored as DateTime.MinValue
                        // rather than null. OuvertureAM and FermeturePM are copied as given.
                        rdvHor.FermetureAM = withHoraireOuverture.FermetureAM.HasValue ? withHoraireOuverture.FermetureAM : DateTime.MinValue;
                        rdvHor.OuverturePM = withHoraireOuverture.OuverturePM.HasValue ? withHoraireOuverture.OuverturePM : DateTime.MinValue;
                        rdvHor.FermeturePM = withHoraireOuverture.FermeturePM;

                        // Setting DateUpdated above makes this row show up in the next
                        // GetItemChanges call.
                        _dataContext.SaveChanges();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Contains
        /// </summary>
        /// <param name="strExternalID">L'identifiant externe</param>
        /// <param name="Id">L'id de sortie</param>
        /// <returns>returns true if found; otherwise false</returns>
        public bool Contains(String strExternalID, out int Id) {
            this.InitCabFromToken();

            Cabinet cab = null;
            if (this._session != null) {
                cab = this._session.CabinetPrat;
                if (cab != null) {
                    using (TorleZaContext _dataContext = new TorleZaContext()) {
                        uint nExtID = 0;
                        // The external id packs three indexes. The low byte is the chair index,
                        // the next byte is JourSemaine, and the upper 16 bits are the practitioner
                        // index. Example: "66049" is 0x00010201, which gives chair 1, JourSemaine
                        // 2 and practitioner 1. Text that does not parse returns false with Id -1.
                        if (UInt32.TryParse(strExternalID, out nExtID)) {
                            byte fauteuilIndex = (byte)nExtID;
                            byte semaine = (byte)(nExtID >> 8);
                            // The cast to short makes upper values above 32767 negative.
                            short praticienIndex = (short)(nExtID >> 16);
                            var fauteuil = _dataContext.Fauteuils.Where(f => f.CabinetId == cab.CabinetId && f.IndexFauteuilPerPraticienId == fauteuilIndex)
                                                                 .Include(f => f.Praticien)
                                                                 .Where(f => f.Praticien.IndexPraticienCabinet == praticienIndex).FirstOrDefault();
                            Id = -1;
                            if (fauteuil != null) {
                                // Takes the first row for that chair and day; soft-deleted rows
                                // can match.
                                var ot = _dataContext.RdvHoraireOuvertures.Where(r => r.CabinetId == cab.CabinetId && r.JourSemaine == semaine)
                                                                                .Where(r => r.FauteuilId == fauteuil.FauteuilId).FirstOrDefault();
                                if (ot != null) {
                                    Id = ot.RdvHoraireOuvertureId;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            // The out parameter must be assigned on every path that reaches here.
            Id = -1;
            return false;
        }

        /// <summary>
        /// Gets the specified identifier.
        /// </summary>
        /// <param name="Id">The identifier.</param>
        /// <returns>returns the specified RdvHoraireOuverture</returns>
        public OpeningTimeDataContract Get(int Id) {
            this.InitCabFromToken();

            Cabinet cab = null;
            OpeningTimeDataContract dataFound = null;

            if (this._session != null) {
                cab = this._session.CabinetPrat;
                if (cab != null) {
                    using (TorleZaContext _dataContext = new TorleZaContext()) {

                        // FirstOrDefault yields null when no row of this cabinet has that id, and
                        // that is what the cast receives; the method returns null without a
                        // session or cabinet.
                        dataFound = (OpeningTimeDataContract)_dataContext.RdvHoraireOuvertures.Where(r => r.CabinetId == cab.CabinetId && r.RdvHoraireOuvertureId == Id)
                                                                   .Include(h => h.Fauteuil).Include(h => h.Fauteuil.Praticien)
                                                                   .FirstOrDefault();
                    }
                }
            }
            return dataFound;
        }

        /// <summary>
        /// Deletes the specified identifier.
        /// </summary>
        /// <param name="nRdvHId">The identifier.</param>
        /// <returns>returns true if ok; otherwise false</returns>
        public bool Delete(int nRdvHId) {
            this.InitCabFromToken();

            Cabinet cab = null;
            if (this._session != null) {
                cab = this._session.CabinetPrat;
                if (cab != null && this._session.UserGuid != Guid.Empty) {

                    RdvHoraireOuverture rdvh = null;
                    using (TorleZaContext _dataContext = new TorleZaContext()) {

                        rdvh = _dataContext.RdvHoraireOuvertures.Where(r => r.CabinetId == cab.CabinetId && r.RdvHoraireOuvertureId == nRdvHId)
                                                                  .Include(h => h.Fauteuil)
                                                                  .FirstOrDefault();
                        if (rdvh != null) {
                            // Soft delete: the row stays in the table, flagged, and its new
                            // DateUpdated puts it into the next change set.
                            rdvh.IsDeleted = true;

                            rdvh.DateUpdated = DateTime.Now.ToUniversalTime();
                            rdvh.UserIdUpdated = this._session.UserGuid;
                            _dataContext.SaveChanges();
                        }
                    }
                    // Returns true even when no row matched, as long as the session, cabinet and
                    // user are present.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the type of the model.
        /// </summary>
        /// <returns>returns the model type</returns>
        public string GetModelType() {
            // Returns the full type name of the contract this provider handles.
            return typeof(OpeningTimeDataContract).ToString();
        }

        #endregion

    }
}
