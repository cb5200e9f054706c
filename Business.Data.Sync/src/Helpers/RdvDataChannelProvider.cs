/*
 * Wraps a remote appointment data service behind a local provider whose methods each forward one
 * call over a token-secured channel. Create builds a channel factory and, when GetToken returns a
 * token, a channel; every later call uses that shared channel and returns null or false if it was
 * never created. When a forwarded call throws MessageSecurityException or
 * CommunicationObjectFaultedException, the method fetches a new token, rebuilds the channel and
 * repeats the call once. DoctorId is shared state: the anchor and change calls store their filter
 * there, and GetAnchor and GetItemChanges reuse whatever value was stored last.
 */
using Business.Data.Sync.Properties;
using JaModel;
using JaSyncProviderServices;
using JaSyncProviderServices.Contract.Data;
using JaModel.JaSyncConfiguration.ProvidersFilters;
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.IdentityModel.Tokens;
using System.Linq;
using JaModel.JaMdmFilters;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Online.Framework;


namespace Business.Data.Sync.Helpers
{
    /// <summary>
    /// Instances built with the parameterless constructor have no factory and no channel, so every
    /// method takes its null-channel branch.
    /// </summary>
    public class RdvDataChannelProvider : BaseDataChannelProvider,
         IAppointementDataProvider
    {
        /// <summary>
        /// Holds the last non-null date given to DefaultDateTimeForAnchor; it is only stored and
        /// not read back here.
        /// </summary>
        private DateTime? _sinceWhen;
        /// <summary>
        /// Anchor used by GetItemChanges when the caller passes null; it stays null until a date is
        /// set.
        /// </summary>
        private byte[] _defaultAnchor;

        /// <summary>
        /// Null until a token is obtained; the retry path in each method replaces it with a channel
        /// built from a fresh token.
        /// </summary>
        private IAppointementDataProvider _serviceChanell;
        
        /// <summary>
        /// Kept after Create so the retry paths can build new channels with refreshed tokens,
        /// without building a new binding.
        /// </summary>
        protected ChannelFactory<IAppointementDataProvider> _factory;
        /// <summary>
        /// Defaults to -1, the same value the methods use when no doctor filter is given.
        /// </summary>
        int _nFilterDoctorId = -1;

        /// <summary>
        /// Leaves _factory and _serviceChanell null.
        /// </summary>
        public RdvDataChannelProvider()
        {
        }

        public RdvDataChannelProvider(string strLogin,
                                        string strPassword,
                                        string strAddress = "https://webagenda.example:43310/RDVProvider.svc")
        {
            // Delegates channel setup to the three-argument Create overload with the supplied
            // credentials.
            this.Create(strLogin,
                        strPassword,
                        strAddress);
        }

        public RdvDataChannelProvider(string strAddress = "https://webagenda.example:43310/RDVProvider.svc")
        {
            // Builds the binding, factory and, if a token is available, the channel for the given
            // endpoint.
            this.Create(strAddress);
        }

        public int DoctorId
        {
            get
            {
                return _nFilterDoctorId;
            }
            set { _nFilterDoctorId = value; }
        }

        /// <summary>
        /// Write-only. Setting null updates _sinceWhen but keeps any anchor built from an earlier
        /// date.
        /// </summary>
        public DateTime? DefaultDateTimeForAnchor
        {
            set
            {
                _sinceWhen = value;

                if (_sinceWhen.HasValue)
                {
                    // The date is converted to UTC ticks (100 ns units) and stored as the 8 bytes
                    // of that long in the machine's byte order. For example, a local time in a
                    // zone at UTC+2 is shifted back two hours before its ticks are taken.
                    _defaultAnchor = BitConverter.GetBytes(_sinceWhen.Value.ToUniversalTime().Ticks);
                }
            }
        }

        public override void Create(string strAddress = "https://webagenda.example:43310/RDVProvider.svc")
        {
            // The transport carries security and the message carries the issued token; the exact
            // host name must match, and MaxReceivedMessageSize is raised to Int32.MaxValue so
            // large change lists are not rejected by size.
            WS2007FederationHttpBinding binding =
                new WS2007FederationHttpBinding(WSFederationHttpSecurityMode.TransportWithMessageCredential)
                {
                    HostNameComparisonMode = HostNameComparisonMode.Exact,
                    MaxReceivedMessageSize = System.Int32.MaxValue
                };
            // With no security context established, the issued token is sent with each message, so
            // a fresh token only needs a new channel.
            binding.Security.Message.EstablishSecurityContext = false;
            // A bearer key means the token is presented as is, with no proof key attached.
            binding.Security.Message.IssuedKeyType = SecurityKeyType.BearerKey;
            
            _factory = new ChannelFactory<IAppointementDataProvider>(binding,
                                                               new EndpointAddress(strAddress));

            // If no token comes back, _serviceChanell keeps its previous value, which is null on
            // the first call, so later calls log a warning and return defaults.
            GenericXmlSecurityToken issuedToken = GetToken();

            if (issuedToken != null)
                _serviceChanell = _factory.CreateChannelWithIssuedToken(issuedToken);
        }

        #region IAppointementDataProvider Membres
        /// <summary>
        /// Returns the remote result, or false when there is no channel or a non-retryable error
        /// occurs.
        /// </summary>
        public bool IsAuthentified()
        {
            OnlineLog.Info("RdvDataChannelProvider.IsAuthentified - Begin.");
            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("RdvDataChannelProvider.IsAuthentified - End.");
                    return _serviceChanell.IsAuthentified();
                }
                catch (Exception ex)
                {
                    // GetType() is compared for equality, so only these two exact types start a
                    // token refresh; derived exception types go straight to the error log.
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) ||
                        ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvDataChannelProvider.IsAuthentified - Token needs to be updated.");
                        // Only one refresh and retry is attempted. If GetToken returns null,
                        // control falls to the error log and false is returned.
                        GenericXmlSecurityToken issuedToken = GetToken();
                        if (issuedToken != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(issuedToken);

                            OnlineLog.Info("RdvDataChannelProvider.IsAuthentified - End.");

                            // This call runs inside the catch block, so any exception it throws
                            // reaches the caller instead of being logged here.
                            return _serviceChanell.IsAuthentified();
                        }
                    }
                    OnlineLog.Error("RdvDataChannelProvider.IsAuthentified - Unexpected error.", ex);

                    return false;
                }
            }
            else
            {
                OnlineLog.Warning("RdvDataChannelProvider.IsAuthentified - End null service channel.");
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Stores the filter in DoctorId before checking the channel, so even a call that returns
        /// null changes the filter later used by GetAnchor and GetItemChanges.
        /// </summary>
        public byte[] GetAppointementAnchor(int nDoctorFilter = -1)
        {
            OnlineLog.Info($"RdvDataChannelProvider.GetAppointementAnchor - Begin For Doc {nDoctorFilter}.");

            DoctorId = nDoctorFilter;

            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info($"RdvDataChannelProvider.GetAppointementAnchor - End For Doc {nDoctorFilter}.");

                    // Returns null on a null channel, on an unexpected error, or when a refresh
                    // yields no token.
                    return _serviceChanell.GetAppointementAnchor(DoctorId);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) ||
                        ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvDataChannelProvider.GetAppointementAnchor - Token needs to be updated.");
                        GenericXmlSecurityToken issuedToken = GetToken();
                        if (issuedToken != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(issuedToken);

                            OnlineLog.Info($"RdvDataChannelProvider.GetAppointementAnchor - End For Doc {nDoctorFilter}.");

                            return _serviceChanell.GetAppointementAnchor(DoctorId);
                        }
                    }
                    OnlineLog.Error("RdvDataChannelProvider.GetAppointementAnchor - Unexpected error.", ex);

                    return null;
                }
            }
            else
            {
                OnlineLog.Warning("RdvDataChannelProvider.GetAppointementAnchor - End null service channel.");
                return null;
            }
        }

        /// <summary>
        /// Unlike GetAppointementAnchor, DoctorId is updated only when a channel exists; with a
        /// null channel the stored filter is left unchanged.
        /// </summary>
        public List<Appointement> GetAppointementChange(byte[] anchor, int nDoctorFilter = -1)
        {
            OnlineLog.Info($"RdvDataChannelProvider.GetAppointementChange - Begin For Doc {nDoctorFilter}.");

            if (_serviceChanell != null)
            {
                DoctorId = nDoctorFilter;
                try
                {
                    OnlineLog.Info($"RdvDataChannelProvider.GetAppointementChange - End For Doc {nDoctorFilter}.");

                    // A null anchor is forwarded as given; substituting the default anchor happens
                    // only in GetItemChanges.
                    return _serviceChanell.GetAppointementChange(anchor, DoctorId);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) ||
                        ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvDataChannelProvider.GetAppointementChange - Token needs to be updated.");
                        GenericXmlSecurityToken issuedToken = GetToken();
                        if (issuedToken != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(issuedToken);

                            OnlineLog.Info($"RdvDataChannelProvider.GetAppointementChange - End For Doc {nDoctorFilter}.");

                            return _serviceChanell.GetAppointementChange(anchor, DoctorId);
                        }
                    }
                    OnlineLog.Error("RdvDataChannelProvider.GetAppointementChange - Unexpected error.", ex);

                    return null;
                }
            }
            else
            {
                OnlineLog.Warning("RdvDataChannelProvider.GetAppointementChange - End null service channel.");
                return null;
            }
        }

        #region IDataProvider Membres
        /// <summary>
        /// Uses the filter stored by the last anchor or change call, or -1 if none has set it.
        /// </summary>
        public byte[] GetAnchor()
        {
            return GetAppointementAnchor(DoctorId);
        }

        public List<Appointement> GetItemChanges(byte[] anchor)
        {
            // Falls back to the anchor built by DefaultDateTimeForAnchor; if no date was ever set,
            // null is forwarded.
            if (anchor == null)
                anchor = _defaultAnchor;

            return GetAppointementChange(anchor, DoctorId);
        }

        /// <summary>
        /// Returns the appointment the service sends back, or null on a null channel or an
        /// unhandled failure. The null-conditional reads keep logging from throwing when
        /// dataToInsert is null.
        /// </summary>
        public Appointement Insert(Appointement dataToInsert)
        {
            OnlineLog.Info("RdvDataChannelProvider.Insert - Begin");

            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info($"RdvDataChannelProvider.Insert - End rdv: {dataToInsert?.DateRv} / {dataToInsert?.EndRv}.");

                    // A retryable failure here sends the insert a second time after the token is
                    // refreshed.
                    return _serviceChanell.Insert(dataToInsert);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) ||
                        ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvDataChannelProvider.Insert - Token needs to be updated.");
                        GenericXmlSecurityToken issuedToken = GetToken();
                        if (issuedToken != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(issuedToken);

                            OnlineLog.Info($"RdvDataChannelProvider.Insert - End rdv: {dataToInsert?.DateRv} / {dataToInsert?.EndRv}.");

                            return _serviceChanell.Insert(dataToInsert);
                        }
                    }
                    OnlineLog.Error("RdvDataChannelProvider.Insert - Unexpected error.", ex);

                    return null;
                }
            }
            else
            {
                OnlineLog.Warning("RdvDataChannelProvider.Insert - End null service channel.");
                return null;
            }
        }

        /// <summary>
        /// Returns the service's boolean result, or false when there is no channel, the error is
        /// not retryable, or the refresh yields no token.
        /// </summary>
        public bool Update(int nId, Appointement withAppointement)
        {
            OnlineLog.Info($"RdvDataChannelProvider.Update - Begin rdv: {withAppointement?.DateRv} / {withAppointement?.EndRv}.");

            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info($"RdvDataChannelProvider.Update - End rdv: {withAppointement?.DateRv} / {withAppointement?.EndRv}.");

                    return _serviceChanell.Update(nId, withAppointement);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) ||
                        ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvDataChannelProvider.Update - Token needs to be updated.");
                        GenericXmlSecurityToken issuedToken = GetToken();
                        if (issuedToken != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(issuedToken);

                            OnlineLog.Info($"RdvDataChannelProvider.Update - End rdv: {withAppointement?.DateRv} / {withAppointement?.EndRv}.");

                            return _serviceChanell.Update(nId, withAppointement);
                        }
                    }
                    OnlineLog.Error($"RdvDataChannelProvider.GetAppointementAnchor - Unexpected error rdv: {withAppointement?.DateRv} / {withAppointement?.EndRv}.", ex);

                    return false;
                }
            }
            else
            {
                OnlineLog.Warning("RdvDataChannelProvider.Update - End null service channel.");
                return false;
            }
        }

        /// <summary>
        /// Looks up an appointment by external identifier, returning whether it exists and its id
        /// through Id.
        /// </summary>
        public bool Contains(string strExternalID, out int Id)
        {
            OnlineLog.Info($"RdvDataChannelProvider.Contains - Begin with {strExternalID}");
            // Assigned first so Id holds -1 on the null-channel path, where the service is never
            // called.
            Id = -1;
            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info($"RdvDataChannelProvider.Contains - End with {strExternalID}");
                    return _serviceChanell.Contains(strExternalID, out Id);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) ||
                        ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvDataChannelProvider.Contains - Token needs to be updated.");
                        GenericXmlSecurityToken issuedToken = GetToken();
                        if (issuedToken != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(issuedToken);

                            OnlineLog.Info($"RdvDataChannelProvider.Contains - End with {strExternalID}");

                            // As elsewhere, an exception from this retry propagates to the caller.
                            return _serviceChanell.Contains(strExternalID, out Id);
                        }
                    }
                    else
                    {
                        // Unlike the other methods, errors of any other type are logged with their
                        // stack trace and rethrown instead of turned into a default result.
                        OnlineLog.Error("AG_SYNC", $"RdvDataChannelProvider.Contains {strExternalID} - Unexpected excetption", ex);
                        OnlineLog.Error("AG_SYNC", $"RdvDataChannelProvider.Contains - Detailed Stack Trace {ex.StackTrace}");

                        throw ex;
                    }
                }
            }

            // Reached both when there is no channel and when a retryable error occurs but GetToken
            // returns null, so this warning also covers the failed-refresh case.
            OnlineLog.Warning("RdvDataChannelProvider.Contains - End null service channel.");
            return false;
        }

        /// <summary>
        /// Fetches one appointment by id; returns null on a null channel, a non-retryable error, or
        /// a refresh that yields no token.
        /// </summary>
        public Appointement Get(int Id)
        {
            OnlineLog.Info($"RdvDataChannelProvider.Get - Begin with {Id}");
            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info($"RdvDataChannelProvider.Get - End with {Id}");

                    return _serviceChanell.Get(Id);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) ||
                        ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvDataChannelProvider.Get - Token needs to be updated.");
                        GenericXmlSecurityToken issuedToken = GetToken();
                        if (issuedToken != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(issuedToken);

                            OnlineLog.Info($"RdvDataChannelProvider.Get - End with {Id}");
                            return _serviceChanell.Get(Id);
                        }
                    }
                    OnlineLog.Error($"RdvDataChannelProvider.Get - Unexpected error with : {Id}.", ex);

                    return null;
                }
            }
            else
            {
                OnlineLog.Warning("RdvDataChannelProvider.Get - End null service channel.");
                return null;
            }
        }

        /// <summary>
        /// Returns the service's result, or false for a null channel or an unrecovered error; a
        /// retryable failure repeats the delete once with a new channel.
        /// </summary>
        public bool Delete(int nId)
        {
            OnlineLog.Info($"RdvDataChannelProvider.Delete - Begin with {nId}");

            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info($"RdvDataChannelProvider.End - Begin with {nId}");

                    return _serviceChanell.Delete(nId);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) ||
                        ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvDataChannelProvider.Delete - Token needs to be updated.");
                        GenericXmlSecurityToken issuedToken = GetToken();
                        if (issuedToken != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(issuedToken);

                            OnlineLog.Info($"RdvDataChannelProvider.End - Begin with {nId}");

                            return _serviceChanell.Delete(nId);
                        }
                    }
                    OnlineLog.Error($"RdvDataChannelProvider.End - Unexpected error with : {nId}.", ex);

                    return false;
                }
            }
            else
            {
                OnlineLog.Warning("RdvDataChannelProvider.Delete - End null service channel.");
                return false;
            }
        }

        /// <summary>
        /// Follows the same single refresh and retry as the other methods but logs nothing except
        /// the unexpected-error case. It returns null when there is no channel or the error is not
        /// recovered.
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
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) ||
                        ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        GenericXmlSecurityToken issuedToken = GetToken();
                        if (issuedToken != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(issuedToken);

                            return _serviceChanell.GetModelType();
                        }
                    }
                    // String.Format is given an empty argument array, so the message text is
                    // logged unchanged.
                    OnlineLog.Error(String.Format("RdvDataChannelProvider.GetModelType - Unexpected error.", new object[] { }), ex);

                    return null;
                }
            }
            else
            {
                return null;
            }
        }
        #endregion
    }
}
