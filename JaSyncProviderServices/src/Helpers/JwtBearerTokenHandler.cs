/*
 * Receives a JWT carried in a WS-Security BinarySecurityToken element and turns it into a
 * ClaimsIdentity. The host first calls LoadCustomConfiguration, which stores the signing
 * certificate. CanReadToken and ReadToken then pick the element out of the message and wrap the
 * decoded text in a JwtBearerToken. ValidateToken checks the header, then the RS256 signature,
 * then exp, and only after all three pass does it copy every payload entry into claims.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml;

namespace JaSyncProviderServices.Helpers
{
    /// <summary>
    /// Token handler of the host's identity configuration (Web.config): reads the access token that
    /// the clients send as a WS-Security BinarySecurityToken holding the JWT, checks its RS256
    /// signature against the token server's certificate and its expiry, and gives its claims
    /// (guid_cab, guid_user, role...) as the caller's identity, which CabinetBase reads through
    /// ClaimsPrincipal.Current.
    /// </summary>
    public class JwtBearerTokenHandler : SecurityTokenHandler
    {
        /// <summary>
        /// Must equal the ValueType attribute of the incoming element for CanReadToken to accept
        /// it. It is also the only type identifier the handler advertises.
        /// </summary>
        public const string JwtValueType = "urn:ietf:params:oauth:token-type:jwt";
        private const string WsseNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

        /// <summary>
        /// Set only by LoadCustomConfiguration, so configuration must load before any token is
        /// validated.
        /// </summary>
        private X509Certificate2 _signingCertificate;

        public override Type TokenType => typeof(JwtBearerToken);

        public override bool CanValidateToken => true;

        public override string[] GetTokenTypeIdentifiers() => new[] { JwtValueType };

        /// <summary>
        /// Web.config: &lt;signingCertificate&gt;the certificate in base64 (DER)&lt;/signingCertificate&gt;
        /// inside the handler's &lt;add&gt; element.
        /// </summary>
        public override void LoadCustomConfiguration(XmlNodeList nodelist)
        {
            // First throws if no signingCertificate element exists. Trim allows whitespace and
            // line breaks around the base64 text.
            var node = nodelist.OfType<XmlElement>().First(e => e.LocalName == "signingCertificate");
            _signingCertificate = new X509Certificate2(Convert.FromBase64String(node.InnerText.Trim()));
        }

        public override bool CanReadToken(XmlReader reader)
        {
            return reader.IsStartElement("BinarySecurityToken", WsseNamespace) && reader.GetAttribute("ValueType") == JwtValueType;
        }

        public override SecurityToken ReadToken(XmlReader reader)
        {
            // The element content is standard base64 of the UTF-8 compact JWT, in the form
            // header.payload.signature. Nothing is checked at this stage.
            return new JwtBearerToken(Encoding.UTF8.GetString(Convert.FromBase64String(reader.ReadElementContentAsString())));
        }

        public override ReadOnlyCollection<ClaimsIdentity> ValidateToken(SecurityToken token)
        {
            // Checks run in order: shape and alg, signature, then expiry. A token that fails any
            // of them throws before a claim is built.
            var parts = ((JwtBearerToken)token).RawData.Split('.');
            if (parts.Length != 3 || (string)Decode(parts[0])["alg"] != "RS256")
                throw new SecurityTokenValidationException("The token is not an RS256 JWT.");

            using (var rsa = _signingCertificate.GetRSAPublicKey())
            {
                // The signed input is the ASCII text of the first two segments exactly as
                // received, joined by a dot. It is not re-encoded from the decoded JSON.
                if (!rsa.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), Base64UrlDecode(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    throw new SecurityTokenValidationException("The token's signature is not the token server's.");
            }

            var payload = Decode(parts[1]);
            object exp;
            // A missing exp is treated as expired. exp is read as Unix seconds, and it is compared
            // to the current UTC time with no tolerance.
            if (!payload.TryGetValue("exp", out exp) || DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(exp)) < DateTimeOffset.UtcNow)
                throw new SecurityTokenExpiredException("The token has expired.");

            var identity = new ClaimsIdentity("JWT");
            // Array values are split into one claim each, so "role": ["a","b"] becomes two role
            // claims. Scalar values become a single claim, formatted with the invariant culture.
            foreach (var claim in payload)
                foreach (var value in claim.Value as object[] ?? new[] { claim.Value })
                    identity.AddClaim(new Claim(claim.Key, Convert.ToString(value, CultureInfo.InvariantCulture)));
            return new ReadOnlyCollection<ClaimsIdentity>(new[] { identity });
        }

        private static Dictionary<string, object> Decode(string part)
        {
            return (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(Encoding.UTF8.GetString(Base64UrlDecode(part)));
        }

        /// <summary>
        /// Maps the URL-safe alphabet back to standard base64 and restores padding. A 10-character
        /// segment gets (4 - 10 % 4) % 4 = 2 '=' signs, while a 12-character segment gets none.
        /// </summary>
        private static byte[] Base64UrlDecode(string text)
        {
            text = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));
        }
    }

    /// <summary>
    /// A JWT as read from the message; its claims are checked by JwtBearerTokenHandler.
    /// </summary>
    public class JwtBearerToken : SecurityToken
    {
        /// <summary>
        /// "_" followed by 32 hex digits. It is unique per instance because it is set at
        /// construction.
        /// </summary>
        private readonly string _id = "_" + Guid.NewGuid().ToString("N");

        public JwtBearerToken(string rawData)
        {
            RawData = rawData;
        }

        public string RawData { get; }

        public override string Id => _id;

        public override ReadOnlyCollection<SecurityKey> SecurityKeys => new ReadOnlyCollection<SecurityKey>(new List<SecurityKey>());

        /// <summary>
        /// The token itself claims no limits; expiry comes only from the exp check in the handler.
        /// </summary>
        public override DateTime ValidFrom => DateTime.MinValue;

        public override DateTime ValidTo => DateTime.MaxValue;
    }
}
