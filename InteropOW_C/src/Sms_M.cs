/*
 * SMSClient_M carries one SMSCLIENT line in managed form. Fill writes it into native memory, and
 * the explicit operator reads it straight from a record pointer. SMSClientM_CLE holds the five
 * fields of key 3 and converts them into the native SMSCLIENT_CLE struct used as the search value
 * for that key.
 */
using System.Runtime.InteropServices;

namespace InteropOW_C
{
    /// <summary>
    /// Managed SMSCLIENT: one SMS reminder of an appointment.
    /// </summary>
    public class SMSClient_M
    {
        public uint Fiche;
        public ushort CabinetId;
        public ushort JourRDV;
        public ushort HeureRDV;
        public sbyte Fauteuil;
        public sbyte EtatSMS;
        public ushort DureeRDV;
        public sbyte EtatRDV;
        public string DateEnvoi;
        public string HeureEnvoi;
        public string NumTel;
        public ushort JourPriseRDV;
        public string NomSansFiche;
        public string PrenomSansFiche;
        public ushort DelaiSansFiche;
        public string reserve;

        /// <summary>
        /// Returns false only for a null pointer. Otherwise it writes every field except reserve,
        /// and text fields are given the 20-byte lengths of their arrays.
        /// </summary>
        public unsafe bool Fill(SMSCLIENT* dst)
        {
            if (dst == null)
                return false;
            // The uint to int cast wraps: for example, 4294967295 is stored as -1, and the reading
            // operator casts it back to 4294967295, so the value survives the round trip.
            dst->fiche = (int)Fiche;
            dst->cabinetid = CabinetId;
            dst->jourrdv = JourRDV;
            dst->hrdv = HeureRDV;
            dst->fauteuil = Fauteuil;
            dst->etatenvoi = EtatSMS;
            dst->duree = DureeRDV;
            dst->etatrdv = EtatRDV;
            InteropOWUtils_C.SetCharsFromString(dst->datenvoi, 20, DateEnvoi);
            InteropOWUtils_C.SetCharsFromString(dst->heureenvoi, 20, HeureEnvoi);
            InteropOWUtils_C.SetCharsFromString(dst->telnum, 20, NumTel);
            dst->jrpriserdv = JourPriseRDV;
            InteropOWUtils_C.SetCharsFromString(dst->nomsansfiche, 20, NomSansFiche);
            InteropOWUtils_C.SetCharsFromString(dst->prenomsansfiche, 20, PrenomSansFiche);
            dst->delaisansfiche = DelaiSansFiche;
            return true;
        }

        /// <summary>
        /// Reads directly from the memory src points to, so src must point at a full 227-byte
        /// record for the duration of the call.
        /// </summary>
        public static unsafe explicit operator SMSClient_M(SMSCLIENT* src)
        {
            return new SMSClient_M()
            {
                Fiche = (uint)src->fiche,
                CabinetId = src->cabinetid,
                JourRDV = src->jourrdv,
                HeureRDV = src->hrdv,
                Fauteuil = src->fauteuil,
                EtatSMS = src->etatenvoi,
                DureeRDV = src->duree,
                EtatRDV = src->etatrdv,
                DateEnvoi = InteropOWUtils_C.GetDefaultStringFromChars(src->datenvoi, 20),
                HeureEnvoi = InteropOWUtils_C.GetDefaultStringFromChars(src->heureenvoi, 20),
                NumTel = InteropOWUtils_C.GetDefaultStringFromChars(src->telnum, 20),
                JourPriseRDV = src->jrpriserdv,
                NomSansFiche = InteropOWUtils_C.GetDefaultStringFromChars(src->nomsansfiche, 20),
                PrenomSansFiche = InteropOWUtils_C.GetDefaultStringFromChars(src->prenomsansfiche, 20),
                DelaiSansFiche = src->delaisansfiche,
                reserve = InteropOWUtils_C.GetDefaultStringFromChars(src->reserve, 108)
            };
        }
    }

    /// <summary>
    /// Full key of an SMS line, marshalled as SMSCLIENT_CLE (fields in key order).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class SMSClientM_CLE
    {
        public uint Fiche;
        public ushort CabinetId;
        public ushort JourRDV;
        public ushort HeureRDV;
        public sbyte Fauteuil;

        /// <summary>
        /// Copies field by field into the 11-byte struct in key order: fiche, cabinetid, jourrdv,
        /// hrdv, fauteuil. That matches bytes 0 to 10 of an SMSCLIENT record, which form key 3.
        /// </summary>
        public static explicit operator SMSCLIENT_CLE(SMSClientM_CLE key)
        {
            return new SMSCLIENT_CLE()
            {
                fiche = key.Fiche,
                cabinetid = key.CabinetId,
                jourrdv = key.JourRDV,
                hrdv = key.HeureRDV,
                fauteuil = key.Fauteuil
            };
        }
    }
}
