/*
 * Serves the practitioner records of the caller's cabinet to a sync client: an anchor built from
 * the latest timestamp, changes since an anchor, insert, update, lookup by external id, fetch by
 * id and soft delete. Each data method first calls InitCabFromToken and then reads _session from
 * CabinetBase; with no session or no cabinet it does nothing and returns null, false or -1. Every
 * query is filtered by the session cabinet's CabinetId, and every call opens and disposes its own
 * TorleZaContext. The byte anchor that GetAnchor returns is the DateTime tick count that
 * GetItemChanges decodes to select later rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using TorleZa.JaDAL;
using TorleZa.JaModel;
using JaSyncProviderServices;
using System.Security.Authentication;
using JaSyncProviderServices.Contract.Data;
namespace JaSyncProviderServices
{
    public class PraticienDataProviderService : CabinetBase, IPraticienDataProvider
    {
        /// <summary>
        /// Takes the newest DateUpdated and the newest DateCreated among the cabinet's
        /// practitioners and returns the larger one's Ticks as 8 bytes from BitConverter, in
        /// machine byte order; for example, update ticks 100 and create ticks 90 give the bytes of
        /// 100. It returns null with no session, no cabinet, or no practitioner carrying either
        /// date.
        /// </summary>
        public byte[] GetAnchor()
        {
            InitCabFromToken();
            Cabinet cab = null;
            if (_session != null)
            {
                var c = cab = _session.CabinetPrat;
                if (c != null)
                {
                    using (var dataContext = new TorleZaContext())
                    {
                        // Entity Framework reads this value in seconds; it applies to both maximum
                        // queries below.
                        dataContext.Database.CommandTimeout = 160;
                        var q = dataContext.Praticiens.Where(p => p.CabinetId == c.CabinetId);
                        // Nulls are filtered out before ordering, so FirstOrDefault yields the
                        // latest real date, or null when there is none.
                        var max1 =
                        q.Where(p => p.DateUpdated != null).OrderByDescending(p => p.DateUpdated).Select(p => p.DateUpdated).FirstOrDefault();
                        var max2 =
                        q.Where(p => p.DateCreated != null).OrderByDescending(p => p.DateCreated).Select(p => p.DateCreated).FirstOrDefault();

                        if (max1 != null && max2 != null)
                        {
                            return BitConverter.GetBytes(Math.Max(max1.Value.Ticks, max2.Value.Ticks));
                        }
                        else if (max1 != null)
                        {
                            return BitConverter.GetBytes(max1.Value.Ticks);
                        }
                        else if (max2 != null)
                        {
                            return BitConverter.GetBytes(max2.Value.Ticks);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A null anchor returns the whole cabinet list; any other anchor returns rows created or
        /// updated after it. The result is null when there is no session or cabinet, which differs
        /// from the empty list returned when nothing matches.
        /// </summary>
        public List<PraticienDataContract> GetItemChanges(byte[] anchor)
        {
            InitCabFromToken();
            List<PraticienDataContract> result = null;
            Cabinet cab = null;

            if (_session != null)
            {
                var cSession = cab = _session.CabinetPrat;
                if (cSession != null)
                {
                    using (var dataContext = new TorleZaContext())
                    {
                        if (anchor == null)
                        {
                            result =
                            dataContext.Praticiens.Where(p => p.CabinetId == cab.CabinetId)
                                                 .ToList()
                                                 .ConvertAll(x => (PraticienDataContract)x);
                        }
                        else
                        {
                            //convert to DateTime
                            var dL = BitConverter.ToInt64(anchor, 0);
                            // Only the first 8 bytes are read as ticks, and BitConverter throws if
                            // the array is shorter. The comparisons are strict, so a row whose
                            // date equals the anchor, such as the row that produced it, is not
                            // sent again.
                            var dAnchor = new DateTime(dL);
                            result =
                             dataContext.Praticiens.Where(p => p.CabinetId == cab.CabinetId && (dAnchor < p.DateUpdated.Value || dAnchor < p.DateCreated))
                                                  .ToList()
                                                  .ConvertAll(x => (PraticienDataContract)x);

                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This needs a cabinet and a non-empty UserGuid, otherwise it returns null. CabinetId,
        /// DateCreated in UTC and UserIdCreated are written onto the incoming contract, which
        /// replaces any values the caller sent. The result is converted from the entity after
        /// SaveChanges, so it reflects the row as saved.
        /// </summary>
        public PraticienDataContract Insert(PraticienDataContract dataToInsert)
        {
            InitCabFromToken();
            PraticienDataContract result = null;
            Cabinet cab = null;
            if (_session != null)
            {
                if ((cab = _session.CabinetPrat) != null &&
                      _session.UserGuid != Guid.Empty)
                {
                    dataToInsert.CabinetId = cab.CabinetId;
                    dataToInsert.DateCreated = DateTime.Now.ToUniversalTime();
                    dataToInsert.UserIdCreated = _session.UserGuid;
                    var newPrat = (Praticien)dataToInsert;
                    newPrat.EntityState = JaEntityState.Added;
                    using (var dataContext = new TorleZaContext())
                    {
                        dataContext.Praticiens.Add(newPrat);
                        dataContext.SaveChanges();
                        result = (PraticienDataContract)newPrat;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false when the id is not found within the session's cabinet, so another
        /// cabinet's row cannot be changed. On success it stamps the user and a UTC DateUpdated,
        /// which makes the row reappear in GetItemChanges.
        /// </summary>
        public bool Update(int nPraticienId, PraticienDataContract withPrat)
        {
            InitCabFromToken();
            Cabinet cab = null;
            if (_session != null)
            {
                var cSession = cab = _session.CabinetPrat;
                if (cSession != null &&
                                      _session.UserGuid != Guid.Empty)
                {
                    using (var dataContext = new TorleZaContext())
                    {
                        var prat =
                            dataContext.Praticiens.Where(p => p.CabinetId == cab.CabinetId)
                                         .FirstOrDefault(p => p.PraticienId == nPraticienId);
                        if (prat == null)
                        {
                            return false;
                        }
                        prat.CabinetId = cab.CabinetId;
                        prat.IsDeleted = withPrat.IsDeleted;
                        prat.UserIdUpdated = _session.UserGuid;
                        prat.DateUpdated = DateTime.Now.ToUniversalTime();
                        prat.EntityState = JaEntityState.Modified;

                        // Both values come from the incoming contract's PraticienId, not from
                        // nPraticienId, so the caller's own id becomes the external id that
                        // Contains searches on.
                        prat.PraticienExterneId = withPrat.PraticienId.ToString();
                        prat.IndexPraticienCabinet = (short)withPrat.PraticienId;
                        prat.Avatar = withPrat.Avatar;
                        // Civilite is stored as an empty string instead of null, while the other
                        // fields are copied as they are, nulls included.
                        prat.Civilite = withPrat.Civilite!=null ?withPrat.Civilite: "";
                        prat.Nom = withPrat.Nom;
                        prat.Prenom = withPrat.Prenom;
                        prat.Telephone = withPrat.Telephone;
                        prat.Initiales = withPrat.Initiales;
                        prat.Observation = withPrat.Observation;
                        dataContext.SaveChanges();
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Looks up the external id within the cabinet and prefers a non-deleted row, falling back
        /// to a deleted one when that is all there is. When nothing matches, Id is -1 and the
        /// result is false. Count and the two FirstOrDefault calls are separate queries.
        /// </summary>
        public bool Contains(string strExternalID, out int Id)
        {
            InitCabFromToken();
            Cabinet cab = null;
            if (_session != null)
            {
                var cSession = cab = _session.CabinetPrat;
                if (cSession != null)
                {
                    using (var dataContext = new TorleZaContext())
                    {
                        var q = dataContext.Praticiens.Where(p => p.CabinetId == cab.CabinetId && p.PraticienExterneId == strExternalID);
                        if (q.Count() > 0)
                        {
                            var pr = q.FirstOrDefault(p => p.IsDeleted == false);
                            if (pr == null)
                            {
                                pr = q.FirstOrDefault();
                            }
                            if (pr != null)
                            {
                                Id = pr.PraticienId;
                                return true;
                            }
                        }
                    }
                }
            }
            Id = -1;
            return false;
        }

        /// <summary>
        /// Returns null without querying when there is no session or cabinet; otherwise it fetches
        /// the cabinet's practitioner with this id and passes it through the explicit conversion to
        /// the contract.
        /// </summary>
        public PraticienDataContract Get(int Id)
        {
            InitCabFromToken();
            Cabinet cab = null;
            PraticienDataContract result = null;
            if (_session != null)
            {
                var cSession = cab = _session.CabinetPrat;
                if (cSession != null)
                {
                    using (var dataContext = new TorleZaContext())
                    {
                        result = (PraticienDataContract)dataContext.Praticiens.Where(p => p.CabinetId == cab.CabinetId).FirstOrDefault(p => p.PraticienId == Id);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Soft delete: the row stays and IsDeleted is set, with a fresh UTC DateUpdated so that
        /// GetItemChanges reports it. Unlike Update, this requires _session.User rather than a
        /// non-empty UserGuid, and it sets no EntityState.
        /// </summary>
        public bool Delete(int nPrat)
        {
            InitCabFromToken();
            Cabinet cab = null;
            User u = null;
            if (_session != null)
            {
                cab = _session.CabinetPrat;
                if (cab != null && (u = _session.User) != null)
                {
                    using (var dataContext = new TorleZaContext())
                    {
                        var pr = dataContext.Praticiens.Where(p => p.CabinetId == cab.CabinetId).FirstOrDefault(p => p.PraticienId == nPrat);
                        if (pr == null)
                        {
                            return false;
                        }
                        pr.IsDeleted = true;
                        pr.DateUpdated = DateTime.Now.ToUniversalTime();
                        pr.UserIdUpdated = u.UserGuid;
                        dataContext.SaveChanges();
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Returns the contract's full type name and needs no session.
        /// </summary>
        public string GetModelType()
        {
            return typeof(PraticienDataContract).ToString();
        }
    }
}
