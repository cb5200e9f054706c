/*
 * Wraps a remote WCF service behind the same IPraticienDataProvider interface, so callers use a
 * local object while each operation runs on a token-secured channel. Create builds a federation
 * binding and a ChannelFactory, asks GetToken for an issued token and opens a channel only when a
 * token comes back. Every operation uses the one shared _serviceChanell field: it returns a
 * default when the field is null, and otherwise calls through. On a security or faulted-channel
 * exception it fetches a fresh token, replaces the channel in that field and retries once. Other
 * failures are logged and turned into null or false, except in Contains, which rethrows them.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens;
using System.ServiceModel;
using System.ServiceModel.Security;
using JaSyncProviderServices;
using JaSyncProviderServices.Contract.Data;
using Online.Framework;

namespace Business.Data.Sync.Helpers
{
    /// <summary>
    /// Adds no sync logic of its own: each interface member forwards to the remote channel, wrapped
    /// in the same null-check, retry and logging pattern.
    /// </summary>
    public class PraticienDataChannelProvider : BaseDataChannelProvider, IPraticienDataProvider
    {

        #region Private data

        /// <summary>
        /// Stays null until GetToken returns a token. Any failed operation may replace it with a
        /// new channel, so every later call uses the renewed token.
        /// </summary>
        private IPraticienDataProvider _serviceChanell = null;
        /// <summary>
        /// Built by Create and kept so that a method can open a new channel with a fresh token
        /// without rebuilding the binding.
        /// </summary>
        protected ChannelFactory<IPraticienDataProvider> _factory = null;

        #endregion

        #region Constructors

        public PraticienDataChannelProvider()
        {
            
        }

        /// <summary>
        /// Hands the credentials and address to the three-argument Create overload, so a channel
        /// exists as soon as construction succeeds and a token was issued.
        /// </summary>
        public PraticienDataChannelProvider(string strLogin, string strPassword, string strAddress = "https://webagenda.example:43310/PraticienProvider.svc")
        {
            Create(strLogin, strPassword, strAddress);
        }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor, not this one, so no
        /// channel is built in that case until Create is called.
        /// </summary>
        public PraticienDataChannelProvider(string strAddress = "https://webagenda.example:43310/PraticienProvider.svc")
        {
            Create(strAddress);
        }

        public override void Create(string strAddress = "https://webagenda.example:43310/PraticienProvider.svc")
        {
            OnlineLog.Info("AG_SYNC", "PraticienDataChannelProvider.Create - Begin.");
            // TransportWithMessageCredential secures the link with HTTPS and carries the issued
            // token in the SOAP message. This means the address must use the https scheme.
            WS2007FederationHttpBinding binding = new WS2007FederationHttpBinding(WSFederationHttpSecurityMode.TransportWithMessageCredential);
            // Exact comparison makes the endpoint host name count when messages are matched,
            // instead of accepting any host.
            binding.HostNameComparisonMode = HostNameComparisonMode.Exact;
            // Int32.MaxValue lifts the WCF default limit of 65536 bytes on incoming messages.
            // Without it, large replies such as a GetItemChanges list are rejected.
            binding.MaxReceivedMessageSize = Int32.MaxValue; // Pour transporter la génération de la base sur plus de 10 praticiens.
            // With no security context, each message carries the issued token itself, so no
            // separate secure session is set up or has to be kept alive.
            binding.Security.Message.EstablishSecurityContext = false;
            // A bearer key means the token is presented as is, with no proof key. This must match
            // what the token issuer produces.
            binding.Security.Message.IssuedKeyType = SecurityKeyType.BearerKey;
            this._factory = new ChannelFactory<IPraticienDataProvider>(binding, new EndpointAddress(strAddress));

            // When GetToken returns null the channel stays null, and every operation then
            // short-circuits to false or null without contacting the server.
            GenericXmlSecurityToken token = GetToken();
            if (token != null)
                _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
            
        }

        #endregion

        #region IBaseDataProvider Membres

        /// <summary>
        /// Every operation below follows this same shape. The "End" message is logged before the
        /// remote call, so it appears even when the call then throws. The retry call sits outside
        /// the try, so an exception from the second attempt reaches the caller rather than being
        /// logged here.
        /// </summary>
        public bool IsAuthentified()
        {
            OnlineLog.Info("AG_SYNC", "PraticienDataChannelProvider.IsAuthentified - Begin.");
            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("AG_SYNC", "PraticienDataChannelProvider.IsAuthentified - End.");
                    return _serviceChanell.IsAuthentified();
                }
                catch (Exception e)
                {
                    // Compares exact runtime types, so only these two classes start a token
                    // renewal; subclasses and other communication errors go straight to the error
                    // log.
                    if (e.GetType() == typeof(MessageSecurityException) || e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.IsAuthentified - Token needs to be updated.");
                        GenericXmlSecurityToken token = GetToken();
                        // If no new token can be obtained, control falls through to the error log
                        // and the method returns false as for any other failure.
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken((SecurityToken)token);
                            OnlineLog.Info("AG_SYNC", "PraticienDataChannelProvider.IsAuthentified - End.");
                            return _serviceChanell.IsAuthentified();
                        }
                    }
                    // Reached for any exception not fixed by a renewal. The result is reported as
                    // "not authenticated" rather than being thrown.
                    OnlineLog.Error("AG_SYNC", "PraticienDataChannelProvider.IsAuthentified - Unexpected excetption", e);
                    return false;
                }
            }
            else
            {
                OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.IsAuthentified - End null service channel.");
                return false;
            }
        }

        #endregion

        #region IDataProvider Membres

        /// <summary>
        /// Returns the server's sync anchor bytes. A null result means either that there is no
        /// channel or that the call failed, since both cases return null.
        /// </summary>
        public byte[] GetAnchor()
        {
            OnlineLog.Info("AG_SYNC", "PraticienDataChannelProvider.GetAnchor - Begin.");
            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("AG_SYNC", "PraticienDataChannelProvider.GetAnchor - End.");
                    return _serviceChanell.GetAnchor();
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) || e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.GetAnchor - Token needs to be updated.");
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken((SecurityToken)token);
                            OnlineLog.Info("AG_SYNC", "PraticienDataChannelProvider.GetAnchor - End.");
                            return _serviceChanell.GetAnchor();
                        }
                    }
                    // Swallowing the error here means callers only see null. They must treat a
                    // null anchor as a failed sync step.
                    OnlineLog.Error("AG_SYNC", "PraticienDataChannelProvider.GetAnchor - Unexpected excetption", e);
                    return null;
                }
            }
            else
            {
                OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.IsAuthentified - End null service channel.");
                return null;
            }

        }

        /// <summary>
        /// Both the first call and the retry send the same anchor unchanged. On failure or with no
        /// channel the result is null, not an empty list.
        /// </summary>
        public List<PraticienDataContract> GetItemChanges(byte[] anchor)
        {
            OnlineLog.Info("AG_SYNC", "PraticienDataChannelProvider.GetItemChanges - Begin.");
            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("AG_SYNC", "PatientDataChannelProvider.GetItemChanges - End.");
                    // The list returned by the service is passed back to the caller unchanged.
                    return _serviceChanell.GetItemChanges(anchor);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) || e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.GetItemChanges - Token needs to be updated.");
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken((SecurityToken)token);
                            OnlineLog.Info("AG_SYNC", "PraticienDataChannelProvider.GetItemChanges - End.");
                            return _serviceChanell.GetItemChanges(anchor);
                        }
                    }
                    OnlineLog.Error("AG_SYNC", "PraticienDataChannelProvider.GetItemChanges - Unexpected excetption", e);
                    return null;
                }

            }
            else
            {
                OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.GetItemChanges - End null service channel.");
                return null;
            }

        }

        /// <summary>
        /// The null-conditional operators keep the log lines from throwing on a null contract. The
        /// contract is still passed to the service as is, and the server decides how to handle
        /// null.
        /// </summary>
        public PraticienDataContract Insert(PraticienDataContract dataToInsert)
        {
            OnlineLog.Info("AG_SYNC", String.Format("PraticienDataChannelProvider.Insert - Begin with {0}, {1}, {2}.", dataToInsert?.PraticienId, dataToInsert?.Nom, dataToInsert?.Prenom));
            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("AG_SYNC", String.Format("PraticienDataChannelProvider.Insert - End with {0}, {1}, {2}.", dataToInsert?.PraticienId, dataToInsert?.Nom, dataToInsert?.Prenom));
                    // Returns the contract sent back by the service, not the one passed in.
                    return _serviceChanell.Insert(dataToInsert);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) || e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.Insert - Token needs to be updated.");
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken((SecurityToken)token);
                            OnlineLog.Info("AG_SYNC", String.Format("PraticienDataChannelProvider.Insert - End with {0}, {1}, {2}.", dataToInsert?.PraticienId, dataToInsert?.Nom, dataToInsert?.Prenom));
                            return _serviceChanell.Insert(dataToInsert);
                        }
                    }
                    OnlineLog.Error("AG_SYNC", "PraticienDataChannelProvider.Insert - Unexpected excetption", e);
                    return null;
                }

            }
            else
            {
                OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.Insert - End null service channel.");
                return null;
            }
        }

        /// <summary>
        /// A false result covers a missing channel, a logged failure and a false reply from the
        /// server, and these cannot be told apart.
        /// </summary>
        public bool Update(int nPratId, PraticienDataContract withPrat)
        {
            OnlineLog.Info("AG_SYNC", String.Format("PraticienDataChannelProvider.Update - Begin with {0}, {1}, {2}.", nPratId, withPrat?.Nom, withPrat?.Prenom));
            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("AG_SYNC", String.Format("PraticienDataChannelProvider.Update - End with {0}, {1}, {2}.", nPratId, withPrat?.Nom, withPrat?.Prenom));
                    return _serviceChanell.Update(nPratId, withPrat);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) || e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.Update - Token needs to be updated.");
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken((SecurityToken)token);
                            OnlineLog.Info("AG_SYNC", String.Format("PraticienDataChannelProvider.Update - End with {0}, {1}, {2}.", nPratId, withPrat?.Nom, withPrat?.Prenom));
                            return _serviceChanell.Update(nPratId, withPrat);
                        }
                    }
                    OnlineLog.Error("AG_SYNC", "PraticienDataChannelProvider.Update - Unexpected excetption", e);
                    return false;
                }
            }
            else
            {
                OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.Update - End null service channel.");
                return false;
            }
        }

        /// <summary>
        /// Unlike the other operations, unexpected exceptions are rethrown here, so callers must be
        /// ready to handle them.
        /// </summary>
        public bool Contains(string strExternalID, out int Id)
        {
            OnlineLog.Info("AG_SYNC", String.Format("PraticienDataChannelProvider.Contains - Begin with {0}.", strExternalID));
            // Gives the out parameter a value up front so that every path, including the early
            // returns, leaves Id at -1 unless the service sets it.
            Id = -1;
            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("AG_SYNC", String.Format("PraticienDataChannelProvider.Contains - End with {0}.", strExternalID));
                    return _serviceChanell.Contains(strExternalID, out Id);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) || e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.Contains - Token needs to be updated.");
                        GenericXmlSecurityToken token = GetToken();
                        // When renewal yields no token, this branch returns false directly instead
                        // of reaching the logging and rethrow below.
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken((SecurityToken)token);
                            OnlineLog.Info("AG_SYNC", String.Format("PraticienDataChannelProvider.Contains - End with {0}.", strExternalID));
                            return _serviceChanell.Contains(strExternalID, out Id);
                        }
                        OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.Contains - End null service channel.");
                        return false;
                    }
                    // The message and the stack trace are logged separately before rethrowing.
                    // Because throw e is used, the rethrown exception's trace starts at this
                    // method.
                    OnlineLog.Error("AG_SYNC", string.Format("PraticienDataChannelProvider.Contains {0} - Unexpected excetption", strExternalID), e);
                    OnlineLog.Error("AG_SYNC", string.Format("PraticienDataChannelProvider.Contains - Detailed Stack Trace {0}", e.StackTrace));
                    throw e;
                }

            }
            else
            {
                OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.Contains - End null service channel.");
                return false;
            }

        }

        /// <summary>
        /// Returns the contract for Id from the service, or null when there is no channel or the
        /// call failed.
        /// </summary>
        public PraticienDataContract Get(int Id)
        {
            OnlineLog.Info("AG_SYNC", String.Format("PraticienDataChannelProvider.Get - Begin with {0}.", Id));
            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("AG_SYNC", String.Format("PraticienDataChannelProvider.Get - End with {0}.", Id));
                    return _serviceChanell.Get(Id);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) || e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.Get - Token needs to be updated.");
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken((SecurityToken)token);
                            OnlineLog.Info("AG_SYNC", String.Format("PraticienDataChannelProvider. - End with {0}.", Id));
                            return _serviceChanell.Get(Id);
                        }
                    }
                    OnlineLog.Error("AG_SYNC", "PraticienDataChannelProvider.Get - Unexpected excetption", e);
                    return null;
                }

            }
            else
            {
                OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.Get - End null service channel.");
                return null;
            }

        }

        /// <summary>
        /// Forwards the delete request for nPratId and returns the server's boolean reply. Failures
        /// become false after logging.
        /// </summary>
        public bool Delete(int nPratId)
        {
            OnlineLog.Info("AG_SYNC", String.Format("PraticienDataChannelProvider.Delete {0} - Begin.", nPratId));
            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("AG_SYNC", String.Format("PraticienDataChannelProvider.Delete {0} - End.", nPratId));
                    return _serviceChanell.Delete(nPratId);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) || e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.Delete - Token needs to be updated.");
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken((SecurityToken)token);
                            OnlineLog.Info("AG_SYNC", String.Format("PraticienDataChannelProvider.Delete {0} - End.", nPratId));
                            return _serviceChanell.Delete(nPratId);
                        }
                    }
                    OnlineLog.Error("AG_SYNC", "PraticienDataChannelProvider.Delete - Unexpected excetption", e);
                    return false;
                }
            }
            else
            {
                OnlineLog.Warning("AG_SYNC", "PraticienDataChannelProvider.Delete - End null service channel.");
                return false;
            }

        }
        #endregion

        /// <summary>
        /// Uses the same renewal and retry steps, but logs nothing on entry, success or renewal.
        /// Only the unexpected-failure path writes to the log.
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
                    if (e.GetType() == typeof(MessageSecurityException) || e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken((SecurityToken)token);
                            return _serviceChanell.GetModelType();
                        }
                    }
                    OnlineLog.Error("AG_SYNC", "PraticienDataChannelProvider.GetModelType - Unexpected excetption", e);
                    return null;
                }

            }
            else
            {
                // With no channel the result is null, and no log entry is written.
                return null;
            }
        }
    }
}
