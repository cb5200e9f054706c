using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Business.Data.Sync;
using JaSyncProviderServices;
using JaSyncProviderServices.Contract.Data;

namespace BusinessDataSync.Tests
{
    /// <summary>
    /// In-process stand-in for the platform's data provider services (JaSyncProviderServices's contracts), which need
    /// SQL Server: the records of one type, kept as JaSyncProviderServices's services keep them. Records have a local id
    /// and the external id of the practice's record; deletes are soft (IsDeleted); the anchor is the
    /// stamp of the last change and GetItemChanges gives the records changed after an anchor. Each
    /// call works on a copy, as a call over the wire does.
    /// </summary>
    public class Platform<T> where T : BaseDataContract
    {
        private static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(T));
        private readonly SortedDictionary<int, T> _rows = new SortedDictionary<int, T>();
        private readonly Dictionary<int, long> _stamps = new Dictionary<int, long>();
        private readonly Func<T, string> _externalId;
        private readonly Action<T, T, int> _store;
        private long _clock;

        /// <param name="externalId">The external id a record is found by (Contains).</param>
        /// <param name="store">Fills the stored record from the incoming one and its local id.</param>
        public Platform(Func<T, string> externalId, Action<T, T, int> store)
        {
            _externalId = externalId;
            _store = store;
        }

        public IEnumerable<T> Rows { get { return _rows.Values.Select(Copy); } }

        public T Row(Func<T, bool> match) { return Rows.Single(match); }

        public bool IsAuthentified() { return true; }

        public string GetModelType() { return typeof(T).ToString(); }

        public byte[] GetAnchor() { return _stamps.Count == 0 ? null : BitConverter.GetBytes(_stamps.Values.Max()); }

        public List<T> GetItemChanges(byte[] anchor)
        {
            long after = anchor == null ? long.MinValue : BitConverter.ToInt64(anchor, 0);
            return _rows.Where(r => _stamps[r.Key] > after).Select(r => Copy(r.Value)).ToList();
        }

        public T Insert(T dataToInsert)
        {
            int id = _rows.Count == 0 ? 1 : _rows.Keys.Max() + 1;
            return Copy(Put(id, dataToInsert));
        }

        public bool Update(int id, T data)
        {
            if (!_rows.ContainsKey(id)) return false;
            Put(id, data);
            return true;
        }

        public bool Delete(int id)
        {
            return Edit(id, r => r.IsDeleted = true);
        }

        public T Get(int id) { return _rows.TryGetValue(id, out T row) ? Copy(row) : null; }

        public bool Contains(string strExternalID, out int Id)
        {
            Id = _rows.Where(r => _externalId(r.Value) == strExternalID).Select(r => r.Key).DefaultIfEmpty(-1).First();
            return Id > -1;
        }

        /// <summary>A record made on the platform itself (online booking, web agenda...).</summary>
        public int Add(T row)
        {
            int id = _rows.Count == 0 ? 1 : _rows.Keys.Max() + 1;
            _rows[id] = Copy(row);
            _stamps[id] = ++_clock;
            _store(_rows[id], null, id);
            return id;
        }

        /// <summary>A change made on the platform itself.</summary>
        public bool Edit(int id, Action<T> change)
        {
            if (!_rows.TryGetValue(id, out T row)) return false;
            change(row);
            _stamps[id] = ++_clock;
            return true;
        }

        private T Put(int id, T incoming)
        {
            T row = Copy(incoming);
            _store(row, incoming, id);
            _rows[id] = row;
            _stamps[id] = ++_clock;
            return row;
        }

        private static T Copy(T row)
        {
            using (var stream = new MemoryStream())
            {
                Serializer.WriteObject(stream, row);
                stream.Position = 0;
                return (T)Serializer.ReadObject(stream);
            }
        }
    }

    /// <summary>Patients: the practice's number is the external id, PatientId the platform's own.</summary>
    public class PatientPlatform : Platform<PatientDataContract>, IPatientDataProvider
    {
        public PatientPlatform() : base(p => p.PatientIdExterne, (row, incoming, id) =>
        {
            if (incoming != null) row.PatientIdExterne = incoming.PatientId.ToString();
            row.PatientId = id;
        }) { }
    }

    /// <summary>Appointments: ExterneId is the practice's packed key; a delete clears it.</summary>
    public class AppointementPlatform : Platform<Appointement>, IAppointementDataProvider
    {
        public AppointementPlatform() : base(a => a.ExterneId, (row, incoming, id) => row.RdvEvenementId = id) { }

        public new bool Delete(int nId) { return Edit(nId, r => { r.IsDeleted = true; r.ExterneId = ""; }); }

        public List<Appointement> GetAppointementChange(byte[] anchor, int nDoctorFilter = -1) { return GetItemChanges(anchor); }

        public byte[] GetAppointementAnchor(int nnDoctorFilter = -1) { return GetAnchor(); }
    }

    public class SmsPlatform : Platform<SmsDataContract>, ISMSDataProvider
    {
        public SmsPlatform() : base(s => s.SmsExterneId, (row, incoming, id) => row.SmsItemId = id) { }
    }

    /// <summary>Practitioners: found by their index in the practice, the platform's key handed back in PraticienExterneId.</summary>
    public class PraticienPlatform : Platform<PraticienDataContract>, IPraticienDataProvider
    {
        public PraticienPlatform() : base(p => p.PraticienId.ToString(), (row, incoming, id) => row.PraticienExterneId = id.ToString()) { }
    }

    /// <summary>Opening hours: found by practitioner, day and chair.</summary>
    public class OpeningTimePlatform : Platform<OpeningTimeDataContract>, IOpeningTimeDataProvider
    {
        public OpeningTimePlatform() : base(o => o.CreateKey().ToString(), (row, incoming, id) => row.RdvHoraireOuvertureId = id) { }

        public List<OpeningTimeDataContract> GetOpeningTimeChange(byte[] anchor, int nDoctorFilter = -1) { return GetItemChanges(anchor); }

        public byte[] GetOpeningTimeAnchor(int nnDoctorFilter = -1) { return GetAnchor(); }
    }
}
