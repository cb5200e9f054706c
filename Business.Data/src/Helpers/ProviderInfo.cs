/*
 * Loads one provider's agenda settings from an INI file and turns them into the open hours for a
 * given date. The constructor picks the INI file and loads cabinet and practitioner data. Update
 * must then be called to fill the weekly open and closed slots, the closed dates, the per-date
 * planning exceptions and the act list. GetFinalOpenHours reads those properties, so calling it
 * before Update fails on null collections. Each weekday is parsed into two slots, morning then
 * afternoon, split between OpenHours and ClosedHours by their state; GetFinalOpenHours relies on
 * that pairing when it applies exceptions.
 */
using InteropOW_C;
using Online.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Business.Data.Helpers
{
    public class ProviderInfo
    {
        #region Helpers
        /// <summary>
        /// The Opened values are bitwise complements: OpenedAM is every bit except 0x1 and OpenedPM
        /// every bit except 0x4. So OpenedAM also carries the ClosedPM bit and OpenedPM the
        /// ClosedAM bit. A test such as (e &amp; OpenedAM) == OpenedAM passes only when e holds all
        /// those bits, which a lone ClosedPM (0x4) does not.
        /// </summary>
        [Flags]
        public enum PlanningExceptions
        {
            None = 0,
            ClosedAM = 0x00000001,
            OpenedAM = ~ClosedAM,
            ClosedPM = 0x00000004,
            OpenedPM = ~ClosedPM
        }
        #endregion Helpers

        #region Fields (key for parsing INI file)
        private const string AGENDA_CAT = "Agenda";
        private const string FAUTEUIL_KEY = "Nb fauteuil";
        private const string OPEN_VAL = "Ouvert";
        /// <summary>
        /// INI key names for the 16 act colours, in the order that numbers the default act names
        /// Acte 1 to Acte 16.
        /// </summary>
        private readonly string[] ActeColorKey = { "Maron", "Bleu", "Jaune", "Bleu clair", "Cyan clair", "Noir", "Rouge",
                                         "Vert", "Magenta", "Cyan", "Gris", "Gris clair", "Rouge clair", "Vert clair",
                                         "Magenta clair", "Blanc" };
        /// <summary>
        /// Maps each weekday to the INI key that holds its hours.
        /// </summary>
        private readonly Dictionary<DayOfWeek, string> WeekKey = new Dictionary<DayOfWeek, string>()
            {
                {DayOfWeek.Monday,      "Lundi"},
                {DayOfWeek.Tuesday,     "Mardi"},
                {DayOfWeek.Wednesday,   "Mercredi"},
                {DayOfWeek.Thursday,    "Jeudi"},
                {DayOfWeek.Friday,      "Vendredi"},
                {DayOfWeek.Saturday,    "Samedi"},
                {DayOfWeek.Sunday,      "Dimanche"}
            };
        #endregion Fields
        #region private members
        private IniFile _iniHelper = null;
        private Cabinet _cab = null;
        private List<Praticien> _prats = null;
        #endregion private

        #region Properties
        public int ProviderIndex { get; private set; }
        /// <summary>
        /// ProviderIndex is 1-based: index 2 with three practitioners returns _prats[1], while 0 or
        /// an index beyond the list gives null.
        /// </summary>
        public Praticien Provider { get { return (ProviderIndex > 0 && _prats?.Count >= ProviderIndex) ? _prats[ProviderIndex - 1] : null; } }
        public byte NumberOfRoom { get; set; }
        public Dictionary<DayOfWeek, List<Slot>> OpenHours { get; set; }
        public Dictionary<DayOfWeek, List<Slot>> ClosedHours { get; set; }
        public List<DateTime> SpecialDaysClosed { get; set; } // date completed
        public Dictionary<DateTime, PlanningExceptions> PlanExceptions { get; set; } // date completed
        // Days with an explicit "Ferme AM": OpenedPM already carries the ClosedAM bit.
        public List<DateTime> ClosedAMDays { get; private set; }
        public Dictionary<string, Acte> Actes { get; set; }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// A path with an extension is taken as the INI file itself, and constant data is read from
        /// its folder. Otherwise the path is the folder and the file is CABINET{n}.INI, e.g.
        /// CABINET2.INI for provider 2.
        /// </summary>
        public ProviderInfo(string strPath, int providerIndex)
        {
            ProviderIndex = providerIndex;
            if (Path.HasExtension(strPath))
            {
                _iniHelper = new IniFile(strPath);
                ConstHelper.GetConstData(Path.GetDirectoryName(strPath), out _cab, out _prats);
            }
            else
            {
                string iniFile = string.Format("CABINET{0}.INI", providerIndex);
                _iniHelper = new IniFile(Path.Combine(strPath, iniFile));
                ConstHelper.GetConstData(strPath, out _cab, out _prats);
            }
        }
        #endregion Constructors

        #region Public method
        /// <summary>
        /// Whole closed dates are matched on the date only, but PlanExceptions is looked up with
        /// day as given. An exception is therefore found only when day equals its key exactly, time
        /// included. Without an exception the OpenHours list itself is returned, not a copy.
        /// </summary>
        public List<Slot> GetFinalOpenHours(DateTime day)
        {
            List<Slot> res = new List<Slot>();
            if (SpecialDaysClosed.Exists(off => off.Date.Ticks.Equals(day.Date.Ticks))) // Si congé/fermé machine pendant toute la journée (ref multi-api ouverture ou union multi)
                return res;
            else
            {
                PlanningExceptions e = PlanningExceptions.None;
                if (PlanExceptions.ContainsKey(day))
                    e = PlanExceptions[day];

                List<Slot> opens = OpenHours[day.DayOfWeek];
                List<Slot> closes = ClosedHours[day.DayOfWeek];
                if (e != PlanningExceptions.None) // S'il  faut ajouter ou supprimer des plages horaires par rapport au planning usuel
                {
                    // After Update every weekday has two slots, so equal counts mean one open and
                    // one closed half-day.
                    if (opens.Count > 0 && opens.Count == closes.Count)
                    {
                        // Here the usual week has the morning closed and the afternoon open:
                        // closes[0] is the morning and opens[0] the afternoon. OpenedAM gives
                        // [morning, afternoon], with the second check skipped because OpenedAM
                        // carries the ClosedPM bit. ClosedAM or OpenedPM gives [afternoon], and
                        // ClosedPM gives an empty list.
                        if (opens[0].Starting > closes[0].Starting) /*Si première tranche du  journée commence plus tard que la seconde (strange !!)*/
                        {
                            if ((e & PlanningExceptions.OpenedAM) == PlanningExceptions.OpenedAM)
                            {
                                res.Add(closes[0]); // on ajoute la première tranche "matin"
                                if (opens.Count == 1)
                                    res.Add(opens[0]);
                            }
                            if ((e & PlanningExceptions.ClosedPM) == PlanningExceptions.None) // on ne ferme pas l'aprèm
                            {
                                res.Add(opens[0]);
                            }
                        }
                        else
                        {
                            // Here the morning is open and the afternoon closed. OpenedPM also
                            // sets the ClosedAM bit, so the first test alone would drop the
                            // morning; ClosedAMDays tells that case apart from an explicit morning
                            // closure. Ouvre PM alone gives [morning, afternoon], Ouvre PM and
                            // Ferme AM on the same date give [afternoon], and ClosedPM alone gives
                            // [morning].
                            if ((e & PlanningExceptions.ClosedAM) == PlanningExceptions.None
                                || ((e & PlanningExceptions.OpenedPM) == PlanningExceptions.OpenedPM && !ClosedAMDays.Contains(day)))  // on ne ferme pas le matin
                            {
                                res.Add(opens[0]);
                            }
                            if ((e & PlanningExceptions.OpenedPM) == PlanningExceptions.OpenedPM) // on ouvre l'aprèm
                            {
                                res.Add(closes[0]);
                            }

                        }
                    }
                    else
                    {
                        // This branch covers both halves open (two opens) or both closed (two
                        // closes). An all-open day with ClosedAM gives [afternoon]. An all-closed
                        // day with OpenedAM gives [morning], and with OpenedPM gives [afternoon].
                        if (opens.Count > closes.Count)
                        {
                            if ((e & PlanningExceptions.ClosedAM) == PlanningExceptions.None)  // on ne ferme pas le matin
                            {
                                res.Add(opens[0]);
                            }
                            if ((e & PlanningExceptions.ClosedPM) == PlanningExceptions.None) // on ne ferme pas l'aprèm
                            {
                                res.Add(opens[1]);
                            }
                        }
                        else
                        {
                            if ((e & PlanningExceptions.OpenedAM) == PlanningExceptions.OpenedAM) // on ouvre le matin
                            {
                                res.Add(closes[0]);
                            }
                            if ((e & PlanningExceptions.OpenedPM) == PlanningExceptions.OpenedPM) // on ouvre l'aprèm
                            {
                                res.Add(closes[1]);
                            }
                        }
                    }
                    return res;
                }
                else
                    return opens;
            }
        }

        /// <summary>
        /// Loads all settings; returns false if a weekday entry has fewer than six comma parts.
        /// Each call starts again from empty day dictionaries, so an edited file can be reloaded.
        /// </summary>
        public bool Update()
        {
            OpenHours = null;
            ClosedHours = null;
            byte nbRoom = 1;
            // byte.TryParse sets nbRoom to 0 when the value fails to parse, so a text such as
            // "abc" or "300" yields 0 rooms rather than the default of 1.
            byte.TryParse(_iniHelper.GetStringValue(AGENDA_CAT, FAUTEUIL_KEY, "1"), out nbRoom);
            NumberOfRoom = nbRoom;
            foreach (var item in WeekKey)
            {
                // Each weekday value holds six comma parts: morning start, state and end, then
                // afternoon start, state and end; extra parts are ignored and Sunday defaults to
                // closed.
                string valueDefault = "7h00, Ouvert, 12h00, 14h00, Ouvert, 19h00";
                if (item.Key == DayOfWeek.Sunday)
                    valueDefault = "8h00, Fermé, 12h00, 14h00, Fermé, 19h00";
                string val = _iniHelper.GetStringValue(AGENDA_CAT, item.Value, valueDefault);
                string[] elem = val.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Returning here leaves OpenHours holding only the days parsed so far (or null on
                // the first day), and every later setting keeps its value from any earlier call.
                if (elem.Length < 6)
                    return false;
                if (OpenHours == null)
                    OpenHours = new Dictionary<DayOfWeek, List<Slot>>();
                if (ClosedHours == null)
                    ClosedHours = new Dictionary<DayOfWeek, List<Slot>>();
                List<Slot> lstOpen = new List<Slot>();
                List<Slot> lstClosed = new List<Slot>();
                // Matin
                string strNoSpaces = elem[0].Trim();
                // 7h00 becomes 7:00 for DateTime.Parse, which gives that time on the current date,
                // so slot times carry the date of the Update call; an unparsable time throws.
                strNoSpaces = strNoSpaces.Replace('h', ':');
                DateTime date1 = DateTime.Parse(strNoSpaces);
                strNoSpaces = elem[2].Trim();
                strNoSpaces = strNoSpaces.Replace('h', ':');
                DateTime date2 = DateTime.Parse(strNoSpaces);
                Slot slot = new Slot() { Starting = date1, Stoping = date2 };
                string openStr = elem[1].Trim();
                // Only the exact text Ouvert opens a half-day; any other state puts the slot in
                // ClosedHours.
                if (openStr.Equals(OPEN_VAL))
                {
                    lstOpen.Add(slot);
                }
                else
                    lstClosed.Add(slot);
                // AM
                strNoSpaces = elem[3].Trim();
                strNoSpaces = strNoSpaces.Replace('h', ':');
                date1 = DateTime.Parse(strNoSpaces);
                strNoSpaces = elem[5].Trim();
                strNoSpaces = strNoSpaces.Replace('h', ':');
                date2 = DateTime.Parse(strNoSpaces);
                slot = new Slot() { Starting = date1, Stoping = date2 };
                openStr = elem[4].Trim();
                if (openStr.Equals(OPEN_VAL))
                {
                    lstOpen.Add(slot);
                }
                else
                    lstClosed.Add(slot);
                OpenHours.Add(item.Key, lstOpen);
                ClosedHours.Add(item.Key, lstClosed);
            }

            // Jours fermés machine
            string[] ferieIndex = { "Ferie cour", "Ferie suiv" };
            SpecialDaysClosed = new List<DateTime>();
            foreach (var idx in ferieIndex)
            {
                string strDate = _iniHelper.GetStringValue(AGENDA_CAT, idx, "");
                string[] dates = strDate.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var strNoSpaces in dates)
                {
                    ushort packedDate = 0;
                    // Unparsable entries and dates the converter returns as null are skipped.
                    if (ushort.TryParse(strNoSpaces, out packedDate))
                    {
                        ValueType date = InteropOWUtils_C.DateJJJAAToDateTime(packedDate);
                        if (date != null)
                            SpecialDaysClosed.Add((DateTime)date);
                    }
                }
            }
            // Congés
            string[] congeIndex = { "Conge cour", "Conge suiv" };
            foreach (var idx in congeIndex)
            {
                string strDate = _iniHelper.GetStringValue(AGENDA_CAT, idx, "");
                string[] dates = strDate.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var strNoSpaces in dates) // Dates ou périodes : x , jours1 - jours2 , ...
                {
                    ushort packedDate = 0;
                    // A single date is added directly; a part containing '-' is a range whose two
                    // ends are both included.
                    if (!strNoSpaces.Contains('-'))
                    {
                        ushort.TryParse(strNoSpaces, out packedDate);
                        SpecialDaysClosed.Add((DateTime)InteropOWUtils_C.DateJJJAAToDateTime(packedDate));
                    }
                    else
                    {
                        var array = strNoSpaces.Split(new[] { '-' });
                        List<ValueType> dt = new List<ValueType>();
                        foreach (var dtStr in array)
                        {
                            ushort.TryParse(dtStr, out packedDate);
                            if (packedDate > 0)
                                dt.Add(InteropOWUtils_C.DateJJJAAToDateTime(packedDate));
                        }
                        if (dt.Count != 0)
                        {
                            // Ends that convert to the 10th and 12th of a month give a span of 2
                            // days, so the loop adds the 10th, 11th and 12th.
                            TimeSpan num = (DateTime)dt[1] - (DateTime)dt[0];
                            for (ushort i = 0; i < num.Days + 1; i++)
                                SpecialDaysClosed.Add(((DateTime)dt[0]).AddDays(i));
                        }
                    }
                }
            }
            // Exceptions de plannings
            string[] excepKeys = { "Ouvre AM prec", "Ouvre AM cour", "Ouvre AM suiv", "Ouvre PM prec", "Ouvre PM cour",
                                   "Ouvre PM suiv", "Ferme AM prec", "Ferme AM cour", "Ferme AM suiv", "Ferme PM prec",
                                   "Ferme PM cour", "Ferme PM suiv"};
            // excepVal pairs index by index with excepKeys: three keys each (prec, cour, suiv) for
            // OpenedAM, OpenedPM, ClosedAM and ClosedPM.
            PlanningExceptions[] excepVal = { PlanningExceptions.OpenedAM, PlanningExceptions.OpenedAM, PlanningExceptions.OpenedAM,
                                              PlanningExceptions.OpenedPM, PlanningExceptions.OpenedPM, PlanningExceptions.OpenedPM,
                                              PlanningExceptions.ClosedAM, PlanningExceptions.ClosedAM, PlanningExceptions.ClosedAM,
                                              PlanningExceptions.ClosedPM, PlanningExceptions.ClosedPM, PlanningExceptions.ClosedPM,  };
            PlanExceptions = new Dictionary<DateTime, PlanningExceptions>();
            ClosedAMDays = new List<DateTime>();
            for (int i = 0; i < excepKeys.Length; ++i)
            {
                string key = excepKeys[i];
                PlanningExceptions action = excepVal[i];
                string strDate = _iniHelper.GetStringValue(AGENDA_CAT, key, "");
                string[] dates = strDate.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var strNoSpaces in dates)
                {
                    ushort packedDate = 0;
                    if (ushort.TryParse(strNoSpaces, out packedDate))
                    {
                        ValueType datetime = InteropOWUtils_C.DateJJJAAToDateTime(packedDate);
                        if (datetime != null)
                        {
                            // Several keys on one date are OR-merged. Ouvre PM plus Ferme AM gives
                            // the same value as Ouvre PM alone, so this list is the only record of
                            // the explicit morning closure.
                            if (action == PlanningExceptions.ClosedAM)
                                ClosedAMDays.Add((DateTime)datetime);
                            if (!PlanExceptions.ContainsKey((DateTime)datetime))
                                PlanExceptions.Add((DateTime)datetime, action);
                            else
                                PlanExceptions[(DateTime)datetime] |= action;
                        }
                    }
                }
            }
            // On update les couleurs nom et durées d'actes persos
            Actes = new Dictionary<string, Acte>();
            int cnt = 1;
            foreach (var cltKey in ActeColorKey)
            {
                // cnt advances for every colour key, so the third key Jaune defaults to "Acte 3,
                // 30", giving Description "Acte 3" and Duration 30.
                string strDefaulModel = string.Format("Acte {0}, 30", cnt++);
                string val = _iniHelper.GetStringValue(AGENDA_CAT, cltKey, strDefaulModel);
                string[] elem = val.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (elem.Count() > 1)
                {
                    int res = 0;
                    // An entry needs at least two parts with an integer second part (surrounding
                    // spaces allowed); otherwise that colour gets no act. The description is not
                    // trimmed.
                    if (int.TryParse(elem[1], out res))
                        Actes.Add(cltKey, new Acte() { Description = elem[0], Duration = res });
                }
            }
            return true;
        }
        #endregion Public methods
    }
}
