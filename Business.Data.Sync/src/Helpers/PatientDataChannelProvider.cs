/*
 * Implements IPatientDataProvider on the client side by forwarding each patient synchronization
 * call (authentication check, anchor, changes, insert, update, lookup, delete, model type) to a
 * WCF channel secured with the bearer token from GetToken. Create builds the federation binding
 * and a ChannelFactory, and mints the channel only when a token is available. The factory is kept
 * so later calls can mint a replacement channel. Every forwarding method follows one pattern: with
 * no channel it returns a default; otherwise it calls the service, and on a security or
 * faulted-channel exception it fetches a new token, rebuilds the channel and retries once. Other
 * failures are logged and turned into null or false, except in Contains, which rethrows them.
 */
using JaSyncProviderServices;
using JaSyncProviderServices.Contract.Data;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Business.Data.Sync.Helpers
{
    /// <summary>
    /// Data provider channel
    /// </summary>
    public class PatientDataChannelProvider : BaseDataChannelProvider, IPatientDataProvider
    {
        /// <summary>
        /// Syncrhonsiztion provider for patient
        /// </summary>
        private IPatientDataProvider _serviceChanell;
        /// <summary>
        /// Kept after Create so the retry paths can mint a new channel with a fresh token over the
        /// same binding and address, without rebuilding either.
        /// </summary>
        protected ChannelFactory<IPatientDataProvider> _factory;

        /// <summary>
        /// Constructor for patient data channel provider
        /// </summary>
        public PatientDataChannelProvider()
        {

        }


        /// <summary>
        /// Requests a token with the credentials through the base Create, which calls the override
        /// Create(strAddress) only when the token request succeeds. Otherwise the instance has no
        /// channel and every method returns its default. An ArgumentException from the token
        /// request escapes this constructor.
        /// </summary>
        public PatientDataChannelProvider(string strLogin, string strPassword, string strAddress = "https://agenda.example:43310/PatientProvider.svc")
        {
            Create(strLogin, strPassword, strAddress);
        }


        /// <summary>
        /// Constructor for patient data channel provider
        /// </summary>
        /// <param name="strAddress">Webservice address for patient data</param>
        public PatientDataChannelProvider(string strAddress = "https://agenda.example:43310/PatientProvider.svc")
        {
            // Builds the channel from whatever token AuthentificatioHelper already holds. An
            // expired token makes construction throw MessageSecurityException, and a failed server
            // check makes it throw PlatformNotSupportedException.
            Create(strAddress);
        }

        /// <summary>
        /// Create a provider channel
        /// </summary>
        /// <param name="strAddress">Webservice address for patient data</param>
        public override void Create(string strAddress = "https://agenda.example:43310/PatientProvider.svc")
        {
            Online.Framework.OnlineLog.Info("AG_SYNC", "PatientDataChannelProvider.Create - Begin.");

            // TransportWithMessageCredential secures the transport with HTTPS while the issued
            // token travels in the message headers.
            WS2007FederationHttpBinding bindings = new WS2007FederationHttpBinding(
            WSFederationHttpSecurityMode.TransportWithMessageCredential);

            bindings.HostNameComparisonMode = HostNameComparisonMode.Exact;
            // Lifts WCF's default 65536-byte receive limit so large change lists or patient
            // records are not rejected.
            bindings.MaxReceivedMessageSize = int.MaxValue;
            // With EstablishSecurityContext false, the token is sent with every message instead of
            // a security session being negotiated. BearerKey means the issued token carries no
            // proof key, which matches the bare JWT that GetToken wraps.
            bindings.Security.Message.EstablishSecurityContext = false;
            bindings.Security.Message.IssuedKeyType = System.IdentityModel.Tokens.SecurityKeyType.BearerKey;


            // A new factory is created on every Create, even when no token is available. If
            // GetToken returns null, _serviceChanell keeps its current value, so after a first
            // Create it stays null.
            _factory = new ChannelFactory<IPatientDataProvider>(bindings, new EndpointAddress(strAddress));
            // Exceptions thrown by GetToken are not caught here and propagate out of Create.
            var token = GetToken();
            if (token != null)
            {
                _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
            }
        }

        /// <summary>
        /// Check if is authentified
        /// </summary>
        /// <returns></returns>
        public bool IsAuthentified()
        {
            // Returns the service's answer. Returns false when there is no channel, or when the
            // call fails in a way that one token refresh and retry does not cover.
            Online.Framework.OnlineLog.Info("AG_SYNC", "PatientDataChannelProvider.IsAuthentified - Begin.");
            if (_serviceChanell != null)
            {
                try
                {
                    // The End entry is written before the service call, so it appears even when
                    // the call then throws.
                    Online.Framework.OnlineLog.Info("AG_SYNC", "PatientDataChannelProvider.IsAuthentified - End.");
                    return _serviceChanell.IsAuthentified();
                }
                catch (Exception ex)
                {
                    // The exact-type comparison matches only MessageSecurityException and
                    // CommunicationObjectFaultedException themselves, not types derived from them.
                    // Only these two trigger a token refresh and a new channel.
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || (ex.GetType() == typeof(CommunicationObjectFaultedException)))
                    {
                        Online.Framework.OnlineLog.Warning("AG_SYNC", "PatientDataChannelProvider.IsAuthentified - Token needs to be updated.");
                        // GetToken may itself throw for an expired token or a failed server check.
                        // Because this runs inside the catch block, that exception, like any
                        // exception from the retried call, goes to the caller instead of ending in
                        // the false fallback.
                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            Online.Framework.OnlineLog.Info("AG_SYNC", "PatientDataChannelProvider.IsAuthentified - End.");
                            // The faulted channel is replaced rather than reopened, and the new
                            // one is stored so later calls use it as well.
                            return _serviceChanell.IsAuthentified();
                        }
                    }
                    // Also reached when the refresh yields no token; the original exception is
                    // then logged and false returned.
                    Online.Framework.OnlineLog.Error("AG_SYNC", "PatientDataChannelProvider.IsAuthentified - Unexpected excetption", ex);
                    return false;
                }
            }
            else
            {
                Online.Framework.OnlineLog.Warning("AG_SYNC", "PatientDataChannelProvider.IsAuthentified - End null service channel.");
                return false;
            }
        }

        /// <summary>
        /// Retrieve the state of the synchonization --> anchor
        /// </summary>
        /// <returns></returns>
        public byte[] GetAnchor()
        {
            // Returns the anchor bytes that GetItemChanges takes later. Null covers both a missing
            // channel and a call that failed without a successful retry.
            Online.Framework.OnlineLog.Info("AG_SYNC", "PatientDataChannelProvider.GetAnchor - Begin.");
            if (_serviceChanell != null)
            {
                try
                {
                    Online.Framework.OnlineLog.Info("AG_SYNC", "PatientDataChannelProvider.GetAnchor - End.");
                    return _serviceChanell.GetAnchor();
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || (ex.GetType() == typeof(CommunicationObjectFaultedException)))
                    {
                        Online.Framework.OnlineLog.Warning("AG_SYNC", "PatientDataChannelProvider.GetAnchor - Token needs to be updated.");
                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            Online.Framework.OnlineLog.Info("AG_SYNC", "PatientDataChannelProvider.GetAnchor - End.");
                            return _serviceChanell.GetAnchor();
                        }
                    }
                    Online.Framework.OnlineLog.Error("AG_SYNC", "PatientDataChannelProvider.GetAnchor - Unexpected excetption", ex);
                    return null;
                }
            }
            else
            {
                Online.Framework.OnlineLog.Warning("AG_SYNC", "PatientDataChannelProvider.IsAuthentified - End null service channel.");
                return null;
            }
        }

        /// <summary>
        /// Retrieve the patients changes since specified anchor
        /// </summary>
        /// <param name="anchor">Anchor see GetAnchor</param>
        /// <returns>List of changed patient</returns>
        public List<PatientDataContract> GetItemChanges(byte[] anchor)
        {
            // Forwards the anchor unchanged without checking it, so a null anchor goes to the
            // service as is. Null comes back when there is no channel or the call fails and is not
            // recovered by the retry.
            Online.Framework.OnlineLog.Info("AG_SYNC", "PatientDataChannelProvider.GetItemChanges - Begin.");
            if (_serviceChanell != null)
            {
                try
                {
                    Online.Framework.OnlineLog.Info("AG_SYNC", "PatientDataChannelProvider.GetItemChanges - End.");
                    return _serviceChanell.GetItemChanges(anchor);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || (ex.GetType() == typeof(CommunicationObjectFaultedException)))
                    {
                        Online.Framework.OnlineLog.Warning("AG_SYNC", "PatientDataChannelProvider.GetItemChanges - Token needs to be updated.");
                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            Online.Framework.OnlineLog.Info("AG_SYNC", "PatientDataChannelProvider.GetItemChanges - End.");
                            // The retry sends the same anchor, so changes are requested from the
                            // same point as in the failed attempt.
                            return _serviceChanell.GetItemChanges(anchor);
                        }
                    }
                    Online.Framework.OnlineLog.Error("AG_SYNC", "PatientDataChannelProvider.GetItemChanges - Unexpected excetption", ex);
                    return null;
                }
            }
            else
            {
                Online.Framework.OnlineLog.Warning("AG_SYNC", "PatientDataChannelProvider.GetItemChanges - End null service channel.");
                return null;
            }
        }

        /// <summary>
        /// Insert a patient
        /// </summary>
        /// <param name="dataToInsert">Patient data</param>
        /// <returns>Patient data inserted</returns>
        public PatientDataContract Insert(PatientDataContract dataToInsert)
        {
            // The null-conditional accesses keep logging from throwing when dataToInsert is null;
            // the null itself is still forwarded to the service. The service's result is returned,
            // or null for no channel or a handled failure.
            Online.Framework.OnlineLog.Info("AG_SYNC", $"PatientDataChannelProvider.Insert - Begin with {dataToInsert?.PatientId}, {dataToInsert?.Nom}, {dataToInsert?.Prenom}.");
            if (_serviceChanell != null)
            {
                try
                {
                    Online.Framework.OnlineLog.Info("AG_SYNC", $"PatientDataChannelProvider.Insert - End with {dataToInsert?.PatientId}, {dataToInsert?.Nom}, {dataToInsert?.Prenom}.");
                    return _serviceChanell.Insert(dataToInsert);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || (ex.GetType() == typeof(CommunicationObjectFaultedException)))
                    {
                        Online.Framework.OnlineLog.Warning("AG_SYNC", "PatientDataChannelProvider.Insert - Token needs to be updated.");
                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            Online.Framework.OnlineLog.Info("AG_SYNC", $"PatientDataChannelProvider.Insert - End with {dataToInsert?.PatientId}, {dataToInsert?.Nom}, {dataToInsert?.Prenom}.");
                            return _serviceChanell.Insert(dataToInsert);
                        }
                    }
                    Online.Framework.OnlineLog.Error("AG_SYNC", "PatientDataChannelProvider.Insert - Unexpected excetption", ex);
                    return null;
                }
            }
            else
            {
                Online.Framework.OnlineLog.Warning("AG_SYNC", "PatientDataChannelProvider.Insert - End null service channel.");
                return null;
            }
        }

        /// <summary>
        /// Update a patient
        /// </summary>
        /// <param name="nPatientId">Patient id</param>
        /// <param name="withPatient">Data about the patient to store</param>
        /// <returns>True on sucessfull update false otherwise</returns>
        public bool Update(int nPatientId, PatientDataContract withPatient)
        {
            // The id and withPatient go to the service unchanged. False is returned when there is
            // no channel, when a handled failure occurs, or when the service itself returns false.
            Online.Framework.OnlineLog.Info("AG_SYNC", $"PatientDataChannelProvider.Update - Begin with {nPatientId}, {withPatient?.Nom}, {withPatient?.Prenom}.");
            if (_serviceChanell != null)
            {
                try
                {
                    Online.Framework.OnlineLog.Info("AG_SYNC", $"PatientDataChannelProvider.Update - End with {nPatientId}, {withPatient?.Nom}, {withPatient?.Prenom}.");
                    return _serviceChanell.Update(nPatientId, withPatient);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || (ex.GetType() == typeof(CommunicationObjectFaultedException)))
                    {
                        Online.Framework.OnlineLog.Warning("AG_SYNC", "PatientDataChannelProvider.Update - Token needs to be updated.");

                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            Online.Framework.OnlineLog.Info("AG_SYNC", $"PatientDataChannelProvider.Update - End with {nPatientId}, {withPatient?.Nom}, {withPatient?.Prenom}.");
                            return _serviceChanell.Update(nPatientId, withPatient);
                        }
                    }
                    Online.Framework.OnlineLog.Error("AG_SYNC", "PatientDataChannelProvider.Update - Unexpected excetption", ex);
                    return false;
                }
            }
            else
            {
                Online.Framework.OnlineLog.Warning("AG_SYNC", "PatientDataChannelProvider.Update - End null service channel.");
                return false;
            }
        }

        /// <summary>
        /// Do the local id & global id already exist
        /// </summary>
        /// <param name="strExternalID">The globla id</param>
        /// <returns>True if exist false otherwise</returns>
        public bool Contains(string strExternalID, out int Id)
        {
            // Unlike the other methods, failures that are not security or faulted-channel
            // exceptions are logged with their stack trace and rethrown, so callers see them.
            Online.Framework.OnlineLog.Info("AG_SYNC", $"PatientDataChannelProvider.Contains - Begin with {strExternalID}.");
            // Set before any call, so Id holds -1 whenever there is no channel.
            Id = -1;
            if (_serviceChanell != null)
            {
                try
                {
                    var result = _serviceChanell.Contains(strExternalID, out Id);
                    Online.Framework.OnlineLog.Info("AG_SYNC", $"PatientDataChannelProvider.Contains - End with {strExternalID} and result {result}.");
                    return result;
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || (ex.GetType() == typeof(CommunicationObjectFaultedException)))
                    {
                        Online.Framework.OnlineLog.Warning("AG_SYNC", "PatientDataChannelProvider.Contains - Token needs to be updated.");
                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            Online.Framework.OnlineLog.Info("AG_SYNC", $"PatientDataChannelProvider.Contains - End with {strExternalID}.");
                            return _serviceChanell.Contains(strExternalID, out Id);
                        }
                    }
                    else
                    {
                        Online.Framework.OnlineLog.Error("AG_SYNC", $"PatientDataChannelProvider.Contains {strExternalID} - Unexpected excetption", ex);
                        Online.Framework.OnlineLog.Error("AG_SYNC", $"PatientDataChannelProvider.Contains - Detailed Stack Trace {ex.StackTrace}");
                        throw ex;
                    }
                }
            }
            // Reached both when there is no channel and when a refresh produced no token after a
            // security or faulted-channel exception. In the second case, false is returned even
            // though a channel exists.
            Online.Framework.OnlineLog.Warning("AG_SYNC", "PatientDataChannelProvider.Contains - End null service channel.");
            return false;
        }

        /// <summary>
        /// Return a patient data from its patient id
        /// </summary>
        /// <param name="Id">Patient Id</param>
        /// <returns>Patient data from its patient id</returns>
        public PatientDataContract Get(int Id)
        {
            // Fetches one patient by numeric id. Null is also returned when there is no channel or
            // a handled failure occurs, so that value alone does not tell these cases apart from a
            // null answer by the service.
            Online.Framework.OnlineLog.Info("AG_SYNC", $"PatientDataChannelProvider.Get - Begin with {Id}.");
            if (_serviceChanell != null)
            {
                try
                {
                    Online.Framework.OnlineLog.Info("AG_SYNC", $"PatientDataChannelProvider.Get - End with {Id}.");
                    return _serviceChanell.Get(Id);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || (ex.GetType() == typeof(CommunicationObjectFaultedException)))
                    {
                        Online.Framework.OnlineLog.Warning("AG_SYNC", "PatientDataChannelProvider.Get - Token needs to be updated.");
                        var token = GetToken();

                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            Online.Framework.OnlineLog.Info("AG_SYNC", $"PatientDataChannelProvider. - End with {Id}.");
                            return _serviceChanell.Get(Id);
                        }
                    }
                    Online.Framework.OnlineLog.Error("AG_SYNC", "PatientDataChannelProvider.Get - Unexpected excetption", ex);
                    return null;
                }
            }
            else
            {
                Online.Framework.OnlineLog.Warning("AG_SYNC", "PatientDataChannelProvider.Get - End null service channel.");
                return null;
            }
        }

        /// <summary>
        /// Delete a patient
        /// </summary>
        /// <param name="nPatientId">Patient id</param>
        /// <returns>True on successful deleting false otherwise</returns>
        public bool Delete(int nPatientId)
        {
            // Returns the service's result, with false also standing for no channel or a handled
            // failure.
            Online.Framework.OnlineLog.Info("AG_SYNC", $"PatientDataChannelProvider.Delete {nPatientId} - Begin.");
            if (_serviceChanell != null)
            {
                try
                {
                    Online.Framework.OnlineLog.Info("AG_SYNC", $"PatientDataChannelProvider.Delete {nPatientId} - End.");
                    return _serviceChanell.Delete(nPatientId);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || (ex.GetType() == typeof(CommunicationObjectFaultedException)))
                    {
                        Online.Framework.OnlineLog.Warning("AG_SYNC", "PatientDataChannelProvider.Delete - Token needs to be updated.");

                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            Online.Framework.OnlineLog.Info("AG_SYNC", $"PatientDataChannelProvider.Delete {nPatientId} - End.");
                            return _serviceChanell.Delete(nPatientId);
                        }
                    }
                    Online.Framework.OnlineLog.Error("AG_SYNC", "PatientDataChannelProvider.Delete - Unexpected excetption", ex);
                    return false;
                }
            }
            else
            {
                Online.Framework.OnlineLog.Warning("AG_SYNC", "PatientDataChannelProvider.Delete - End null service channel.");
                return false;
            }
        }

        /// <summary>
        /// Uses the same refresh-and-retry pattern as the other calls, but writes no Begin, End or
        /// refresh log entries. Only an unrecovered failure is logged, and null is returned for
        /// that failure or for a missing channel.
        /// </summary>
        public string GetModelType()
        {
            if (_serviceChanell != null)
            {
                try
                {
                    return _serviceChanell.GetModelType();
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || (ex.GetType() == typeof(CommunicationObjectFaultedException)))
                    {
                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            return _serviceChanell.GetModelType();
                        }
                    }
                    Online.Framework.OnlineLog.Error("AG_SYNC", "PatientDataChannelProvider.GetModelType - Unexpected excetption", ex);
                    return null;
                }
            }
            else
            {
                return null;
            }
        }
    }
}
