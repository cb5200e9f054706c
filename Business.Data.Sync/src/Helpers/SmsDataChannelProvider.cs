/*
 * Exposes ISMSDataProvider over a WCF channel to the SMS data service and turns transport failures
 * into plain return values. Create builds a federation binding that sends an issued bearer token
 * over HTTPS, and it opens the channel only when GetToken returns a token. Every operation goes
 * through the shared _serviceChanell field. Each one forwards the call, and if it fails with a
 * MessageSecurityException or a CommunicationObjectFaultedException, it fetches a new token,
 * rebuilds the channel from the same _factory and retries once. Other failures are logged and
 * returned as null or false, except in Contains, which rethrows.
 */
using System;
using System.IdentityModel.Tokens;
using JaSyncProviderServices;
using Microsoft.Synchronization;
using Microsoft.Synchronization.SimpleProviders;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Diagnostics;
using System.Collections.Generic;
using JaSyncProviderServices.Contract.Data;
using Online.Framework;

namespace Business.Data.Sync.Helpers
{
    /// <summary>
    /// Implements ISMSDataProvider over a WCF service channel.
    /// </summary>
    public class SmsDataChannelProvider : BaseDataChannelProvider, ISMSDataProvider
    {
        #region Member variables

        /// <summary>
        /// Stays null until Create obtains a token. Every operation checks it first and returns
        /// null or false without contacting the service while it is null. It is replaced each time
        /// a token is refreshed.
        /// </summary>
        private ISMSDataProvider _serviceChanell;
        private DateTime? _sinceWhen;
        /// <summary>
        /// Holds the UTC ticks of DefaultDateTimeForAnchor as bytes. GetItemChanges uses it when no
        /// anchor is given, and it stays null until that property receives a value.
        /// </summary>
        private byte[] _defaultAnchor;

        #endregion
        /// <summary>
        /// The factory is kept after Create so the token-refresh paths can build a new channel with
        /// the same binding and address.
        /// </summary>
        protected ChannelFactory<ISMSDataProvider> _factory;

        /// <summary>
        /// Creates no channel. A call written with no arguments binds here rather than to the
        /// overload with a defaulted address, because C# prefers the candidate that needs no
        /// default values. Create must therefore be called before any operation can reach the
        /// service.
        /// </summary>
        public SmsDataChannelProvider()
        {
        }

        /// <summary>
        /// Passes the credentials and address to the three-argument Create overload of the base
        /// class.
        /// </summary>
        public SmsDataChannelProvider(string strLogin, string strPassword, string strAddress = "https://sync.service.example:43310/SMSProvider.svc")
        {
            this.Create(strLogin, strPassword, strAddress);
        }

        public SmsDataChannelProvider(string strAddress = "https://sync.service.example:43310/SMSProvider.svc")
        {
            this.Create(strAddress);
        }

        /// <summary>
        /// Setting null leaves _defaultAnchor as it was. A value is converted to UTC ticks, and
        /// BitConverter turns the long into 8 bytes in machine byte order: on a little-endian
        /// machine, 1 tick becomes 01 00 00 00 00 00 00 00.
        /// </summary>
        public DateTime? DefaultDateTimeForAnchor
        {
            set
            {
                _sinceWhen = value;
                if (_sinceWhen.HasValue)
                {
                    _defaultAnchor = BitConverter.GetBytes(_sinceWhen.Value.ToUniversalTime().Ticks);
                }
            }
        }
        
        /// <summary>
        /// The binding uses transport security with message credentials, and its maximum received
        /// message size is raised to int.MaxValue so large responses such as change lists are not
        /// rejected. EstablishSecurityContext is false, so the issued token goes with each message
        /// instead of setting up a security session. BearerKey means the token carries no proof
        /// key.
        /// </summary>
        public override void Create(string strAddress = "https://sync.service.example:43310/SMSProvider.svc")            
        {
            OnlineLog.Info("AG_SYNC", "SmsDataChannelProvider.Create - Begin.");
            WS2007FederationHttpBinding binding = new WS2007FederationHttpBinding(WSFederationHttpSecurityMode.TransportWithMessageCredential)
            {
                HostNameComparisonMode = HostNameComparisonMode.Exact,
                MaxReceivedMessageSize = int.MaxValue
            };
            binding.Security.Message.EstablishSecurityContext = false;
            binding.Security.Message.IssuedKeyType = SecurityKeyType.BearerKey;
            _factory = new ChannelFactory<ISMSDataProvider>(binding, new EndpointAddress(strAddress));
            // If GetToken returns null, no channel is created. After a first Create, every
            // operation then takes its null-channel branch.
            GenericXmlSecurityToken token = GetToken();

            if (token != null)
            {
                _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
            }
        }

        /// <summary>
        /// Returns the service's answer. Both a missing channel and a failed call give false, so
        /// callers cannot tell "not authenticated" from "unreachable".
        /// </summary>
        public bool IsAuthentified()
        {
            OnlineLog.Info("AG_SYNC", "SmsDataChannelProvider.IsAuthentified - Begin.");

            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("AG_SYNC", "SmsDataChannelProvider.IsAuthentified - End.");
                    return _serviceChanell.IsAuthentified();
                }
                catch (Exception e)
                {
                    // The exact-type comparison does not match subclasses of these two exceptions;
                    // such exceptions take the error path below.
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.IsAuthentified - Token needs to be updated.");
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            // The retry happens inside the catch block, so if the retried call
                            // also throws, that exception leaves the method uncaught.
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            {
                                OnlineLog.Info("AG_SYNC", "SmsDataChannelProvider.IsAuthentified - End.");
                                return _serviceChanell.IsAuthentified();
                            }
                        }
                    }
                    OnlineLog.Error("AG_SYNC", "SmsDataChannelProvider.IsAuthentified - Unexpected excetption", e);
                    return false;
                }
            }
            else
            {
                OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.IsAuthentified - End null service channel.");
            }
            return false;
        }
        
        /// <summary>
        /// Returns the anchor the service reports, or null when there is no channel or the call
        /// fails. Null is also what GetItemChanges replaces with _defaultAnchor.
        /// </summary>
        public byte[] GetAnchor()
        {
            OnlineLog.Info("AG_SYNC", "SmsDataChannelProvider.GetAnchor - Begin.");

            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("AG_SYNC", "SmsDataChannelProvider.GetAnchor - End.");
                    return _serviceChanell.GetAnchor();
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.GetAnchor - Token needs to be updated.");
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            {
                                OnlineLog.Info("AG_SYNC", "SmsDataChannelProvider.GetAnchor - End.");
                                return _serviceChanell.GetAnchor();
                            }
                        }
                    }
                    OnlineLog.Error("AG_SYNC", "SmsDataChannelProvider.GetAnchor - Unexpected excetption", e);
                    return null;
                }
            }
            else
            {
                OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.IsAuthentified - End null service channel.");
            }
            return null;
        }

        /// <summary>
        /// A null anchor is replaced before the channel check, so both the first call and the retry
        /// send the same value. If DefaultDateTimeForAnchor was never given a value, null is still
        /// what gets sent.
        /// </summary>
        public List<SmsDataContract> GetItemChanges(byte[] anchor)
        {
            if (anchor == null)
            {
                anchor = _defaultAnchor;
            }

            OnlineLog.Info("AG_SYNC", "SmsDataChannelProvider.GetItemChanges - Begin.");

            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("AG_SYNC", "SmsDataChannelProvider.GetItemChanges - End.");
                    return _serviceChanell.GetItemChanges(anchor);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.GetItemChanges - Token needs to be updated.");
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            {
                                OnlineLog.Info("AG_SYNC", "SmsDataChannelProvider.GetItemChanges - End.");
                                return _serviceChanell.GetItemChanges(anchor);
                            }
                        }
                    }
                    OnlineLog.Error("AG_SYNC", "SmsDataChannelProvider.GetItemChanges - Unexpected excetption",
                        e);
                    // A null result here means failure, not an empty change set.
                    return null;
                }
            }
            else
            {
                OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.GetItemChanges - End null service channel.");
            }
            return null;
        }

        /// <summary>
        /// The log arguments use null-conditional access so that a null dataToInsert does not throw
        /// while logging. The null is still passed on to the service. The method returns the
        /// service's contract, or null on any handled failure.
        /// </summary>
        public SmsDataContract Insert(SmsDataContract dataToInsert)
        {
            OnlineLog.Info("AG_SYNC", $"SmsDataChannelProvider.Insert - Begin with {dataToInsert?.PatientId}, {dataToInsert?.Rdv.ToString()}, {dataToInsert?.CyvelixEncodedStatus}.");

            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("AG_SYNC", $"SmsDataChannelProvider.Insert - End with {dataToInsert?.PatientId}, {dataToInsert?.Rdv.ToString()}, {dataToInsert?.CyvelixEncodedStatus}.");
                    return _serviceChanell.Insert(dataToInsert);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.Insert - Token needs to be updated.");
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            {
                                OnlineLog.Info("AG_SYNC", $"SmsDataChannelProvider.Insert - End with {dataToInsert?.PatientId}, {dataToInsert?.Rdv.ToString()}, {dataToInsert?.CyvelixEncodedStatus}.");
                                return _serviceChanell.Insert(dataToInsert);
                            }
                        }
                    }
                    OnlineLog.Error("AG_SYNC", "SmsDataChannelProvider.Insert - Unexpected excetption", e);
                    return null;
                }
            }
            else
            {
                OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.Insert - End null service channel.");
            }
            return null;
        }

        /// <summary>
        /// A false result can come from the service, from a missing channel or from a logged
        /// failure, and these three cannot be told apart here.
        /// </summary>
        public bool Update(int Id, SmsDataContract withData)
        {
            OnlineLog.Info("AG_SYNC", $"SmsDataChannelProvider.Update - Begin with {Id}, {withData?.Rdv.ToString()}, {withData?.CyvelixEncodedStatus}.");

            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("AG_SYNC", $"SmsDataChannelProvider.Update - End with {Id}, {withData?.Rdv.ToString()}, {withData?.CyvelixEncodedStatus}.");
                    return _serviceChanell.Update(Id, withData);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.Update - Token needs to be updated.");
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            {
                                OnlineLog.Info("AG_SYNC", $"SmsDataChannelProvider.Update - End with {Id}, {withData?.Rdv.ToString()}, {withData?.CyvelixEncodedStatus}.");
                                return _serviceChanell.Update(Id, withData);
                            }
                        }
                    }
                    OnlineLog.Error("AG_SYNC", "SmsDataChannelProvider.Update - Unexpected excetption", e);
                    return false;
                }
            }
            else
            {
                OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.Update - End null service channel.");
            }
            return false;
        }

        /// <summary>
        /// Unlike the other operations, failures other than the two token-related ones are logged
        /// with their stack trace and rethrown. A broken lookup therefore does not look like an
        /// absent item.
        /// </summary>
        public bool Contains(string strExternalID, out int Id)
        {
            OnlineLog.Info("AG_SYNC", $"SmsDataChannelProvider.Contains - Begin with {strExternalID}.");
            // Assigned first so the out parameter has a value on the paths that return without
            // calling the service, where it is always -1.
            Id = -1;

            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("AG_SYNC", $"SmsDataChannelProvider.Contains - End with {strExternalID}.");
                    return _serviceChanell.Contains(strExternalID, out Id);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.Contains - Token needs to be updated.");
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            {
                                OnlineLog.Info("AG_SYNC", $"SmsDataChannelProvider.Contains - End with {strExternalID}.");
                                return _serviceChanell.Contains(strExternalID, out Id);
                            }
                        }
                        // This path is reached when a token-related failure occurs and no new
                        // token could be obtained; it returns false with Id still -1.
                        OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.Contains - End null service channel.");
                        return false;
                    }

                    OnlineLog.Error("AG_SYNC", $"SmsDataChannelProvider.Contains {strExternalID} - Unexpected excetption", e);
                    OnlineLog.Error("AG_SYNC", $"SmsDataChannelProvider.Contains - Detailed Stack Trace {e.StackTrace}");

                    throw e;
                }
            }
            else
            {
                OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.Contains - End null service channel.");            
            }
            return false;
        }

        /// <summary>
        /// Returns the service's item for Id, or null when there is no channel or a handled failure
        /// occurs.
        /// </summary>
        public SmsDataContract Get(int Id)
        {
            OnlineLog.Info("AG_SYNC", $"SmsDataChannelProvider.Get - Begin with {Id}.");
            
            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("AG_SYNC", $"SmsDataChannelProvider.Get - End with {Id}.");
                    return _serviceChanell.Get(Id);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.Get - Token needs to be updated.");
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            {
                                OnlineLog.Info("AG_SYNC", $"SmsDataChannelProvider. - End with {Id}.");
                                return _serviceChanell.Get(Id);
                            }
                        }
                    }

                    OnlineLog.Error("AG_SYNC", "SmsDataChannelProvider.Get - Unexpected excetption", e);
                    return null;
                }
            }
            else
            {
                OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.Get - End null service channel.");
            }
            return null;
        }

        /// <summary>
        /// Returns the service's result, or false when there is no channel or the call fails.
        /// </summary>
        public bool Delete(int Id)
        {
            OnlineLog.Info("AG_SYNC", $"SmsDataChannelProvider.Delete {Id} - Begin.");
            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info("AG_SYNC", $"SmsDataChannelProvider.Delete {Id} - End.");
                    return _serviceChanell.Delete(Id);
                }
                catch (Exception e)
                {
                    if (e.GetType() == typeof(MessageSecurityException) ||
                        e.GetType() == typeof(CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.Delete - Token needs to be updated.");
                        GenericXmlSecurityToken token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            {
                                OnlineLog.Info("AG_SYNC", $"SmsDataChannelProvider.Delete {Id} - End.");
                                return _serviceChanell.Delete(Id);
                            }
                        }
                    }

                    OnlineLog.Error("AG_SYNC", "SmsDataChannelProvider.Delete - Unexpected excetption", e);
                    return false;
                }
            }
            else
            {
                OnlineLog.Warning("AG_SYNC", "SmsDataChannelProvider.Delete - End null service channel.");
            }
            return false;
        }

        /// <summary>
        /// Follows the same retry rule as the other operations but writes no entry or refresh log.
        /// A missing channel returns null silently.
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
                            {
                                return _serviceChanell.GetModelType();
                            }
                        }
                    }

                    OnlineLog.Error("AG_SYNC", "SmsDataChannelProvider.GetModelType - Unexpected excetption", e);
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
