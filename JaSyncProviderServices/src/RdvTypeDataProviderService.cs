/*
 * Serves the caller's cabinet's appointment types (RdvType rows) to a sync client as
 * ActeDataContract objects. Most operations first call InitCabFromToken and restrict every query
 * to that cabinet's CabinetId. Without a resolved cabinet they return null, false or -1, or the
 * current time for anchors. Sync works by anchors: GetRdvTypeAnchor encodes the latest create or
 * update time as 8 bytes of ticks, and GetItemChanges decodes such an anchor to return rows
 * changed after it. Outside callers name practitioners by their per-cabinet index
 * (IndexPraticienCabinet), which Insert and the Contains lookups translate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using JaSyncProviderServices.Contract.Data;
using TorleZa.JaModel;
using System.Security.Claims;
using TorleZa.JaDAL;
using JaSyncProviderServices.Helpers;
using System.Data.Entity;
using System.Linq.Expressions;

namespace JaSyncProviderServices
{
    public class RdvTypeDataProviderService :CabinetBase, IRdvTypeDataProvider
    {
        #region GetAnchor

        public byte[] GetAnchor()
        {
            return GetRdvTypeAnchor();
        }


        /// <summary>
        /// A nDoctorFilter of -1 or less means all practitioners; any other value is a per-cabinet
        /// practitioner index, not a PraticienId. The anchor is whichever is later, the newest
        /// DateUpdated or the newest DateCreated: with updated ticks 500 and created ticks 800 it
        /// encodes 800.
        /// </summary>
        public byte[] GetRdvTypeAnchor(int nDoctorFilter = -1)
        {
            InitCabFromToken();
            Cabinet cab = null;
            if (_session != null)
            {
                if ((cab = _session.CabinetPrat) != null)
                {
                    using (TorleZaContext ctx = new TorleZaContext())
                    {
                        // CommandTimeout is in seconds, so each of the two date queries below may
                        // run for up to 160 s.
                        ctx.Database.CommandTimeout = 160;

                        IQueryable<RdvType> rdvTypes
                            =
                            ctx.RdvTypes.Where(r => r.CabinetId == cab.CabinetId);

                        if (nDoctorFilter > -1)
                            rdvTypes = rdvTypes.Include(r => r.Praticien).Where(r => r.Praticien.IndexPraticienCabinet == nDoctorFilter);

                        DateTime? updated =
                            rdvTypes
                            .Where(p => p.DateUpdated != null)
                            .OrderByDescending(p => p.DateUpdated)
                            .Select(p => p.DateUpdated).FirstOrDefault();

                        DateTime? created =
                            rdvTypes
                                .Where(p => p.DateCreated != null)
                                .OrderByDescending(p => p.DateCreated)
                                .Select(p => p.DateCreated).FirstOrDefault();

                        if (updated.HasValue && created.HasValue)
                        {
                            return BitConverter.GetBytes(Math.Max(updated.Value.Ticks, created.Value.Ticks));
                        }
                        else
                            if (updated.HasValue)
                        {
                            return BitConverter.GetBytes(updated.Value.Ticks);
                        }
                        else
                                if (created.HasValue)
                        {
                            return BitConverter.GetBytes(created.Value.Ticks);
                        }
                    }
                }
            }

            // This is reached when there is no cabinet or no row has any date. The current UTC
            // time then becomes the anchor, so a later GetItemChanges call with it only sees rows
            // stamped afterwards.
            return BitConverter.GetBytes(DateTime.UtcNow.Ticks);
        }

        #endregion

        #region GetChange

        /// <summary>
        /// The doctor filter runs in memory after the whole change set is loaded and compares
        /// against the contract's PraticienId. A null result (no cabinet) passes through
        /// unfiltered.
        /// </summary>
        public List<ActeDataContract> GetRdvTypeChange(byte[] anchor, int nDoctorFilter = -1)
        {
            InitCabFromToken();
            List<ActeDataContract> result = GetItemChanges(anchor);
            if (result != null && nDoctorFilter > -1)
            {
                result = result.Where(a => a.PraticienId == nDoctorFilter).ToList();
            }
            return result;
        }


        public List<ActeDataContract> GetItemChanges(byte[] anchor)
        {
            InitCabFromToken();
            List<ActeDataContract> result = null;
            Cabinet cab = null;
            if (_session != null)
            {
                if ((cab = _session.CabinetPrat) != null)
                {
                    using (TorleZaContext ctx = new TorleZaContext())
                    {
                        // A null anchor means a first sync, so every appointment type of the
                        // cabinet is returned.
                        if (anchor == null)
                        {
                            result = ctx.RdvTypes.Where(r => r.CabinetId == cab.CabinetId).Include(r => r.Praticien).ToList()
                                .ConvertAll<ActeDataContract>(x => (ActeDataContract)x);
                        }
                        else
                        {
                            // Reads the first 8 bytes in the machine's byte order, the same order
                            // GetRdvTypeAnchor wrote them in; a shorter array throws. The
                            // resulting DateTime has unspecified kind and is compared directly
                            // with the stored UTC stamps.
                            long anchorTicks = BitConverter.ToInt64(anchor, 0);
                            DateTime dAnchor = new DateTime(anchorTicks);

                            // Only strictly later stamps count, so a row stamped exactly at the
                            // anchor tick is not returned again. A row with a null DateUpdated can
                            // still match on DateCreated.
                            result = ctx.RdvTypes.Where(r => r.CabinetId == cab.CabinetId && (dAnchor < r.DateUpdated.Value || dAnchor < r.DateCreated)).Include(r => r.Praticien).ToList()
                                .ConvertAll<ActeDataContract>(x => (ActeDataContract)x);
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        #region Insert
        public ActeDataContract Insert(ActeDataContract dataToInsert)
        {
            InitCabFromToken();
            ActeDataContract result = null;
            Cabinet cab = null;
            if (_session != null)
            {
                // Writes need both a cabinet and a known user, whose GUID is stamped as the
                // creator.
                if ((cab = _session.CabinetPrat) != null && _session.UserGuid != Guid.Empty)
                {
                    dataToInsert.CabinetId = cab.CabinetId;
                    dataToInsert.DateCreated = DateTime.Now.ToUniversalTime();
                    dataToInsert.UserIdCreated = _session.UserGuid;


                    using (TorleZaContext ctx = new TorleZaContext())
                    {
                        // The incoming PraticienId is read as a per-cabinet practitioner index and
                        // is replaced below with the real key. If no practitioner has that index,
                        // nothing is saved and null is returned, although dataToInsert has already
                        // been stamped.
                        Praticien prat = ctx.Praticiens.Where(p => p.CabinetId == cab.CabinetId).FirstOrDefault(p => p.IndexPraticienCabinet == dataToInsert.PraticienId);

                        if (prat != null)
                        {
                            dataToInsert.PraticienId = prat.PraticienId;

                            RdvType appointmentType = (RdvType)dataToInsert;
                            appointmentType.EntityState = JaEntityState.Added;
                            ctx.RdvTypes.Add(appointmentType);
                            ctx.SaveChanges();
                            // The entity is converted back only after SaveChanges, so the result
                            // carries any key the database assigned.
                            result = (ActeDataContract)appointmentType;
                        }
                    }
                }
            }
            return result;
        }
        #endregion


        #region Update
        public bool Update(int nRdvTypeId, ActeDataContract withRdvType)
        {
            InitCabFromToken();
            Cabinet cab = null;
            if (_session != null)
            {
                if ((cab = _session.CabinetPrat) != null && _session.UserGuid != Guid.Empty)
                {
                    using (TorleZaContext ctx = new TorleZaContext())
                    {
                        // The lookup is scoped to the cabinet, so an id that belongs to another
                        // cabinet is reported as not found (false).
                        RdvType appointmentType = ctx.RdvTypes.Where(p => p.CabinetId == cab.CabinetId).FirstOrDefault(r => r.RdvTypeId == nRdvTypeId);
                        if (appointmentType == null)
                            return false;
                        appointmentType.EntityState = JaEntityState.Updated;
                        // Only color, duration, label and the IsDeleted flag are copied, and the
                        // practitioner stays unchanged. The color is stored as the Value of the
                        // registered color whose Name equals ColorKeyName.
                        appointmentType.Couleur = Helpers.CyvelixColor.CyvelixRegisteredColors.FirstOrDefault(c => c.Name == withRdvType.ColorKeyName).Value;
                        appointmentType.Duree = withRdvType.Duree;
                        appointmentType.Libelle = withRdvType.Libelle;
                        appointmentType.IsDeleted = withRdvType.IsDeleted;
                        appointmentType.DateUpdated = DateTime.Now.ToUniversalTime();
                        appointmentType.UserIdUpdated = _session.UserGuid;

                        ctx.SaveChanges();
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Get
        public ActeDataContract Get(int Id)
        {
            InitCabFromToken();
            Cabinet cab = null;
            ActeDataContract actDC = null;
            if (_session != null)
            {
                if ((cab = _session.CabinetPrat) != null)
                {
                    using (TorleZaContext ctx = new TorleZaContext())
                    {
                        // Returns null when the id is unknown or belongs to another cabinet.
                        actDC = (ActeDataContract)ctx.RdvTypes.Where(p => p.CabinetId == cab.CabinetId && p.RdvTypeId == Id).Include(r => r.Praticien).FirstOrDefault();
                    }
                }
            }
            return actDC;
        }

        #endregion

        #region Delete

        public bool Delete(int nRdvTypeId)
        {
            return false;
        }
        #endregion

        #region GetModelType
        public string GetModelType()
        {
            // Returns the namespace-qualified name of ActeDataContract.
            return typeof(ActeDataContract).ToString();
        }
        #endregion

        #region ContainsByColorByPraticien
        /// <summary>
        /// Finds the first appointment type in the cabinet whose practitioner has the given
        /// per-cabinet index and whose Couleur equals color. Id is set to its RdvTypeId, or to -1
        /// when nothing matches or no cabinet is resolved.
        /// </summary>
        public bool ContainsByColorByPraticien(int color, int praticienIndex,out int Id)
        {
            InitCabFromToken();
            Cabinet cab = null;
            ActeDataContract actDC = null;
            if (_session != null)
            {
                if ((cab = _session.CabinetPrat) != null)
                {
                    using (TorleZaContext ctx = new TorleZaContext())
                    {
                        actDC = (ActeDataContract)
                            ctx.RdvTypes
                                .Where(x => x.CabinetId == cab.CabinetId).Include(x => x.Praticien)
                                .Where(x => x.Praticien != null && x.Praticien.IndexPraticienCabinet == praticienIndex && x.Couleur == color)
                                .FirstOrDefault();
                        Id = actDC != null ? actDC.RdvTypeId : -1;

                    }
                }
                else
                    Id = -1;
            }
            else
                Id = -1;

            return actDC != null;
        }
        #endregion

        #region Contains
        public bool Contains(string strExternalID, out int Id)
        {
            try
            {
                // strExternalID is expected as "index, colorName": "2, X" splits and trims to
                // ["2", "X"], giving practitioner index 2 and the color registered under the name
                // X. Empty parts are dropped and parts beyond the second are ignored.
                string[] data = strExternalID.Split(new char[]{','}, StringSplitOptions.RemoveEmptyEntries).Select<string,string>(p=>p.Trim()).ToArray();
                int index = -1;
                // With fewer than two parts, or a first part that is not a number, the lookup is
                // skipped and the method reports -1 and false.
                if(data.Count() > 1 && int.TryParse(data[0],out index))
                {
                    int color = CyvelixColor.CyvelixRegisteredColors.FirstOrDefault(c => c.Name == data[1]).Value;
                    return ContainsByColorByPraticien(color, index, out Id);
                }
                else
                    Id = -1;
            }
            catch
            {
                // Any exception, such as one from a null strExternalID, is reported as not found.
                Id = -1;
                return false;
            }
            return false;
        }
        #endregion
    }
}
