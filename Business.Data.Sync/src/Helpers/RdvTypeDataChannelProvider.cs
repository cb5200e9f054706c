/*
 * Gives the rest of the program an IRdvTypeDataProvider that forwards every operation (anchor,
 * change list, insert, update, contains, get, delete, model type) to a remote WCF service reached
 * over an issued-token channel. Create builds the federation binding and channel factory, asks
 * GetToken for a token and opens the channel only when a token comes back. Each operation checks
 * that channel, calls the service, and on a security or faulted-channel exception fetches a new
 * token, rebuilds the channel from the same factory and retries once. The channel, the factory and
 * the doctor filter are instance state shared by all these calls, so Create must run before any
 * operation returns real data.
 */
using Business.Data.Synchronize_2017;
using JaSyncProviderServices;
using JaSyncProviderServices.Contract.Data;
using Online.Framework;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.ServiceModel;
using System.ServiceModel.Security;

namespace Business.Data.Sync.Helpers
{
    /// <summary>
    /// Implements the provider contract by delegation: each member has the same signature as the
    /// remote contract and passes its arguments through unchanged.
    /// </summary>
    public class RdvTypeDataChannelProvider : BaseDataChannelProvider, IRdvTypeDataProvider
    {
        /// <summary>
        /// Remote proxy, null until Create obtains a non-null token; every operation tests it first
        /// and falls back to null or false while it is null, and it is replaced whenever a token
        /// refresh succeeds.
        /// </summary>
        private IRdvTypeDataProvider _serviceChanell;
        /// <summary>
        /// Kept after Create so a refresh can open a new channel with a new token on the same
        /// binding and endpoint without rebuilding them.
        /// </summary>
        protected ChannelFactory<IRdvTypeDataProvider> _factory;
        /// <summary>
        /// Doctor filter sent with the anchor and change requests; it starts at -1 and is
        /// overwritten by each GetRdvTypeAnchor call and by GetRdvTypeChange when a channel exists.
        /// </summary>
        private int _nFilterDoctorId = -1;

        /// <summary>
        /// A call with no arguments binds here rather than to the address overload, whose parameter
        /// only has a default, so no channel exists until Create is called explicitly.
        /// </summary>
        public RdvTypeDataChannelProvider() : base()
        {

        }

        /// <summary>
        /// Passes the credentials and address to the three-argument Create overload, which this
        /// class does not define, so the channel setup for this path is inherited.
        /// </summary>
        public RdvTypeDataChannelProvider(string strLogin, string strPassword, string strAddress = "https://webagenda.example:43310/RDVTypeProvider.svc") : base()
        {
            Create(strLogin, strPassword, strAddress);
        }

        /// <summary>
        /// Opens the channel at once through the Create override below; an argument must be
        /// supplied for this overload to be chosen over the parameterless one.
        /// </summary>
        public RdvTypeDataChannelProvider(string strAddress = "https://webagenda.example:43310/RDVTypeProvider.svc") : base()
        {
            Create(strAddress);
        }

        /// <summary>
        /// Read by GetAnchor and GetItemChanges, so a value set here, or left behind by the last
        /// anchor or change call, filters later interface calls.
        /// </summary>
        public int DoctorId
        {
            get { return _nFilterDoctorId; }
            set { _nFilterDoctorId = value; }
        }

        /// <summary>
        /// Can be called again to retarget the provider: it always replaces the factory, but it
        /// replaces the channel only if a token is obtained, otherwise a previous channel stays in
        /// place.
        /// </summary>
        public override void Create(string strAddress = "https://webagenda.example:43310/RDVTypeProvider.svc")
        {
            // HTTPS secures the transport while the issued token travels as a message credential.
            WS2007FederationHttpBinding binding = new WS2007FederationHttpBinding(WSFederationHttpSecurityMode.TransportWithMessageCredential);
            binding.HostNameComparisonMode = HostNameComparisonMode.Exact;
            // int.MaxValue, so large anchor and change-list replies are not rejected for size.
            binding.MaxReceivedMessageSize = 2147483647;
            // Without a security context session, each message carries the token itself, which is
            // why a new channel built with a new token is enough to recover.
            binding.Security.Message.EstablishSecurityContext = false;
            // A bearer token carries no proof key, so the client does not have to prove possession
            // of a key with it.
            binding.Security.Message.IssuedKeyType = SecurityKeyType.BearerKey;

            _factory = new ChannelFactory<IRdvTypeDataProvider>(binding, new EndpointAddress(strAddress));
            GenericXmlSecurityToken token = GetToken();
            // A null token leaves the channel null, so every operation logs its null-channel path
            // and returns its fallback value.
            if (token != null)
                _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
        }

        /// <summary>
        /// Returns false both when there is no channel and when the call fails with an error that
        /// is not a token problem.
        /// </summary>
        public bool IsAuthentified()
        {
             OnlineLog.Info("RdvTypeDataChannelProvider.IsAuthentified - Begin.");

            if (_serviceChanell != null)
            {
                try
                {
                     OnlineLog.Info("RdvTypeDataChannelProvider.IsAuthentified - End.");
                    return _serviceChanell.IsAuthentified();
                }
                catch (Exception e)
                {
                    // The exact runtime type is compared, so exceptions derived from these two
                    // types are not treated as token failures and go straight to the error log.
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                         OnlineLog.Warning("RdvTypeDataChannelProvider.IsAuthentified - Token needs to be updated.");
                        // Token is broken so update the token and call again IsAuthentified.
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            // The retry runs inside the catch block without its own try, so a
                            // failure on the second call propagates to the caller instead of
                            // returning false.
                            _serviceChanell = _factory.CreateChannelWithIssuedToken( token);
                            OnlineLog.Info("RdvTypeDataChannelProvider.IsAuthentified - End.");
                            return _serviceChanell.IsAuthentified();
                        }
                    }

                    OnlineLog.Error("RdvTypeDataChannelProvider.IsAuthentified - Unexpected error.", e);
                    // Also reached when the refresh itself yields no token, after the refresh
                    // warning has been logged.
                    return false;
                }
            }
            else
            {
                OnlineLog.Warning("RdvTypeDataChannelProvider.IsAuthentified - End null service channel.");
                return false;
            }
        }

        /// <summary>
        /// Records the filter in DoctorId before the null-channel check, so the filter changes even
        /// when no request is sent.
        /// </summary>
        public byte[] GetRdvTypeAnchor( int nDoctorFilter = -1)
        {
             OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.GetRdvTypeAnchor - Begin For Doc {0}.", nDoctorFilter));

            DoctorId = nDoctorFilter;
            if (_serviceChanell != null)
            {
                try
                {
                     OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.GetRdvTypeAnchor - End For Doc {0}.", nDoctorFilter));
                    return _serviceChanell.GetRdvTypeAnchor( DoctorId);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                         OnlineLog.Warning("RdvTypeDataChannelProvider.GetRdvTypeAnchor - Token needs to be updated.");
                        // Token is broken so update the token and call again GetRdvTypeAnchor.
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.GetRdvTypeAnchor - End For Doc {0}.", nDoctorFilter));
                            // Uses DoctorId rather than the argument; both hold the same value
                            // here because it was assigned at the start of the method.
                            return _serviceChanell.GetRdvTypeAnchor( DoctorId);
                        }
                    }

                    OnlineLog.Error("RdvTypeDataChannelProvider.GetRdvTypeAnchor - Unexpected error.", e);
                }
            }
            else
            {
                OnlineLog.Warning("RdvTypeDataChannelProvider.GetRdvTypeAnchor - End null service channel.");
            }

            // Null means no anchor could be read: no channel, a non-token error, or a token
            // refresh that returned nothing.
            return (null);
        }

        /// <summary>
        /// Unlike GetRdvTypeAnchor, the filter is stored only once a channel exists, so with a null
        /// channel the previous DoctorId survives.
        /// </summary>
        public List<ActeDataContract> GetRdvTypeChange(byte[] anchor, int nDoctorFilter = -1)
        {
             OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.GetRdvTypeChange - Begin For Doc {0}.", nDoctorFilter));

             if (_serviceChanell != null)
            {
                DoctorId = nDoctorFilter;
                try
                {
                     OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.GetRdvTypeChange - End For Doc {0}.", nDoctorFilter));
                    return _serviceChanell.GetRdvTypeChange(anchor, DoctorId);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                         OnlineLog.Warning("RdvTypeDataChannelProvider.GetRdvTypeChange - Token needs to be updated.");
                        // Token is broken so update the token and call again GetRdvTypeChange.
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken( token);
                            OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.GetRdvTypeChange - End For Doc {0}.", nDoctorFilter));
                            // As in the other operations, a failure on this retry is not caught
                            // here and reaches the caller.
                            return _serviceChanell.GetRdvTypeChange(anchor, DoctorId);
                        }
                    }

                    OnlineLog.Error("RdvTypeDataChannelProvider.GetRdvTypeChange - Unexpected error.", e);
                }
            }
            else
            {
                OnlineLog.Warning("RdvTypeDataChannelProvider.GetRdvTypeChange - End null service channel.");
            }

            // Null covers every failure path, so callers cannot tell an unreachable service from a
            // failed request by the return value alone.
            return (null);
        }

        #region IDataProvider<ActeDataContract> Members

        /// <summary>
        /// Uses whatever filter was stored last: after GetRdvTypeAnchor(12), a later GetAnchor also
        /// asks for doctor 12's anchor.
        /// </summary>
        public byte[] GetAnchor()
        {
            return (GetRdvTypeAnchor( DoctorId));
        }

        /// <summary>
        /// Pairs with GetAnchor through the shared DoctorId, so anchor and changes are requested
        /// for the same doctor as long as nothing resets the filter between the two calls.
        /// </summary>
        public List<ActeDataContract> GetItemChanges(byte[] anchor)
        {
            return (GetRdvTypeChange(anchor, DoctorId));
        }

        /// <summary>
        /// Returns the service's reply, or null when no channel exists or the call fails with a
        /// non-token error.
        /// </summary>
        public ActeDataContract Insert(ActeDataContract dataToInsert)
        {
             OnlineLog.Info("RdvTypeDataChannelProvider.Insert - Begin");

            if (_serviceChanell != null)
            {
                try
                {
                     // The null-conditional reads only keep a null argument from breaking the log
                     // line; the null is still sent to the service.
                     OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.Insert - End acte: {0} / {1}.", dataToInsert?.Libelle, dataToInsert?.ColorKeyName));
                    return _serviceChanell.Insert(dataToInsert);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                         OnlineLog.Warning("RdvTypeDataChannelProvider.Insert - Token needs to be updated.");
                        // Token is broken so update the token and call again Insert.
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken( token);
                             OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.Insert - End acte: {0} / {1}.", dataToInsert?.Libelle, dataToInsert?.ColorKeyName));
                            return _serviceChanell.Insert(dataToInsert);
                        }
                    }

                    OnlineLog.Error("RdvTypeDataChannelProvider.Insert - Unexpected error.", e);
                }
            }
            else
            {
                OnlineLog.Warning("RdvTypeDataChannelProvider.Insert - End null service channel.");

            }

            return (null);
        }

        /// <summary>
        /// False is returned both for a service-side false and for every local failure path, so a
        /// false result does not say which one happened.
        /// </summary>
        public bool Update(int nId, ActeDataContract withActe)
        {
            OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.Update - Begin open: {0} / {1}.", withActe?.Libelle, withActe?.ColorKeyName));

            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.Update - End : {0} / {1}.", withActe?.Libelle, withActe?.ColorKeyName));
                    return _serviceChanell.Update(nId, withActe);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                         OnlineLog.Warning("RdvTypeDataChannelProvider.Update - Token needs to be updated.");
                        // Token is broken so update the token and call again Update.
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken( token);
                             OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.Update - End : {0} / {1}.", withActe?.Libelle, withActe?.ColorKeyName));
                            return _serviceChanell.Update(nId, withActe);
                        }
                    }

                    OnlineLog.Error(string.Format("RdvTypeDataChannelProvider.Update - Unexpected with {0} / {1}.",  withActe?.Libelle, withActe?.ColorKeyName), e);

                }
            }
            else
            {
                OnlineLog.Warning("RdvTypeDataChannelProvider.Update - End null service channel.");
            }

            return (false);
        }

        /// <summary>
        /// The only operation that rethrows errors that are not token problems; the others log them
        /// and return a fallback.
        /// </summary>
        public bool Contains(string strExternalID, out int Id)
        {
             OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.Contains - Begin with {0}", strExternalID));
            // Set before any call so the out parameter is assigned even on the null-channel path.
            Id = -1;
            if (_serviceChanell != null)
            {
                try
                {
                     OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.Contains - End with {0}", strExternalID));
                    return (_serviceChanell.Contains(strExternalID, out Id));
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                         OnlineLog.Warning("RdvTypeDataChannelProvider.Contains - Token needs to be updated.");
                        // Token is broken so update the token and call again Contains.
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                             OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.Contains - End with {0}", strExternalID));
                            return _serviceChanell.Contains(strExternalID, out Id);
                        }
                    }
                    else
                    {
                        // Logged twice under the AG_SYNC category, once with the exception and
                        // once with its stack trace text, before the exception is rethrown.
                        Online.Framework.OnlineLog.Error("AG_SYNC", string.Format("RdvTypeDataChannelProvider.Contains {0} - Unexpected excetption", strExternalID), e);
                        OnlineLog.Error("AG_SYNC", string.Format("RdvTypeDataChannelProvider.Contains - Detailed Stack Trace {0}", e.StackTrace));

                        throw e;
                    }
                }
            }

            // Reached both with a null channel and after a token failure whose refresh produced no
            // token, so the warning text does not always match the cause.
            OnlineLog.Warning("RdvTypeDataChannelProvider.Contains - End null service channel.");

            return (false);
        }

        /// <summary>
        /// Returns the item from the service, or null when there is no channel or a non-token error
        /// occurs.
        /// </summary>
        public ActeDataContract Get(int Id)
        {
             OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.Get - Begin with {0}", Id));

            if (_serviceChanell != null)
            {
                try
                {
                     OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.Get - End with {0}", Id));
                    return _serviceChanell.Get(Id);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                         OnlineLog.Warning("RdvTypeDataChannelProvider.Get - Token needs to be updated.");
                        // Token is broken so update the token and call again Get.
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken( token);
                             OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.Get - End with {0}", Id));
                            return _serviceChanell.Get(Id);
                        }
                    }

                    OnlineLog.Error(string.Format("RdvTypeDataChannelProvider.Get - Unexpected error with : {0}.", Id), e);
                }
            }
            else
            {
                 OnlineLog.Warning("RdvTypeDataChannelProvider.Get - End null service channel.");
            }

            return (null);
        }

        /// <summary>
        /// Returns the service's result, with false for every local failure path, just like Update.
        /// </summary>
        public bool Delete(int nId)
        {
             OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.Delete - Begin with {0}", nId));
            if (_serviceChanell != null)
            {
                try
                {
                     OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.End - Begin with {0}", nId));
                    return _serviceChanell.Delete(nId);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                         OnlineLog.Warning("RdvTypeDataChannelProvider.Delete - Token needs to be updated.");
                        // Token is broken so update the token and call again Delete.
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken( token);
                             OnlineLog.Info(string.Format("RdvTypeDataChannelProvider.End - Begin with {0}", nId));
                            return _serviceChanell.Delete(nId);
                        }
                    }

                    OnlineLog.Error(string.Format("RdvTypeDataChannelProvider.End - Unexpected error with : {0}.", nId), e);

                }
            }
            else
            {
                 OnlineLog.Warning("RdvTypeDataChannelProvider.Delete - End null service channel.");
            }

            return (false);
        }
        /// <summary>
        /// Follows the same refresh-and-retry pattern but writes no start or null-channel log
        /// lines; only non-token failures are logged.
        /// </summary>
        public string GetModelType()
        {
            if (_serviceChanell != null)
            {
                try
                {
                    return _serviceChanell.GetModelType();
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            return _serviceChanell.GetModelType();
                        }
                    }

                    OnlineLog.Error(string.Format("RdvTypeDataChannelProvider.GetModelType - Unexpected error."), e);
                }
            }

            // Null is returned both when there is no channel and after a logged failure.
            return (null);
        }
        #endregion
    }
}
