/*
 * Tests the token manager host and the authentication helpers against the shared SyncHost. The
 * cases are sign-in with a wrong and a right password, keeping credentials, refreshing an expired
 * token, refusing a second sync machine or another licence, and saving a first token in a folder
 * without details. The details record, the token server's SyncServers map and the hosts outlive
 * each test, so tests read and change them through SyncHost and restore them in finally blocks.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Text;
using Business.Data.Sync.Helpers;
using Business.Data.Sync.Helpers.Security;
using CYVORIA.Contract;
using CYVORIA.Contract.Data;
using IdentityModel.Client;
using InteropOW_C;
using Tests.Shared;
using Xunit;

namespace SyncServices.Tests
{
    /// <summary>
    /// Every test gets the same SyncHost; tests run one at a time, so changes to its state don't
    /// interleave.
    /// </summary>
    [Collection("host")]
    public class TokenManagerTests
    {
        private readonly SyncHost _host;

        public TokenManagerTests(SyncHost host)
        {
            _host = host;
        }

        /// <summary>ResetCreditential ends its session: each call takes a channel of its own, as the tray client does.</summary>
        private OpenReturn Reset(string password, bool dontForget)
        {
            return _host.Token().ResetCreditential(SyncHost.Login, password, dontForget);
        }

        [Fact]
        public void ResetCreditentialStoresTheTokenKeepsTheCredentialsWhenAskedAndRegistersThisMachine()
        {
            // Starts with no credentials file, so the File.Exists checks below see only this
            // test's calls.
            if (File.Exists(SyncHost.CredentialsFile))
                File.Delete(SyncHost.CredentialsFile);
            string stored = _host.Details().Datas;

            // A wrong password answers No and must change neither the stored token nor the
            // credentials file.
            Assert.Equal(OpenReturn.No, Reset("wrong password", true));
            Assert.Equal(stored, _host.Details().Datas);
            Assert.False(File.Exists(SyncHost.CredentialsFile));

            // With dontForget false, the token is stored in Datas but no credentials file is
            // written.
            Assert.Equal(OpenReturn.Success, Reset(SyncHost.Password, false));
            Assert.False(File.Exists(SyncHost.CredentialsFile));
            CabinetDetails_M details = _host.Details();
            Assert.Equal(SyncHost.GuidCab, AuthentificatioHelper.CabIdFromAccessToken(details.Datas));
            Assert.Equal(SyncHost.CodeClient, details.CodeClient);
            // SyncServers is shared with the token server's threads, so access locks on the
            // server. After a successful reset, the entry for the practice's guid_cab is this
            // machine's fingerprint.
            lock (_host.Server)
                Assert.Equal(FingerPrint.NewKindValue(), _host.Server.SyncServers[SyncHost.GuidCab]);

            Assert.Equal(OpenReturn.Success, Reset(SyncHost.Password, true));
            // With dontForget true, the login and password are kept and read back by licence
            // number.
            ConnectInfoHelper kept = AuthentificatioHelper.GetConnectionInfo(SyncHost.CodeClient);
            Assert.Equal(new[] { SyncHost.Login, SyncHost.Password }, new[] { kept.Log, kept.Password });
        }

        [Fact]
        public void OpenRefreshesAnExpiredStoredToken()
        {
            Assert.Equal(OpenReturn.Success, Reset(SyncHost.Password, false));
            // The refresh token saved by the sign-in, compared after Open to prove it was
            // replaced.
            string refresh = _host.Details().DatasR;
            // A three-part token whose middle part is base64 JSON with guid_cab, role and an exp
            // meant to read as expired. The padding is trimmed, as tokens carry none.
            string expired = "e30." + Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"guid_cab\":\"" + SyncHost.GuidCab + "\",\"role\":\"Cabinet\",\"exp\":1000000000}")).TrimEnd('=') + ".e30";
            _host.Details(d => d.Datas = expired);

            ITokenManagerService token = _host.Token();
            // Open must find the stored token expired, refresh it and succeed.
            Assert.Equal(OpenReturn.Success, token.Open());
            Assert.True(token.IsAlive());
            token.Close();

            CabinetDetails_M details = _host.Details();
            // The stored token now expires in the future, and DatasR holds a new refresh token.
            Assert.True(AuthentificatioHelper.ExpireDateFromAccessToken(details.Datas) > DateTime.UtcNow);
            Assert.NotEqual(refresh, details.DatasR);
        }

        [Fact]
        public void WhileAnotherMachineIsTheSyncServerEveryOpenAnswersThatOneExists()
        {
            Assert.Equal(OpenReturn.Success, Reset(SyncHost.Password, false));
            // Makes another machine the practice's sync server; the finally block removes it so
            // other tests see none.
            lock (_host.Server)
                _host.Server.SyncServers[SyncHost.GuidCab] = "another machine";
            try
            {
                ITokenManagerService token = _host.Token();
                // Each Open on the same channel gets SyncHostExist while the other machine holds
                // the role.
                Assert.Equal(OpenReturn.SyncHostExist, token.Open());
                // The first answer used to leave the Open gate shut: the next Open waited for ever.
                Assert.Equal(OpenReturn.SyncHostExist, token.Open());
                token.Close();
                // ResetCreditential answers Alreadyused in the same case.
                Assert.Equal(OpenReturn.Alreadyused, Reset(SyncHost.Password, false));
            }
            finally
            {
                lock (_host.Server)
                    _host.Server.SyncServers.Remove(SyncHost.GuidCab);
            }
        }

        [Fact]
        public void TheTokenOfAnotherLicenceIsRefused()
        {
            // The licence in the details no longer matches the account's, so the sign-in is
            // refused as Invalid; the finally block restores the licence.
            _host.Details(d => d.CodeClient = "999999");
            try
            {
                Assert.Equal(OpenReturn.Invalid, Reset(SyncHost.Password, false));
            }
            finally
            {
                _host.Details(d => d.CodeClient = SyncHost.CodeClient);
            }
        }

        [Fact]
        public void OnAPracticeWithoutDetailsTheFirstTokenIsSavedWithItsLicenceAndRefreshed()
        {
            // A new data folder with no details record, separate from SyncHost.Data and deleted in
            // finally.
            string data = Path.Combine(Path.GetTempPath(), "cab-" + Guid.NewGuid().ToString("N"));
            MkBtrData.Create(data, 1);
            try
            {
                // The platform providers' client (Business.Data.Sync BaseDataChannelProvider).
                var client = new TokenClient(new HttpClient(), new TokenClientOptions
                {
                    Address = ConfigurationManager.AppSettings["TokenEndpoint"],
                    ClientId = "<client-id>",
                    ClientSecret = "<client-secret>",
                    ClientCredentialStyle = ClientCredentialStyle.AuthorizationHeader
                });
                // The password grant asks for offline_access so the response carries the refresh
                // token used below; Result blocks on the call.
                TokenResponse first = client.RequestPasswordTokenAsync(SyncHost.Login, SyncHost.Password, "read write offline_access").Result;
                AuthentificatioHelper.SaveToken(first, data);
                // After SaveToken, the licence read from the folder is the account's, and the
                // access token is the one just issued.
                Assert.Equal(SyncHost.CodeClient, AuthentificatioHelper.GetCodeClient(data));
                Assert.Equal(first.AccessToken, AuthentificatioHelper.GetAccessToken(data));

                // The refresh must succeed and replace the stored access token with the new one.
                TokenResponse second = AuthentificatioHelper.RequestRefreshAndSaveToken(client, data);
                Assert.False(second.IsError);
                Assert.Equal(second.AccessToken, AuthentificatioHelper.GetAccessToken(data));
            }
            finally
            {
                Directory.Delete(data, true);
            }
        }
    }
}
