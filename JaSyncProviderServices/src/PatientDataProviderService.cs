/*
 * Serves the caller's cabinet patient records to a sync client. It provides an anchor that marks
 * the latest change, the changes since an anchor, and insert, update, lookup and soft delete.
 * Every method first calls InitCabFromToken and acts only when _session and its CabinetPrat are
 * set, limiting each query to that cabinet id. Each call opens and disposes its own
 * TorleZaContext. The anchor is the Ticks of the newest DateUpdated or DateCreated, written as 8
 * bytes by BitConverter, and GetItemChanges decodes the same form.
 */
using TorleZa.JaDAL;
using TorleZa.JaModel;
using JaSyncProviderServices.Contract.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaSyncProviderServices
{
    public class PatientDataProviderService : CabinetBase, IPatientDataProvider
    {
        #region IDataProvider members
        public byte[] GetAnchor()
        {
            InitCabFromToken();
            Cabinet cab = null;
            // Without a session or cabinet, the method falls through to null, the same result as a
            // cabinet whose patients carry no dates.
            if (_session != null && (cab = _session.CabinetPrat) != null)
            {
                using (var ctx = new TorleZaContext())
                {
                    // Entity Framework measures CommandTimeout in seconds, so each query here may
                    // run up to 160 seconds.
                    ctx.Database.CommandTimeout = 160;

                    var baseQuery = ctx.Patients.Where(p => p.CabinetId == cab.CabinetId);
                    DateTime? dUpdated = baseQuery.Where(p => p.DateUpdated != null)
                                                            .OrderByDescending(p => p.DateUpdated)
                                                            .Select(p => p.DateUpdated)
                                                            .FirstOrDefault();

                    DateTime? dCreated = baseQuery.Where(p => p.DateCreated != null)
                                                            .OrderByDescending(p => p.DateCreated)
                                                            .Select(p => p.DateCreated)
                                                            .FirstOrDefault();

                    // The larger tick count wins. Example: an update at 10:00 and a creation at
                    // 11:00 give the 11:00 ticks.
                    if (dUpdated.HasValue && dCreated.HasValue) return BitConverter.GetBytes(Math.Max(dUpdated.Value.Ticks, dCreated.Value.Ticks));
                    if (dUpdated.HasValue) return BitConverter.GetBytes(dUpdated.Value.Ticks);
                    if (dCreated.HasValue) return BitConverter.GetBytes(dCreated.Value.Ticks);
                }
            }
            return null;
        }

        public List<PatientDataContract> GetItemChanges(byte[] anchor)
        {
            InitCabFromToken();
            List<PatientDataContract> changes = null;
            Cabinet cab = null;
            if (_session != null && (cab = _session.CabinetPrat) != null)
            {
                using (var ctx = new TorleZaContext())
                {
                    // A null anchor means a full sync. It returns every patient of the cabinet,
                    // including those flagged IsDeleted.
                    if (anchor == null)
                    {
                        changes = ctx.Patients.Where(p => p.CabinetId == cab.CabinetId).ToList()
                                        .ConvertAll<PatientDataContract>(x => (PatientDataContract)x);
                    }
                    else
                    {
                        // BitConverter.ToInt64 needs at least 8 bytes from index 0 and throws
                        // ArgumentException on a shorter array.
                        Int64 nDateLimite = BitConverter.ToInt64(anchor, 0);
                        DateTime dAnchor = new DateTime(nDateLimite);

                        // The comparisons are strict, so a patient whose latest date equals the
                        // anchor is not sent again. Either date being later is enough.
                        changes = ctx.Patients.Where(p => p.CabinetId == cab.CabinetId &&
                                                                        (dAnchor < p.DateUpdated.Value || dAnchor < p.DateCreated))
                                                    .ToList()
                                                    .ConvertAll<PatientDataContract>(x => (PatientDataContract)x);
                    }
                }
            }
            return changes;
        }
        #endregion

        #region IPatientDataProvider & IBaseDataProvider members

        public PatientDataContract Insert(PatientDataContract dataToInsert)
        {
            InitCabFromToken();
            PatientDataContract pdcRet = null;
            Cabinet cab = null;
            // Insert and Update also need a non-empty UserGuid. Otherwise they return null or
            // false without touching the database.
            if (_session != null && (cab = _session.CabinetPrat) != null &&
                (_session.UserGuid != Guid.Empty))
            {
                // Cabinet, creation date (UTC) and creator always come from the session,
                // overriding whatever the client sent.
                dataToInsert.CabinetId = cab.CabinetId;
                dataToInsert.DateCreated = DateTime.Now.ToUniversalTime();
                dataToInsert.UserIdCreated = _session.UserGuid;

                var patient = (Patient)dataToInsert;
                patient.EntityState = JaEntityState.Added;

                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // The returned contract is converted from the added entity after
                    // SaveChanges runs, so it carries the generated id.
                    ctx.Patients.Add(patient);
                    ctx.SaveChanges();
                    pdcRet = (PatientDataContract)patient;
                }
            }
            return pdcRet;
        }

        public bool Update(int nPatientId, PatientDataContract withPatient)
        {
            InitCabFromToken();
            Cabinet cab = null;
            if (_session != null && (cab = _session.CabinetPrat) != null &&
                (_session.UserGuid != Guid.Empty))
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    // Filtering on the cabinet first means an id from another cabinet is treated
                    // as missing and returns false.
                    Patient patient = ctx.Patients.Where(p => p.CabinetId == cab.CabinetId).FirstOrDefault(p => p.PatientId == nPatientId);
                    if (patient == null)
                    {
                        return false;
                    }

                    patient.Avatar = withPatient.Avatar;
                    patient.CabinetId = cab.CabinetId;
                    patient.Civilite = withPatient.Civilite;
                    patient.DateUpdated = DateTime.Now.ToUniversalTime();
                    patient.UserIdUpdated = _session.UserGuid;
                    patient.DateDernierSoin = withPatient.DateDernierSoin;
                    patient.DateDevis = withPatient.DateDevis;
                    patient.DateNaissance = withPatient.DateNaissance;
                    patient.EstEnCoursSoin = withPatient.EstEnCoursSoin;
                    patient.EstPlanTraitement = withPatient.EstPlanTraitement;
                    patient.EstRappelSMS = withPatient.EstRappelSMS;
                    patient.EntityState = JaEntityState.Modified;
                    patient.IsDeleted = withPatient.IsDeleted;
                    patient.Nom = withPatient.Nom;
                    // The contract's PatientId is stored as text in PatientIdExterne, which is the
                    // field Contains searches.
                    patient.PatientIdExterne = withPatient.PatientId.ToString();
                    patient.Prenom = withPatient.Prenom;
                    patient.Telephone1 = withPatient.Telephone1;
                    patient.Telephone2 = withPatient.Telephone2;
                    patient.Telephone3 = withPatient.Telephone3;

                    ctx.SaveChanges();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Matches PatientIdExterne exactly within the cabinet. Id is -1 when nothing is found or
        /// there is no session.
        /// </summary>
        public bool Contains(string strExternalID, out int Id)
        {
            InitCabFromToken();
            Cabinet cab = null;
            if (_session != null && (cab = _session.CabinetPrat) != null)
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    Patient patient = ctx.Patients.Where(p => p.CabinetId == cab.CabinetId).FirstOrDefault(p => p.PatientIdExterne == strExternalID);
                    if (patient != null)
                    {
                        Id = patient.PatientId;
                        return true;
                    }
                }
            }
            Id = -1;
            return false;
        }

        public PatientDataContract Get(int Id)
        {
            InitCabFromToken();
            Cabinet cab = null;
            PatientDataContract pdc = null;
            if (_session != null && (cab = _session.CabinetPrat) != null)
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    pdc = (PatientDataContract)ctx.Patients.Where(p => p.CabinetId == cab.CabinetId).FirstOrDefault(p => p.PatientId == Id);
                }
            }
            return pdc;
        }

        /// <summary>
        /// Soft delete: the row is kept, and setting IsDeleted with a fresh DateUpdated makes the
        /// next GetItemChanges with an older anchor report it. This method checks session.User
        /// rather than UserGuid.
        /// </summary>
        public bool Delete(int nPatientId)
        {
            InitCabFromToken();
            Cabinet cab = null;
            User user = null;
            if (_session != null && (cab = _session.CabinetPrat) != null && (user = _session.User) != null)
            {
                using (TorleZaContext ctx = new TorleZaContext())
                {
                    Patient patient = ctx.Patients.Where(p => p.CabinetId == cab.CabinetId).FirstOrDefault(p => p.PatientId == nPatientId);
                    if (patient == null)
                    {
                        return false;
                    }

                    patient.IsDeleted = true;
                    patient.DateUpdated = DateTime.Now.ToUniversalTime();
                    patient.UserIdUpdated = user.UserGuid;

                    ctx.SaveChanges();
                    return true;
                }
            }
            return false;
        }

        public string GetModelType()
        {
            // Type.ToString gives the namespace-qualified name,
            // JaSyncProviderServices.Contract.Data.PatientDataContract.
            return typeof(PatientDataContract).ToString();
        }
        #endregion
    }
}
