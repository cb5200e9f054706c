/*
 * Converts a provider's schedule data (ProviderInfo) into sync item records and back again.
 * CreateItemFieldsDictionary lists every row of one contract type: it builds each contract through
 * the Get* helpers and flattens it into an ItemFieldDictionary keyed by the field-id constants.
 * Get takes a stored key, checks that its practitioner part matches ProviderIndex, and rebuilds
 * that single contract from the current ProviderInfo. GetSyncId returns the same key for an
 * object. Each contract type has its own key encoding (packed uint, packed BigInteger bytes, or a
 * "praticien, colorKey" string) with matching Extract* methods, so each CreateKey and its Extract*
 * methods must change together.
 */
using System.Collections.Generic;
using Microsoft.Synchronization.SimpleProviders;
using System;
using System.Linq;
using JaSyncProviderServices.Contract.Data;
using Business.Data.Helpers;
using System.Numerics;
using System.Globalization;

namespace Business.Data.Sync
{
    // http://blogs.msdn.com/b/sync/archive/2009/01/16/keeping-simple-provider-data-in-a-file-store.aspx
    // https://code.msdn.microsoft.com/windowsapps/Simple-File-Client-and-2702ca65
    public static class CabinetInfoExtension
    {
        /// <summary>
        /// Field ids for the item records. Each contract type numbers its fields from SYNC_ID, so
        /// the same number names different fields in different types, and the key field is id 1 in
        /// every type.
        /// </summary>
        public const uint SYNC_ID = 1;

        /// <summary>
        /// Opening-hours fields take ids 2 to 8 after the key. The four time fields hold seconds
        /// since midnight as 8-byte doubles.
        /// </summary>
        public const uint SYNC_OH_OPEN_AM = SYNC_ID + 1;
        public const uint SYNC_OH_CLOSE_AM = SYNC_OH_OPEN_AM + 1;
        public const uint SYNC_OH_OPEN_PM = SYNC_OH_CLOSE_AM + 1;
        public const uint SYNC_OH_CLOSE_PM = SYNC_OH_OPEN_PM + 1;
        public const uint SYNC_OH_CONTINUS_DAY = SYNC_OH_CLOSE_PM + 1;
        public const uint SYNC_OH_CLOSE_DAY = SYNC_OH_CONTINUS_DAY + 1;
        public const uint SYNC_OH_NUMBER_OF_FAUTEUIL = SYNC_OH_CLOSE_DAY + 1;

        /// <summary>
        /// Acte fields take ids 1 to 4, with id 1 holding the string key from
        /// CreateKey(ActeDataContract).
        /// </summary>
        public const uint SYNC_A_KEY = SYNC_ID;
        public const uint SYNC_A_DOC = SYNC_A_KEY + 1;
        public const uint SYNC_A_DURATION = SYNC_A_DOC + 1;
        public const uint SYNC_A_LABEL = SYNC_A_DURATION + 1;

        /// <summary>
        /// Extra-work fields take ids 1 to 5. Id 1 holds the packed byte[] key that Get decodes
        /// back into start, end, closed flag, practitioner and room.
        /// </summary>
        public const uint SYNC_EXTRA_ID = SYNC_ID;
        public const uint SYNC_EXTRA_START = SYNC_EXTRA_ID + 1;
        public const uint SYNC_EXTRA_STOP = SYNC_EXTRA_START + 1;
        public const uint SYNC_EXTRA_CLOSED = SYNC_EXTRA_STOP + 1;
        public const uint SYNC_EXTRA_NUMBER_OF_FAUTEUIL = SYNC_EXTRA_CLOSED + 1;

        /// <summary>
        /// Practitioner fields take ids 1 to 6. Id 1 holds the practitioner index, which is also
        /// the whole sync key for that type.
        /// </summary>
        public const uint SYNC_PRAT_ID = SYNC_ID;
        public const uint SYNC_PRAT_NAME = SYNC_PRAT_ID + 1;
        public const uint SYNC_PRAT_OBS = SYNC_PRAT_NAME + 1;
        public const uint SYNC_PRAT_TITLE = SYNC_PRAT_OBS + 1;
        public const uint SYNC_PRAT_PHONE = SYNC_PRAT_TITLE + 1;
        public const uint SYNC_PRAT_EMAIL = SYNC_PRAT_PHONE + 1;

        /// <summary>
        /// Builds the full list of item records of the requested contract type for one provider.
        /// Any other type is logged and raises NotImplementedException. Records whose conversion
        /// returns null are dropped, so the list can be empty.
        /// </summary>
        public static List<ItemFieldDictionary> CreateItemFieldsDictionary(this ProviderInfo cabInf, Type rowModelType)
        {
            List<ItemFieldDictionary> listFields = new List<ItemFieldDictionary>();
            Activator.CreateInstance(rowModelType);

            if (rowModelType == typeof(OpeningTimeDataContract))
            {
                // Only weekdays that are keys of OpenHours are visited. The closed-hours fallback
                // is reached when that weekday's open list is empty (GetOpeningTime then returns
                // null) and ClosedHours has slots for it.
                foreach (DayOfWeek day in cabInf.OpenHours.Keys)
                {
                    OpeningTimeDataContract oh;
                    oh = cabInf.GetOpeningTime(day);
                    if (oh == null)
                    {
                        oh = cabInf.GetCloseTime(day);
                    }
                    if (oh == null)
                        continue;
                    // One record per room. The same contract object is reused with only FauteuilId
                    // changed; this works because the key and values are computed at each
                    // CreateItemFieldDictionary call. NumberOfRoom 3 gives room bytes 1, 2 and 3,
                    // and 0 or less gives no record for the day.
                    for (int i = 0; i < cabInf.NumberOfRoom; ++i)
                    {
                        oh.FauteuilId = i + 1;
                        ItemFieldDictionary fields = oh.CreateItemFieldDictionary();
                        if (fields != null)
                        {
                            listFields.Add(fields);
                        }
                    }
                }
            }
            else if (rowModelType == typeof(ActeDataContract))
            {
                // GetActeDataContract gives null for a missing or null acte, and the
                // null-receiving converter then logs and returns null, so such entries are
                // skipped.
                foreach (string key in cabInf.Actes.Keys)
                {
                    ItemFieldDictionary fields = cabInf.GetActeDataContract(key).CreateItemFieldDictionary();
                    if (fields != null)
                    {
                        listFields.Add(fields);
                    }
                }
            }
            else if (rowModelType == typeof(PraticienDataContract))
            {
                // At most one practitioner record is produced, built from the provider's own data
                // with ProviderIndex as its id; Get rebuilds the same shape from a uint key.
                Praticien prat = cabInf.Provider;
                if (prat != null)
                {
                    var item = new PraticienDataContract
                    {
                        PraticienId = cabInf.ProviderIndex,
                        Nom = prat.CyvelixCabName,
                        Observation = prat.FullName,
                        Email = prat.Email,
                        Titre = prat.Title,
                        Telephone = prat.Phone
                    };
                    ItemFieldDictionary fields = item.CreateItemFieldDictionary();
                    if (fields != null)
                    {
                        listFields.Add(fields);
                    }
                }
            }
            else if (rowModelType == typeof(ExtraWorkTimeDataContract))
            {
                // Closing, opening and leave records are collected first and converted together at
                // the end.
                List<ExtraWorkTimeDataContract> extrlist = new List<ExtraWorkTimeDataContract>();
                // manage planning exceptions
                foreach (var item in cabInf.PlanExceptions)
                {
                    // Planning exceptions are keyed by date, and the slots come from that date's
                    // weekday. A weekday missing from the map gives an empty slot list rather than
                    // a failed lookup.
                    DateTime current = item.Key;
                    // A slot counts as morning or afternoon by formatting its start with "tt" in
                    // the invariant culture, so a 09:00 start gives "AM" and a 14:00 start gives
                    // "PM".
                    foreach (Slot slot in cabInf.OpenHours.Keys.Contains(current.DayOfWeek) ? cabInf.OpenHours[current.DayOfWeek] : new List<Slot>())
                    {
                        // If this is an am exception and we have am slot
                        // complicated check is to retrieve exception created by other instances.
                        if (((item.Value & ProviderInfo.PlanningExceptions.ClosedAM) == ProviderInfo.PlanningExceptions.ClosedAM &&
                            ((item.Value & ProviderInfo.PlanningExceptions.OpenedPM) != ProviderInfo.PlanningExceptions.OpenedPM || cabInf.ClosedAMDays.Contains(current)) &&
                            slot.Starting.ToString("tt", CultureInfo.InvariantCulture) == "AM") || 
                            ((item.Value & ProviderInfo.PlanningExceptions.ClosedPM) == ProviderInfo.PlanningExceptions.ClosedPM &&
                            slot.Starting.ToString("tt", CultureInfo.InvariantCulture) == "PM") )
                        {
                            // Each matching open slot becomes one closing record per room, placed
                            // on the exception date: a slot 08:00 to 12:00 gives StartsAt 08:00
                            // and EndsAt 12:00 of that date.
                            for (int i = 0; i < cabInf.NumberOfRoom; ++i)
                            {
                                extrlist.Add(new ExtraWorkTimeDataContract
                                {
                                    Title = "Fermeture Exceptionnelle",
                                    IsClosed = true, // is closed
                                    PraticienId = cabInf.ProviderIndex,
                                    StartsAt = current.Date + slot.Starting.TimeOfDay,
                                    EndsAt = current.Date + slot.Stoping.TimeOfDay,
                                    FauteuilId = i + 1
                                });
                            }
                        }
                    }
                    // Is there some hours closed for this day?
                    foreach (Slot slot in cabInf.ClosedHours.Keys.Contains(current.DayOfWeek) ? cabInf.ClosedHours[current.DayOfWeek] : new List<Slot>())
                    {
                        // If this is an am exception and we have am closed exception
                        // complicated check is to retrieve exception created by other instances.
                        if (((item.Value & ~ProviderInfo.PlanningExceptions.ClosedAM) == ~ProviderInfo.PlanningExceptions.ClosedAM &&
                            slot.Starting.ToString("tt", CultureInfo.InvariantCulture) == "AM") ||
                             ((item.Value & ~ProviderInfo.PlanningExceptions.ClosedPM) == ~ProviderInfo.PlanningExceptions.ClosedPM &&
                            slot.Starting.ToString("tt", CultureInfo.InvariantCulture) == "PM"))
                        {
                            // Each matching closed slot of that weekday becomes one opening record
                            // per room. It is built like the closing records above but with
                            // IsClosed false.
                            for (int i = 0; i < cabInf.NumberOfRoom; ++i)
                            {
                                extrlist.Add(new ExtraWorkTimeDataContract
                                {
                                    Title = "Ouverture Exceptionnelle",
                                    IsClosed = false,
                                    PraticienId = cabInf.ProviderIndex,
                                    StartsAt = current.Date + slot.Starting.TimeOfDay,
                                    EndsAt = current.Date + slot.Stoping.TimeOfDay,
                                    FauteuilId = i + 1
                                });
                            }
                        }
                    }
                }
                // Manage full days  off
                foreach (DateTime date in cabInf.SpecialDaysClosed)
                {
                    // Full days off carry only StartsAt at midnight and no EndsAt. Their STOP
                    // field is then written as 0 and the end part of their key stays zero, which
                    // ExtractEndsAt reads back as null.
                    for (int i = 0; i < cabInf.NumberOfRoom; ++i)
                    {
                        extrlist.Add(new ExtraWorkTimeDataContract
                        {
                            Title = "Congé",
                            IsClosed = true, // is closed
                            PraticienId = cabInf.ProviderIndex,
                            StartsAt = date.Date,
                            FauteuilId = i + 1
                        });
                    }
                }
                // All elements added above are non-null, so the conversion keeps each one; the
                // count check only avoids an empty AddRange.
                List<ItemFieldDictionary> fields = extrlist.CreateItemsFieldDictionary();
                if (fields.Count > 0)
                {
                    listFields.AddRange(fields);
                }
            }
            else
            {
                // Any other row model type is unsupported; the error is logged and then thrown.
                Exception ex = new NotImplementedException("Unknow row model Type.");
                Online.Framework.OnlineLog.Error("CabinetInfoExtension.CreateItemFieldsDictionary - unexpected error.", ex);
                throw ex;
            }
            return listFields;
        }

        /// <summary>
        /// Converts a list of extra-work contracts in order, dropping null entries, for which the
        /// per-item converter logs and returns null.
        /// </summary>
        public static List<ItemFieldDictionary> CreateItemsFieldDictionary(this List<ExtraWorkTimeDataContract> contracts)
        {
            List<ItemFieldDictionary> listFields = new List<ItemFieldDictionary>();
            foreach (ExtraWorkTimeDataContract item in contracts)
            {
                ItemFieldDictionary fields = item.CreateItemFieldDictionary();
                if (fields != null)
                {
                    listFields.Add(fields);
                }
            }
            return listFields;
        }

        /// <summary>
        /// Maps a practitioner to six fields. The id is cast to uint so it matches the uint that
        /// GetSyncId returns for the same object, and a null contract is logged and yields null.
        /// </summary>
        public static ItemFieldDictionary CreateItemFieldDictionary(this PraticienDataContract contract)
        {
            if (contract != null)
            {
                ItemFieldDictionary listFields = new ItemFieldDictionary {
                        new ItemField( SYNC_PRAT_ID, typeof(uint), (uint)contract.PraticienId ),
                        new ItemField( SYNC_PRAT_NAME, typeof(string), contract.Nom ),
                        new ItemField( SYNC_PRAT_OBS, typeof(string), contract.Observation ),
                        new ItemField( SYNC_PRAT_TITLE, typeof(string), contract.Titre ),
                        new ItemField( SYNC_PRAT_PHONE, typeof(string), contract.Telephone ),
                        new ItemField( SYNC_PRAT_EMAIL, typeof(string), contract.Email )
                    };
                return listFields;
            }
            else
            {
                Online.Framework.OnlineLog.Warning(string.Format("PraticienDataContract.CreateItemFieldsDictionnary - No prat info found for {0}.", contract?.PraticienId));
            }
            return null;
        }

        /// <summary>
        /// Maps an extra-work contract to five fields: the packed key, start and stop as tick
        /// counts, the closed flag as 0 or 1, and the room. A null EndsAt is written as stop 0,
        /// matching the zero end part of the key.
        /// </summary>
        public static ItemFieldDictionary CreateItemFieldDictionary(this ExtraWorkTimeDataContract contract)
        {
            if (contract != null)
            {
                ItemFieldDictionary listFields = new ItemFieldDictionary {
                        new ItemField(SYNC_EXTRA_ID, typeof(byte[]), contract.CreateKey()),
                        new ItemField(SYNC_EXTRA_START, typeof(ulong), (ulong)contract.StartsAt.Ticks),
                        new ItemField(SYNC_EXTRA_STOP, typeof(ulong), (ulong)(contract.EndsAt == null ? 0 : contract.EndsAt?.Ticks)),
                        new ItemField(SYNC_EXTRA_CLOSED, typeof(byte), (byte)( contract.IsClosed ? 1 : 0)),
                        new ItemField(SYNC_EXTRA_NUMBER_OF_FAUTEUIL, typeof(uint), (uint)contract.FauteuilId),
                    };
                return listFields;
            }
            else
            {
                Online.Framework.OnlineLog.Warning(string.Format("ExtraWorkTimeDataContract.CreateItemFieldsDictionnary - No open hours found for {0}.", contract?.StartsAt));
            }
            return null;
        }

        /// <summary>
        /// Maps opening hours to eight fields. Each of the four times is reduced to seconds since
        /// midnight and stored as the 8-byte BitConverter form of a double, with an absent time
        /// stored as 0.0. For example, an opening at 08:30 becomes 30600.0, and the date part of
        /// each time is dropped.
        /// </summary>
        public static ItemFieldDictionary CreateItemFieldDictionary(this OpeningTimeDataContract contract)
        {
            if (contract != null)
            {
                // The key is computed from the contract's current FauteuilId, so the real room
                // must be set before this call.
                ItemFieldDictionary listFields = new ItemFieldDictionary {
                        new ItemField(SYNC_ID, typeof(uint), contract.CreateKey() )
                };
                // The same variable is reset to 0 before each time, so an absent value cannot
                // inherit the previous time's seconds.
                double d = 0;
                if( contract.OuvertureAM.HasValue )
                    d = contract.OuvertureAM.Value.TimeOfDay.TotalSeconds;
                listFields.Add(new ItemField(SYNC_OH_OPEN_AM, typeof(byte[]), BitConverter.GetBytes(d)) );
                d = 0;
                if (contract.FermetureAM.HasValue)
                    d = contract.FermetureAM.Value.TimeOfDay.TotalSeconds;
                listFields.Add(new ItemField(SYNC_OH_CLOSE_AM, typeof(byte[]), BitConverter.GetBytes(d)));
                d = 0;
                if (contract.OuverturePM.HasValue)
                    d = contract.OuverturePM.Value.TimeOfDay.TotalSeconds;
                listFields.Add(new ItemField(SYNC_OH_OPEN_PM, typeof(byte[]), BitConverter.GetBytes(d)) );
                d = 0;
                if (contract.FermeturePM.HasValue)
                    d = contract.FermeturePM.Value.TimeOfDay.TotalSeconds;
                listFields.Add(new ItemField(SYNC_OH_CLOSE_PM, typeof(byte[]), BitConverter.GetBytes(d)) );
                // The continuous-day and closed-day flags are stored as one byte each, 1 for true.
                listFields.Add(new ItemField(SYNC_OH_CONTINUS_DAY, typeof(byte), (byte)( contract.EstJourneeContinue ? 1 : 0 )));
                listFields.Add(new ItemField(SYNC_OH_CLOSE_DAY, typeof(byte), (byte)( contract.EstJourneeFermee ? 1 : 0 )));
                listFields.Add(new ItemField(SYNC_OH_NUMBER_OF_FAUTEUIL, typeof(uint), (uint)contract.FauteuilId));
                return listFields;
            }
            else
            {
                Online.Framework.OnlineLog.Warning(string.Format("OpeningTimeDataContract.CreateItemFieldsDictionnary - No open hours found for Day {0}.", contract?.JourSemaine));
            }
            return null;
        }

        /// <summary>
        /// Maps an acte to four fields, narrowing the practitioner id to ushort and the duration to
        /// uint.
        /// </summary>
        public static ItemFieldDictionary CreateItemFieldDictionary(this ActeDataContract contract)
        {
            if (contract != null)
            {
                ItemFieldDictionary listFields = new ItemFieldDictionary {
                        new ItemField(SYNC_A_KEY, typeof(string), contract.CreateKey() ),
                        new ItemField(SYNC_A_DOC, typeof(ushort), (ushort)contract.PraticienId),
                        new ItemField(SYNC_A_DURATION, typeof(uint), (uint)contract.Duree ),
                        new ItemField(SYNC_A_LABEL, typeof(string), contract.Libelle )
                    };
                return listFields;
            }
            else
            {
                Online.Framework.OnlineLog.Warning(string.Format("OpeningTimeDataContract.CreateItemFieldsDictionnary - No actes found for {0}.", contract?.ColorKeyName));
            }
            return null;
        }

        /// <summary>
        /// Builds an opening-hours contract from a weekday's closed slots and marks it
        /// EstJourneeFermee; it logs and returns null when the weekday is absent or its list is
        /// empty. One slot gives a continuous day that opens at its start and closes at its stop,
        /// with the midday pair null. With two or more slots only the first two are used, as
        /// morning and afternoon.
        /// </summary>
        public static OpeningTimeDataContract GetCloseTime(this ProviderInfo cabInf, DayOfWeek key)
        {
            OpeningTimeDataContract contract = null;
            if (cabInf.ClosedHours.Keys.Contains(key))
            {
                List<Slot> hours = cabInf.ClosedHours[key];
                if (hours.Count > 0)
                {
                    // Callers overwrite FauteuilId with the room before building a key, because
                    // CreateKey would turn -1 into room byte 255.
                    contract = new OpeningTimeDataContract
                    {
                        JourSemaine = (short)key,
                        PraticienId = cabInf.ProviderIndex,
                        FauteuilId = -1,
                        EstJourneeContinue = hours.Count < 2,
                        OuvertureAM = hours[0].Starting
                    };
                    if (hours.Count < 2)
                    {
                        contract.FermetureAM = null;
                        contract.OuverturePM = null;
                        contract.FermeturePM = hours[0].Stoping;
                    }
                    else
                    {
                        contract.FermetureAM = hours[0].Stoping;
                        contract.OuverturePM = hours[1].Starting;
                        contract.FermeturePM = hours[1].Stoping;
                    }
                    contract.EstJourneeFermee = true;
                }
                else
                {
                    Online.Framework.OnlineLog.Warning(string.Format("cabInf.GetCloseTime - Empty Day {0}.", key.ToString()));
                }
            }
            else
            {
                Online.Framework.OnlineLog.Warning(string.Format("cabInf.GetCloseTime - No closed hours found for Day {0}.", key.ToString()));
            }
            return contract;
        }

        /// <summary>
        /// Does the same mapping as GetCloseTime but from OpenHours, with EstJourneeFermee false.
        /// Slots 08:00 to 12:00 and 14:00 to 18:00 give OuvertureAM 08:00, FermetureAM 12:00,
        /// OuverturePM 14:00, FermeturePM 18:00 and EstJourneeContinue false.
        /// </summary>
        public static OpeningTimeDataContract GetOpeningTime(this ProviderInfo cabInf, DayOfWeek key)
        {
            OpeningTimeDataContract contract = null;
            if (cabInf.OpenHours.Keys.Contains(key))
            {
                List<Slot> hours = cabInf.OpenHours[key];
                if (hours.Count > 0)
                {
                    contract = new OpeningTimeDataContract
                    {
                        JourSemaine = (short)key,
                        PraticienId = cabInf.ProviderIndex,
                        FauteuilId = -1,
                        EstJourneeContinue = hours.Count < 2,
                        OuvertureAM = hours[0].Starting,
                        EstJourneeFermee = false
                    };
                    if (hours.Count < 2)
                    {
                        contract.FermetureAM = null;
                        contract.OuverturePM = null;
                        contract.FermeturePM = hours[0].Stoping;
                    }
                    else
                    {
                        contract.FermetureAM = hours[0].Stoping;
                        contract.OuverturePM = hours[1].Starting;
                        contract.FermeturePM = hours[1].Stoping;
                    }
                }
                else
                {
                    Online.Framework.OnlineLog.Warning(string.Format("cabInf.GetOpeningTime - Empty Day {0}.", key.ToString()));
                }
            }
            else
            {
                Online.Framework.OnlineLog.Warning(string.Format("cabInf.GetOpeningTime - No open hours found for Day {0}.", key.ToString()));
            }
            return contract;
        }

        /// <summary>
        /// Builds an acte contract from the provider's Actes entry under the given colour key. The
        /// key is kept as ColorKeyName so CreateKey can rebuild "praticien, colorKey", and a
        /// missing key or null entry is logged and gives null.
        /// </summary>
        public static ActeDataContract GetActeDataContract(this ProviderInfo cabInf, string key)
        {
            ActeDataContract contract = null;
            if (cabInf.Actes.Keys.Contains(key))
            {
                Acte acte = cabInf.Actes[key];
                if (acte != null)
                {
                    contract = new ActeDataContract
                    {
                        ColorKeyName = key,
                        PraticienId = cabInf.ProviderIndex,
                        Duree = acte.Duration,
                        Libelle = acte.Description
                    };
                }
                else
                {
                    Online.Framework.OnlineLog.Warning(string.Format("cabInf.GetActeDataContract - Empty acte for {0}.", key.ToString()));
                }
            }
            else
            {
                Online.Framework.OnlineLog.Warning(string.Format("cabInf.GetOpeningTime - No Acte found for {0}.", key.ToString()));
            }
            return contract;
        }

        /// <summary>
        /// Rebuilds one extra-work contract from decoded key parts by checking that the provider
        /// still holds the matching exception or day off; with no match it logs a warning and
        /// returns null. FauteuilId is left unset, and Get fills it in from the key.
        /// </summary>
        public static ExtraWorkTimeDataContract GetExtraWorkContract(this ProviderInfo cabInf, DateTime start, DateTime? end, bool IsClosed) 
		{
			ExtraWorkTimeDataContract contract = null;
            // Manage exceptions
			if (cabInf.PlanExceptions.ContainsKey(start.Date)) 
			{
				// The exception flags stored for that date are tested as a bit set.
				ProviderInfo.PlanningExceptions exc = cabInf.PlanExceptions[start.Date];
				// The half day is chosen from the start time's "tt" designator, the same test used
				// on slots when the records were listed.
				if (start.ToString("tt", CultureInfo.InvariantCulture) == "PM") 
				{
                    // A closing record is returned only while the date's exception still has the
                    // ClosedPM flag.
                    if( (IsClosed) && ((exc & ProviderInfo.PlanningExceptions.ClosedPM) == ProviderInfo.PlanningExceptions.ClosedPM) )
                    {
						contract = new ExtraWorkTimeDataContract
						{
							IsClosed = true,
							StartsAt = start,
							EndsAt = end,
							PraticienId = cabInf.ProviderIndex,
							Title = "Fermeture exceptionelle"
						};
					}
					else if ((!IsClosed) && ((exc & ~ProviderInfo.PlanningExceptions.ClosedPM) == ~ProviderInfo.PlanningExceptions.ClosedPM) ) 
					{
						contract = new ExtraWorkTimeDataContract
						{
							IsClosed = false,
							StartsAt = start,
							EndsAt = end,
							PraticienId = cabInf.ProviderIndex,
							Title = "Ouverture exceptionelle"
						};
					}
				}
				else if (start.ToString("tt", CultureInfo.InvariantCulture) == "AM") 
				{
					// Morning records follow the same rules, using the ClosedAM flag.
					if( IsClosed && ((exc & ProviderInfo.PlanningExceptions.ClosedAM) == ProviderInfo.PlanningExceptions.ClosedAM) )
                    {
						contract = new ExtraWorkTimeDataContract
						{
							IsClosed = true,
							StartsAt = start,
							EndsAt = end,
							PraticienId = cabInf.ProviderIndex,
							Title = "Fermeture exceptionelle"
						};
					}
					else if ( (!IsClosed) && ((exc & ~ProviderInfo.PlanningExceptions.ClosedAM) == ~ProviderInfo.PlanningExceptions.ClosedAM) ) 
					{
						contract = new ExtraWorkTimeDataContract
						{
							IsClosed = false,
							StartsAt = start,
							EndsAt = end,
							PraticienId = cabInf.ProviderIndex,
							Title = "Ouverture exceptionelle"
						};
					}
				}
			}
            // A full day off is tried only when no exception matched, the record is a closing and
            // it has no end, as with SpecialDaysClosed records. The lookup uses the exact start
            // value, which is midnight for those records.
            if (contract == null && IsClosed && end == null)
            {
                if (cabInf.SpecialDaysClosed.Contains(start))
                {
                    contract = new ExtraWorkTimeDataContract
                    {
                        IsClosed = true,
                        StartsAt = start,
                        EndsAt = null,
                        PraticienId = cabInf.ProviderIndex,
                        Title = "Congé"
                    };
                }
            }
            if (contract == null)
            {
                Online.Framework.OnlineLog.Warning(string.Format("cabInf.GetExtraWorkContract - No extra work event for {0}.", start.ToString()));
            }
            return contract;
		}

        /// <summary>
        /// Rebuilds the single contract named by a sync key from the current ProviderInfo, choosing
        /// the branch by row type and the key's runtime type. A key whose practitioner part differs
        /// from ProviderIndex gives null with a warning. A type and key combination not handled
        /// below falls through to the NotImplementedException at the end.
        /// </summary>
        public static object Get(this ProviderInfo cabInf, object key, Type rowModelType)
        {
            if (rowModelType == typeof(OpeningTimeDataContract) && key is UInt32)
            {
                if (cabInf.ProviderIndex != ((uint)key).ExtractPratIndex())
                {
                    Online.Framework.OnlineLog.Warning(string.Format("cabInf.Get - Bad doc file. {0}/{1}", cabInf.ProviderIndex, ((uint)key).ExtractPratIndex()));
                    return null;
                }
                // The weekday comes from the key, with open hours tried first and closed hours
                // second, the same order as when listing.
                var oh = cabInf.GetOpeningTime(((uint)key).ExtractDayOfWeek());
                if (oh == null)
                {
                    oh = cabInf.GetCloseTime(((uint)key).ExtractDayOfWeek());
                }
                // The builders leave FauteuilId at -1, so the room byte from the key is restored
                // here. Key 0x00030201 gives practitioner 3, Tuesday and room 1.
                if (oh != null)
                    oh.FauteuilId = ((uint)key).ExtractFauteuil();
                return oh;
            }
            if (rowModelType == typeof(ActeDataContract))
            {
                // Acte keys are strings such as "3, Red"; the practitioner part is compared first,
                // then the colour key selects the acte.
                if (cabInf.ProviderIndex != ((string)key).ExtractPratIndex())
                {
                    Online.Framework.OnlineLog.Warning(string.Format("cabInf.Get - Bad doc file. {0}/{1}", cabInf.ProviderIndex, ((string)key).ExtractPratIndex()));
                    return null;
                }
                return cabInf.GetActeDataContract(((string)key).ExtractColorKey());
            }
            if (rowModelType == typeof(PraticienDataContract) && key is UInt32)
            {
                // A practitioner key is the practitioner index itself.
                if (cabInf.ProviderIndex != (int)(uint)key)
                {
                    Online.Framework.OnlineLog.Warning(string.Format("cabInf.Get - Bad doc file. {0}/{1}", cabInf.ProviderIndex, key));
                    return null;
                }
                Praticien prat = cabInf.Provider;
                if (prat != null)
                {
                    var item = new PraticienDataContract
                    {
                        PraticienId = cabInf.ProviderIndex,
                        Nom = prat.CyvelixCabName,
                        Observation = prat.FullName,
                        Email = prat.Email,
                        Titre = prat.Title,
                        Telephone = prat.Phone
                    };
                    return item;
                }
                else
                {
                    Online.Framework.OnlineLog.Warning(string.Format("No doc found for id:{0}", key));
                    return null;
                }
            }
            if (rowModelType == typeof(ExtraWorkTimeDataContract) && key is byte[])
            {
                if (cabInf.ProviderIndex != ((byte[])key).ExtractPratIndex())
                {
                    Online.Framework.OnlineLog.Warning(string.Format("cabInf.Get - Bad doc file. {0}/{1}", cabInf.ProviderIndex, ((byte[])key).ExtractPratIndex()));
                    return null;
                }
                // Start, end and closed flag from the key are checked against the provider's
                // current exceptions and days off, and the room is restored afterwards.
                var ew = cabInf.GetExtraWorkContract( ((byte[])key).ExtractStartsAt(), ((byte[])key).ExtractEndsAt(), ((byte[])key).ExtractIsClosed());
                if (ew != null)
                    ew.FauteuilId = ((byte[])key).ExtractFauteuilIndex();
                return ew;
            }
            Exception ex = new NotImplementedException("Unknow row model Type.");
            Online.Framework.OnlineLog.Error("CabinetInfoExtension.Get - unexpected error.", ex);
            throw ex;
        }

        /// <summary>
        /// Returns a contract's sync id in the same form that Get accepts and that the record's id
        /// field holds: uint for opening hours and practitioners, string for actes, byte[] for
        /// extra work.
        /// </summary>
        public static object GetSyncId(this ProviderInfo cabInf, object o)
        {
            if (o is OpeningTimeDataContract)
            {
                return (o as OpeningTimeDataContract).CreateKey();
            }
            else if (o is ActeDataContract)
            {
                return (o as ActeDataContract).CreateKey();
            }
            else if (o is PraticienDataContract)
            {
                // The int id is narrowed to uint so it compares equal to the uint key that Get
                // expects.
                return (uint)(o as PraticienDataContract).PraticienId;
            }
            else if( o is ExtraWorkTimeDataContract)
            {
                return (o as ExtraWorkTimeDataContract).CreateKey();
            }
            Exception ex = new NotImplementedException("Unknow row model Type.");
            Online.Framework.OnlineLog.Error("CabinetInfoExtension.GetSyncId - unexpected error.", ex);
            throw ex;
        }

        /// <summary>
        /// The key creation. This key is the concatenation of the start ticks (64 bits), the end ticks (64 bits),
        /// the closed flag (8 bits), the praticien id (16 bits) and the room index (8 bits).
        /// </summary>
        /// <param name="ewt"></param>
        /// <returns></returns>
        public static byte[] CreateKey(this ExtraWorkTimeDataContract ewt) 
		{
            // Layout from the low end: bits 0 to 7 room, 8 to 23 practitioner, 24 to 31 closed
            // flag, 32 to 95 end ticks, and 96 upward start ticks. For room 2, practitioner 3 and
            // closed true, the low 32 bits are 0x01000302.
            BigInteger bkey = new BigInteger(ewt.StartsAt.Ticks);
            bkey = bkey << 64;
            if (ewt.EndsAt != null)
                bkey |= ewt.EndsAt.Value.Ticks;
            bkey = (bkey << 8) | (ewt.IsClosed ? (byte)1 : (byte)0);
            // The practitioner id is cut to 16 bits and the room to 8 bits, so ids above 65535 or
            // rooms above 255 do not come back unchanged.
            bkey = (bkey << 16) | (ushort)ewt.PraticienId;
            bkey = (bkey << 8) | (byte)ewt.FauteuilId;
            // ToByteArray gives the little-endian two's-complement form, which new
            // BigInteger(byte[]) in the Extract methods reads back to the same value.
            return bkey.ToByteArray();
        }

        public static byte ExtractFauteuilIndex( this byte[] byKey)
        {
            BigInteger bkey = new BigInteger(byKey);
            // The low byte is the room index.
            return (byte)( bkey & (BigInteger)((1u << 8) - 1));
        }

        public static ushort ExtractPratIndex(this byte[] byKey)
        {
            BigInteger bkey = new BigInteger(byKey);
            // Bits 8 to 23 hold the practitioner id.
            return (ushort)((bkey >> 8) & (BigInteger)((1u << 16) - 1));
        }

        public static bool ExtractIsClosed(this byte[] byKey)
        {
            BigInteger bkey = new BigInteger(byKey);
            // Reads from bit 24. The closed byte is only 0 or 1, so a 4-bit mask still recovers
            // it.
            return (byte)((bkey >> (8+16)) & (BigInteger)((1 << 4) - 1)) > 0;
        }

        public static DateTime? ExtractEndsAt(this byte[] byKey)
        {
            BigInteger bkey = new BigInteger(byKey);
            // Bits 32 to 95 hold the end ticks, and a value of 0 means there is no end, which
            // returns null.
            ulong value = (ulong)((bkey >> 32) & (BigInteger)UInt64.MaxValue);
            if (value == 0) 
			{
                return null;
            }
            return new DateTime((long)value);
        }

        public static DateTime ExtractStartsAt(this byte[] byKey)
        {
            BigInteger bkey = new BigInteger(byKey);
            // Everything above bit 95 is the start ticks.
            return new DateTime( (long)(bkey >> 96) );
        }

        /// <summary>
        /// The key creation. This key is based on  composition of praticienid,  day of week and room index.
        /// praticienid is 16bits long, day of week and room index are 8bits long. RoomIndex is limitated then to 255 rooms  by praticien.
        /// a full key is composed by the  concatenation of the three tokens.
        /// </summary>
        /// <param name="op"></param>
        /// <returns></returns>
        public static uint CreateKey(this OpeningTimeDataContract op)
        {
            // Packs the practitioner into the top 16 bits, the weekday into the next 8 and the
            // room into the low 8. Practitioner 3, Tuesday (2) and room 1 give 0x00030201, which
            // is 197121.
            return ((uint)(ushort)op.PraticienId << 16) | ((uint)(byte)op.JourSemaine << 8) | (byte)op.FauteuilId;
        }

        public static byte ExtractFauteuil(this uint key)
        {
            return (byte)((key >> 0) & ((1u << 8) - 1));
        }

        public static DayOfWeek ExtractDayOfWeek(this uint key)
        {
            // DayOfWeek values run from 0 to 6, so 4 bits of the weekday byte are read.
            return (DayOfWeek)((key >> 8) & ((1u << 4) - 1));
        }

        public static ushort ExtractPratIndex(this uint key)
        {
            return (ushort)((key >> 16) & ((1u << 16) - 1));
        }

        public static string CreateKey(this ActeDataContract contract)
        {
            // Produces "practitioner, colorKey", for example "3, Red"; the Extract methods split
            // this on commas and trim each piece.
            return string.Format("{0}, {1}", contract.PraticienId.ToString(), contract.ColorKeyName);
        }

        public static ushort ExtractPratIndex(this string key)
        {
            ushort index = 0;
            // Splitting drops empty pieces and trims each one. With fewer than two pieces, or a
            // first piece that does not parse, the result is 0.
            string[] tokens = key.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
            if (tokens.Count() > 1)
            {
                UInt16.TryParse(tokens[0], out index);
            }
            return index;
        }

        public static string ExtractColorKey(this string key)
        {
            string index = null;
            // Returns the second comma-separated piece, or null when there are fewer than two
            // pieces. A colour key that itself contains a comma comes back cut off at that comma.
            string[] tokens = key.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
            if (tokens.Count() > 1)
            {
                index = tokens[1];
            }
            return index;
        }
    }
}
