/*
 * Reads and writes appointments kept in one Btrieve agenda file per cabinet number, where each
 * record holds one day and is keyed on key 0 by its day number. The readers load every day, or one
 * day, for cabinet numbers 1 to the practitioner count, each cabinet on its own task, and join the
 * results. Add, Remove and Update each open the file, fetch the day with GetEqual, turn it into an
 * AgendaDayV3 and check for clashes. They then convert it back and insert, update or delete the
 * record, closing the file on every exit. No state is kept between calls except the static logger.
 */
using BtrNetDAL.BtrNetException;
using BtrNetDAL.Logging;
using BtrNetLib.Btrieve;
using BtrNetLib.Converter;
using static BtrNetLib.Interop.InteropBtrieve;
using BtrNetLib;
using BtrNetModel.EntitiesV3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BtrNetDAL.Interfaces;

namespace BtrNetDAL.Repository
{
    public class AgendaRepository : IGenericDataRepository<Rdv>
    {
        /// <summary>
        /// One logger shared by all instances. It records Btrieve failures just before the matching
        /// exception is thrown.
        /// </summary>
        private static readonly ILog Logger = LogProvider.GetCurrentClassLogger();

        #region Interface Implementation
        /// <summary>
        /// Returns false for a null item or one whose DateRdv falls on DateTime.MinValue's day. A
        /// Btrieve failure, a clash or a full day throws instead.
        /// </summary>
        public bool Add(Rdv item)
        {
            return this.addRdv(item);
        }

        public bool Remove(Rdv item)
        {
            return this.removeRdv(item);
        }

        public bool Update(Rdv item)
        {
            return this.updateRdv(item);
        }

        /// <summary>
        /// Blocks on the async loader, so any exception arrives wrapped in an AggregateException.
        /// The awaits inside use ConfigureAwait(false), so their continuations do not need the
        /// caller's context. Returns null when there is no practitioner.
        /// </summary>
        public List<Rdv> LoadFullAgenda()
        {
            var task = LoadFullAgendaAsync();
            return task.Result;
        }

        /// <summary>
        /// Blocks on a single cabinet's day read. A day with no record yields an empty list, not
        /// null.
        /// </summary>
        public List<Rdv> GetRdvCabinetFromDay(uint numCab, DateTime date)
        {
            var task = this.getRdvCabinetFromDay(numCab, date);
            return task.Result;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Throws DALException when the cabinet cannot be read. Returns null, not an empty list,
        /// when there are no practitioners, so callers must test for both.
        /// </summary>
        public async Task<List<Rdv>> LoadFullAgendaAsync()
        {
            var cabinet = BtrNetDALManager.CabinetRepo.GetCabinet();
            if (cabinet == null)
            {
                throw new DALException("Erreur lecture repo cabinet GetCabinet");
            }

            // Si aucun praticien en base pas d'agenda
            if (cabinet.Praticiens.Count == 0)
            {
                return null;
            }

            List<Rdv> rdvs = new List<Rdv>();
            // Slot i - 1 holds cabinet i, because cabinet numbers start at 1. For example, with 3
            // practitioners the files for cabinets 1, 2 and 3 are read in parallel.
            Task<List<Rdv>>[] loadTasks = new Task<List<Rdv>>[cabinet.Praticiens.Count];

            for (uint i = 1; i <= cabinet.Praticiens.Count; i++)
            {
                loadTasks[i - 1] = this.loadCabinetAgenda(i);
            }

            // WhenAll keeps the array's order, so appointments come out grouped by cabinet 1, 2,
            // and so on. If any load throws, this await rethrows that failure and no partial list
            // is returned.
            var tasks = await Task.WhenAll(loadTasks).ConfigureAwait(false);

            foreach (var taskResult in tasks)
            {
                rdvs.AddRange(taskResult);
            }

            return rdvs;
        }

        public List<Rdv> GetRdvAllCabinetFromDay(DateTime date)
        {
            var task = GetRdvAllCabinetFromDayAsync(date);
            return task.Result;
        }

        /// <summary>
        /// Same fan-out as the full load, limited to one date. Cabinets with no record for that day
        /// add nothing to the result.
        /// </summary>
        public async Task<List<Rdv>> GetRdvAllCabinetFromDayAsync(DateTime date)
        {
            var cabinet = BtrNetDALManager.CabinetRepo.GetCabinet();
            if (cabinet == null)
            {
                throw new DALException("Erreur lecture repo cabinet GetCabinet");
            }

            // Si aucun praticien en base pas de rdv
            if (cabinet.Praticiens.Count == 0)
            {
                return null;
            }

            List<Rdv> rdvs = new List<Rdv>();
            Task<List<Rdv>>[] loadTasks = new Task<List<Rdv>>[cabinet.Praticiens.Count];

            for (uint i = 1; i <= cabinet.Praticiens.Count; i++)
            {
                loadTasks[i - 1] = this.getRdvCabinetFromDay(i, date);
            }

            var tasks = await Task.WhenAll(loadTasks).ConfigureAwait(false);

            foreach (var taskResult in tasks)
            {
                rdvs.AddRange(taskResult);
            }

            return rdvs;


        }
        #endregion


        #region Private Methods

        /// <summary>
        /// Chargement de l'agenda d'un cabinet
        /// </summary>
        /// <param name="numCab">numéro du cabinet</param>
        /// <returns>la liste des rendez-vous du cabinet</returns>
        private async Task<List<Rdv>> loadCabinetAgenda(uint numCab)
        {
            // The blocking Btrieve calls run on a pool thread through StartNew. A failed open here
            // throws a plain Exception naming the file, not a BtrNet exception.
            return await Task.Factory.StartNew(() =>
            {
                List<Rdv> rdvs = new List<Rdv>();

                BtrErrorEnum op = BtrErrorEnum.NoError;
                var btrAgenda = new BtrFileBase<btrAgendaDay>(string.Format(BtrNetDALManager.FILE_AGENDA_DAT, numCab));
                short retOp = btrAgenda.Open(0); // Btrieve.B_NORMAL
                if (retOp != 0)
                {
                    throw new Exception(string.Format("Erreur Open file:{0}", string.Format(BtrNetDALManager.FILE_AGENDA_DAT, numCab)));
                }
                btrAgendaDay dataAgenda = new btrAgendaDay();

                // Sélectionne le premier enregistrement (index 0)
                op = btrAgenda.Index(BtrOperationEnum.GetGreater, 0, ref dataAgenda, 0);
                // Any status other than NoError, end of file included, ends the loop. What was
                // read up to then is returned.
                while (op == BtrErrorEnum.NoError)
                {
                    rdvs.AddRange(this.getRdv(numCab, dataAgenda));

                    // Itère le prochain enregistrement du fichier
                    op = btrAgenda.Index(BtrOperationEnum.GetNext, 0, ref dataAgenda);
                }


                btrAgenda.Close();
                return rdvs;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Conversion d'une journée btr vers une liste de rdv
        /// </summary>
        /// <param name="numCab">Numéro du cabinet</param>
        /// <param name="dataAgenda">les données agenda Btrieve</param>
        /// <returns></returns>
        private List<Rdv> getRdv(uint numCab, btrAgendaDay dataAgenda)
        {
            // Only the first NbRDV slots of the RDV array are read, so unused slots are ignored.
            List<Rdv> list = new List<Rdv>();

            // Date commence à 1/1/1980
            DateTime dateJour;
            DateTime workDate = new DateTime(1980, 1, 1);
            // Jour counts days after 1980-01-01. For example, Jour = 10 gives 1980-01-11, and the
            // start time is then added to that date.
            workDate = workDate.AddDays(dataAgenda.Jour);
            dateJour = workDate.Date;

            for (int i = 0; i < dataAgenda.NbRDV; ++i)
            {
                // The converted RdvV3 keeps the raw slot data, while the fields below fill in the
                // Rdv wrapper itself.
                Rdv rdv = new Rdv { RdvV3 = dataAgenda.RDV[i].ConversionBtrToNet<btrAgendaRV, RdvV3>() };
                rdv.NumeroCabinet = numCab;
                rdv.DateRdv = BtrHelper.AddHeureCourte(dateJour, dataAgenda.RDV[i].Heure);
                rdv.Duree = dataAgenda.RDV[i].Duree;
                rdv.NumeroFauteuil = dataAgenda.RDV[i].Fauteuil;
                rdv.NumeroClient = dataAgenda.RDV[i].Fiche;
                rdv.NomClient = BtrHelper.GetString(dataAgenda.RDV[i].nom, true);
                rdv.PrenomClient = BtrHelper.GetString(dataAgenda.RDV[i].prenom, true);
                rdv.RdvV3.DataRemarqueRdv = new List<byte>();
                // The remark bytes are copied into a new list, so later edits to the Rdv do not
                // touch the record's array.
                rdv.RdvV3.DataRemarqueRdv.AddRange(dataAgenda.RDV[i].RemarqRDV.ToList());
                rdv.RdvV3.FlagsRdv = dataAgenda.RDV[i].Flags;
                list.Add(rdv);
            }

            return list;
        }

        private async Task<List<Rdv>> getRdvCabinetFromDay(uint numCab, DateTime date)
        {
            return await Task.Factory.StartNew(() =>
            {
                // getAgendaDay returns a blank struct with Jour 0 when the day has no record. That
                // 0 is what selects the empty list here.
                btrAgendaDay dataAgenda = this.getAgendaDay(numCab, date);
                if (dataAgenda.Jour > 0)
                {
                    return this.getRdv(numCab, dataAgenda);
                }
                else
                {
                    return new List<Rdv>();
                }

            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads one day's record from the cabinet file and closes the file before every return or
        /// throw. A missing day is not an error: it comes back as a default struct whose Jour is 0.
        /// Any other status is logged and thrown through GetBtrNetException.
        /// </summary>
        private btrAgendaDay getAgendaDay(uint numCab, DateTime date)
        {
            // Lecture d'une journée agenda
            BtrErrorEnum op = BtrErrorEnum.NoError;
            btrAgendaDay dataAgenda = new btrAgendaDay();

            var btrAgenda = new BtrFileBase<btrAgendaDay>(string.Format(BtrNetDALManager.FILE_AGENDA_DAT, numCab));
            short retOp = btrAgenda.Open(0);
            if (retOp != 0)
            {
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)retOp, string.Format("Erreur getAgendaDay: Open file {0}", string.Format(BtrNetDALManager.FILE_AGENDA_DAT, numCab)));
            }

            // The day key is built by GetDateCourteV3 and looked up with GetEqual on key 0.
            ushort d = date.GetDateCourteV3();

            // Sélectionne l'enregistrement de la journée (index 0)
            op = btrAgenda.Index(BtrOperationEnum.GetEqual, 0, ref dataAgenda, d);
            if (op == BtrErrorEnum.KeyNotFound)
            {
                btrAgenda.Close();
                return new btrAgendaDay();
            }
            else if (op != BtrErrorEnum.NoError)
            {
                btrAgenda.Close();
                Logger.Error(string.Format("Erreur getAgendaDay: get failed. {0}", op.ToString()));
                throw BtrNetDALManager.GetBtrNetException(op, string.Format("Erreur getAgendaDay: get failed. {0}", op.ToString()));
            }

            btrAgenda.Close();

            return dataAgenda;
        }

        /// <summary>
        /// Mise à jour de la structure RDV pour son insertion dans le fichier Agenda.dat
        /// </summary>
        /// <param name="btrItem">rdv btr</param>
        /// <param name="item">rdv objet net</param>
        private void setRdv(btrAgendaRV btrItem, Rdv item)
        {
            // Writes only the start time, in short form through GetHeureCourteV3, and the
            // duration. The other fields of btrItem are left as they are.
            btrItem.Heure = item.DateRdv.GetHeureCourteV3();
            btrItem.Duree = item.Duree;
        }

        private AgendaDayV3 getAgendaDayFromBtr(btrAgendaDay dataAgenda)
        {
            // Once converted, each slot's DateRdv holds only an offset from midnight.
            AgendaDayV3 day = BtrHelper.ConversionBtrToNet<btrAgendaDay, AgendaDayV3>(dataAgenda);

            day.Rdvs.ForEach(x =>
            {
                // Empty slots keep the default DateTime, which equals DateTime.MinValue, and the
                // sort in addRdv relies on that. Filled slots get the day's date added, so an
                // offset of 09:30 becomes that day at 09:30.
                if (x.DateRdv != new DateTime())
                {
                    x.DateRdv = day.DateRdv.AddTicks(x.DateRdv.Ticks);
                }
            });

            return day;
        }

        private bool addRdv(Rdv item)
        {
            if (item == null)
            {
                return false;
            }

            // A date whose day is DateTime.MinValue's is refused, because it cannot stand for a
            // stored day.
            if (item.DateRdv.Date == DateTime.MinValue)
            {
                return false;
            }

            BtrErrorEnum op = BtrErrorEnum.NoError;
            btrAgendaDay dataAgenda = new btrAgendaDay();

            var btrAgenda = new BtrFileBase<btrAgendaDay>(string.Format(BtrNetDALManager.FILE_AGENDA_DAT, item.NumeroCabinet));
            short retOp = btrAgenda.Open(0);
            if (retOp != 0)
            {
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)retOp, string.Format("Erreur getAgendaDay: Open file {0}", string.Format(BtrNetDALManager.FILE_AGENDA_DAT, item.NumeroCabinet)));
            }

            ushort d = item.DateRdv.GetDateCourteV3();

            // Sélectionne l'enregistrement de la journée (index 0)
            op = btrAgenda.Index(BtrOperationEnum.GetEqual, 0, ref dataAgenda, d);
            // A missing day is not an error here. The struct is reset, giving Jour 0, and op is
            // cleared so that the insert branch below creates the day.
            if (op == BtrErrorEnum.KeyNotFound)
            {
                dataAgenda = new btrAgendaDay();
                op = BtrErrorEnum.NoError;
            }

            if (op != BtrErrorEnum.NoError)
            {
                btrAgenda.Close();
                Logger.Error(string.Format("Erreur addRdv: get day failed. {0}", op.ToString()));
                throw BtrNetDALManager.GetBtrNetException(op, string.Format("Erreur addRdv: get day failed. {0}", op.ToString()));
            }

            // Vérifie la limite de 150 rdv par journée
            if (dataAgenda.NbRDV == 150)
            {
                btrAgenda.Close();
                Logger.Error(string.Format("Erreur addRdv: get day failed. {0}", op.ToString()));
                throw new Exception("Limite maximun du nombre de rendez-vous pour une journée atteinte (150).");
            }

            // L'enregistrement n'existe pas il faut le rajouter.
            if (dataAgenda.Jour == 0)
            {
                AgendaDayV3 newDayV3 = new AgendaDayV3();
                newDayV3.DateRdv = item.DateRdv;
                newDayV3.NombreRdv = 1;
                newDayV3.Rdvs.Add(item.RdvV3);

                dataAgenda = BtrHelper.ConversionNetToBtr<AgendaDayV3, btrAgendaDay>(newDayV3);

                // A new day holds one appointment, so the record length is the fixed part, plus
                // one btrAgendaRV slot, plus 2 bytes.
                int len = System.Runtime.InteropServices.Marshal.SizeOf(typeof(btrAgendaFixe)) + System.Runtime.InteropServices.Marshal.SizeOf(typeof(btrAgendaRV)) + 2;
                op = btrAgenda.Index(BtrOperationEnum.Insert, 0, len, ref dataAgenda, dataAgenda.Jour);
                if (op != BtrErrorEnum.NoError)
                {
                    Logger.Error(string.Format("Erreur addRdv: insertion failed. {0}", op.ToString()));
                    btrAgenda.Close();
                    throw BtrNetDALManager.GetBtrNetException(op, string.Format("Erreur addRdv: insertion failed. {0}", op.ToString()));
                }
            }
            else  // Update de l'enregistrement
            {

                // dayInit carries the slots with full dates, while rdvs is the parsed list used
                // only for the clash checks.
                AgendaDayV3 dayInit = getAgendaDayFromBtr(dataAgenda);

                // vérifie qu'il n'y a pas de superposition de rdv non urgent
                List<Rdv> rdvs = this.getRdv(item.NumeroCabinet, dataAgenda);
                rdvs.ForEach(x =>
                {
                    // The new rdv [start, start + Duree) is tested against each existing interval
                    // [start, start + Duree), existing emergencies excepted. Example: an existing
                    // 09:00 rdv of 30 minutes rejects a new start at 09:00 or 09:29 but not at
                    // 09:30. A Duree of 0 marks an emergency and skips this test.
                    if ((item.Duree != 0) && overlaps(item, x))
                    {
                        btrAgenda.Close();
                        throw new Exception(string.Format("Erreur addRdv: Chevauchement avec le rdv de {0} à {1}", x.DateRdv.ToShortDateString(), x.DateRdv.ToShortTimeString()));
                    }

                    // An emergency, with Duree 0, is refused when any existing appointment, timed
                    // or not, starts in the same minute of the same date. A timed appointment can
                    // still be added at an emergency's minute, because overlaps ignores a Duree 0
                    // range.
                    if ((item.Duree == 0) && (item.DateRdv.Date == x.DateRdv.Date && item.DateRdv.Hour == x.DateRdv.Hour && item.DateRdv.Minute == x.DateRdv.Minute))
                    {
                        btrAgenda.Close();
                        throw new Exception(string.Format("Erreur addRdv: Il existe déja une urgence à cette heure {0} à {1}", x.DateRdv.ToShortDateString(), x.DateRdv.ToShortTimeString()));
                    }
                });

                // The new appointment goes into slot NombreRdv, just after the used slots, and
                // only then is it counted.
                dayInit.Rdvs[(int)dayInit.NombreRdv] = item.RdvV3;
                dayInit.NombreRdv++;
                // Tri sur l'heure / Durée décroissante
                dayInit.Rdvs = dayInit.Rdvs.OrderBy(x => x.DateRdv == DateTime.MinValue ? DateTime.MaxValue : x.DateRdv).ThenByDescending(x => x.Duree).ToList();
                dataAgenda = BtrHelper.ConversionNetToBtr<AgendaDayV3, btrAgendaDay>(dayInit);

                // The record is variable length and written with only its used slots. For example,
                // 3 appointments give the fixed part, plus 3 btrAgendaRV slots, plus 2 bytes.
                int len = System.Runtime.InteropServices.Marshal.SizeOf(typeof(btrAgendaFixe)) + System.Runtime.InteropServices.Marshal.SizeOf(typeof(btrAgendaRV)) * dayInit.NombreRdv + 2;
                op = btrAgenda.Index(BtrOperationEnum.Update, 0, len, ref dataAgenda, dataAgenda.Jour);
                if (op != BtrErrorEnum.NoError)
                {
                    Logger.Error(string.Format("Erreur addRdv: update day failed. {0}", op.ToString()));
                    btrAgenda.Close();
                    throw BtrNetDALManager.GetBtrNetException(op, string.Format("Erreur addRdv: update day failed. {0}", op.ToString()));
                }
            }

            btrAgenda.Close();

            return true;
        }

        /// <summary>
        /// Finds the appointment by its exact DateRdv, date and time together, and removes only the
        /// first match. A missing day or a missing appointment is logged but still returns true, so
        /// the appointment counts as already gone.
        /// </summary>
        private bool removeRdv(Rdv item)
        {
            if (item == null)
            {
                return false;
            }

            if (item.DateRdv.Date == DateTime.MinValue)
            {
                return false;
            }

            BtrErrorEnum op = BtrErrorEnum.NoError;
            btrAgendaDay dataAgenda = new btrAgendaDay();

            var btrAgenda = new BtrFileBase<btrAgendaDay>(string.Format(BtrNetDALManager.FILE_AGENDA_DAT, item.NumeroCabinet));
            short retOp = btrAgenda.Open(0);
            if (retOp != 0)
            {
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)retOp, string.Format("Erreur removeRdv: Open file {0}", string.Format(BtrNetDALManager.FILE_AGENDA_DAT, item.NumeroCabinet)));
            }

            ushort d = item.DateRdv.GetDateCourteV3();

            op = btrAgenda.Index(BtrOperationEnum.GetEqual, 0, ref dataAgenda, d);
            if (op == BtrErrorEnum.KeyNotFound)
            {
                Logger.Error(string.Format("Erreur removeRdv: la journée du rdv à supprimer n'existe pas."));
                btrAgenda.Close();
                return true;
            }

            if (op != BtrErrorEnum.NoError)
            {
                btrAgenda.Close();
                Logger.Error(string.Format("Erreur removeRdv: get day failed. {0}", op.ToString()));
                throw BtrNetDALManager.GetBtrNetException(op, string.Format("Erreur removeRdv: get day failed. {0}", op.ToString()));
            }

            AgendaDayV3 dayInit = getAgendaDayFromBtr(dataAgenda);

            List<Rdv> rdvs = this.getRdv(item.NumeroCabinet, dataAgenda);
            Rdv findItem = rdvs.Find(x => x.DateRdv == item.DateRdv);
            if (rdvs.Count == 0 || findItem == null)
            {
                Logger.Error(string.Format("Erreur removeRdv: le rdv à supprimer n'existe pas dans la journée."));
                btrAgenda.Close();
                return true;
            }

            rdvs.Remove(findItem);
            // NombreRdv goes down by one, and the slots are rebuilt from the remaining parsed
            // appointments in their stored order.
            dayInit.NombreRdv -= 1;
            dayInit.Rdvs = rdvs.Select(x => x.RdvV3).ToList();

            // When the last appointment is removed, the whole day record is deleted. A later add
            // then finds no record and goes through the insert branch.
            if (dayInit.NombreRdv <= 0)
            {
                op = btrAgenda.Index(BtrOperationEnum.Delete, 0, ref dataAgenda, dataAgenda.Jour);
                if (op != BtrErrorEnum.NoError)
                {
                    Logger.Error(string.Format("Erreur removeRdv: delete day failed. {0}", op.ToString()));
                    btrAgenda.Close();
                    throw BtrNetDALManager.GetBtrNetException(op, string.Format("Erreur removeRdv: delete day failed. {0}", op.ToString()));
                }
            }
            else
            {
                dataAgenda = BtrHelper.ConversionNetToBtr<AgendaDayV3, btrAgendaDay>(dayInit);
                // The length is recomputed with the reduced count, so the record on disk shrinks
                // by one slot.
                int len = System.Runtime.InteropServices.Marshal.SizeOf(typeof(btrAgendaFixe)) + System.Runtime.InteropServices.Marshal.SizeOf(typeof(btrAgendaRV)) * dayInit.NombreRdv + 2;
                op = btrAgenda.Index(BtrOperationEnum.Update, 0, len, ref dataAgenda, dataAgenda.Jour);
                if (op != BtrErrorEnum.NoError)
                {
                    Logger.Error(string.Format("Erreur removeRdv: delete rdv failed. {0}", op.ToString()));
                    btrAgenda.Close();
                    throw BtrNetDALManager.GetBtrNetException(op, string.Format("Erreur removeRdv: delete rdv failed. {0}", op.ToString()));
                }
            }

            btrAgenda.Close();

            return true;
        }

        /// <summary>
        /// True when the timed rdv item, [start, start + Duree), overlaps x: item starts inside x, or
        /// x, unless it is an emergency (Duree 0), starts inside item.
        /// </summary>
        private static bool overlaps(Rdv item, Rdv x)
        {
            // The second clause covers a new range that starts before x. For example, x at 09:00
            // for 30 minutes and an item at 08:45 for 20 minutes: 08:45 + 20 = 09:05, which is
            // later than 09:00, so they overlap.
            return item.DateRdv.Ticks >= x.DateRdv.Ticks && item.DateRdv.Ticks < x.DateRdv.AddMinutes(x.Duree).Ticks
                || x.Duree != 0 && item.DateRdv.Ticks < x.DateRdv.Ticks && item.DateRdv.AddMinutes(item.Duree).Ticks > x.DateRdv.Ticks;
        }

        /// <summary>
        /// Finds the target by its exact DateRdv, so an update can never move an appointment: the
        /// start time is the key, not a field that gets copied. A missing day throws, but a missing
        /// appointment returns false. This differs from removeRdv, which returns true in both
        /// cases.
        /// </summary>
        private bool updateRdv(Rdv item)
        {
            if (item == null)
            {
                return false;
            }

            if (item.DateRdv.Date == DateTime.MinValue)
            {
                return false;
            }

            BtrErrorEnum op = BtrErrorEnum.NoError;
            btrAgendaDay dataAgenda = new btrAgendaDay();

            var btrAgenda = new BtrFileBase<btrAgendaDay>(string.Format(BtrNetDALManager.FILE_AGENDA_DAT, item.NumeroCabinet));
            short retOp = btrAgenda.Open(0);
            if (retOp != 0)
            {
                throw BtrNetDALManager.GetBtrNetException((BtrErrorEnum)retOp, string.Format("Erreur removeRdv: Open file {0}", string.Format(BtrNetDALManager.FILE_AGENDA_DAT, item.NumeroCabinet)));
            }

            ushort d = item.DateRdv.GetDateCourteV3();

            op = btrAgenda.Index(BtrOperationEnum.GetEqual, 0, ref dataAgenda, d);
            if (op == BtrErrorEnum.KeyNotFound)
            {
                btrAgenda.Close();
                Logger.Error(string.Format("Erreur updateRdv: la journée du rdv n'existe pas."));
                throw BtrNetDALManager.GetBtrNetException(op, string.Format("Erreur updateRdv: la journée du rdv n'existe pas. {0}", op.ToString()));
            }

            if (op != BtrErrorEnum.NoError)
            {
                btrAgenda.Close();
                Logger.Error(string.Format("Erreur updateRdv: get day failed. {0}", op.ToString()));
                throw BtrNetDALManager.GetBtrNetException(op, string.Format("Erreur updateRdv: get day failed. {0}", op.ToString()));
            }

            AgendaDayV3 dayInit = getAgendaDayFromBtr(dataAgenda);

            List<Rdv> rdvs = this.getRdv(item.NumeroCabinet, dataAgenda);
            Rdv findItem = rdvs.Find(x => x.DateRdv == item.DateRdv);
            if (rdvs.Count == 0 || findItem == null)
            {
                Logger.Error(string.Format("Erreur updateRdv: le rdv à modifier n'existe pas dans la journée."));
                btrAgenda.Close();
                return false;
            }

            // vérifie qu'il n'y a pas de superposition de rdv non urgent
            rdvs.ForEach(x =>
            {
                // Appointments with exactly the same start tick are skipped, so the one being
                // edited is not counted against itself. A timed appointment can therefore keep its
                // start while its duration changes.
                if ((item.Duree != 0) && (item.DateRdv.Ticks != x.DateRdv.Ticks && overlaps(item, x)))
                {
                    btrAgenda.Close();
                    throw new Exception(string.Format("Erreur updateRdv: Chevauchement avec le rdv de {0} à {1}", x.DateRdv.ToShortDateString(), x.DateRdv.ToShortTimeString()));
                }

                if ((item.Duree == 0) && (item.DateRdv.Ticks != x.DateRdv.Ticks && item.DateRdv.Date == x.DateRdv.Date && item.DateRdv.Hour == x.DateRdv.Hour && item.DateRdv.Minute == x.DateRdv.Minute))
                {
                    btrAgenda.Close();
                    throw new Exception(string.Format("Erreur updateRdv: Il existe déja une urgence à cette heure {0} à {1}", x.DateRdv.ToShortDateString(), x.DateRdv.ToShortTimeString()));
                }
            });


            // All fields except DateRdv are copied onto the stored appointment. The remark bytes
            // go into a new list, so nothing is shared with the caller's item.
            findItem.Duree = item.Duree;
            findItem.NumeroFauteuil = item.NumeroFauteuil;
            findItem.NumeroCabinet = item.NumeroCabinet;
            findItem.NumeroClient = item.NumeroClient;
            findItem.NomClient = item.NomClient;
            findItem.PrenomClient = item.PrenomClient;
            findItem.RdvV3.DataRemarqueRdv = new List<byte>();
            findItem.RdvV3.DataRemarqueRdv.AddRange(item.RdvV3.DataRemarqueRdv);
            findItem.RdvV3.FlagsRdv = item.RdvV3.FlagsRdv;

            // The slots are rebuilt from every parsed appointment, the edited one included, in
            // their stored order. No re-sort happens, because start times do not change.
            dayInit.Rdvs = rdvs.Select(x => x.RdvV3).ToList();

            dataAgenda = BtrHelper.ConversionNetToBtr<AgendaDayV3, btrAgendaDay>(dayInit);

            // The count is unchanged by an edit, so the record keeps its length: the fixed part,
            // plus NombreRdv slots, plus 2 bytes.
            int len = System.Runtime.InteropServices.Marshal.SizeOf(typeof(btrAgendaFixe)) + System.Runtime.InteropServices.Marshal.SizeOf(typeof(btrAgendaRV)) * dayInit.NombreRdv + 2;
            op = btrAgenda.Index(BtrOperationEnum.Update, 0, len, ref dataAgenda, dataAgenda.Jour);
            if (op != BtrErrorEnum.NoError)
            {
                Logger.Error(string.Format("Erreur updateRdv: update rdv failed. {0}", op.ToString()));
                btrAgenda.Close();
                throw BtrNetDALManager.GetBtrNetException(op, string.Format("Erreur updateRdv: update rdv failed. {0}", op.ToString()));
            }

            btrAgenda.Close();

            return true;
        }
        #endregion
    }
}
