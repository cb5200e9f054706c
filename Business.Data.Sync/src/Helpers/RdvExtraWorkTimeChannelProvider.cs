/*
 * Wraps a remote extra-working-time sync service behind the same IExtraWorkingTimeDataProvider
 * contract, so callers use it like a local provider. Create builds a WCF channel factory on a
 * federated, bearer-token binding and opens a channel with the token from GetToken. Every
 * operation then forwards to that one shared channel. If the call fails with a message-security or
 * faulted-channel exception, the method fetches a new token, rebuilds the channel and retries
 * once. Otherwise it logs the error and returns null or false. A doctor filter stored in DoctorId
 * carries over from the anchor calls to the parameterless GetAnchor and GetItemChanges.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Protocols.WSTrust;
using System.IdentityModel.Tokens;
using System.ServiceModel;
using JaSyncProviderServices;
using JaSyncProviderServices.Contract.Data;
using Online.Framework;

namespace Business.Data.Sync.Helpers
{
    public class RdvExtraWorkTimeChannelProvider : BaseDataChannelProvider, IExtraWorkingTimeDataProvider
    {
        /// <summary>
        /// Channel that every call forwards to. It stays null until Create gets a non-null token,
        /// and while null every operation only logs and returns its default. It is replaced in
        /// place whenever a token is renewed.
        /// </summary>
        private IExtraWorkingTimeDataProvider _serviceChanell;
        /// <summary>
        /// Doctor filter shared by the explicit and parameterless sync methods; -1 is the value
        /// used when no doctor filter is passed.
        /// </summary>
        int _nFilterDoctorId = -1;
        /// <summary>
        /// Kept after Create so each retry path can open a fresh channel on the same binding and
        /// endpoint with a newly issued token.
        /// </summary>
        protected ChannelFactory<IExtraWorkingTimeDataProvider> _factory;

        /// <summary>
        /// Builds no factory or channel, so every operation returns its default until Create is
        /// called. `new RdvExtraWorkTimeChannelProvider()` binds here rather than to the
        /// optional-argument constructor below, because C# prefers the overload with no omitted
        /// defaults.
        /// </summary>
        public RdvExtraWorkTimeChannelProvider()
        {

        }

        public RdvExtraWorkTimeChannelProvider(string strLogin, string strPassword, string strAddress = "https://webagenda.example:43310/ExtraWorkProvider.svc")
            : base()
        {
            // Uses the base Create overload that takes credentials; the address-only overload
            // below is the one defined in this class.
            Create(strLogin, strPassword, strAddress);
        }

        public RdvExtraWorkTimeChannelProvider(string strAddress = "https://webagenda.example:43310/ExtraWorkProvider.svc")
            : base()
        {
            Create(strAddress);
        }

        /// <summary>
        /// Set as a side effect by GetExtraWorkTimeAnchor and GetExtraWorkTimeChange. GetAnchor and
        /// GetItemChanges read it, so whichever filter was used last is reused.
        /// </summary>
        public int DoctorId
        {
            get { return _nFilterDoctorId; }
            set { _nFilterDoctorId = value; }
        }

        public override void Create(string strAddress = "https://webagenda.example:43310/ExtraWorkProvider.svc")
        {
            // TransportWithMessageCredential relies on HTTPS for transport protection and sends
            // the issued token as a message credential.
            var bind = new WS2007FederationHttpBinding(WSFederationHttpSecurityMode.TransportWithMessageCredential);

            bind.HostNameComparisonMode = HostNameComparisonMode.Exact;
            // Lifts the default received-message size limit to its maximum so large change lists
            // in one response are not rejected.
            bind.MaxReceivedMessageSize = int.MaxValue;
            // Turning off the security context means the issued token goes with each message
            // instead of being exchanged for a session. A refreshed token therefore only needs a
            // new channel.
            bind.Security.Message.EstablishSecurityContext = false;
            // Bearer keys carry no proof key, so the token from GetToken can be attached directly
            // when the channel is created.
            bind.Security.Message.IssuedKeyType = SecurityKeyType.BearerKey;

            _factory = new ChannelFactory<IExtraWorkingTimeDataProvider>(bind, new EndpointAddress(strAddress));

            GenericXmlSecurityToken tok = this.GetToken();

            // A null token leaves _serviceChanell unchanged (null on first creation), so later
            // calls take their null-channel branch instead of throwing.
            if (tok != null)
                _serviceChanell = _factory.CreateChannelWithIssuedToken(tok);
        }

        #region IBaseDataProvider Members

        /// <summary>
        /// Verifie si le token fourni en authentication est valide.
        /// </summary>
        public bool IsAuthentified()
        {
            // Shows the shared pattern of every remote operation below: call the channel, and on
            // an expired or faulted channel renew the token, rebuild the channel and retry once.
            // Any other failure is logged and the method returns its default.
            OnlineLog.Info("RdvExtraWorkTimeChannelProvider.IsAuthentified - Begin.");

            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("RdvExtraWorkTimeChannelProvider.IsAuthentified - End.");
                    return _serviceChanell.IsAuthentified();
                }
                catch (Exception ex)
                {
                    //Si expire on reload le token 
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvExtraWorkTimeChannelProvider.IsAuthentified - Token needs to be updated.");
                        GenericXmlSecurityToken tok = this.GetToken();

                        if (tok != null)
                        {
                            // Replaces the shared channel, so every later call from any method
                            // uses the renewed token too.
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(tok);
                            OnlineLog.Info("RdvExtraWorkTimeChannelProvider.IsAuthentified - End.");
                            // The retry sits inside the catch block, so an exception from this
                            // second call is not caught here and reaches the caller.
                            return _serviceChanell.IsAuthentified();
                        }
                    }


                    // Reached for any other exception type, or when GetToken returned null during
                    // the refresh attempt.
                    OnlineLog.Error("RdvExtraWorkTimeChannelProvider.IsAuthentified - Unexpected error.", ex);
                    return false;
                }
            }
            
            OnlineLog.Warning("RdvExtraWorkTimeChannelProvider.IsAuthentified - End null service channel.");
            return false;
        }

        #endregion

        #region IExtraWorkingTimeDataProvider members

        public byte[] GetExtraWorkTimeAnchor(int nDoctorFilter = -1)
        {
            OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.GetExtraWorkTimeAnchor - Begin For Doc {nDoctorFilter}.");
            // The filter is stored before the null-channel check, so it is kept even when no call
            // is made. For example, GetExtraWorkTimeAnchor(5) followed by GetItemChanges(anchor)
            // queries doctor 5.
            DoctorId = nDoctorFilter;

            if (_serviceChanell != null)
            {
                try 
                {

                    OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.GetExtraWorkTimeAnchor - End For Doc {nDoctorFilter}.");
                    // Returns the anchor the service produces. Callers pass it back to
                    // GetExtraWorkTimeChange or GetItemChanges to get the changes after that
                    // point.
                    return _serviceChanell.GetExtraWorkTimeAnchor(DoctorId);
                }
                catch (Exception ex)
                {
                    //Si expire on reload le token 
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvExtraWorkTimeChannelProvider.GetExtraWorkTimeAnchor - Token needs to be updated.");
                        GenericXmlSecurityToken tok = this.GetToken();

                        if (tok != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(tok);
                            OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.GetExtraWorkTimeAnchor - End For Doc {nDoctorFilter}.");
                            return _serviceChanell.GetExtraWorkTimeAnchor(DoctorId);
                        }
                    }                    

                    OnlineLog.Error("RdvExtraWorkTimeChannelProvider.GetExtraWorkTimeAnchor - Unexpected error.", ex);
                    // A null anchor means either a failure or no channel; callers cannot tell
                    // which from the return value.
                    return null;
                }
            }

            OnlineLog.Warning("RdvExtraWorkTimeChannelProvider.GetExtraWorkTimeAnchor - End null service channel.");
            return null;
        }

        public List<ExtraWorkTimeDataContract> GetExtraWorkTimeChange(byte[] anchor, int nDoctorFilter = -1)
        {
            OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.GetExtraWorkTimeChange - Begin For Doc {nDoctorFilter}.");
            
            if (_serviceChanell != null)
            {
                // Unlike GetExtraWorkTimeAnchor, the filter is only stored once a channel exists,
                // so a call with a null channel leaves DoctorId unchanged.
                DoctorId = nDoctorFilter;

                try
                {
                    OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.GetExtraWorkTimeChange - End For Doc {nDoctorFilter}.");
                    // The service sees the stored DoctorId, which at this point equals
                    // nDoctorFilter.
                    return _serviceChanell.GetExtraWorkTimeChange(anchor, DoctorId);
                }
                catch (Exception ex)
                {
                    //Si expire on reload le token 
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvExtraWorkTimeChannelProvider.GetExtraWorkTimeChange - Token needs to be updated.");
                        GenericXmlSecurityToken tok = this.GetToken();

                        if (tok != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(tok);
                            OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.GetExtraWorkTimeChange - End For Doc {nDoctorFilter}.");
                            return _serviceChanell.GetExtraWorkTimeChange(anchor, DoctorId);
                        }
                    }
                    
                    OnlineLog.Error("RdvExtraWorkTimeChannelProvider.GetExtraWorkTimeChange - Unexpected error.", ex);
                    return null;
                }
            }

            OnlineLog.Warning("RdvExtraWorkTimeChannelProvider.GetExtraWorkTimeChange - End null service channel.");
            return null;
        }
        
        #endregion

        #region IDataProvider<ExtraWorkTimeDataContract> members

        /// <summary>
        /// Generic IDataProvider entry point. It has no filter argument, so it reuses the last
        /// doctor filter set; this is -1 if none was ever set.
        /// </summary>
        public byte[] GetAnchor()
        {
            return GetExtraWorkTimeAnchor(DoctorId);
        }

        /// <summary>
        /// Same reuse of the stored DoctorId as GetAnchor; the anchor and change calls only match
        /// if nothing changes the filter in between.
        /// </summary>
        public List<ExtraWorkTimeDataContract> GetItemChanges(byte[] anchor)
        {
            return GetExtraWorkTimeChange(anchor, DoctorId);
        }

        /// <summary>
        /// Returns the record the service gives back after inserting, or null on failure or when
        /// there is no channel.
        /// </summary>
        public ExtraWorkTimeDataContract Insert(ExtraWorkTimeDataContract dataToInsert)
        {
            OnlineLog.Info("RdvExtraWorkTimeChannelProvider.Insert - Begin");

            if (_serviceChanell != null)
            {
                try
                {
                    // The null-conditional operators let a null dataToInsert be logged without
                    // throwing here; the null is still passed on to the service.
                    OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.Insert - extra: {dataToInsert?.StartsAt} / {dataToInsert?.EndsAt}.");
                    return _serviceChanell.Insert(dataToInsert);
                }
                catch (Exception ex)
                {
                    //Si expire on reload le token 
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvExtraWorkTimeChannelProvider.Insert - Token needs to be updated.");
                        GenericXmlSecurityToken tok = this.GetToken();

                        if (tok != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(tok);
                            OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.Insert - extra: {dataToInsert?.StartsAt} / {dataToInsert?.EndsAt}.");
                            return _serviceChanell.Insert(dataToInsert);
                        }
                    }                    

                    OnlineLog.Error("RdvExtraWorkTimeChannelProvider.Insert - Unexpected error.", ex);
                    return null;
                }
            }
            else
            {
                OnlineLog.Warning("RdvExtraWorkTimeChannelProvider.Insert - End null service channel.");
                return null;
            }
        }

        /// <summary>
        /// Returns the service's bool for updating record nId. False covers a service refusal, an
        /// unhandled error and a missing channel alike.
        /// </summary>
        public bool Update(int nId, ExtraWorkTimeDataContract dataToInsert)
        {
            OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.Update - Extra: {dataToInsert?.StartsAt} / {dataToInsert?.EndsAt}.");

            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.Update - Extra: {dataToInsert?.StartsAt} / {dataToInsert?.EndsAt}.");
                    return _serviceChanell.Update(nId, dataToInsert);
                }
                catch (Exception ex)
                {
                    //Si expire on reload le token 
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvExtraWorkTimeChannelProvider.Update - Token needs to be updated.");
                        GenericXmlSecurityToken tok = this.GetToken();

                        if (tok != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(tok);
                            OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.Update - Extra: {dataToInsert?.StartsAt} / {dataToInsert?.EndsAt}.");
                            return _serviceChanell.Update(nId, dataToInsert);
                        }
                    }
                    
                    OnlineLog.Error($"RdvExtraWorkTimeChannelProvider.Update - Unexpected error  Extra: {dataToInsert?.StartsAt} / {dataToInsert?.EndsAt}.", ex);
                    return false;
                }
            }
            else
            {
                OnlineLog.Warning("RdvExtraWorkTimeChannelProvider.Update - End null service channel.");
                return false;
            }
        }

        /// <summary>
        /// Looks up a record by external identifier. It returns whether it exists and the matching
        /// id through Id.
        /// </summary>
        public bool Contains(string strExternalID, out int Id)
        {
            OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.Contains - Begin with {strExternalID}");
            // An out parameter must be assigned on every path; -1 is what callers get when there
            // is no channel or the service is never reached.
            Id = -1;

            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.Contains - End with {strExternalID}");
                    // On success Id is whatever the service sets.
                    return _serviceChanell.Contains(strExternalID, out Id);
                }
                catch (Exception ex)
                {
                    //Si expire on reload le token 
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvExtraWorkTimeChannelProvider.Contains - Token needs to be updated.");
                        GenericXmlSecurityToken tok = this.GetToken();

                        if (tok != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(tok);
                            OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.Contains - End with {strExternalID}");
                            return _serviceChanell.Contains(strExternalID, out Id);
                        }
                    }
                    
                    // Unlike the other operations, a failure here is not turned into false: the
                    // exception is logged and rethrown to the caller. A missing channel still
                    // returns false.
                    OnlineLog.Error("AG_SYNC", $"RdvExtraWorkTimeChannelProvider.Contains {strExternalID} - Unexpected excetption", ex);
                    OnlineLog.Error("AG_SYNC", $"RdvExtraWorkTimeChannelProvider.Contains - Detailed Stack Trace {ex.StackTrace}");
                    throw ex;
                }
            }

            OnlineLog.Warning("RdvExtraWorkTimeChannelProvider.Contains - End null service channel.");
            return false;
        }

        /// <summary>
        /// Fetches one record by id. Null means not found, failed or no channel, as the service
        /// returned or as set by the error paths.
        /// </summary>
        public ExtraWorkTimeDataContract Get(int Id)
        {
            OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.Get - Begin with {Id}");
            
            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.Get - End with {Id}");
                    return _serviceChanell.Get(Id);
                }
                catch (Exception ex)
                {
                    //Si expire on reload le token 
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvExtraWorkTimeChannelProvider.Get - Token needs to be updated.");
                        GenericXmlSecurityToken tok = this.GetToken();

                        if (tok != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(tok);
                            OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.Get - End with {Id}");
                            return _serviceChanell.Get(Id);
                        }
                    }
                    
                    OnlineLog.Error($"RdvExtraWorkTimeChannelProvider.Get - Unexpected error with : {Id}.", ex);
                    return null;
                }
            }

            OnlineLog.Warning("RdvExtraWorkTimeChannelProvider.Get - End null service channel.");
            return null;
        }

        /// <summary>
        /// Returns the service's delete result, or false after an unrecoverable error or with no
        /// channel.
        /// </summary>
        public bool Delete(int nId)
        {
            OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.Delete - Begin with {nId}");
            
            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.End - Begin with {nId}");
                    return _serviceChanell.Delete(nId);
                }
                catch (Exception ex)
                {
                    //Si expire on reload le token 
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvExtraWorkTimeChannelProvider.Delete - Token needs to be updated.");
                        GenericXmlSecurityToken tok = this.GetToken();

                        if (tok != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(tok);
                            OnlineLog.Info($"RdvExtraWorkTimeChannelProvider.End - Begin with {nId}");
                            return _serviceChanell.Delete(nId);
                        }
                    }
                    
                    OnlineLog.Error($"RdvExtraWorkTimeChannelProvider.End - Unexpected error with : {nId}.", ex);
                    return false;
                }
            }

            OnlineLog.Warning("RdvExtraWorkTimeChannelProvider.Delete - End null service channel.");
            return false;
        }
        #endregion

        /// <summary>
        /// Asks the service for its model type string. It uses the same single refresh-and-retry on
        /// expired or faulted channels as the other operations. Unlike them it logs nothing on
        /// success or when the channel is null, and returns null in both failure cases.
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
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        GenericXmlSecurityToken tok = this.GetToken();
                        if (tok != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(tok);
                            return _serviceChanell.GetModelType();
                        }
                    }

                    OnlineLog.Error($"RdvExtraWorkTimeChannelProvider.GetModelType - Unexpected error.", ex);
                    return null;
                }
            }
            return null;
        }
    }
}
