using BtrNetLib.Converter;
using BtrNetModel.EntitiesV3;
using BtrNetLib.Interop;
using System;
using BtrNetModel;

namespace BtrNetLib
{
    public static class BtrHelper
    {
        #region Btr to Net

        /// <summary>
        /// Global switch. When true, GetString skips trimming for every caller.
        /// </summary>
        public static bool bBypassStrTrim = false;

        /// <summary>
        /// The text ends at the first '\0'; without one, the whole array is used. Returns null on
        /// any failure, such as a null array.
        /// </summary>
        public static string GetString(char[] charArray, bool withTrim = true)
        {
            try
            {
                var s = new string(charArray);
                var index = s.IndexOf((char)0);
                if (index < 0)
                {
                    index = s.Length;
                }
                s = s.Substring(0, index);
                if (withTrim && !BtrHelper.bBypassStrTrim)
                    s = s.Trim();

                return s;
            }
            catch (Exception ex)
            {
                return null;
            }
        }        
        #endregion

        public static W ConversionBtrToNet<T, W>(this T btrData)
            where T : struct
            where W : class, new()
        {
            var conv = new BtrConversion<T, W>();
            return conv.ConversionBtrToNet(btrData);
        }

        public static W ConversionNetToBtr<T, W>(this T netData)
            where T : class, new()
            where W : struct
        {
            var conv = new BtrConversionReverse<T, W>();
            return conv.ConversionNetToBtr(netData);
        }


        //  AA MM JJ        Type_date_longue_V3 Jour ref 01/01/1900

        /// <summary>
        /// Convertit une Date en un entier ANNEE(année-1900)MOIS(1-12)JOURS(1-31) V3
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static int GetDateLongueV3(DateTime dt)
        {
            if (dt == DateTime.MinValue)
                return -1;
            return ((dt.Year - 1900) * 10000) + (dt.Month * 100) + dt.Day;
        }

        /// <summary>
        /// Convertit une Date en un entier (nb de jours depuis 1980) V3
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static UInt16 GetDateCourteV3(this DateTime dt)
        {
            DateTime dtRef = new DateTime(1980, 1, 1);
            if (dt < dtRef)
                return 0;

            return (ushort)(dt - dtRef).Days;
        }

        /// <summary>
        /// Convertit une date en un entier HHMM (avec chaque caractère sur 4 bits) V3
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static UInt16 GetHeureCourteV3(this DateTime dt)
        {
            int bloc = 0;
            if (dt.Hour >= 10)
            {
                bloc = dt.Hour / 10;
                bloc = bloc << 4;
                bloc += dt.Hour - ((dt.Hour / 10) * 10);
            }
            else
            {
                bloc = dt.Hour;
            }
            bloc = bloc << 4;
            if (dt.Minute >= 10)
            {
                bloc += dt.Minute / 10;
                bloc = bloc << 4;
                bloc += dt.Minute - ((dt.Minute / 10) * 10);
            }
            else
            {
                bloc = bloc << 4;
                bloc += dt.Minute;
            }
            return (UInt16)bloc;
        }

        /// <summary>
        /// Ajoute à une date une "Heure Courte" HHMM (avec chaque caractère sur 4 bits) V3
        /// </summary>
        /// <param name="date"></param>
        /// <param name="val"></param>
        /// <returns></returns>
        public static DateTime AddHeureCourte(DateTime date, UInt16 val)
        {
            // Decodes the same 4-bit HHMM layout as GetHeureCourteV3. 0 is read as no time, so
            // midnight adds nothing.
            if (val > 0)
            {
                int iHeure = ((val >> 12) * 10) + ((val >> 8) & 0xF);
                int iMin = (((val >> 4)) & 0xF) * 10 + (val & 0xF);
                date = date.AddHours(iHeure).AddMinutes(iMin);
            }
            return date;
        }

        /// <summary>
        /// Convertit un entier ANNEE(année-1900)MOIS(1-12)JOURS(1-31) V3 en une date
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static DateTime GetDateFromDateLongue(Int32 val)
        {
            DateTime dt = new DateTime();
            if (val > 0)
            {
                int iAnnee = 1900 + (val / 10000);
                int iMois = (val - ((val / 10000) * 10000)) / 100;
                int iJour = val - ((iAnnee - 1900) * 10000) - (iMois * 100);
                if (iMois > 12)
                    iMois = iJour = 1;
                try
                {
                    dt = new DateTime(iAnnee, iMois, iJour).Date;
                }
                catch
                {
                    dt = DateTime.MinValue;
                }
            }
            return dt;
        }

        /// <summary>
        /// Convertit un entier (nb de jours depuis 1980) + HH MM (chaque caractère sur 4 bits) V3 en une date
        /// </summary>
        /// <param name="valD"></param>
        /// <param name="valH"></param>
        /// <returns></returns>
        public static DateTime GetDateFromDateCourte(UInt16 valD, UInt16 valH = 0)
        {
            DateTime dt;
            DateTime dtRef = new DateTime(1980, 1, 1);
            dtRef = dtRef.AddDays(valD);
            dt = dtRef.Date;

            if (valH > 0)
            {
                int iHeure = ((valH >> 12) * 10) + ((valH >> 8) & 0xF);
                int iMin = (((valH >> 4)) & 0xF) * 10 + (valH & 0xF);
                dtRef = dt.AddHours(iHeure);
                dt = dtRef.AddMinutes(iMin);
            }

            return dt;
        }
       
    }
}
