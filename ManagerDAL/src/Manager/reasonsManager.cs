/*
 * Builds the appointment reasons offered for booking from BookingreasonsManager's list, numbering
 * them by position. getreasonsFull pairs each reason with a shape rule that carries the same
 * number and the act's TimeActe. SaveToJson writes both lists to Rootreasons.json. The name-to-id
 * lookups rebuild the same numbering through getListreasons, so their ids agree with the saved
 * file only while the general list keeps its order. getListIdReasonsbyday maps a slot's date and
 * start hour to a half-day and returns the ids of the practitioner's reasons booked for it.
 */
using JsonModel;
using ManagerDAL.Helpers;
using System.IO;
using System;
using System.Collections.Generic;
using Cyvelix.Core.Diagnostic;
using System.Runtime.Serialization.Json;

namespace ManagerDAL.Manager
{
    public class reasonsManager
    {
        /// <summary>
        /// Reason n and shape rule n share the string n as externalId and as their single
        /// reasonExternalIds entry, with order n. For two acts the result holds reasons "1" and "2"
        /// and rules with order 1 and 2, each target built from its act's TimeActe.
        /// </summary>
        public static Rootreasons getreasonsFull()
        {
            Rootreasons motifs = new Rootreasons();
            try
            {
                List<appointmentShapeRules> appointmentShapeRules = new List<appointmentShapeRules>();
                List<Booking> listAllreasons = BookingreasonsManager.getBookingreasonsGeneral();
                List<reasons> listreasons = new List<reasons>();

                if (listAllreasons == null)
                {
                    CyvelixLog.Error("Echec lors du test de la liste des motifs");
                    // Returns null here, as an exception later does too;
                    // SaveToJson rejects the null case.
                    return null;
                }
                int index = 1;
                foreach (var item in listAllreasons)
                {
                    listreasons.Add(new reasons()
                    {
                        active = true,
                        displayOrder = index.ToString(),
                        externalId = index.ToString(),
                        displayText = item.NameActe
                    });

                    appointmentShapeRules.Add(new appointmentShapeRules
                    {
                        parameters = new parameters
                        {
                            reasonExternalIds = new List<string>() { index.ToString() }
                        },
                        order = index,
                        target = new target(item.TimeActe)
                    });
                    index++;
                }

                motifs.appointmentShapeRules = appointmentShapeRules;
                motifs.reasons = listreasons;

                return motifs;
            }
            catch (Exception ex)
            {
                CyvelixLog.Error("Echec lors de la création des motifs", ex);
                return null;
            }
        }

        /// <summary>
        /// Instance method, unlike the others. Returns the externalId of the first reason whose
        /// displayText equals nameMotif exactly, or null when none does.
        /// </summary>
        public string getIdreasons(string nameMotif)
        {
            List<reasons> listreasons = getListreasons();
            foreach (var item in listreasons)
            {
                if (item.displayText == nameMotif)
                {
                    return item.externalId;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the same reasons as getreasonsFull without the rules, so an act gets the same id
        /// in both while the source order is unchanged.
        /// </summary>
        public static List<reasons> getListreasons()
        {
            List<Booking> listAllreasons = BookingreasonsManager.getBookingreasonsGeneral();
            List<reasons> listreasons = new List<reasons>();
            int index = 1;
            foreach (var item in listAllreasons)
            {
                listreasons.Add(new reasons()
                {
                    active = true,
                    displayOrder = index.ToString(),
                    externalId = index.ToString(),
                    displayText = item.NameActe
                });
                index++;
            }
            return listreasons;
        }

        /// <summary>
        /// Numbers the practitioner's own booking entries from 1, so these ids are positions in
        /// that list and need not match the ids from getListreasons for the same name. Returns null
        /// when the practitioner has no entries.
        /// </summary>
        public static List<reasons> getListreasonsWithReasonbyday(int IdPraticien)
        {
            var bookingreasonsByPraticien = BookingreasonsManager.getBookingreasons(IdPraticien);
            if (bookingreasonsByPraticien == null || bookingreasonsByPraticien.Count == 0)
                return null;
            List<reasons> listreasons = new List<reasons>();
            int index = 1;
            foreach (var item in bookingreasonsByPraticien)
            {
                listreasons.Add(new reasons()
                {
                    active = true,
                    displayOrder = index.ToString(),
                    externalId = index.ToString(),
                    displayText = item.NameActe
                });

                index++;
            }
            return listreasons;
        }

        /// <summary>
        /// Rewrites Rootreasons.json from scratch via File.Create. Returns false without touching
        /// the file when the build returned null.
        /// </summary>
        public static bool SaveToJson()
        {
            var allreasons = getreasonsFull();
            if (allreasons == null)
                return false;

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(Rootreasons));
            using (FileStream fs = System.IO.File.Create(PathManager.PathDirectoryJSon + "\\Rootreasons.json"))
            {
                serializer.WriteObject(fs, allreasons);
            }
            return true;
        }


        /// <summary>
        /// Renvoi la liste des Id de Motifs a partir des noms de motifs
        /// </summary>
        private static List<string> getReasonsIdbyday(List<string> nameMotif)
        {
            List<string> listReasonsID = new List<string>();
            // An empty name list gives an empty id list.
            if (nameMotif.Count <= 0)
                return listReasonsID;

                // Every name is checked against every reason, and each hit adds an id. A name
                // repeated in nameMotif, or shared by two reasons, therefore yields repeated or
                // several ids, and names with no reason add nothing.
                foreach (var name in nameMotif)
                {
                    // getListreasons is rebuilt once for each name.
                    foreach (var reasons in getListreasons())
                    {
                        if (reasons.displayText == name)
                        {
                            listReasonsID.Add(reasons.externalId);
                        }
                    }
                }

            return listReasonsID;

        }



        /// <summary>
        /// Obtenir la liste des IDreasons a afficher le jour le moment de la journée
        /// et d'afficher les Id de motif adequat.
        /// </summary>
        public static List<string> getListIdReasonsbyday(Slot slot, DateTime date, int idpraticien)
        {
            List<string> listReasonsName = new List<string>();
            var listBooking = BookingreasonsManager.getBookingreasons(idpraticien);

            DayMiddle day;

            // The hour is the first two characters of slot.start parsed as an integer, so start
            // must begin with two digits. "14:30" gives 14 and the afternoon value, while "09:00"
            // and "12:45" give the morning value.
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    if (int.Parse(slot.start.Substring(0, 2)) >= 13)
                        day = DayMiddle.LundiApresMidi;
                    else day = DayMiddle.LundiMatin;
                    break;

                case DayOfWeek.Tuesday:
                    if (int.Parse(slot.start.Substring(0, 2)) >= 13)
                        day = DayMiddle.MardiApresMidi;
                    else day = DayMiddle.MardiMatin;
                    break;

                case DayOfWeek.Wednesday:
                    if (int.Parse(slot.start.Substring(0, 2)) >= 13)
                        day = DayMiddle.MercrediApresMidi;
                    else day = DayMiddle.MercrediMatin;
                    break;

                case DayOfWeek.Thursday:
                    if (int.Parse(slot.start.Substring(0, 2)) >= 13)
                        day = DayMiddle.JeudiApresMidi;
                    else day = DayMiddle.JeudiMatin;
                    break;

                case DayOfWeek.Friday:
                    if (int.Parse(slot.start.Substring(0, 2)) >= 13)
                        day = DayMiddle.VendrediApresMidi;
                    else day = DayMiddle.VendrediMatin;
                    break;

                case DayOfWeek.Saturday:
                    if (int.Parse(slot.start.Substring(0, 2)) >= 13)
                        day = DayMiddle.SamediApresMidi;
                    else day = DayMiddle.SamediMatin;
                    break;

                case DayOfWeek.Sunday:
                    if (int.Parse(slot.start.Substring(0, 2)) >= 13)
                        day = DayMiddle.DimanchApresMidi;
                    else day = DayMiddle.DimanchMatin;
                    break;

                default: day = DayMiddle.aucun;
                    break;
            }

            // Every booking entry of the practitioner whose dayMiddle equals the computed half-day
            // adds its act name, repeats included.
            foreach (var item in listBooking)
            {
                if (day == item.dayMiddle)
                {
                    listReasonsName.Add(item.NameActe);
                }
            }


            // Names become ids through the general numbering of getListreasons, not the
            // practitioner's own, so the ids are the ones getreasonsFull writes to
            // Rootreasons.json.
            return getReasonsIdbyday(listReasonsName);
        }




    }
}
