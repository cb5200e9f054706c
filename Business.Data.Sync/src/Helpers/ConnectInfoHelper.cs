/*
 * Helpers for cabinet login data and server registration: a login and password pair, XML
 * serialization through a caller-supplied crypto transform, and calls to a synchronization web
 * API. IsAuthentifiedAsServer asks that API which machine fingerprint is recorded for the cabinet
 * named in an access token. It registers this machine's fingerprint when none is recorded or when
 * the recorded one equals FingerPrint.Value(). It then checks the recorded value against
 * FingerPrint.NewKindValue().
 */
using Business.Data.Accounting.Synchronize;
using Business.Data.Helpers.Security;
using Business.Data.Import;
using Business.Data.Sync.Helpers.Security;
using Business.Data.SyncManager.Synchronize;
using IdentityModel.Client;
using Newtonsoft.Json;
using Online.Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace Business.Data.Sync.Helpers
{
    public class ConnectInfoHelper
    {
        public string Log { get; set; }
        public string Password { get; set; }
    }

    public static class SimpleCrypto
    {
        /// <summary>
        /// key must be an encrypting transform. Disposing the CryptoStream before the file stream
        /// writes the final block first, so the nesting order matters, and FileMode.Create
        /// overwrites an existing file.
        /// </summary>
        public static void EncryptAndSerialize<T>(T inf, string filename, ICryptoTransform key)
        {
            using (var fStream = System.IO.File.Open(filename, System.IO.FileMode.Create))
            {
                using (var cyStream = new CryptoStream(fStream, key, CryptoStreamMode.Write))
                {
                    var strmWriter = new XmlSerializer(typeof(T));
                    strmWriter.Serialize(cyStream, inf);
                }
            }
        }

        /// <summary>
        /// key must be the matching decrypting transform; the file must already exist, since
        /// FileMode.Open does not create it.
        /// </summary>
        public static T DecryptAndDeserialize<T>(string filename, ICryptoTransform key)
        {
            using (var fStream = System.IO.File.Open(filename, System.IO.FileMode.Open))
            {
                using (var crStream = new CryptoStream(fStream, key, CryptoStreamMode.Read))
                {
                    var strmReader = new XmlSerializer(typeof(T));
                    return (T)strmReader.Deserialize(crStream);
                }
            }
        }
    }
    public static class LogApiSyncHelper
    {
        /// <summary>
        /// The endpoint comes from the SynchroApi app setting, with a built-in default, plus the
        /// cabinet id taken from the token. The raw body is returned and may be a JSON string in
        /// quotes or the text null. Unlike RegisterServerId, no bearer token is sent.
        /// </summary>
        public static async Task<string> GetServerId(this string token)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                var uri = (System.Configuration.ConfigurationManager.AppSettings["SynchroApi"] ?? "https://login.example/Admin/Api/Synchro") + "?guidCab=" + AuthentificatioHelper.CabIdFromAccessToken(token);
                var response = await client.GetStringAsync(uri);
                return response;
            }
        }

        public static async Task<bool> IsAuthentifiedAsServer(string token)
        {
            var response = await GetServerId(token);
            string Id = response;
            // resp becomes true when nothing is recorded, or when the quote-stripped id equals
            // FingerPrint.Value(); either case triggers registration.
            bool resp = string.IsNullOrEmpty(Id) || Id == "null";
            if (!resp)
            {
                Id = Id.Replace("\"", string.Empty);
                resp = !string.IsNullOrEmpty(Id) && Id == FingerPrint.Value();
            }
            if (resp)
            {
                // After a reply of Success with quotes removed, the id is fetched again so the
                // check below sees the new registration.
                var respRegister = await RegisterServerId(token);
                if (respRegister.Replace("\"", string.Empty) == "Success")
                {
                    var respId = await GetServerId(token);
                    Id = respId;
                }
            }
            // Quotes are stripped again because the refetched reply is raw. If nothing was
            // recorded and registration failed, Id is still empty or "null", so the result is
            // false.
            Id = Id.Replace("\"", string.Empty);
            return !string.IsNullOrEmpty(Id) && Id == FingerPrint.NewKindValue();
        }


        /// <summary>
        /// Posts the cabinet id and FingerPrint.NewKindValue() as a form with the token as bearer
        /// and returns the raw reply, which IsAuthentifiedAsServer compares with Success.
        /// </summary>
        public static async Task<string> RegisterServerId(this string token)
        {
            using (var client = new System.Net.Http.HttpClient())
            {
                client.SetBearerToken(token);
                var content = new System.Net.Http.FormUrlEncodedContent(new Dictionary<string, string>()
                {
                    { "guidCab", AuthentificatioHelper.CabIdFromAccessToken(token) },
                    { "data", FingerPrint.NewKindValue() }
                });
                var res = await client.PostAsync(System.Configuration.ConfigurationManager.AppSettings["SynchroApi"] ?? "https://login.example/Admin/Api/Synchro", content);
                return await res.Content.ReadAsStringAsync();
            }
        }
    }
}
