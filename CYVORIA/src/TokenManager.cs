/*
 * Keeps an OAuth2 access token for the synchronization service current and checks that its holder
 * is accepted as the synchronization server. Open reads the stored token and refreshes it when it
 * has no expiry or has expired. If the refresh returns an error, Open retries with the stored
 * credentials through ResetCreditential, then maps the outcome to an OpenReturn. A 1.5 second
 * timer calls Open again after No and Yes results. The static syncPoint flag and a monitor on the
 * timer keep ticks, service calls and Close from overlapping.
 */
using System;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Timers;
using Business.Data.Sync;
using Business.Data.Sync.Helpers;
using IdentityModel.Client;
using CYVORIA.Contract;
using CYVORIA.Contract.Data;
using Online.Framework;
using Timer = System.Timers.Timer;

namespace CYVORIA
{
    /// <summary>
    /// WCF serves every call through this one instance, one call at a time, but timer ticks arrive
    /// on pool threads outside that, so they need their own locking.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class TokenManager : ITokenManagerService
    {
        private TokenClient _oauth2Client;
        /// <summary>
        /// Also serves as the monitor object shared by timer ticks and Close.
        /// </summary>
        private Timer _timer = new Timer();
        private TokenResponse _token;
        /// <summary>
        /// Null means no expiry could be read from the token, which Open treats as expired.
        /// </summary>
        private DateTime? _expireDate;
        /// <summary>
        /// Static, so it is shared by every instance: 0 means free, 1 means an Open run holds it.
        /// </summary>
        private static Int32 syncPoint = 0;

        public TokenManager()
        {
            _oauth2Client = new TokenClient(new System.Net.Http.HttpClient(), new TokenClientOptions
            {
                Address = ConfigurationManager.AppSettings["TokenEndpoint"] ?? "https://login.sync-provider.example/core/connect/token",
                ClientId = "YOUR_CLIENT_ID",
                ClientSecret = "YOUR_CLIENT_SECRET",
                ClientCredentialStyle = ClientCredentialStyle.AuthorizationHeader
            });

            OnlineLog.Info("AG_SYNC", "TokenManager Constructor");

            _timer.Elapsed += _timer_Elapsed;
            // Only the interval is set here; the timer first starts when an Open run restarts it.
            _timer.Interval = 1500;
        }

        /// <summary>
        /// The finalizer stops the timer through the same locked path as an explicit Close.
        /// </summary>
        ~TokenManager()
        {
            Close();
        }

        private void StopTimerWithInterLocked()
        {
            // Stopping first keeps new ticks from queuing while this call waits for the flag.
            _timer.Stop();

            // Sleeps 1 ms at a time until it swaps the flag from 0 to 1; each exit path of Open
            // sets it back to 0, otherwise later calls would spin here forever.
            while (Interlocked.CompareExchange(ref syncPoint, 1, 0) != 0) // Startup value = 0 and when call in _timer.Elapsed = 1 and we wait = 0
            {
                System.Threading.Thread.Sleep(1);
            }
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick that cannot take the monitor is skipped rather than queued, so overlapping
            // ticks or a running Close drop the tick.
            if (Monitor.TryEnter(_timer))
            {
                try
                {
                    Open();
                }
                finally
                {
                    Monitor.Exit(_timer);
                }
            }
        }
        /// <summary>
        /// Requests a password-grant token and blocks on the result. Returns Yes only after the
        /// token is saved and the server check passes. A null or error response returns No. When
        /// bDontForget is set, the login and password are stored under the client code so Open can
        /// retry with them later.
        /// </summary>
        public OpenReturn ResetCreditential(string login, string psw, bool bDontForget)
        {
            try
            {
                _token = _oauth2Client.RequestPasswordTokenAsync(login, psw, "read write offline_access")
                    .Result;
                if (_token != null)
                {
                    if (_token.IsError)
                    {
                        OnlineLog.Error("AG_SYNC", String.Format("TokenManager.OpenWithCreditential - {0}", _token.Error));
                    }
                    else
                    {
                        if (bDontForget)
                        {
                            AuthentificatioHelper.SetConnectionInfo(
                                new ConnectInfoHelper()
                                {
                                    Log = login,
                                    Password = psw,
                                }, 
                                AuthentificatioHelper.GetCodeClient());
                        }
                        AuthentificatioHelper.SaveToken(_token);
                        _expireDate = AuthentificatioHelper.ExpireDateFromAccessToken(_token.AccessToken);
                        // False means another synchronization server is registered for this
                        // account, which the throw below turns into NeedClose.
                        Boolean result = LogApiSyncHelper.IsAuthentifiedAsServer(_token.AccessToken).Result;

                        if (!result)
                        {
                            throw new PlatformNotSupportedException(
                                String.Format(
                                    "A synchronization server already exist for : {0}",
                                    AuthentificatioHelper.CabNameFromAccessToken(_token.AccessToken)));
                        }
                        return OpenReturn.Yes;
                    }
                }
            }
            catch (ArgumentException)
            {
                OnlineLog.Warning("TokenManager.Open - Identity and license not corresponding!");
                return OpenReturn.BadIdentity;
            }
            catch (PlatformNotSupportedException)
            {
                OnlineLog.Warning("TokenManager.OpenWithCreditential - A sync server as alredy been registered!");
                return OpenReturn.NeedClose;
            }
            catch (Exception e)
            {
                OnlineLog.Error("AG_SYNC", "TokenManager.OpenWithCreditential - Unexpected exception during authentify.", e);
            }
            return OpenReturn.No;
        }
        /// <summary>
        /// Returns Yes when a stored or refreshed token is accepted for the server role. Returns No
        /// after an empty token, a failed refresh or an unexpected error. BadIdentity, NeedClose
        /// and NeedRestart leave the timer stopped, so polling ends until Open is called again.
        /// </summary>
        public OpenReturn Open()
        {
            try
            {
                // Claims syncPoint, so only one Open run works at a time.
                StopTimerWithInterLocked();
                OnlineLog.Info("AG_SYNC TokenManager Open");
                String accessToken = AuthentificatioHelper.GetAccessToken();
                if (String.IsNullOrEmpty(accessToken))
                {
                    OnlineLog.Warning("AG_SYNC", "TokenManager.Open - Token form btrv seems null or empty!");
                    // The flag is released before the timer restarts so the next tick can claim
                    // it.
                    syncPoint = 0; 
                    _timer.Start();
                    return OpenReturn.No;
                }
                _expireDate = AuthentificatioHelper.ExpireDateFromAccessToken(accessToken);
                // With an expiry of 10:00 UTC and a current time of 10:01, CompareTo is positive
                // and a refresh is requested.
                if (!_expireDate.HasValue || DateTime.UtcNow.CompareTo(_expireDate) > 0)
                {
                    _token = AuthentificatioHelper.RequestRefreshAndSaveToken(_oauth2Client);

                    if (_token == null || _token.IsError)
                    {
                        OpenReturn returnValue = OpenReturn.No;
                        // Only an error response falls back to the stored credentials; a null
                        // response just logs and returns No.
                        if (_token != null && _token.IsError)
                        {
                            OnlineLog.Warning("AG_SYNC", "TokenManager.Open - Token response with error probably creditential!");
                            ConnectInfoHelper connectInfo = AuthentificatioHelper.GetConnectionInfo(AuthentificatioHelper.GetCodeClient());
                            if (connectInfo != null)
                            {
                                // False keeps the stored credentials as they are instead of saving
                                // them again.
                                returnValue = ResetCreditential(connectInfo.Log, connectInfo.Password, false);
                            }
                        }
                        else
                        {
                            OnlineLog.Warning("AG_SYNC", "TokenManager.Open - Token from btrv seems null or empty!");
                        }
                        syncPoint = 0;
                        _timer.Start();
                        return returnValue;
                    }
                    _expireDate = AuthentificatioHelper.ExpireDateFromAccessToken(_token.AccessToken);
                    accessToken = _token.AccessToken;
                }
                // The server check runs for a cached token as well as a freshly refreshed one.
                if (!LogApiSyncHelper.IsAuthentifiedAsServer(accessToken).Result)
                {
                    throw new PlatformNotSupportedException(
                        String.Format(
                            "A synchronization server already exist for : {0}",
                            AuthentificatioHelper.CabNameFromAccessToken(accessToken)));
                }
                syncPoint = 0;
                _timer.Start();
                return OpenReturn.Yes;
            }
            catch (BtrException ex)
            {
                OnlineLog.Warning(String.Format("TokenManager.Open - Btrv error : {0}", ex.Message));
                // Only these two codes give NeedRestart; any other code falls through to the end
                // and returns No with the timer running again.
                if (ex.Code == InteropOW_C.StatusBtr.e_clsRefresh || ex.Code == InteropOW_C.StatusBtr.e_drvrefresh)
                {
                    syncPoint = 0;
                    return OpenReturn.NeedRestart;
                }
            }
            catch (ArgumentException)
            {
                OnlineLog.Warning("TokenManager.Open - Identity and license not corresponding!");
                syncPoint = 0;
                return OpenReturn.BadIdentity;
            }
            catch (PlatformNotSupportedException)
            {
                OnlineLog.Warning("TokenManager.Open - A sync server as already been registered!");
                syncPoint = 0;
                return OpenReturn.NeedClose;
            }
            catch (AggregateException e)
            {
                OnlineLog.Error("AG_SYNC", "TokenManager.Open - Unexpected aggreagate exception during refresh token.");
                // Each inner exception is logged on its own, because the blocking Result calls
                // wrap failures in this type.
                foreach (Exception le in e.InnerExceptions)
                {
                    OnlineLog.Error("AG_SYNC", "TokenManager.Open - error", le);
                }
            }
            catch (Exception e)
            {
                OnlineLog.Error("AG_SYNC", "TokenManager.Open - Unexpected exception during refresh token.", e);
            }
            syncPoint = 0;
            _timer.Start();
            return OpenReturn.No;
        }

        public void Close()
        {
            // Waits for any tick that is inside Open, so the timer is stopped only after that tick
            // finishes.
            Monitor.Enter(_timer);
            if (_timer != null)
            {
                _timer.Stop();
            }
            Monitor.Exit(_timer);
        }

        public Boolean IsAlive()
        {
            // Always true; a reply at all is the liveness signal.
            return true;
        }
    }
}
