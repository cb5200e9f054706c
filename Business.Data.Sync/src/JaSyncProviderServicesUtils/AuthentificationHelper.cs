using System;
using System.IdentityModel.Tokens;
using System.Text;
using System.Xml;
using Business.Data.Sync.Helpers;

namespace JaSyncProviderServicesUtils.Helpers
{
    public static class AuthentificationHelper
    {
        private const string WsseNamespace = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

        /// <summary>
        /// Wraps the token server's access token (JWT) as the issued token of the channels: a
        /// WS-Security BinarySecurityToken of value type "urn:ietf:params:oauth:token-type:jwt", which
        /// the platform's services read with their JwtBearerTokenHandler. It is a bearer token: no
        /// proof key, valid until the JWT expires.
        /// </summary>
        public static GenericXmlSecurityToken WrapJwt(string jwt)
        {
            var doc = new XmlDocument();
            var element = doc.CreateElement("wsse", "BinarySecurityToken", WsseNamespace);
            element.SetAttribute("ValueType", "urn:ietf:params:oauth:token-type:jwt");
            element.SetAttribute("EncodingType", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary");
            element.InnerText = Convert.ToBase64String(Encoding.UTF8.GetBytes(jwt));
            return new GenericXmlSecurityToken(element, null, DateTime.UtcNow, AuthentificatioHelper.ExpireDateFromAccessToken(jwt), null, null, null);
        }
    }
}
