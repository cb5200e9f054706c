// Stand-in (stubs/online/TokenServer), written for this project: the platform's sign-in server that the
// practice's sync service and its providers call, reduced to what they call:
//   POST <base>core/connect/token   OAuth2 token endpoint, client id and secret as HTTP Basic;
//                                   grant_type=password (username, password) or refresh_token (refresh_token)
//   GET  <base>Admin/Api/Synchro?guidCab=<cabinet>   the id of the cabinet's sync server, as a JSON string or null
//   POST <base>Admin/Api/Synchro    form guidCab, data; bearer token of that cabinet: registers the sync server
// Accounts, clients and the token lifetime come from a JSON file (accounts.json). Access tokens are RS256 JWTs
// (a key made at start) holding the account's claims and exp; refresh tokens and registrations live in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace TokenServer
{
    /// <summary>
    /// Handles token requests and sync-server registrations under a lock on shared in-memory state.
    /// Unlike what the OAuth2 standard requires of a token endpoint, its replies carry no
    /// Cache-Control: no-store header. A 401 invalid_client sent to a client that authenticated
    /// with HTTP Basic also carries no WWW-Authenticate header.
    /// </summary>
    public class TokenServer : IDisposable
    {
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        private readonly HttpListener _listener = new HttpListener();
        private readonly RSACryptoServiceProvider _key = new RSACryptoServiceProvider(2048);
        private readonly int _lifetime;
        private readonly Dictionary<string, object> _clients;
        private readonly List<Dictionary<string, object>> _accounts;
        private readonly Dictionary<string, Dictionary<string, object>> _refreshTokens = new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// The sync server registered for each cabinet (guid_cab), as the admin API keeps it.
        /// </summary>
        public Dictionary<string, string> SyncServers { get; } = new Dictionary<string, string>();

        public string BaseUrl { get; }

        public TokenServer(string baseUrl, string accountsFile)
        {
            BaseUrl = baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
            var settings = (Dictionary<string, object>)Json.DeserializeObject(File.ReadAllText(accountsFile));
            _lifetime = Convert.ToInt32(settings["lifetime"]);
            _clients = (Dictionary<string, object>)settings["clients"];
            _accounts = ((object[])settings["accounts"]).Cast<Dictionary<string, object>>().ToList();
            _listener.Prefixes.Add(BaseUrl);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true, Name = "TokenServer" }.Start();
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string form;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                form = reader.ReadToEnd();
            var fields = new Dictionary<string, string>();
            foreach (string[] pair in form.Split('&').Select(p => p.Split(new[] { '=' }, 2)).Where(p => p.Length == 2))
                fields[Decode(pair[0])] = Decode(pair[1]);
            string path = request.Url.AbsolutePath.TrimEnd('/');
            int status;
            object body;
            lock (this)
            {
                if (request.HttpMethod == "POST" && path.Equals("/core/connect/token", StringComparison.OrdinalIgnoreCase))
                    status = Token(request.Headers["Authorization"], fields, out body);
                else if (request.HttpMethod == "GET" && path.Equals("/Admin/Api/Synchro", StringComparison.OrdinalIgnoreCase))
                {
                    string id;
                    SyncServers.TryGetValue(request.QueryString["guidCab"] ?? "", out id);
                    status = 200;
                    body = id;
                }
                else if (request.HttpMethod == "POST" && path.Equals("/Admin/Api/Synchro", StringComparison.OrdinalIgnoreCase))
                    status = Register(request.Headers["Authorization"], fields, out body);
                else
                {
                    status = 404;
                    body = new Dictionary<string, object> { { "error", "not_found" } };
                }
            }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(Json.Serialize(body));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        private int Token(string authorization, Dictionary<string, string> fields, out object body)
        {
            string[] client = Credentials(authorization, "Basic ");
            object secret;
            if (client == null || !_clients.TryGetValue(client[0], out secret) || (string)secret != client[1])
                return Error("invalid_client", 401, out body);

            Dictionary<string, object> account = null;
            string grant, username, password, refresh;
            fields.TryGetValue("grant_type", out grant);
            fields.TryGetValue("username", out username);
            fields.TryGetValue("password", out password);
            fields.TryGetValue("refresh_token", out refresh);
            switch (grant)
            {
                case "password":
                    account = _accounts.FirstOrDefault(a => (string)a["username"] == username && (string)a["password"] == password);
                    break;
                case "refresh_token":
                    if (refresh != null && _refreshTokens.TryGetValue(refresh, out account))
                        _refreshTokens.Remove(refresh);
                    break;
                default:
                    return Error("unsupported_grant_type", 400, out body);
            }
            if (account == null)
                return Error("invalid_grant", 400, out body);

            var claims = new Dictionary<string, object>((Dictionary<string, object>)account["claims"]);
            claims["exp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + _lifetime;
            string newRefresh = Guid.NewGuid().ToString("N");
            _refreshTokens[newRefresh] = account;
            body = new Dictionary<string, object>
            {
                { "access_token", Jwt(claims) },
                { "expires_in", _lifetime },
                { "token_type", "Bearer" },
                { "refresh_token", newRefresh }
            };
            return 200;
        }

        private int Register(string authorization, Dictionary<string, string> fields, out object body)
        {
            Dictionary<string, object> claims = Validate(authorization);
            string guidCab, data;
            fields.TryGetValue("guidCab", out guidCab);
            fields.TryGetValue("data", out data);
            if (claims == null || !claims.ContainsKey("guid_cab") || (string)claims["guid_cab"] != guidCab)
                return Error("invalid_token", 401, out body);
            SyncServers[guidCab] = data;
            body = "Success";
            return 200;
        }

        /// <summary>
        /// The claims of a bearer token that this server signed and that hasn't expired, else null.
        /// </summary>
        public Dictionary<string, object> Validate(string authorization)
        {
            string token = authorization != null && authorization.StartsWith("Bearer ") ? authorization.Substring(7) : "";
            string[] parts = token.Split('.');
            if (parts.Length != 3 || !_key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), "SHA256", FromBase64Url(parts[2])))
                return null;
            var claims = (Dictionary<string, object>)Json.DeserializeObject(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
            return Convert.ToInt64(claims["exp"]) > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? claims : null;
        }

        private string Jwt(Dictionary<string, object> claims)
        {
            string signed = Base64Url(Json.Serialize(new Dictionary<string, object> { { "alg", "RS256" }, { "typ", "JWT" } })) + "." + Base64Url(Json.Serialize(claims));
            return signed + "." + Base64Url(_key.SignData(Encoding.ASCII.GetBytes(signed), "SHA256"));
        }

        private static string[] Credentials(string authorization, string scheme)
        {
            if (authorization == null || !authorization.StartsWith(scheme))
                return null;
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(scheme.Length)));
            int colon = pair.IndexOf(':');
            // RFC 6749 2.3.1: the id and the secret are form-encoded before they are joined.
            return colon < 0 ? null : new[] { Decode(pair.Substring(0, colon)), Decode(pair.Substring(colon + 1)) };
        }

        /// <summary>
        /// A form-encoded value (application/x-www-form-urlencoded).
        /// </summary>
        private static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        private static int Error(string error, int status, out object body)
        {
            body = new Dictionary<string, object> { { "error", error } };
            return status;
        }

        private static string Base64Url(string text)
        {
            return Base64Url(Encoding.UTF8.GetBytes(text));
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] FromBase64Url(string text)
        {
            text = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (Exception) { }
        }
    }
}
