/*
 * Builds the list of open days and slots that is sent for one provider. GetSlotModelCyvelix reads
 * the chair from OptionsManager and the weekly opening hours from OpeningSlotManager. For each day
 * it queries AppointementsModel.AllOpenSlots over the span of that day's openings, then cuts the
 * result to each opening range with FilterSlot. The cut slots are de-duplicated, stripped of
 * zero-length entries, converted to JSON Date objects and enriched with reasons by
 * ConverterObjBtrieve. ConstruitDateVide pads such a list with empty entries for days of the
 * interval that have no slots. The static refdate is shared by all callers.
 */
using System;

using System.Collections.Generic;

using Cyvelix.Core.Diagnostic;
using JsonModel;

using Business.Data.Helpers;
using System.Linq;

using ManagerDAL.Helpers;

using ManagerDAL.Converters;

namespace ManagerDAL.Manager
{
    // responsable de la construction de Cyvelix.modelslote avec l'aide de Business.data.helper et btrieve.dll
    public class SlotManager
    {
        /// <summary>
        /// Static, so concurrent calls to GetSlotModelCyvelix overwrite each other's current day.
        /// </summary>
        private static DateTime refdate;
        /// <summary>
        /// Methode qui permet de construire une List<date> de thoery model de json
        /// </summary>
        /// <param name="DatesFinal"></param>
        /// <param name="interval"></param>
        /// <returns></returns>
        public static List<Date> ConstruitDateVide(List<Date> DatesFinal, Interval interval)
        {
             try
            {
                // A null or empty list, or a null interval, is returned unchanged. Padding needs
                // DatesFinal[0] to copy its type.
                if (DatesFinal != null && DatesFinal.Count > 0 && interval!=null)
                {
                    List<Date> ListForfill = new List<Date>();
                    // Example: NbrJour = 3 and DatesFinal holds only start+1. Then start+0 and
                    // start+2 are added with empty slot lists, giving three entries.
                    for (int i = 0; i < interval.NbrJour; i++)
                    {
                        bool Found = false;
                        DateTime startforcomparaison = interval.DateTimeStart.AddDays(i);
                        foreach (Date j in DatesFinal)
                        {
                            if (j.date == startforcomparaison.ToString("yyyy-MM-dd"))
                            {
                                Found = true;
                                break;
                            }
                        }
                        if (!Found)
                        {
                            // Missing days are appended after the existing ones, so the list is
                            // not re-sorted by date. The "yyyy-MM-dd" text must match the format
                            // of the existing date strings, or every day is seen as missing.
                            ListForfill.Add(new Date(startforcomparaison.ToString("yyyy-MM-dd"), DatesFinal[0].type, new List<JsonModel.Slot>()));
                        }
                    }
                    if (ListForfill != null && ListForfill.Count > 0)
                        DatesFinal.AddRange(ListForfill);
                return DatesFinal;
                }
            }

            catch (Exception e)
            {
                CyvelixLog.Error("Erreur lors de la "+ "création des slots vides", e); return DatesFinal;
            }
            return DatesFinal;
        }

        public SlotManager()
        {
         
        }
        /// <summary>
        /// /// methode permettant de recuperer tous les slots de l'agenda Cyvelix
        /// </summary>
        /// <param name="interval"></param>
        /// <param name="providerIndex"></param>
        /// <returns></returns>
        public static List<Date> GetSlotModelCyvelix(Interval interval, int providerIndex, Boolean IfPatientExist)
        {
            
            OptionsRdv temp = OptionsManager.GetOptions(providerIndex);
           
            // The chair number comes from the provider's options and defaults to 1 when none are
            // found.
            byte room = (temp != null) ? temp.IdFauteuil : (byte)1;

            List<JsonModel.Date> DatesFinal = new List<JsonModel.Date>();
            List<Business.Data.Helpers.Slot> allOpenSlots = new List<Business.Data.Helpers.Slot>();
            List<Business.Data.Helpers.Slot> allOpenSlotsbyDay = new List<Business.Data.Helpers.Slot>();
            List<OpeningSlot> listSlot;

            Business.Data.Helpers.Slot _filterParam = new Business.Data.Helpers.Slot();
            OpeningSlot _openingSlot = new OpeningSlot();

            try
            {

                // The opening hours are indexed by day of week. An empty list leads to one query
                // over the whole interval, with no cutting.
                listSlot = OpeningSlotManager.GetOpeningSlotinJson(providerIndex);

                CyvelixLog.Info("Récupération des horaires d'ouverture du cabinet, nombre total : " + listSlot.Count);

                //if there's no set opening time, search the whole requested interval
                if(listSlot.Count==0)
                {
                    _filterParam.Starting = interval.DateTimeStart;
                    _filterParam.Stoping = interval.DateTimeEnd;
                    allOpenSlots = AppointementsModel.AllOpenSlots(PathManager.PathCyvelix, _filterParam, providerIndex, room);
                }
                else
                {
                    for (int i = 0; i < interval.NbrJour; i++)
                    {
                       
                        allOpenSlotsbyDay.Clear();
                        DateTime Dt = interval.DateTimeStart.AddDays(i);
                        refdate = Dt.Date;
                        // Only the first opening entry for the weekday is used. Days with no entry
                        // or no ranges are skipped and produce no slots.
                        _openingSlot = listSlot.Find(f=>f.daysfWeek==refdate.DayOfWeek);
                        // search if there is opening time and starting setting the stopping slot and filter time with this setting, if not will jump to the next day item till the interval of the days requested is done
                        if (_openingSlot?.ListOpening!=null)
                        {                            
                            // The agenda query spans from the earliest opening to the latest closing;
                            // each range is then cut separately from that result.
                            _filterParam.Starting = refdate.AddHours(_openingSlot.ListOpening.Min(o => o.debut));
                            _filterParam.Stoping = refdate.AddHours(_openingSlot.ListOpening.Max(o => o.fin));
                            allOpenSlotsbyDay.AddRange(AppointementsModel.AllOpenSlots(PathManager.PathCyvelix, _filterParam, providerIndex, room));
                            if (allOpenSlotsbyDay != null)
                            {
                                for (int j = 0; j < _openingSlot.ListOpening.Count; j++)
                                {
                                    // Example: ranges 8–12 and 14–18 give one query from 8:00 to
                                    // 18:00. That result is then cut twice, once into 8–12 and
                                    // once into 14–18, so slots in the 12–14 gap are dropped.
                                    _filterParam.Starting = refdate.AddHours(_openingSlot.ListOpening[j].debut);
                                    _filterParam.Stoping = refdate.AddHours(_openingSlot.ListOpening[j].fin);
                                    // If FilterSlot returns null after an error, AddRange throws
                                    // and the outer catch returns null.
                                    allOpenSlots.AddRange(FilterSlot(allOpenSlotsbyDay, _filterParam));
                                }
                            }
                        }
                    }
                }

                if (allOpenSlots != null)
                {                    

                    // Distinct relies on the equality defined by Business.Data.Helpers.Slot.
                    List<Business.Data.Helpers.Slot> allOpenSlotsDist = allOpenSlots.Distinct().ToList();   // distinct is used in case opening hours are overlapping to avoid duplicate
                    // Removes slots whose start equals their end. Such slots can appear when
                    // cutting reduces a slot to a point.
                    allOpenSlotsDist = filterNull(allOpenSlotsDist);
                    CyvelixLog.Info("Récuperation des plages disponibles dans cyvelix, nombre total : " + allOpenSlots.Count +" /n praticien N°"+ providerIndex);

                    // Conversion into json time model
                    List<Date> Finaldates= ConverterObjBtrieve.ConversionListBtrieveForListPointData(allOpenSlotsDist, IfPatientExist);
                    CyvelixLog.Info("Conversion au format btrieve");


                    // Reasons are added per provider after conversion, and this list is the
                    // method's result.
                    List<Date> FinaldatesAddreason = ConverterObjBtrieve.ConversionListAddreason(Finaldates,providerIndex);
                    CyvelixLog.Info("Ajout des raisons");
                    return FinaldatesAddreason;
                }
                else
                {

                    // Callers treat null as failure. sendConfiguration then throws at the
                    // assignment's consumer, and CompareDate returns null.
                    CyvelixLog.Error("Erreur lors de recupération des plages disponibles dans cyvelix");
                    return null;
                }
            }

            catch (Exception e)
            {
                CyvelixLog.Error("Erreur lors de recupération des plages disponibles dans cyvelix", e);
                return null;
            }
        }

        //filtre responsable de trier les slots sur leurs débuts fins pour verifier l'intersection
        private static IEnumerable<Business.Data.Helpers.Slot> FilterSlot(List<Business.Data.Helpers.Slot> slotsTemp, Business.Data.Helpers.Slot _filterParam)
        {
            // Each kept slot is a new copy carrying only Starting and Stoping. The input list is
            // not modified, and other Slot properties are not carried over.
            List<Business.Data.Helpers.Slot> newSlots = new List<Business.Data.Helpers.Slot>();
            try
            {
                foreach (Business.Data.Helpers.Slot slot in slotsTemp)
                {
                    Business.Data.Helpers.Slot cutSlot = new Business.Data.Helpers.Slot() { Starting = slot.Starting, Stoping = slot.Stoping };                   

                    // With a range [S, E] and a slot [a, b]: a slot wholly inside the range is
                    // kept as is, a slot starting inside has its end cut to E, and a slot ending
                    // inside has its start moved to S.
                    if (cutSlot.Starting >= _filterParam.Starting && cutSlot.Starting <= _filterParam.Stoping)
                    {
                        if (cutSlot.Stoping >= _filterParam.Starting && cutSlot.Stoping <= _filterParam.Stoping)
                        {
                            newSlots.Add(cutSlot);
                        }
                        else
                        {
                            // b is outside the range while a is inside, so the slot is cut to end
                            // at E.
                            cutSlot.Stoping = _filterParam.Stoping;
                            newSlots.Add(cutSlot);
                        }
                    }
                    else if (cutSlot.Stoping >= _filterParam.Starting && cutSlot.Stoping <= _filterParam.Stoping)
                    {
                        // a is outside the range while b is inside, so the slot is cut to start at
                        // S.
                        cutSlot.Starting = _filterParam.Starting;
                        newSlots.Add(cutSlot);
                    }
                    else
                    {
                        // Here neither end lies inside. Example: range 8–12 and slot 7–13 end
                        // before 14h, so the slot becomes 8–12. A slot that begins after E ends
                        // with start > stop and is dropped.
                        if ((cutSlot.Stoping >= _filterParam.Starting && cutSlot.Stoping >= _filterParam.Stoping) && cutSlot.Stoping.Hour<14)// on processe que le matin pour eviter l'overstock
                        {
                            cutSlot.Stoping = _filterParam.Stoping;
                            if (cutSlot.Starting < _filterParam.Starting)
                                cutSlot.Starting = _filterParam.Starting;
                            if (cutSlot.Starting < cutSlot.Stoping)
                            {
                                newSlots.Add(cutSlot);
                            }
                        }
                        else
                        {
                            // A slot that ends at 14h or later and spans the whole range, such as
                            // 7–15 against 8–12, is cut to exactly the range. Slots entirely
                            // before or after the range are dropped.
                            if (cutSlot.Stoping > _filterParam.Stoping && cutSlot.Starting <= _filterParam.Starting)
                            {
                                cutSlot.Starting = _filterParam.Starting;
                                cutSlot.Stoping = _filterParam.Stoping;
                                if (cutSlot.Starting < cutSlot.Stoping)
                                {
                                    newSlots.Add(cutSlot);
                                }
                            }
                        }

                    }
                }
                    return newSlots;
            }
            catch (Exception e)
            {
                CyvelixLog.Error("Echec lors du filtre des slots disponibles", e);
                // Returns null rather than a partial list. GetSlotModelCyvelix's AddRange then
                // throws, and that call fails as a whole.
                return null;
            }
        }

        //remove null slot lors de jour ou il n'y a pas de rdv
        private static List<Business.Data.Helpers.Slot> filterNull(List<Business.Data.Helpers.Slot> slotsTemp)
        {
            TimeSpan _null=new TimeSpan(0);

            // Only exact zero length is removed. A slot whose end is before its start passes this
            // filter.
            slotsTemp = slotsTemp.FindAll(i => i.Starting-i.Stoping!=_null);
            return slotsTemp;
        }
    }
}
