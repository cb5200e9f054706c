/*
 * Stores and reads an OAuth access and refresh token pair for a single cabinet record kept in
 * CABDETAI.DAT, and reads claims from the JWT access token. Each store accessor resolves the data
 * folder, falling back to a fixed folder when none is given or found. It then opens the file
 * through CabinetDetailsModel and waits on the named mutex TokenMutexName. After reading the
 * record, a finally block releases the mutex and closes the file. SaveToken and
 * RequestRefreshAndSaveToken write new tokens through InsertCabinetDetails or
 * UpdateCabinetDetails, which check the token's role and licence claims before writing.
 * Separately, connection info is DES-encrypted to and from a DF.dat file with a key padded to
 * eight characters.
 */
using System;
using Online.Framework;
using IdentityModel;
using IdentityModel.Client;
using System.Net.Http;
using Business.Data.BTR;
using InteropOW_C;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
using System.Threading;

namespace Business.Data.Sync.Helpers
{
    /// <summary>
    /// All members are static, and the only shared state is the mutex name, so callers on any
    /// thread or in any process coordinate through the operating system lock rather than through
    /// fields.
    /// </summary>
    public static class AuthentificatioHelper
    {
        /// <summary>
        /// Name of the named mutex that every CABDETAI.DAT access here waits on; code in other
        /// processes that opens a mutex with this name shares the same lock.
        /// </summary>
        public const string TokenMutexName = "tokenLockinMutexName";

        /// <summary>
        /// Overwrites the stored tokens of the existing cabinet record with newToken; the caller
        /// must already hold the token mutex and have the file open. The token's numclient_cab
        /// claim must equal the stored CodeClient and its role claim must be exactly "Cabinet",
        /// otherwise ArgumentException is thrown before anything is written. If the fetched row is
        /// not a CabinetDetails_M, the method returns without writing or logging.
        /// </summary>
        private static void UpdateCabinetDetails(TokenResponse newToken, CabinetDetailsModel btrCabinetDetails)
        {
            string newAccessToken = newToken.AccessToken;
            string newRefreshToken = newToken.RefreshToken;

            string codeClient = AuthentificatioHelper.CabLicenseFromAccessToken(newToken.AccessToken);
            string role = AuthentificatioHelper.CabRoleFromAccessToken(newToken.AccessToken);

            // Only one cabinet record is expected; with more, the warning is logged and the record
            // reached by NextIndexRecord from a null id is the one used.
            if (btrCabinetDetails.NumberOfRecords > 1)
            {
                OnlineLog.Warning("AG_SYNC", "AuthentificatioHelper.RefreshToken - Number of cabinet registred greater than one.");
            }
            object cabinetId = null;
            btrCabinetDetails.NextIndexRecord(ref cabinetId);
            object btrObject = btrCabinetDetails.GetBTRVRow(cabinetId);
            if (btrObject is CabinetDetails_M)
            {
                CabinetDetails_M cabinetDetailsData = btrObject as CabinetDetails_M;

                if (cabinetDetailsData.CodeClient != codeClient || role != "Cabinet")
                {
                    throw new ArgumentException("License and Identification are not corresponding!");
                }

                // S't il y a une différence, on met bien sur a jour l'access token ET le refresh token
                if (newAccessToken != cabinetDetailsData.Datas || newRefreshToken != cabinetDetailsData.DatasR)
                {
                    // MAJ du tocken
                    cabinetDetailsData.Datas = newAccessToken;
                    cabinetDetailsData.DatasR = newRefreshToken;
                    // UpdateBTRVRow runs only when either token differs from the stored one, so an
                    // unchanged pair causes no write; a false return is logged, not thrown.
                    if (!btrCabinetDetails.UpdateBTRVRow(cabinetDetailsData))
                    {
                        OnlineLog.Warning("AG_SYNC", "AuthentificatioHelper.RefreshToken - Token update failed.");
                    }
                }
            }
        }

        /// <summary>
        /// Creates the cabinet record when the file has none, with the fixed id 1 and the licence
        /// taken from the token's numclient_cab claim. The role claim must be "Cabinet" or
        /// ArgumentException is thrown.
        /// </summary>
        private static void InsertCabinetDetails(TokenResponse newToken, CabinetDetailsModel btrCabinetDetails)
        {
            string newAccessToken = newToken.AccessToken;
            string newRefreshToken = newToken.RefreshToken;

            // The role is read before the emptiness test below, so a null access token throws
            // NullReferenceException and an empty one IndexOutOfRangeException at this point.
            string role = AuthentificatioHelper.CabRoleFromAccessToken(newAccessToken);

            // Logged on every insert, since SaveToken calls this only when the file holds no
            // cabinet record.
            OnlineLog.Warning("AG_SYNC", "AuthentificatioHelper.RefreshToken - Cabinet not registred.");

            if (role != "Cabinet")
            {
                throw new ArgumentException("License and Identification are not corresponding!");
            }

            if (!string.IsNullOrEmpty(newAccessToken))
            {
                CabinetDetails_M cabinetDetailsData = new CabinetDetails_M()
                {
                    CabinetDetailsId = 1,
                    Datas = newAccessToken,
                    DatasR = newRefreshToken,
                    CodeClient = CabLicenseFromAccessToken(newToken.AccessToken)
                };

                object id = cabinetDetailsData.CabinetDetailsId;
                // A failed insert is only logged, so SaveToken returns normally even when no
                // record was written.
                if (!btrCabinetDetails.InsertBTRVRow(cabinetDetailsData, ref id))
                {
                    OnlineLog.Warning("AG_SYNC", "AuthentificatioHelper.RefreshToken - Token update failed.");
                }
            }
        }

        /// <summary>
        /// Returns the CodeClient licence stored in the cabinet record. It returns null when the
        /// data file cannot be opened or the row read is not a CabinetDetails_M, and both null
        /// cases log the "probably needs to register" warning. Unlike GetAccessToken, every failed
        /// open status is logged as an error and none is thrown.
        /// </summary>
        public static string GetCodeClient(string strDataPath = null)
        {
            if (string.IsNullOrEmpty(strDataPath))
            {
                strDataPath = ApplicationHelper.CyvelixDataPath();
                if (string.IsNullOrEmpty(strDataPath))
                {
                    OnlineLog.Error("AG_SYNC", "AuthentificatioHelper.GetAccessToken - Get registry for Data path failed.");
                    // With no data path configured, a fixed fallback folder is used instead of
                    // failing; the open status below then decides whether anything is read.
                    strDataPath = @"C:\juliew\datas\";
                }
            }
            using (CabinetDetailsModel btrCabinetDetails = new CabinetDetailsModel())
            {
                btrCabinetDetails.SetConnectionPath(Path.Combine(strDataPath, "CABDETAI.DAT"));
                var statusBtr = btrCabinetDetails.Open(OpenModeBtr.DefaultMode);
                if (statusBtr == StatusBtr.Success)
                {
                    // The mutex is created unowned and then waited on with no timeout, so this
                    // call blocks until any other holder of the same name releases it.
                    Mutex tokenMutex = new Mutex(false, TokenMutexName);
                    tokenMutex.WaitOne();       // pour éviter que l'on accède en meme temps au tokens
                    try
                    {
                        if (btrCabinetDetails.NumberOfRecords > 1)
                        {
                            OnlineLog.Warning("AG_SYNC", "AuthentificatioHelper.GetAccessToken - Number of cabinet registred greater than one.");
                        }
                        object cabinetId = null;
                        btrCabinetDetails.NextIndexRecord(ref cabinetId);
                        object btrObject = btrCabinetDetails.GetBTRVRow(cabinetId);

                        if (btrObject is CabinetDetails_M)
                        {
                            // Returning inside try still runs the finally, so the mutex is
                            // released and the file closed on this path as well as when an
                            // exception is thrown.
                            return (btrObject as CabinetDetails_M).CodeClient;
                        }
                    }
                    finally
                    {
                        tokenMutex.ReleaseMutex();      // on libere l'accès
                        btrCabinetDetails.Close();
                    }
                }
                else
                {
                    OnlineLog.Error("AG_SYNC", string.Format("AuthentificatioHelper.GetAccessToken - Unable to open cabinet btrv details. Btrv Status {0}",
                        statusBtr.ToString()));
                }
            }
            OnlineLog.Warning("AG_SYNC", "AuthentificatioHelper.GetAccessToken - Unable to open cabinet details for token (Cabinet probably needs to register).");

            return null;
        }


        /// <summary>
        /// Persists newToken into CABDETAI.DAT. An empty file gets a new record through
        /// InsertCabinetDetails; otherwise the existing record is overwritten through
        /// UpdateCabinetDetails. An ArgumentException from either claim check reaches the caller
        /// after the finally has released the mutex. A StatusKeyNotFound open result logs a warning
        /// and any other failure logs an error; neither throws.
        /// </summary>
        public static void SaveToken(TokenResponse newToken, string strDataPath = null)
        {
            OnlineLog.Info("AG_SYNC", "SaveToken - Begin.");
            
            if (string.IsNullOrEmpty(strDataPath))
            {
                strDataPath = ApplicationHelper.CyvelixDataPath();
                if (string.IsNullOrEmpty(strDataPath))
                {
                    OnlineLog.Error("AG_SYNC", "AuthentificatioHelper.SaveToken - Get registry for Data path failed.");
                    strDataPath = @"C:\juliew\datas\";
                }
            }

            using (CabinetDetailsModel btrCabinetDetails = new CabinetDetailsModel())
            {
                OnlineLog.Info("AG_SYNC", string.Format("SaveToken - Path Data : {0}.",strDataPath + "\\CABDETAI.DAT"));

                btrCabinetDetails.SetConnectionPath(strDataPath + "\\CABDETAI.DAT");
                var statusBtr = btrCabinetDetails.Open(OpenModeBtr.DefaultMode);
                if (statusBtr == StatusBtr.Success)
                {
                    string newAccessToken = newToken.AccessToken;
                    string newRefreshToken = newToken.RefreshToken;

                    Mutex tokenMutex = new Mutex(false, TokenMutexName);
                    tokenMutex.WaitOne();       // pour éviter que l'on accède en meme temps au tokens
                    try
                    {
                        // A record count below one selects insert; one or more selects update,
                        // which works on a single record even when the count is higher.
                        if (btrCabinetDetails.NumberOfRecords < 1)
                        {
                            OnlineLog.Info("AG_SYNC", string.Format("SaveToken - Insert Data : {0}.", strDataPath + "\\CABDETAI.DAT"));
                            InsertCabinetDetails(newToken, btrCabinetDetails);
                        }
                        else
                        {
                            OnlineLog.Info("AG_SYNC", string.Format("SaveToken - Update Data : {0}.", strDataPath + "\\CABDETAI.DAT"));
                            UpdateCabinetDetails(newToken, btrCabinetDetails);
                        }
                    }
                    finally
                    {
                        tokenMutex.ReleaseMutex();      // on libere l'accès
                        btrCabinetDetails.Close();
                    }
                    OnlineLog.Info("AG_SYNC", "SaveToken - Begin.");
                }
                else if (statusBtr == StatusBtr.StatusKeyNotFound)
                {
                    OnlineLog.Warning("ProviderAuthentificatioHelper.SaveToken - Unable to open cabinet details for token (Cabinet probably needs to register).");
                }
                else
                {
                    OnlineLog.Error("AG_SYNC", string.Format("AuthentificatioHelper.SaveToken - Unable to open cabinet btrv details. Btrv Status {0}",
                        statusBtr.ToString()));
                }
            }
        }

        /// <summary>
        /// Returns the stored access token (the Datas field), read under the mutex.
        /// StatusFileCorrupted and StatusFileNotOpened are logged and raised as BtrException.
        /// StatusKeyNotFound goes straight to the warning and a null result; any other failed
        /// status does the same after an error log. A null result also comes back when the row read
        /// is not a CabinetDetails_M.
        /// </summary>
        public static string GetAccessToken(string strDataPath = null)
        {
            if (string.IsNullOrEmpty(strDataPath))
            {
                strDataPath = ApplicationHelper.CyvelixDataPath();
                if (string.IsNullOrEmpty(strDataPath))
                {
                    OnlineLog.Error("AG_SYNC", "AuthentificatioHelper.GetAccessToken - Get registry for Data path failed.");
                    strDataPath = @"C:\juliew\datas\";
                }
            }
            using (CabinetDetailsModel btrCabinetDetails = new CabinetDetailsModel())
            {
                btrCabinetDetails.SetConnectionPath(Path.Combine(strDataPath, "CABDETAI.DAT"));
                var statusBtr = btrCabinetDetails.Open(OpenModeBtr.DefaultMode);
                if (statusBtr == StatusBtr.Success)
                {
                    Mutex tokenMutex = new Mutex(false, TokenMutexName);
                    tokenMutex.WaitOne();       // pour éviter que l'on accède en meme temps au tokens
                    try
                    {
                        if (btrCabinetDetails.NumberOfRecords > 1)
                        {
                            OnlineLog.Warning("AG_SYNC", "AuthentificatioHelper.GetAccessToken - Number of cabinet registred greater than one.");
                        }
                        object cabinetId = null;
                        btrCabinetDetails.NextIndexRecord(ref cabinetId);
                        object btrObject = btrCabinetDetails.GetBTRVRow(cabinetId);
                        if (btrObject is CabinetDetails_M)
                        {
                            return (btrObject as CabinetDetails_M).Datas;
                        }
                    }
                    finally
                    {
                        tokenMutex.ReleaseMutex();      // on libere l'accès
                        btrCabinetDetails.Close();
                    }
                }
                else if (statusBtr != StatusBtr.StatusKeyNotFound)
                {
                    OnlineLog.Error("AG_SYNC", string.Format("AuthentificatioHelper.GetAccessToken - Unable to open cabinet btrv details. Btrv Status {0}",
                        statusBtr.ToString()));

                    // Only these two statuses raise; for every other failed status the caller
                    // receives null.
                    if (statusBtr == StatusBtr.StatusFileCorrupted)
                        throw new BtrException(StatusBtr.StatusFileCorrupted);
                    else if (statusBtr == StatusBtr.StatusFileNotOpened)
                        throw new BtrException(StatusBtr.StatusFileNotOpened);
                }
            }
            OnlineLog.Warning("AG_SYNC", "AuthentificatioHelper.GetAccessToken - Unable to open cabinet details for token (Cabinet probably needs to register).");

            return null;
        }

        /// <summary>
        /// Exchanges the stored refresh token (DatasR) for a new pair through oauth2Client and
        /// saves it. The request and the write both happen while the mutex is held, so no other
        /// holder of the lock can read the old pair in between. The async request is awaited by
        /// blocking on .Result, which keeps the mutex held for the whole network round trip.
        /// </summary>
        public static TokenResponse RequestRefreshAndSaveToken(TokenClient oauth2Client, string strDataPath = null)
        {
            if (string.IsNullOrEmpty(strDataPath))
            {
                strDataPath = ApplicationHelper.CyvelixDataPath();
                if (string.IsNullOrEmpty(strDataPath))
                {
                    OnlineLog.Error("AG_SYNC", "AuthentificatioHelper.RequestRefreshAndSaveToken - Get registry for Data path failed.");
                    strDataPath = @"C:\juliew\datas\";
                }
            }
            using (CabinetDetailsModel btrCabinetDetails = new CabinetDetailsModel())
            {
                btrCabinetDetails.SetConnectionPath(Path.Combine(strDataPath, "CABDETAI.DAT"));
                var statusBtr = btrCabinetDetails.Open(OpenModeBtr.DefaultMode);
                if (statusBtr == StatusBtr.Success)
                {
                    Mutex tokenMutex = new Mutex(false, TokenMutexName);
                    tokenMutex.WaitOne();       // pour éviter que l'on accède en meme temps au tokens
                    try
                    {
                        if (btrCabinetDetails.NumberOfRecords > 1)
                        {
                            OnlineLog.Warning("AG_SYNC", "AuthentificatioHelper.RequestRefreshAndSaveToken - Number of cabinet registred greater than one.");
                        }
                        object cabinetId = null;
                        btrCabinetDetails.NextIndexRecord(ref cabinetId);
                        object btrObject = btrCabinetDetails.GetBTRVRow(cabinetId);

                        if (btrObject is CabinetDetails_M)
                        {
                            CabinetDetails_M cabinetDetailsData = btrObject as CabinetDetails_M;
                            // If the request task fails, .Result throws an AggregateException,
                            // which reaches the caller after the finally releases the mutex and
                            // closes the file.
                            var response = oauth2Client.RequestRefreshTokenAsync(cabinetDetailsData.DatasR).Result;
                            if (response != null)
                            {
                                // An error response is logged but still returned. It is saved only
                                // if it carries a non-blank refresh token. Example: a refused
                                // refresh with RefreshToken null logs the error, skips
                                // UpdateCabinetDetails and returns the response, leaving the
                                // stored pair untouched.
                                if (response.IsError)
                                    OnlineLog.Error("AG_SYNC", string.Format("AuthentificatioHelper.RequestRefreshAndSaveToken - {0}", response.Error));
                                if (!string.IsNullOrWhiteSpace(response.RefreshToken))
                                {
                                    // UpdateCabinetDetails checks the licence and role claims of
                                    // the new access token; a mismatch throws ArgumentException,
                                    // so the response is not returned.
                                    UpdateCabinetDetails(response, btrCabinetDetails);
                                }
                                return response;
                            }
                        }
                    }
                    finally
                    {
                        tokenMutex.ReleaseMutex();      // on libere l'accès
                        btrCabinetDetails.Close();
                    }
                }
                else if (statusBtr != StatusBtr.StatusKeyNotFound)
                {
                    OnlineLog.Error("AG_SYNC", string.Format("AuthentificatioHelper.RequestRefreshAndSaveToken - Unable to open cabinet btrv details. Btrv Status {0}",
                        statusBtr.ToString()));
                }
            }
            // Reached when the open failed, the row is not a CabinetDetails_M, or the request
            // returned null; StatusKeyNotFound skips the error log above and gets only this
            // warning.
            OnlineLog.Warning("AG_SYNC", "AuthentificatioHelper.RequestRefreshAndSaveToken - Unable to open cabinet details for refreshToken (Cabinet probably needs to register).");
            return null;
        }

        /// <summary>
        /// Encrypts info with DES and hands it to SimpleCrypto.EncryptAndSerialize with
        /// strDataPath. By default the path is DF.dat in a folder under CommonApplicationData, and
        /// that folder is created if absent. A caller-supplied path is used as the file path
        /// itself, not as a folder. GetConnectionInfo must receive the same K to read the file
        /// back.
        /// </summary>
        public static void SetConnectionInfo(ConnectInfoHelper info, string K, string strDataPath = null)
        {
            if (string.IsNullOrEmpty(strDataPath))
            {
                strDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Cyvelix Software\CyvelixSyncService\Data\";
                if (!Directory.Exists(strDataPath))
                {
                    Directory.CreateDirectory(strDataPath);
                }
                strDataPath = Path.Combine(strDataPath, "DF.dat");
            }
            // Loop through the key's characters until it's at least
            // 8 characters, which is the length we need. We use a simple
            // loop mechanism to concatenate the characters again, for
            // as many times as needed to get to 8 characters.
            while (K.Length < 8)
            {
                // Each pass appends the character one code above the last one. Example: K = "ab"
                // becomes "abc", then "abcd", and so on up to "abcdefgh". An empty K throws
                // IndexOutOfRangeException here, and a null K throws NullReferenceException at the
                // Length test.
                K += ((char)((byte)K[K.Length - 1] + 1)).ToString();
            }
            // Convert the string to bytes
            byte[] Key = Encoding.ASCII.GetBytes(K);
            // The padded key bytes serve as both key and IV, so the file decrypts only if
            // GetConnectionInfo pads K in exactly the same way.
            DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
            // Create the encryptor with our key
            var desEncrypt = desCrypto.CreateEncryptor(Key, Key);
            SimpleCrypto.EncryptAndSerialize(info, strDataPath, desEncrypt);
        }

        /// <summary>
        /// Reverses SetConnectionInfo. It returns null when the file does not exist; otherwise it
        /// derives the same DES key and IV from K and deserializes a ConnectInfoHelper through
        /// SimpleCrypto.DecryptAndDeserialize. Unlike the setter, it does not create the default
        /// folder.
        /// </summary>
        public static ConnectInfoHelper GetConnectionInfo(string K, string strDataPath = null)
        {
            if (string.IsNullOrEmpty(strDataPath))
            {
                strDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Cyvelix Software\CyvelixSyncService\Data\DF.dat";
            }
            if (!File.Exists(strDataPath))
                return null;
            // Loop through the key's characters until it's at least
            // 8 characters, which is the length we need. We use a simple
            // loop mechanism to concatenate the characters again, for
            // as many times as needed to get to 8 characters.
            while (K.Length < 8)
            {
                // Same padding as in SetConnectionInfo; the two loops must stay identical or a
                // file written by one cannot be read by the other.
                K += ((char)((byte)K[K.Length - 1] + 1)).ToString();
            }
            // Convert the string to bytes
            byte[] Key = Encoding.ASCII.GetBytes(K);
            DESCryptoServiceProvider desCrypto = new DESCryptoServiceProvider();
            // Create the decryptor with our key
            var desDecrypt = desCrypto.CreateDecryptor(Key, Key);
            return SimpleCrypto.DecryptAndDeserialize<ConnectInfoHelper>(strDataPath, desDecrypt);
        }

        /// <summary>
        /// Reads the exp claim from the JWT payload, which is the second dot-separated segment,
        /// base64url-decoded into JSON. exp counts seconds from the Unix epoch in UTC, so exp =
        /// 3600 gives 1970-01-01 01:00:00 UTC. A token without a dot throws
        /// IndexOutOfRangeException, and a missing exp claim throws NullReferenceException. An exp
        /// above Int32.MaxValue throws OverflowException.
        /// </summary>
        public static DateTime ExpireDateFromAccessToken(string accessToken)
        {
            string[] arr = accessToken.Split('.');

            Int32 exp = Int32.Parse(JObject.Parse(Encoding.UTF8.GetString(Base64Url.Decode(arr[1])))["exp"].ToString());
            DateTime ExpDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            ExpDate = ExpDate.AddSeconds(exp);
            OnlineLog.Info("AG_SYNC", string.Format("ExpireDateFromAccessToken - Expires in {0}.", ExpDate.ToString()));
            return ExpDate;
        }

        /// <summary>
        /// Returns the guid_cab claim, or null when the claim is absent because of the
        /// null-conditional call; the token is only decoded here and its signature is not checked.
        /// </summary>
        public static string CabIdFromAccessToken(string accessToken)
        {
            string[] arr = accessToken.Split('.');

            return JObject.Parse(Encoding.UTF8.GetString(Base64Url.Decode(arr[1])))["guid_cab"]?.ToString();
        }

        /// <summary>
        /// Same payload decoding as CabIdFromAccessToken, returning the nom_cab claim or null.
        /// </summary>
        public static string CabNameFromAccessToken(string accessToken)
        {
            string[] arr = accessToken.Split('.');

            return JObject.Parse(Encoding.UTF8.GetString(Base64Url.Decode(arr[1])))["nom_cab"]?.ToString();
        }

        /// <summary>
        /// Returns the numclient_cab claim. UpdateCabinetDetails compares it with the stored
        /// CodeClient, and InsertCabinetDetails stores it as CodeClient.
        /// </summary>
        public static string CabLicenseFromAccessToken(string accessToken)
        {
            string[] arr = accessToken.Split('.');

            return JObject.Parse(Encoding.UTF8.GetString(Base64Url.Decode(arr[1])))["numclient_cab"]?.ToString();
        }

        /// <summary>
        /// Declared as an extension method on string, so it can also be called as
        /// token.CabRoleFromAccessToken(); the role it returns must be exactly "Cabinet" for a
        /// token to be saved.
        /// </summary>
        public static string CabRoleFromAccessToken(this string accessToken)
        {
            string[] arr = accessToken.Split('.');

            return JObject.Parse(Encoding.UTF8.GetString(Base64Url.Decode(arr[1])))["role"]?.ToString();
        }
    }
}
