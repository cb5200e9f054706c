/*
 * Maps one untyped sync surface (schema, anchor, change list, get, contains, insert, update and
 * delete) onto seven record-specific provider interfaces. Each method tests which interface the
 * provider implements and casts to it. Keys arrive as strings, uints, BigIntegers or little-endian
 * byte arrays. Each branch turns a key either straight into a local int id or into decimal text
 * that the provider's Contains maps to a local int id. Update, Delete, UpdateIfDeleted and
 * UpdateAndResult chain Contains, Get and UpdateReturnUpdatedId, and misses come back as null,
 * false or a RecoverableErrorData, while GetMetadataSchema throws when it finds no record type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using JaSyncProviderServices;
using JaSyncProviderServices.Contract.Data;
using Microsoft.Synchronization;
using Microsoft.Synchronization.SimpleProviders;
using Online.Framework;

namespace Business.Data.Sync
{
    /// <summary>
    /// Routes generic sync calls to the record-specific provider interfaces (the channels of
    /// Helpers, or any other implementation of the platform's provider contracts). A provider that
    /// implements none of them falls through to the null, false or exception result of each method.
    /// </summary>
    public static class DataProviderServiceExtensions
    {
        /// <summary>
        /// Picks the record type whose metadata schema describes the provider's items: the type
        /// name from GetModelType first, otherwise the data contract implied by the provider
        /// interface. Type.GetType returns null for a name it cannot resolve, such as one that is
        /// not assembly-qualified and not in the calling assembly or mscorlib, and that null sends
        /// control to the interface fallback.
        /// </summary>
        public static ItemMetadataSchema GetMetadataSchema(this IBaseDataProvider provider)
        {

            string typeInfo = provider.GetModelType();

            Type typeAtLogExecution = null;
            if (!String.IsNullOrEmpty(typeInfo))
            {
                typeAtLogExecution = System.Type.GetType(typeInfo);
            }

            // The interface tests are not chained with else, so a provider implementing several of
            // them ends up with the last match; a provider that is both a patient and an SMS
            // provider resolves to SmsDataContract.
            if (typeAtLogExecution == null)
            {
                if (provider is IPatientDataProvider) typeAtLogExecution = typeof(PatientDataContract);
                if (provider is IAppointementDataProvider) typeAtLogExecution = typeof(Appointement);
                if (provider is IOpeningTimeDataProvider) typeAtLogExecution = typeof(OpeningTimeDataContract);
                if (provider is IRdvTypeDataProvider) typeAtLogExecution = typeof(ActeDataContract);
                if (provider is IPraticienDataProvider) typeAtLogExecution = typeof(PraticienDataContract);
                if (provider is IExtraWorkingTimeDataProvider) typeAtLogExecution = typeof(ExtraWorkTimeDataContract);
                if (provider is ISMSDataProvider) typeAtLogExecution = typeof(SmsDataContract);
            }

            // The schema comes from the GetMetadataSchema call on the Type. With no type at all
            // the method throws instead of returning null, so callers must pass a provider of a
            // known kind.
            if (typeAtLogExecution != null)
            {
                return typeAtLogExecution.GetMetadataSchema();
            }
            else throw new NotImplementedException("Unknown metadata origin type");
        }


        /// <summary>
        /// Asks the typed provider for the records changed since anchor and turns each one into a
        /// LocalItemChange. Every interface test runs on its own, so a provider implementing
        /// several interfaces adds the changes from each to one list. A null list adds nothing and
        /// a null change is skipped, so the result is never null but may be empty.
        /// </summary>
        public static List<LocalItemChange> GetItemChanges(this IBaseDataProvider provider, byte[] anchor)
        {
            OnlineLog.Info("IBaseDataProvider.GetItemChanges - Begin.");
            var itemChanges = new List<LocalItemChange>();

            if (provider is IPatientDataProvider)
            {
                List<PatientDataContract> dataContractList = (provider as IPatientDataProvider).GetItemChanges(anchor);
                if (dataContractList != null)
                {
                    foreach (var data in dataContractList)
                    {
                        var localItemChange = data.CreateLocalItemChange();
                        if (localItemChange != null) itemChanges.Add(localItemChange);
                    }
                }
            };

            if (provider is IAppointementDataProvider)
            {
                List<Appointement> dataContractList = (provider as IAppointementDataProvider).GetItemChanges(anchor);
                if (dataContractList != null)
                {
                    foreach (var data in dataContractList)
                    {
                        var localItemChange = data.CreateLocalItemChange();
                        if (localItemChange != null) itemChanges.Add(localItemChange);
                    }
                }
            }

            if (provider is IOpeningTimeDataProvider)
            {
                List<OpeningTimeDataContract> dataContractList = (provider as IOpeningTimeDataProvider).GetItemChanges(anchor);
                if (dataContractList != null)
                {
                    foreach (var data in dataContractList)
                    {
                        var localItemChange = data.CreateLocalItemChange();
                        if (localItemChange != null) itemChanges.Add(localItemChange);
                    }
                }
            }

            if (provider is IRdvTypeDataProvider)
            {
                List<ActeDataContract> dataContractList = (provider as IRdvTypeDataProvider).GetItemChanges(anchor);
                if (dataContractList != null)
                {
                    foreach (var data in dataContractList)
                    {
                        var localItemChange = data.CreateLocalItemChange();
                        if (localItemChange != null) itemChanges.Add(localItemChange);
                    }
                }
            }

            if (provider is IExtraWorkingTimeDataProvider)
            {
                List<ExtraWorkTimeDataContract> dataContractList = (provider as IExtraWorkingTimeDataProvider).GetItemChanges(anchor);
                if (dataContractList != null)
                {
                    foreach (var data in dataContractList)
                    {
                        var localItemChange = data.CreateLocalItemChange();
                        if (localItemChange != null) itemChanges.Add(localItemChange);
                    }
                }
            }

            if (provider is IPraticienDataProvider)
            {
                List<PraticienDataContract> dataContractList = (provider as IPraticienDataProvider).GetItemChanges(anchor);
                if (dataContractList != null)
                {
                    foreach (var data in dataContractList)
                    {
                        var localItemChange = data.CreateLocalItemChange();
                        if (localItemChange != null) itemChanges.Add(localItemChange);
                    }
                }
            }

            if (provider is ISMSDataProvider)
            {
                List<SmsDataContract> dataContractList = (provider as ISMSDataProvider).GetItemChanges(anchor);
                if (dataContractList != null)
                {
                    foreach (var data in dataContractList)
                    {
                        var localItemChange = data.CreateLocalItemChange();
                        if (localItemChange != null) itemChanges.Add(localItemChange);
                    }
                }
            }
            // The count is taken after null changes were dropped, so it can be lower than the
            // total of the providers' lists.
            OnlineLog.Info(String.Format("IBaseDataProvider.GetItemChanges - End with {0}.", itemChanges.Count));
            return itemChanges;
        }

        /// <summary>
        /// Returns the anchor of the first matching interface. Unlike GetItemChanges the tests are
        /// chained, so only one provider is asked, in the order patient, appointment, opening time,
        /// act type, extra working time, practitioner, SMS.
        /// </summary>
        public static byte[] GetAnchor(this IBaseDataProvider provider)
        {
            OnlineLog.Info("IBaseDataProvider.GetAnchor - Begin.");

            if (provider is IPatientDataProvider)
            {
                var pDP = provider as IPatientDataProvider;
                OnlineLog.Info("IBaseDataProvider.GetAnchor - End Calling PatientDataChannelProvider GetAnchor.");
                return pDP.GetAnchor();
            }
            else if (provider is IAppointementDataProvider)
            {
                var rDP = provider as IAppointementDataProvider;
                OnlineLog.Info("IBaseDataProvider.GetAnchor - End Calling RdvDataChannelProvider GetAnchor.");
                return rDP.GetAnchor();
            }
            else  if (provider is IOpeningTimeDataProvider)
            {
                var rHCP = provider as IOpeningTimeDataProvider;
                OnlineLog.Info("IBaseDataProvider.GetAnchor - End Calling RdvHoraireDataChannelProvider GetAnchor.");
                return rHCP.GetAnchor();
            }
            else if (provider is IRdvTypeDataProvider)
            {
                var rTCP = provider as IRdvTypeDataProvider;
                OnlineLog.Info("IBaseDataProvider.GetAnchor - End Calling RdvTypeDataChannelProvider GetAnchor.");
                return rTCP.GetAnchor();
            }
            else if (provider is IExtraWorkingTimeDataProvider)
            {
                var rWCP = provider as IExtraWorkingTimeDataProvider;
                OnlineLog.Info("IBaseDataProvider.GetAnchor - End Calling RdvExtraProvider GetAnchor.");
                return rWCP.GetAnchor();
            }
            else if (provider is IPraticienDataProvider)
            {
                var pDCP = provider as IPraticienDataProvider;
                OnlineLog.Info("IBaseDataProvider.GetAnchor - End Calling PraticienProvider GetAnchor.");
                return pDCP.GetAnchor();
            }
            else if (provider is ISMSDataProvider)
            {
                var sMS = provider as ISMSDataProvider;
                OnlineLog.Info("IBaseDataProvider.GetAnchor - End Calling SMSProvider GetAnchor.");
                return sMS.GetAnchor();
            }

            // Reached only when the provider implements none of the seven interfaces; the caller
            // gets null and a warning rather than an exception.
            OnlineLog.Warning("IBaseDataProvider.GetAnchor - End Unknown provider.");
            return null;
        }

        /// <summary>
        /// Loads one record by its local int id and returns it as object, so one signature serves
        /// every contract type. The id may be anything whose ToString parses as an int. For
        /// appointments and SMS it may also be a little-endian byte array, so {0x2A} reads as 42
        /// and {0x01, 0x01} as 257.
        /// </summary>
        public static object Get(this IBaseDataProvider provider, object id)
        {
            if (id != null)
            {
                // Branches are chained, so the first interface match decides how the id is parsed.
                // A provider that matches but whose id does not parse falls through to the warning
                // and the null result below.
                if (provider is IPatientDataProvider)
                {
                    // The -1 start value is overwritten by TryParse, so only the parse result
                    // decides whether the provider is called.
                    int Id = -1;

                    if (int.TryParse(id.ToString(), out Id))
                    {
                        var pDP = provider as IPatientDataProvider;
                        return pDP.Get(Id);
                    }

                }
                else
                if (provider is IAppointementDataProvider)
                {
                    var rDP = provider as IAppointementDataProvider;
                    int ID = -1;

                    // BigInteger reads the bytes as little-endian two's complement, so {0xFF}
                    // gives -1, which the ID >= 0 test below rejects, and an empty array gives 0.
                    if (id is byte[])
                        int.TryParse(new BigInteger(id as byte[]).ToString(), out ID);
                    else
                        int.TryParse(id.ToString(), out ID);

                    if (ID >= 0)
                        return rDP.Get(ID);
                }
                else
                if (provider is IOpeningTimeDataProvider)
                {
                    int Id = -1;

                    if (int.TryParse(id.ToString(), out Id))
                    {
                        var rHCP = provider as IOpeningTimeDataProvider;
                        return rHCP.Get(Id);
                    }

                }
                else
                if (provider is IRdvTypeDataProvider)
                {
                    int Id = -1;

                    if (int.TryParse(id.ToString(), out Id))
                    {
                        var rTCP = provider as IRdvTypeDataProvider;
                        return rTCP.Get(Id);
                    }
                }
                else
                if (provider is IPraticienDataProvider)
                {
                    int Id = -1;

                    if (int.TryParse(id.ToString(), out Id))
                    {
                        var pDCP = provider as IPraticienDataProvider;
                        return pDCP.Get(Id);
                    }
                }
                else
                if (provider is IExtraWorkingTimeDataProvider)
                {
                    int Id = -1;

                    if (int.TryParse(id.ToString(), out Id))
                    {
                        var rWCP = provider as IExtraWorkingTimeDataProvider;
                        return rWCP.Get(Id);
                    }
                }
                else
                if (provider is ISMSDataProvider)
                {
                    var sMS = provider as ISMSDataProvider;
                    int ID = -1;

                    if (id is byte[])
                        int.TryParse(new BigInteger(id as byte[]).ToString(), out ID);
                    else
                        int.TryParse(id.ToString(), out ID);

                    // SMS ids are read exactly like appointment ids, byte arrays included.
                    if (ID >= 0)
                        return sMS.Get(ID);
                }
            }
            else
            {
                // A null id is logged as an error and still reaches the warning and the null
                // result below.
                OnlineLog.Error("IBaseDataProvider.Get - Enable to find record : null Id");
            }

            OnlineLog.Warning(String.Format("IBaseDataProvider.Get - Enable to find/Parse Id : {0}.", id != null ? id.ToString() : null));
            return null;
        }

        /// <summary>
        /// Maps a sync key to the provider's local int id, or returns null when no record carries
        /// that key. The key shapes differ per record type. Patients and practitioners use the
        /// key's text, opening times need a uint and act types a string. Extra working times take a
        /// string, byte array or BigInteger, and appointments and SMS a byte array or BigInteger.
        /// Any exception is returned as a RecoverableErrorData instead of thrown, including the
        /// NullReferenceException a null key causes where id.ToString() is called. Callers must
        /// check that the result is an int before using it.
        /// </summary>
        public static object Contains(this IBaseDataProvider provider, object id)
        {
            try
            {
                if (provider is IPatientDataProvider)
                {
                    // Sync KEY = IDpatient
                    var pDP = provider as IPatientDataProvider;
                    string Id = id.ToString();
                    int idPatient = -1;

                    // The out value is returned only when the provider reports a match; otherwise
                    // control reaches the null at the end.
                    if (pDP.Contains(Id, out idPatient))
                    {
                        return idPatient;
                    }
                }
                else
                if (provider is IAppointementDataProvider)
                {
                    // Sync KEY = IDclefPerso
                    var rDP = provider as IAppointementDataProvider;
                    string theKey = null;
                    int IDclefPerso = -1;

                    if (id is byte[])
                    {
                        // Four bytes or fewer always fit an int, so such a key is taken as the
                        // local id itself. Its existence is checked with Get rather than a key
                        // lookup: an existing record returns the id and a missing one returns
                        // null.
                        if ((id as byte[]).Count() <= 4)
                        {
                            if (int.TryParse(new BigInteger(id as byte[]).ToString(), out IDclefPerso))
                            {
                                if (rDP.Get(IDclefPerso) != null)
                                    return IDclefPerso;
                                else
                                    return null;
                            }
                        }
                        else
                        {
                            // Longer arrays become the decimal text of their number; the five
                            // bytes {0, 0, 0, 0, 1} give 4294967296, which is then looked up as a
                            // key.
                            theKey = new BigInteger(id as byte[]).ToString();
                        }
                    }

                    if (id is BigInteger)
                    {
                        theKey = id.ToString();
                    }

                    // Keys of other types, such as a string or an int, leave theKey null, so the
                    // method returns null.
                    if (!string.IsNullOrEmpty(theKey))
                    {
                        if (rDP.Contains(theKey, out IDclefPerso))
                            return IDclefPerso;
                    }
                }
                else
                if (provider is IOpeningTimeDataProvider && id is uint)
                {
                    // Sync KEY = captured UID from Uint32 like
                    var rHCP = provider as IOpeningTimeDataProvider;
                    // The uint test is part of the branch condition, so an opening-time provider
                    // given a key of another type goes on to test the later branches. It returns
                    // null unless it also implements one of them.
                    string unId = id.ToString();
                    int idHor = -1;

                    if (!String.IsNullOrEmpty(unId))
                    {
                        if (rHCP.Contains(unId, out idHor))
                            return idHor;
                    }
                }
                else
                if (provider is IRdvTypeDataProvider && id is string)
                {
                    // As with opening times, a key that is not a string skips this branch; a
                    // string key is passed to the provider unchanged.
                    var rTCP = provider as IRdvTypeDataProvider;
                    string namedId = (string)id;
                    int idType = -1;

                    if (!String.IsNullOrEmpty(namedId))
                    {
                        if (rTCP.Contains(namedId, out idType))
                            return idType;
                    }
                }
                else
                if (provider is IPraticienDataProvider)
                {
                    var pDCP = provider as IPraticienDataProvider;
                    string Id = id.ToString();
                    int idPraticien = -1;

                    if (!String.IsNullOrEmpty(Id))
                    {
                        if (pDCP.Contains(Id, out idPraticien))
                            return idPraticien;
                    }
                }
                else if (provider is IExtraWorkingTimeDataProvider)
                {
                    var rWCP = provider as IExtraWorkingTimeDataProvider;

                    string theId = null;

                    // Three key shapes are reduced to text. Any other type leaves theId null, the
                    // lookup is skipped and the result is null.
                    if (id is String)
                    {
                        theId = id as String;
                    }
                    else if (id is byte[])
                    {
                        theId = new BigInteger(id as byte[]).ToString();
                    }
                    else if (id is BigInteger)
                    {
                        theId = id.ToString();
                    }

                    int idExtra = -1;

                    if (!String.IsNullOrEmpty(theId))
                    {
                        if (rWCP.Contains(theId, out idExtra))
                            return idExtra;
                    }
                }
                else
                if (provider is ISMSDataProvider)
                {
                    // Sync KEY = IDsms
                    var sMS = provider as ISMSDataProvider;
                    string theKey = null;
                    int IDsms = -1;

                    // Here every SMS byte array is looked up as decimal key text, even one of four
                    // bytes or fewer. UpdateReturnUpdatedId and Delete instead take such short
                    // arrays as the local id.
                    if (id is byte[])
                    {
                        theKey = new BigInteger(id as byte[]).ToString();
                    }

                    if (id is BigInteger)
                    {
                        theKey = id.ToString();
                    }

                    if (!string.IsNullOrEmpty(theKey))
                    {
                        if (sMS.Contains(theKey, out IDsms))
                            return IDsms;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is returned, not rethrown, so a failed lookup reaches the caller
                // as a non-null object; the `is int` test in UpdateIfDeleted keeps it from
                // counting as a match.
                return new RecoverableErrorData(ex);
            }

            return null;
        }

        /// <summary>
        /// Adds a new record through the provider whose contract type matches data exactly. The
        /// GetType() == typeof(...) test rejects subclasses, unlike the `is` tests in
        /// UpdateReturnUpdatedId. The provider's result is passed back unchanged, and a provider
        /// that does not fit the data gives null. A null data throws NullReferenceException at
        /// GetType.
        /// </summary>
        public static object Insert(this IBaseDataProvider provider, object data)
        {
            if (provider is IPatientDataProvider && data.GetType() == typeof(PatientDataContract))
            {
                var pDP = provider as IPatientDataProvider;
                return pDP.Insert((PatientDataContract)data);
            }
            else
            if (provider is IAppointementDataProvider && data.GetType() == typeof(Appointement))
            {
                var rDP = provider as IAppointementDataProvider;
                var appointement = (Appointement)data;
                return rDP.Insert(appointement);
            }
            else
            if (provider is IOpeningTimeDataProvider && data.GetType() == typeof(OpeningTimeDataContract))
            {
                var rHorDP = provider as IOpeningTimeDataProvider;
                var horaire = (OpeningTimeDataContract)data;
                return rHorDP.Insert(horaire);
            }
            else
            if (provider is IRdvTypeDataProvider && data.GetType() == typeof(ActeDataContract))
            {
                var rTypeDP = provider as IRdvTypeDataProvider;
                var typeActeDC = (ActeDataContract)data;
                return rTypeDP.Insert(typeActeDC);
            }
            else
            if (provider is IPraticienDataProvider && data.GetType() == typeof(PraticienDataContract))
            {
                var pDCP = provider as IPraticienDataProvider;
                var praticien = (PraticienDataContract)data;
                return pDCP.Insert(praticien);
            }
            else
            if (provider is IExtraWorkingTimeDataProvider && data.GetType() == typeof(ExtraWorkTimeDataContract))
            {
                var rWCP = provider as IExtraWorkingTimeDataProvider;
                var extra = (ExtraWorkTimeDataContract)data;
                return rWCP.Insert(extra);
            }
            else
            if (provider is ISMSDataProvider && data.GetType() == typeof(SmsDataContract))
            {
                var sMS = provider as ISMSDataProvider;
                var sms = (SmsDataContract)data;
                return sMS.Insert(sms);
            }

            return null;
        }

        /// <summary>
        /// Turns the incoming key into a local int id, updates that record and returns the id boxed
        /// as object. It returns null when the key does not resolve or the provider's Update
        /// returns false. Patients take the key text as the local id. The other types resolve keys
        /// through the provider's lookup, except that appointment and SMS byte arrays of up to four
        /// bytes are the local id itself.
        /// </summary>
        public static object UpdateReturnUpdatedId(this IBaseDataProvider provider, object id, object data)
        {
            if (provider is IPatientDataProvider && data is PatientDataContract)
            {
                var pDP = provider as IPatientDataProvider;
                int Id = -1;

                if (int.TryParse(id.ToString(), out Id))
                {
                    if (pDP.Update(Id, (PatientDataContract)data))
                    {
                        return Id;
                    }
                }
            }
            else
            if (provider is IAppointementDataProvider && data is Appointement)
            {
                var rDP = provider as IAppointementDataProvider;
                int Id = -1;

                // Short byte arrays are the local id itself, longer arrays and BigIntegers are
                // keys to resolve, and anything else is parsed from its text as a local id.
                if (id is byte[] && (id as byte[]).Count() <= 4)
                    int.TryParse(new BigInteger(id as byte[]).ToString(), out Id);
                else if (id is byte[] || id is BigInteger)
                {
                    // Only an int result is taken as the local id; any other result leaves Id at
                    // -1 and skips the update.
                    object thisId = rDP.Contains(id);

                    if (thisId != null && thisId is int)
                        Id = (int)thisId;
                }
                else if (!int.TryParse(id.ToString(), out Id))
                    Id = -1;

                // A failed parse of a non-byte key resets Id to -1, so it does not pass this test.
                if (Id > -1)
                {
                    if (rDP.Update(Id, (Appointement)data))
                    {
                        return Id;
                    }
                }
            }
            else
            if (provider is IOpeningTimeDataProvider && data is OpeningTimeDataContract)
            {
                var Hor = provider as IOpeningTimeDataProvider;
                uint uIDhor = 0;

                // The key goes through uint, so the provider always sees plain decimal text; the
                // bytes {0x10, 0x27} become 10000 and are looked up as "10000".
                if (id is byte[])
                    uint.TryParse(new BigInteger(id as byte[]).ToString(), out uIDhor);
                else
                    uint.TryParse(id.ToString(), out uIDhor);

                int idHor = -1;

                // The update runs only when the key maps to a local id of zero or more.
                if (Hor.Contains(uIDhor.ToString(), out idHor))
                {
                    if (idHor > -1)
                    {
                        if (Hor.Update(idHor, (OpeningTimeDataContract)data))
                        {
                            return idHor;
                        }
                    }
                }
            }
            else
            if (provider is IRdvTypeDataProvider && data is ActeDataContract && id is string)
            {
                // Act types need a string key, as in Contains; a key of any other type skips this
                // branch.
                var Type = provider as IRdvTypeDataProvider;
                int idType = -1;
                string theKey = (string)id;

                if (Type.Contains(theKey, out idType))
                {
                    if (idType > -1)
                    {
                        if (Type.Update(idType, (ActeDataContract)data))
                        {
                            return idType;
                        }
                    }
                }
            }
            else
            if (provider is IPraticienDataProvider && data is PraticienDataContract)
            {
                var praticienProvider = provider as IPraticienDataProvider;
                int Id = -1;
                // Practitioner keys are compared by their text form, whatever their runtime type.
                string docID = id.ToString();

                if (praticienProvider.Contains(docID, out Id))
                {
                    if (Id > -1)
                    {
                        if (praticienProvider.Update(Id, (PraticienDataContract)data))
                        {
                            return Id;
                        }
                    }
                }
            }
            else if (provider is IExtraWorkingTimeDataProvider && data is ExtraWorkTimeDataContract)
            {
                var rWCP = provider as IExtraWorkingTimeDataProvider;

                // Same key shapes as the extra-working-time branch of Contains; other types leave
                // theId null, and the short-circuit then skips the lookup.
                string theId = null;
                if (id is String)
                {
                    theId = id as String;
                }
                else if (id is byte[])
                {
                    theId = new BigInteger(id as byte[]).ToString();
                }
                else if (id is BigInteger)
                {
                    theId = id.ToString();
                }

                int idExtra = -1;

                if (!String.IsNullOrEmpty(theId) && rWCP.Contains(theId, out idExtra))
                {
                    if (idExtra > -1)
                    {
                        if (rWCP.Update(idExtra, (ExtraWorkTimeDataContract)data))
                        {
                            return idExtra;
                        }
                    }
                }
            }
            else
            if (provider is ISMSDataProvider && data is SmsDataContract)
            {
                var sMS = provider as ISMSDataProvider;
                string theKey = null;
                int IDsms = -1;

                // Up to four bytes the array is the local id. Longer arrays, BigIntegers and
                // strings are key text that the provider resolves.
                if (id is byte[] && (id as byte[]).Count() <= 4)
                    int.TryParse(new BigInteger(id as byte[]).ToString(), out IDsms);
                else
                {
                    if (id is String)
                    {
                        theKey = id as String;
                    }
                    else if (id is byte[])
                    {
                        theKey = new BigInteger(id as byte[]).ToString();
                    }
                    else if (id is BigInteger)
                    {
                        theKey = id.ToString();
                    }

                    if (!String.IsNullOrEmpty(theKey))
                    {
                        sMS.Contains(theKey, out IDsms);
                    }
                }

                // IDsms stays -1 when no branch sets it, as for an int key, so the update is
                // skipped.
                if (IDsms > -1)
                {
                    if (sMS.Update(IDsms, (SmsDataContract)data))
                    {
                        return IDsms;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// True exactly when UpdateReturnUpdatedId returns a local id, that is, when the key
        /// resolved and the provider's Update succeeded.
        /// </summary>
        public static bool Update(this IBaseDataProvider provider, object id, object data)
        {
            return provider.UpdateReturnUpdatedId(id, data) != null;
        }

        /// <summary>
        /// An insert whose key the provider already holds revives the record when it was deleted
        /// (IsDeleted): it is updated with the incoming data and returned. Null when the record is
        /// not deleted or cannot be updated. Patients are updated by their local id, the other
        /// records by the key, as UpdateReturnUpdatedId reads them.
        /// </summary>
        public static object UpdateIfDeleted(this IBaseDataProvider provider, object key, object data)
        {
            // Contains can return null or a RecoverableErrorData, so only an int result counts as
            // a match before the record is loaded.
            object id = provider.Contains(key);
            // Patients go by local id because UpdateReturnUpdatedId parses a patient key straight
            // into the local id, while the other branches expect the sync key and resolve it
            // themselves.
            if (id is int && provider.Get(id) is BaseDataContract row && row.IsDeleted)
                return provider.UpdateAndResult(provider is IPatientDataProvider ? id : key, data);
            return null;
        }

        /// <summary>
        /// Updates through UpdateReturnUpdatedId, then reloads the record by the returned local id,
        /// so the caller gets the contract as Get reads it. Null when the update did not happen or
        /// Get finds nothing. The boxed int reaches Get, whose branches parse its text, so every
        /// record type can be reloaded this way.
        /// </summary>
        public static object UpdateAndResult(this IBaseDataProvider provider, object id, object data)
        {
            object Id = provider.UpdateReturnUpdatedId(id, data);

            if (Id != null)
            {
                return provider.Get(Id);
            }

            return null;
        }

        /// <summary>
        /// Removes the record behind a key and returns the provider's Delete result. Returns false
        /// when the key does not resolve or the provider matches no branch. Keys are read as in
        /// UpdateReturnUpdatedId, with two differences. Appointment BigInteger keys are parsed as a
        /// local id from their text. SMS string keys made only of whitespace are not looked up.
        /// </summary>
        public static bool Delete(this IBaseDataProvider provider, object id)
        {
            if (provider is IPatientDataProvider)
            {
                var pDP = provider as IPatientDataProvider;
                int Id = -1;

                if (int.TryParse(id.ToString(), out Id))
                {
                    return pDP.Delete(Id);
                }
            }
            else
            if (provider is IAppointementDataProvider)
            {
                var rDP = provider as IAppointementDataProvider;
                int Id = -1;

                // A four-byte-or-shorter array is the local id, a longer one is resolved as a key,
                // and other values are parsed from their text; a failed parse leaves Id at -1.
                if (id is byte[] && (id as byte[]).Count() <= 4)
                    int.TryParse(new BigInteger(id as byte[]).ToString(), out Id);
                else if (id is byte[])
                {
                    object thisIdAppointment = rDP.Contains(id);

                    if (thisIdAppointment != null && thisIdAppointment is int)
                        Id = (int)thisIdAppointment;
                }
                else if (!int.TryParse(id.ToString(), out Id))
                    Id = -1;

                if (Id > -1)
                {
                    return rDP.Delete(Id);
                }
            }
            else
            if (provider is IOpeningTimeDataProvider)
            {
                var Horaire = provider as IOpeningTimeDataProvider;
                uint Iduhor = 0;

                if (id is byte[])
                    uint.TryParse(new BigInteger(id as byte[]).ToString(), out Iduhor);
                else
                    uint.TryParse(id.ToString(), out Iduhor);

                int idHor = -1;

                // As in UpdateReturnUpdatedId, the uint text is resolved to a local id before the
                // delete.
                if (Horaire.Contains(Iduhor.ToString(), out idHor))
                {
                    if (idHor > -1)
                    {
                        return Horaire.Delete(idHor);
                    }
                }
            }
            else
            if (provider is IPraticienDataProvider)
            {
                var praticienProvider = provider as IPraticienDataProvider;
                int Id = -1;

                string docID = id.ToString();

                if (praticienProvider.Contains(docID, out Id))
                {
                    if (Id > -1)
                    {
                        return praticienProvider.Delete(Id);
                    }
                }
            }
            else if (provider is IExtraWorkingTimeDataProvider)
            {
                var rWCP = provider as IExtraWorkingTimeDataProvider;
                string theId = null;
                if (id is String)
                {
                    theId = id as String;
                }
                else if (id is byte[])
                {
                    theId = new BigInteger(id as byte[]).ToString();
                }
                else if (id is BigInteger)
                {
                    theId = id.ToString();
                }

                int idExtra = -1;

                if (!String.IsNullOrEmpty(theId) && rWCP.Contains(theId, out idExtra))
                {
                    if (idExtra > -1)
                    {
                        return rWCP.Delete(idExtra);
                    }
                }
            }
            else
            if (provider is ISMSDataProvider)
            {
                var sMS = provider as ISMSDataProvider;
                string theKey = null;
                int IDsms = -1;

                // As in UpdateReturnUpdatedId, short arrays are the local id and other shapes are
                // resolved as key text; an unsupported type leaves IDsms at -1.
                if (id is byte[] && (id as byte[]).Count() <= 4)
                    int.TryParse(new BigInteger(id as byte[]).ToString(), out IDsms);
                else
                {
                    if (id is byte[])
                    {
                        theKey = new BigInteger(id as byte[]).ToString();
                    }
                    else if (id is BigInteger)
                    {
                        theKey = id.ToString();
                    }
                    else if (id is String)
                    {
                        theKey = id as String;
                    }

                    if (!String.IsNullOrWhiteSpace(theKey))
                    {
                        sMS.Contains(theKey, out IDsms);
                    }
                }

                if (IDsms > -1)
                {
                    return sMS.Delete(IDsms);
                }
            }

            // Reached by any provider that matches no branch, and by keys that do not resolve to a
            // local id.
            return false;
        }
    }
}
