/*
 * Gets and checks the bearer token used by the synchronization service's WCF channels.
 * Create(login, password, address) requests a password-grant token and passes the response to
 * AuthentificatioHelper.SaveToken. Only when that succeeds does it call the abstract
 * Create(address), which subclasses implement to build their channel. Subclasses then call
 * GetToken, which fetches the access token from AuthentificatioHelper, checks its expiry and the
 * server check, and wraps it for WCF.
 */
using IdentityModel.Client;
using JaSyncProviderServices;
using System;
using System.IdentityModel.Tokens;
using System.ServiceModel;
using System.ServiceModel.Security;
using JaSyncProviderServicesUtils.Helpers;

namespace Business.Data.Sync.Helpers
{
    /// <summary>
    /// Data provider channel
    /// </summary>
    public abstract class BaseDataChannelProvider
    {
        /// <summary>
        /// Access token for authentification
        /// </summary>
        private string _strAccessToken;

        public abstract void Create(string strAddress);

        /// <summary>
        /// Returns null when GetAccessToken gives null or an empty string. Throws
        /// MessageSecurityException once the UTC expiry is reached, and
        /// PlatformNotSupportedException when idm.Result is false. Otherwise it wraps the JWT as a
        /// GenericXmlSecurityToken.
        /// </summary>
        protected GenericXmlSecurityToken GetToken()
        {
            Online.Framework.OnlineLog.Info("AG_SYNC", "BaseDataChannelProvider.GetToken - Begin.");
            _strAccessToken = AuthentificatioHelper.GetAccessToken(null);
            if (!String.IsNullOrEmpty(_strAccessToken))
            {
                // CompareTo below zero means now is strictly before the expiry, so a token that
                // expires this very instant already counts as out of date.
                if (DateTime.UtcNow.CompareTo(AuthentificatioHelper.ExpireDateFromAccessToken(_strAccessToken)) < 0)
                {
                    var idm = LogApiSyncHelper.IsAuthentifiedAsServer(_strAccessToken);
                    if (!idm.Result)
                    {
                        throw new PlatformNotSupportedException($"A synchronization server already exist for : {AuthentificatioHelper.CabNameFromAccessToken(_strAccessToken)}");
                    }
                    else
                    {
                        return AuthentificationHelper.WrapJwt(_strAccessToken);
                    }
                }
                else
                {
                    Online.Framework.OnlineLog.Warning("AG_SYNC", "BaseDataChannelProvider.GetToken - Token out of date");
                    throw new MessageSecurityException("BaseDataChannelProvider.GetToken - Token out of date");
                }
            }
            return null;
        }

        public void Create(string strLogin, string strPassword, string strAddress)
        {
            // Falls back to a built-in endpoint when the TokenEndpoint app setting is missing.
            var tokenAddress = System.Configuration.ConfigurationManager.AppSettings["TokenEndpoint"] ?? "https://login.example/core/connect/token";
            Online.Framework.OnlineLog.Info("AG_SYNC", $"BaseDataChannelProvider.Create - Begin --> {tokenAddress}");

            var tokenClient = new TokenClient(new System.Net.Http.HttpClient(), new TokenClientOptions
            {
                Address = tokenAddress,
                ClientId = "<client-id>",
                ClientSecret = "<client-secret>",
                ClientCredentialStyle = ClientCredentialStyle.AuthorizationHeader
            });

            try
            {
                // Blocks until the response arrives. An error response is only logged, so no
                // channel is created and the caller gets no exception.
                var tokenResponse = tokenClient.RequestPasswordTokenAsync(strLogin, strPassword, "read write offline_access").Result;
                if (tokenResponse != null)
                {
                    if (tokenResponse.IsError)
                    {
                        Online.Framework.OnlineLog.Error("AG_SYNC", $"BaseDataChannelProvider.Create - {tokenResponse.Error}");
                    }
                    else
                    {
                        AuthentificatioHelper.SaveToken(tokenResponse, null);
                        Create(strAddress);
                    }
                }
                else
                {
                    Online.Framework.OnlineLog.Warning("AG_SYNC", $"BaseDataChannelProvider.Create - token answer null -->{tokenAddress}");
                }
            }
            catch (ArgumentException ex)
            {
                // ArgumentException is logged and rethrown. Any other exception is logged and
                // swallowed, so Create returns normally without having built a channel.
                Online.Framework.OnlineLog.Warning("AG_SYNC", $"BaseDataChannelProvider.Create - {ex.Message}");
                throw ex;
            }
            catch (Exception ex)
            {
                Online.Framework.OnlineLog.Error("AG_SYNC", $"BaseDataChannelProvider.Create - Exception", ex);
            }

            Online.Framework.OnlineLog.Info("AG_SYNC", $"BaseDataChannelProvider.Create - End --> {tokenAddress}");
        }
    }
}
