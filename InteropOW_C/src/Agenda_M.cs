/*
 * Converts between the native agenda structures and managed classes. Each managed class has a Fill
 * that writes its fields into a native pointer, returning false on a null target, and an explicit
 * operator that builds the managed object from a native value or pointer. Appointments read from a
 * day or a log entry go through FromDay, which adds the absolute Hour to the plain cast. AGENDA_M
 * limits the appointments copied in either direction to AGENDA.MaxRDV, and RecordLength gives the
 * variable row size that matches what Fill writes.
 */
using System;
using System.Collections.Generic;

namespace InteropOW_C
{
    /// <summary>
    /// Managed RV_AGENDA. Hour (boxed DateTime) and Duration (boxed TimeSpan) are the day-aware
    /// views of Heure and Duree: the record that holds the appointment sets Hour from its day.
    /// Remark is the text kept in AGENDOBS.DAT under RemarkNumberInAGENDOBS.
    /// </summary>
    public class RV_AGENDA_M
    {
        public ValueType Hour;
        public ValueType Duration;
        public ushort Heure;
        public ushort Duree;
        public sbyte Fauteuil;
        public uint Fiche;
        public string nom;
        public string prenom;
        public string Remark;
        public string PhoneNumber;
        public ushort Colors;
        public sbyte Flags;
        public byte DelaiSms;
        public uint RemarkNumberInAGENDOBS;

        /// <summary>
        /// Heure and Duree are written; when they are 0 they are taken from Hour and Duration.
        /// </summary>
        public unsafe bool Fill(RV_AGENDA* dst)
        {
            if (dst == null)
                return false;
            // A nonzero Heure wins over Hour, so changing only Hour on a record that was read has
            // no effect until Heure is set to 0; the same rule applies to Duree and Duration.
            dst->Heure = (Heure == 0) ? InteropOWUtils_C.DateTimeToHour(Hour) : Heure;
            dst->Duree = (Duree == 0) ? InteropOWUtils_C.TimeSpanToDuration(Duration) : Duree;
            dst->Fauteuil = Fauteuil;
            dst->Fiche = Fiche;
            // Each name and the phone number go into 20-character native buffers, the same length
            // the explicit operator reads back.
            InteropOWUtils_C.SetCharsFromString(dst->nom, 20, nom);
            InteropOWUtils_C.SetCharsFromString(dst->prenom, 20, prenom);
            InteropOWUtils_C.SetCharsFromString(dst->PhoneNumber, 20, PhoneNumber);
            dst->Colors = Colors;
            dst->Flags = Flags;
            dst->DelaiSms = DelaiSms;
            // Only the remark number is written; the Remark text itself is not copied into
            // RV_AGENDA.
            dst->RemarkNumberInAGENDOBS = RemarkNumberInAGENDOBS;
            return true;
        }

        public static unsafe explicit operator RV_AGENDA_M(RV_AGENDA src)
        {
            // Hour is left unset here because the day is not known; Duration treats Duree as
            // minutes, so a Duree of 30 gives 00:30:00.
            return new RV_AGENDA_M()
            {
                Duration = TimeSpan.FromMinutes(src.Duree),
                Heure = src.Heure,
                Duree = src.Duree,
                Fauteuil = src.Fauteuil,
                Fiche = src.Fiche,
                nom = InteropOWUtils_C.GetDefaultStringFromChars(src.nom, 20),
                prenom = InteropOWUtils_C.GetDefaultStringFromChars(src.prenom, 20),
                PhoneNumber = InteropOWUtils_C.GetDefaultStringFromChars(src.PhoneNumber, 20),
                Colors = src.Colors,
                Flags = src.Flags,
                DelaiSms = src.DelaiSms,
                RemarkNumberInAGENDOBS = src.RemarkNumberInAGENDOBS
            };
        }

        /// <summary>
        /// Conversion of an appointment stored on the given day: Hour is that day at Heure.
        /// </summary>
        internal static RV_AGENDA_M FromDay(RV_AGENDA src, ushort day)
        {
            // The plain cast fills everything except Hour, which needs the day number to become an
            // absolute time.
            RV_AGENDA_M rdv = (RV_AGENDA_M)src;
            rdv.Hour = InteropOWUtils_C.HourToDateTime(src.Heure, InteropOWUtils_C.DayToDateTime(day));
            return rdv;
        }
    }

    /// <summary>
    /// Managed AGENDA: one day of a practitioner's agenda.
    /// </summary>
    public class AGENDA_M
    {
        public ushort Jour;
        public DateTime? Date;
        public ushort OpenAM;
        public ushort CloseAM;
        public ushort OpenPM;
        public ushort ClosePM;
        public ushort NbRDV;
        public List<RV_AGENDA_M> RDV;

        /// <summary>
        /// Number of appointments written: NbRDV, at most the list length and 150.
        /// </summary>
        public int RDVToWrite
        {
            // A null list counts as 0, so the result is 0; with NbRDV 5 and 3 items in the list it
            // is 3, and it never goes past MaxRDV.
            get { return Math.Min(Math.Min((int)NbRDV, (RDV != null) ? RDV.Count : 0), AGENDA.MaxRDV); }
        }

        /// <summary>
        /// Length of the record: fixed part, the appointments written and 2 bytes.
        /// </summary>
        public unsafe ushort RecordLength
        {
            // For 3 appointments the length is 12 + 3 × sizeof(RV_AGENDA) + 2, so only the used
            // appointment slots are part of the row.
            get { return (ushort)(12 + RDVToWrite * sizeof(RV_AGENDA) + 2); }
        }

        public unsafe bool Fill(AGENDA* dst)
        {
            if (dst == null)
                return false;
            int n = RDVToWrite;
            dst->Jour = Jour;
            dst->OpenAM = OpenAM;
            dst->CloseAM = CloseAM;
            dst->OpenPM = OpenPM;
            dst->ClosePM = ClosePM;
            // The clamped count is stored rather than the NbRDV field, so the header matches the
            // number of appointment slots filled below.
            dst->NbRDV = (ushort)n;
            // The native RDV member is a fixed buffer, so rv + i addresses the i-th appointment
            // slot.
            RV_AGENDA* rv = (RV_AGENDA*)dst->RDV;
            for (int i = 0; i < n; i++)
            {
                // A null entry stops the copy and returns false, with the header and earlier slots
                // already written.
                if (RDV[i] == null || !RDV[i].Fill(rv + i))
                    return false;
            }
            return true;
        }

        public static unsafe explicit operator AGENDA_M(AGENDA* src)
        {
            AGENDA_M day = new AGENDA_M()
            {
                Jour = src->Jour,
                Date = (DateTime)InteropOWUtils_C.DayToDateTime(src->Jour),
                OpenAM = src->OpenAM,
                CloseAM = src->CloseAM,
                OpenPM = src->OpenPM,
                ClosePM = src->ClosePM,
                NbRDV = Math.Min(src->NbRDV, (ushort)AGENDA.MaxRDV),
                RDV = new List<RV_AGENDA_M>()
            };
            RV_AGENDA* rv = (RV_AGENDA*)src->RDV;
            for (int i = 0; i < day.NbRDV; i++)
                day.RDV.Add(RV_AGENDA_M.FromDay(rv[i], day.Jour));
            return day;
        }
    }

    /// <summary>
    /// Managed AGENDALOG: one change of an agenda. RDV is on day JourRDV, RDVold on day JourDEP.
    /// </summary>
    public class AGENDALOG_M
    {
        public ushort JourLog;
        public string HeureLog;
        public ushort JourRDV;
        public ushort JourDEP;
        public sbyte CabDEP;
        public ushort OpenAM;
        public ushort CloseAM;
        public ushort OpenPM;
        public ushort ClosePM;
        public sbyte TypeLog;
        public RV_AGENDA_M RDV;
        public RV_AGENDA_M RDVold;

        public unsafe bool Fill(AGENDALOG* dst)
        {
            if (dst == null)
                return false;
            dst->JourLog = JourLog;
            InteropOWUtils_C.SetCharsFromString(dst->HeureLog, 6, HeureLog);
            dst->JourRDV = JourRDV;
            dst->JourDEP = JourDEP;
            dst->CabDEP = CabDEP;
            dst->OpenAM = OpenAM;
            dst->CloseAM = CloseAM;
            dst->OpenPM = OpenPM;
            dst->ClosePM = ClosePM;
            dst->TypeLog = TypeLog;
            // A null RDV or RDVold leaves that part of the native record unchanged.
            if (RDV != null && !RDV.Fill(&dst->RDV))
                return false;
            if (RDVold != null && !RDVold.Fill(&dst->RDVold))
                return false;
            return true;
        }

        public static unsafe explicit operator AGENDALOG_M(AGENDALOG* src)
        {
            return new AGENDALOG_M()
            {
                JourLog = src->JourLog,
                HeureLog = InteropOWUtils_C.GetDefaultStringFromChars(src->HeureLog, 6),
                JourRDV = src->JourRDV,
                JourDEP = src->JourDEP,
                CabDEP = src->CabDEP,
                OpenAM = src->OpenAM,
                CloseAM = src->CloseAM,
                OpenPM = src->OpenPM,
                ClosePM = src->ClosePM,
                TypeLog = src->TypeLog,
                RDV = RV_AGENDA_M.FromDay(src->RDV, src->JourRDV),
                RDVold = RV_AGENDA_M.FromDay(src->RDVold, (src->JourDEP != 0) ? src->JourDEP : src->JourRDV)
            };
        }
    }

    /// <summary>
    /// Managed OBSAGENDARDV: remark text of an appointment, longueur bytes long.
    /// </summary>
    public class OBSAGENDARDV_M
    {
        public uint numero;
        public short longueur;
        public string Remark;

        public unsafe bool Fill(OBSAGENDARDV* dst)
        {
            // A negative longueur is rejected here because it is used as the length of the remark
            // buffer.
            if (dst == null || longueur < 0)
                return false;
            dst->numero = numero;
            dst->longueur = longueur;
            InteropOWUtils_C.SetCharsFromString(dst->Remark, longueur, Remark);
            return true;
        }

        public static unsafe explicit operator OBSAGENDARDV_M(OBSAGENDARDV* src)
        {
            return new OBSAGENDARDV_M()
            {
                numero = src->numero,
                longueur = src->longueur,
                Remark = InteropOWUtils_C.GetDefaultStringFromChars(src->Remark, src->longueur, false)
            };
        }
    }
}
