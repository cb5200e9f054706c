/*
 * Exposes a remote opening-time service over WCF through the local IOpeningTimeDataProvider
 * interface, so callers use the same methods whether the data is local or remote. Create builds a
 * federated HTTPS binding and a channel factory, then opens a channel with the token returned by
 * GetToken, and each later method forwards to that channel. Every forwarding method follows one
 * pattern: it returns null or false when no channel exists, and when the call throws a
 * MessageSecurityException or CommunicationObjectFaultedException it fetches a new token, rebuilds
 * the channel from the same factory and retries once. The doctor filter is kept in DoctorId, so
 * the parameterless sync methods GetAnchor and GetItemChanges reuse the filter from the last
 * anchor or change call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.IdentityModel.Tokens;
using JaSyncProviderServices.Contract.Data;
using JaSyncProviderServices;
using Online.Framework;
 

namespace Business.Data.Sync.Helpers
{
    /// <summary>
    /// Client-side proxy that holds one factory and one current channel, and swaps the channel for
    /// a new one whenever a token refresh is needed.
    /// </summary>
    public class RdvHoraireDataChannelProvider : BaseDataChannelProvider, IOpeningTimeDataProvider
    {
        /// <summary>
        /// Current channel to the service; stays null until a token is obtained, and each refresh
        /// replaces it with a channel built on a new token.
        /// </summary>
        IOpeningTimeDataProvider _serviceChanell = null;
        /// <summary>
        /// Kept after Create so that token refreshes can build new channels with the same binding
        /// and endpoint without rebuilding the binding.
        /// </summary>
        protected ChannelFactory<IOpeningTimeDataProvider> _factory = null;
        /// <summary>
        /// Doctor filter sent with anchor and change requests; -1 is the initial value and is
        /// passed through unchanged to the service.
        /// </summary>
        int _nFilterDoctorId = -1;

        /// <summary>
        /// Leaves the factory and channel null, so every forwarding method returns null or false
        /// until Create is called. `new RdvHoraireDataChannelProvider()` resolves to this
        /// constructor rather than to the one with an optional address, because C# prefers an
        /// overload that needs no default arguments.
        /// </summary>
        public RdvHoraireDataChannelProvider()
            : base()
        {

        }

        /// <summary>
        /// Passes the credentials and address to the three-argument Create overload, which the base
        /// class provides.
        /// </summary>
        public RdvHoraireDataChannelProvider(string strLogin, string strPassword, string strAddress = "https://webagenda.example:43310/OpeningTimeProvider.svc")
            : base()
        {
            Create(strLogin, strPassword, strAddress);
        }
        /// <summary>
        /// Builds the factory and channel right away for the given endpoint without passing
        /// explicit credentials.
        /// </summary>
        public RdvHoraireDataChannelProvider(string strAddress = "https://webagenda.example:43310/OpeningTimeProvider.svc")
            : base()
        {
            Create(strAddress);
        }

        /// <summary>
        /// Set by GetOpeningTimeAnchor and GetOpeningTimeChange, and read by GetAnchor and
        /// GetItemChanges, so those sync methods depend on whichever filter was set last.
        /// </summary>
        public int DoctorId
        {
            get
            {
                return _nFilterDoctorId;
            }
            set
            {
                _nFilterDoctorId = value;
            }
        }

        /// <summary>
        /// Can be called again to point at another endpoint: the factory is always replaced, but
        /// the channel is replaced only when a token is returned, so a null token leaves the
        /// previous channel in place.
        /// </summary>
        public override void Create(string strAddress = "https://webagenda.example:43310/OpeningTimeProvider.svc")
        {
            // TransportWithMessageCredential secures the wire with HTTPS and carries the issued
            // token as a message credential.
            WS2007FederationHttpBinding wsFederatedHttpBinding = new WS2007FederationHttpBinding(WSFederationHttpSecurityMode.TransportWithMessageCredential);
            wsFederatedHttpBinding.HostNameComparisonMode = HostNameComparisonMode.Exact;
            // 2147483647 is Int32.MaxValue, so large responses such as long change lists are not
            // rejected for their size.
            wsFederatedHttpBinding.MaxReceivedMessageSize = 2147483647;
            // Without a security session, each message carries the token itself, so a channel can
            // be rebuilt with a new token without negotiating a session first.
            wsFederatedHttpBinding.Security.Message.EstablishSecurityContext = false;
            // A bearer token carries no proof key; holding the token is enough to call the
            // service.
            wsFederatedHttpBinding.Security.Message.IssuedKeyType = SecurityKeyType.BearerKey;
            _factory = new ChannelFactory<IOpeningTimeDataProvider>(wsFederatedHttpBinding, new EndpointAddress(strAddress));
            var token = GetToken();
            // With no token, _serviceChanell keeps its earlier value, which is null on a fresh
            // instance, and the methods below then take their null-channel branch.
            if (token != null)
                _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
        }
        #region IBaseDataProvider actions

        /// <summary>
        /// Returns the service's own answer; false means either that the service said no, that
        /// there is no channel, or that an error was not recovered by the single retry.
        /// </summary>
        public bool IsAuthentified()
        {
            Online.Framework.OnlineLog.Info("RdvHoraireDataChannelProvider.IsAuthentified - Begin.");
            if (_serviceChanell != null)
            {
                try
                {
                    Online.Framework.OnlineLog.Info("RdvHoraireDataChannelProvider.IsAuthentified - End.");
                    // The end message is logged before the remote call, so it appears even when
                    // the call then throws.
                    return _serviceChanell.IsAuthentified();
                }
                catch (System.Exception ex)
                {
                    // The comparison uses the exact runtime type, so exceptions derived from these
                    // two types skip the refresh and fall through to the error log.
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(System.ServiceModel.CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvHoraireDataChannelProvider.IsAuthentified - Token needs to be updated.");
                        // The retried call is outside the try block, so if it throws again the
                        // exception reaches the caller instead of being turned into false.
                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            Online.Framework.OnlineLog.Info("RdvHoraireDataChannelProvider.IsAuthentified - End.");
                            return _serviceChanell.IsAuthentified();
                        }
                    }
                    // Reached for any other exception type, and also when the refresh returned no
                    // token.
                    OnlineLog.Error("RdvHoraireDataChannelProvider.IsAuthentified - Unexpected error.", ex);
                    return false;
                }
            }
            else
            {
                // No channel means Create has not run yet or never obtained a token.
                OnlineLog.Warning("RdvHoraireDataChannelProvider.IsAuthentified - End null service channel.");
                return false;
            }
        }


        #endregion // IBaseDataProvider actions

        #region IOpeningTimeDataProvider actions

        /// <summary>
        /// Obtient la dernière ancre d'appartion de données modifiées / supprimées
        /// </summary>
        /// <returns>Un tableau de byte contenant l'ancre, quand toutes les données sont récupérées on récupère également la borne maximale</returns>
        public byte[] GetOpeningTimeAnchor(int nDoctorFilter = -1)
        {
            Online.Framework.OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.GetOpeningTimeAnchor - Begin For Doc {0}.", nDoctorFilter));
            // The filter is stored before the channel check, so even a call with no channel
            // changes what GetAnchor will send next.
            DoctorId = nDoctorFilter;
            if (_serviceChanell != null)
                try
                {
                    Online.Framework.OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.GetOpeningTimeAnchor - End For Doc {0}.", nDoctorFilter));
                    // The stored filter is sent rather than the parameter; the two are equal here
                    // because it was assigned just above.
                    return _serviceChanell.GetOpeningTimeAnchor(DoctorId);
                }
                catch (Exception ex)
                {
                    // Same recovery as in IsAuthentified: only these two exact exception types
                    // lead to a new token and one retry.
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(System.ServiceModel.CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvHoraireDataChannelProvider.GetOpeningTimeAnchor - Token needs to be updated.");
                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            Online.Framework.OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.GetOpeningTimeAnchor - End For Doc {0}.", nDoctorFilter));
                            return _serviceChanell.GetOpeningTimeAnchor(DoctorId);
                        }
                    }
                    OnlineLog.Error("RdvHoraireDataChannelProvider.GetOpeningTimeAnchor - Unexpected error.", ex);
                    // A null anchor means no channel, an unrecovered error, or no token for the
                    // retry, so callers must check for null before passing it to
                    // GetOpeningTimeChange.
                    return null;
                }
            else
            {
                OnlineLog.Warning("RdvHoraireDataChannelProvider.GetOpeningTimeAnchor - End null service channel.");
                return null;
            }
        }


        /// <summary>
        /// A partir d'une ancre obtient la liste des données modifiées / ajoutées à partir de cette ancre 
        /// </summary>
        /// <param name="anchor">tableau de byte contenant l'ancre</param>
        /// <returns>Une liste de données modifiées à partir de cette ancre</returns>
        public List<OpeningTimeDataContract> GetOpeningTimeChange(byte[] anchor, int nDoctorFilter = -1)
        {
            Online.Framework.OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.GetOpeningTimeChange - Begin For Doc {0}.", nDoctorFilter));
            // Unlike GetOpeningTimeAnchor, the filter is stored only when a channel exists, so a
            // call without a channel leaves DoctorId unchanged.
            if (_serviceChanell != null)
            {
                DoctorId = nDoctorFilter;
                try
                {
                    Online.Framework.OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.GetOpeningTimeChange - End For Doc {0}.", nDoctorFilter));
                    // The anchor is passed through untouched; this class neither reads nor checks
                    // its bytes.
                    return _serviceChanell.GetOpeningTimeChange(anchor, DoctorId);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(System.ServiceModel.CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvHoraireDataChannelProvider.GetOpeningTimeChange - Token needs to be updated.");
                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            Online.Framework.OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.GetOpeningTimeChange - End For Doc {0}.", nDoctorFilter));
                            // The retry reuses the same anchor and filter, so the service receives
                            // the same request again.
                            return _serviceChanell.GetOpeningTimeChange(anchor, DoctorId);
                        }
                    }
                    OnlineLog.Error("RdvHoraireDataChannelProvider.GetOpeningTimeChange - Unexpected error.", ex);
                    // Null stands for failure here; an empty list, if the service returns one,
                    // comes through unchanged.
                    return null;
                }
            }
            else
            {
                OnlineLog.Warning("RdvHoraireDataChannelProvider.GetOpeningTimeChange - End null service channel.");
                return null;
            }
        }

        #endregion // IOpeningTimeDataProvider actions

        #region ISyncProvider actions
        /// <summary>
        /// Obtient la dernière ancre d'appartion de données modifiées / supprimées
        /// </summary>
        /// <returns>Un tableau de byte contenant l'ancre, quand toutes les données sont récupérées on récupère également la borne maximale</returns>
        public byte[] GetAnchor()
        {
            // Uses the filter from the last call or from the DoctorId setter; on a new instance
            // this is -1.
            return GetOpeningTimeAnchor(DoctorId);
        }

        /// <summary>
        /// A partir d'une ancre obtient la liste des données modifiées / ajoutées à partir de cette ancre 
        /// </summary>
        /// <param name="anchor">tableau de byte contenant l'ancre</param>
        /// <returns>Une liste de données modifiées à partir de cette ancre</returns>
        public List<OpeningTimeDataContract> GetItemChanges(byte[] anchor)
        {
            // Pairs with GetAnchor by using the same stored filter, so the anchor and its changes
            // are requested for the same doctor.
            return GetOpeningTimeChange(anchor, DoctorId);
        }
        #endregion //ISyncProvider actions

        #region IDataProvider<OpeningTimeDataContract> actions

        /// <summary>
        /// insert un horaire de cabinet
        /// </summary>
        /// <param name="dataToInsert">donnée à insérer</param>
        /// <returns>La donnée insérée, quand tout s'est bien passé</returns>
        public OpeningTimeDataContract Insert(OpeningTimeDataContract dataToInsert)
        {
            OnlineLog.Info("RdvHoraireDataChannelProvider.Insert - Begin");
            if (_serviceChanell != null)
            {
                try
                {
                    // The null-conditional operator skips the whole chain, so a null dataToInsert
                    // logs empty values instead of throwing; the data itself is still sent as
                    // given.
                    Online.Framework.OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.Insert - End. Opening time: start => {0}, end => {1}, weekDay => {2}.", dataToInsert?.OuvertureAM.ToString(), dataToInsert?.FermeturePM.ToString(), dataToInsert?.JourSemaine));
                    // Returns the object sent back by the service, which may differ from the one
                    // passed in.
                    return _serviceChanell.Insert(dataToInsert);
                }
                catch (Exception ex)
                {
                    // On a security or faulted-channel error the insert is sent again with a new
                    // token, so the service may receive the same data twice if the first attempt
                    // reached it.
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(System.ServiceModel.CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvHoraireDataChannelProvider.Insert - Token needs to be updated.");
                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            Online.Framework.OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.Insert - End opening time: {0} / {1}.", dataToInsert?.OuvertureAM.ToString(), dataToInsert?.FermeturePM.ToString()));
                            return _serviceChanell.Insert(dataToInsert);
                        }
                    }
                    OnlineLog.Error("RdvHoraireDataChannelProvider.Insert - Unexpected error.", ex);
                    // Null is returned for every failure, so callers cannot tell a missing channel
                    // from a service error.
                    return null;
                }
            }
            else
            {
                OnlineLog.Warning("RdvHoraireDataChannelProvider.Insert - End null service channel.");
                return null;
            }
        }
 
            /// <summary>
        /// Met à jour un horaire de cabinet
        /// </summary>
        /// <param name="nId">Identifiant de l'horaire à modifier</param>
        /// <param name="withOpeningTime">donnée avec les nouvelles valeurs des champs</param>
        /// <returns>Vrai si `la modification s'est déroulé correctement, faux si il y a eu une erreur</returns>
        public bool Update(int nId, OpeningTimeDataContract withOpeningTime)
        {
            // Logs both times with null-conditional access, so a null withOpeningTime is still
            // logged and forwarded.
            OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.Update - Begin open: {0} / {1}.", withOpeningTime?.OuvertureAM.ToString(), withOpeningTime?.FermeturePM.ToString()));
            if (_serviceChanell != null)
            {
                try
                {
                    Online.Framework.OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.Update - End opening time: {0} / {1}.", withOpeningTime?.OuvertureAM.ToString(), withOpeningTime?.FermeturePM.ToString()));
                    // The service result is returned as is; false can come from the service itself
                    // or from the error branches below.
                    return _serviceChanell.Update(nId, withOpeningTime);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(System.ServiceModel.CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvHoraireDataChannelProvider.Update - Token needs to be updated.");
                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            Online.Framework.OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.Update - End opening time: {0} / {1}.", withOpeningTime?.OuvertureAM.ToString(), withOpeningTime?.FermeturePM.ToString()));
                            // One retry only: an exception from this call propagates to the
                            // caller.
                            return _serviceChanell.Update(nId, withOpeningTime);
                        }
                    }
                    OnlineLog.Error(string.Format("RdvHoraireDataChannelProvider.GetAppointementAnchor - Unexpected error opening time: {0} / {1}.", withOpeningTime?.OuvertureAM.ToString(), withOpeningTime?.FermeturePM.ToString()), ex);
                    // Any unrecovered failure is reported as false, the same value as a refused
                    // update.
                    return false;
                }
            }
            else
            {
                OnlineLog.Warning("RdvHoraireDataChannelProvider.Update - End null service channel.");
                return false;
            }
        }

        /// <summary>
        /// Permet de savoir si un horaire de cabinet avec le même Id externe existe déjà dans la nen. 
        /// </summary>
        /// <param name="strExternalID">Id externe utilisé ici pour savoir si un horaire de cabinet existe déjà dans la nen.</param>
        /// <param name="Id">Id interne qui sera mis à jour à la valeur de l'identifiant du horaire de cabinet déjà existant si il y a eu concordance sur l'id externe</param>
        /// <returns>Retourne faux si il n'y a pas d'horaire de cabinet déjà existant avec le même id externe, vrai si l'horaire de cabinet existe déjà.</returns>
        public bool Contains(string strExternalID, out int Id)
        {
            OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.Contains - Begin with {0}", strExternalID));
            // The out parameter must be assigned on every path, so -1 is set first and stays as
            // the answer when there is no channel.
            Id = -1;
            if (_serviceChanell != null)
            {
                try
                {
                    OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.Contains - End with {0}", strExternalID));
                    // The service fills Id directly; on true it holds the internal identifier of
                    // the existing record.
                    return _serviceChanell.Contains(strExternalID, out Id);
                }
                catch (Exception ex)
                {
                    // Same token refresh and single retry as the other methods.
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(System.ServiceModel.CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvHoraireDataChannelProvider.Contains - Token needs to be updated.");
                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.Contains - End with {0}", strExternalID));
                            // Id is written by this retried call, replacing whatever the failed
                            // attempt left.
                            return _serviceChanell.Contains(strExternalID, out Id);
                        }
                    }

                    OnlineLog.Error("AG_SYNC", string.Format("RdvHoraireDataChannelProvider.Contains {0} - Unexpected excetption", strExternalID), ex);
                    OnlineLog.Error("AG_SYNC", string.Format("RdvHoraireDataChannelProvider.Contains - Detailed Stack Trace {0}", ex.StackTrace));
                    // Unlike the other methods, an unrecovered error is thrown back to the caller
                    // instead of being turned into false, so callers can tell "not found" from
                    // "could not check".
                    throw ex;
                }
            }
            OnlineLog.Warning("RdvHoraireDataChannelProvider.Contains - End null service channel.");
            // Reached only when there is no channel; the method reports false with Id still -1.
            return false;
        }

        /// <summary>
        /// Obtient un horaire de cabinet à partir de son identifiant
        /// </summary>
        /// <param name="Id">Identifiant de l'horaire de cabinet à récupérer</param>
        /// <returns>L'horaire de cabinet désiré si il est trouvé dans la nen</returns>
        public OpeningTimeDataContract Get(int Id)
        {
            OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.Get - Begin with {0}", Id));
            if (_serviceChanell != null)
            {
                try
                {
                    Online.Framework.OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.Get - End with {0}", Id));
                    // Returns null if the service finds nothing, which the caller cannot tell
                    // apart from the error branches below.
                    return _serviceChanell.Get(Id);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(System.ServiceModel.CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvHoraireDataChannelProvider.Get - Token needs to be updated.");
                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            Online.Framework.OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.Get - End with {0}", Id));
                            // A second failure here is not caught and reaches the caller.
                            return _serviceChanell.Get(Id);
                        }
                    }
                    OnlineLog.Error(string.Format("RdvHoraireDataChannelProvider.Get - Unexpected error with : {0}.", Id), ex);
                    // Logs the requested identifier so the failed lookup can be matched to its
                    // record.
                    return null;
                }
            }
            else
            {
                OnlineLog.Warning("RdvHoraireDataChannelProvider.Get - End null service channel.");
                return null;
            }
        }

        /// <summary>
        /// Supprime l'horaire de cabinet à partir de son identifiant interne
        /// </summary>
        /// <param name="nId">Identifiant de l'horaire de cabinet à supprimer</param>
        /// <returns>Vrai si la suppression s'est déroulée correctement, faux si il y a eu une erreur</returns>
        public bool Delete(int nId)
        {
            OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.Delete - Begin with {0}", nId));
            if (_serviceChanell != null)
            {
                try
                {
                    Online.Framework.OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.End - Begin with {0}", nId));
                    // The result is the service's own success flag for the deletion.
                    return _serviceChanell.Delete(nId);
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(System.ServiceModel.CommunicationObjectFaultedException))
                    {
                        OnlineLog.Warning("RdvHoraireDataChannelProvider.Delete - Token needs to be updated.");
                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            Online.Framework.OnlineLog.Info(string.Format("RdvHoraireDataChannelProvider.End - Begin with {0}", nId));
                            // If the first call failed after the service had already deleted the
                            // record, this retry runs on an identifier that no longer exists.
                            return _serviceChanell.Delete(nId);
                        }
                    }
                    OnlineLog.Error(string.Format("RdvHoraireDataChannelProvider.End - Unexpected error with : {0}.", nId), ex);
                    // False covers both a refused deletion and an unrecovered error.
                    return false;
                }
            }
            else
            {
                OnlineLog.Warning("RdvHoraireDataChannelProvider.Delete - End null service channel.");
                return false;
            }
        }
        #endregion // IDataProvider<OpeningTimeDataContract> actions

        #region IBaseDataProvider actions

            /// <summary>
            /// Récupère le type de modèle stocké dans la NEN.
            /// Par exemple : un modèle avec les CPO contient les types :
            /// -RDV un représente un rdv par exemple
            /// -PERSONNE représente une personne par exemple le patient
            /// -SYSOP représente une liste opérateur par exemple
            /// </summary>
            /// <returns>Le type de modèle stocké dans la NEN</returns>
        public string GetModelType()
        {
            if (_serviceChanell != null)
                try
                {
                    // The only forwarding method with no info logging on success; failures are
                    // still logged below.
                    return _serviceChanell.GetModelType();
                }
                catch (Exception ex)
                {
                    if (ex.GetType() == typeof(System.ServiceModel.Security.MessageSecurityException) || ex.GetType() == typeof(System.ServiceModel.CommunicationObjectFaultedException))
                    {
                        var token = GetToken();
                        if (token != null)
                        {
                            _serviceChanell = _factory.CreateChannelWithIssuedToken(token);
                            // After a refresh, the model type is requested once more on the new
                            // channel.
                            return _serviceChanell.GetModelType();
                        }
                    }
                    // The format string has no placeholders, so the empty argument array leaves
                    // the message unchanged.
                    OnlineLog.Error(string.Format("RdvHoraireDataChannelProvider.GetModelType - Unexpected error.", new object[0]), ex);
                    return null;
                }
            else
                return null;
        }
        #endregion // IBaseDataProvider actions

    }
}
