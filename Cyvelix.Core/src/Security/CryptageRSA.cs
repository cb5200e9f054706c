/*
 * Encrypts and decrypts strings with one RSA key pair held in a static provider. Code and ByteCode
 * turn a string into UTF-16 bytes in Encrypte, then RSAEncrypt encrypts them with the public part
 * of that pair. Code returns the result as Base64, and ByteCode returns the raw bytes. Décode
 * hands the bytes to RSADecrypt with the private part of the pair. Every failure writes to the
 * shared sMsgErreur and returns null or empty.
 */
using System.Security.Cryptography;
using System.Text;

namespace Cyvelix.Core.Security
{
    /// <summary>
    /// Crypto service using RSA Asymetric algorithm
    /// </summary>
    public static class CryptageRSA
    {
        /// <summary>
        /// Current error message
        /// </summary>
        public static string MsgErreur { get { return sMsgErreur; } }
        /// <summary>
        /// Encrypte exports only this key pair's public part and Décode only its private part, so
        /// bytes decode only with this same instance's key.
        /// </summary>
        static RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();    // utilisé pour la génération de clé RSA
        /// <summary>
        /// Encoding characters
        /// </summary>
        static UnicodeEncoding uniEncodeur = new UnicodeEncoding();
        /// <summary>
        /// Each failure overwrites this text and a success leaves it unchanged, so read MsgErreur
        /// right after a call returns empty or null.
        /// </summary>
        static string sMsgErreur = string.Empty;

        /// <summary>
        /// Encrypte une chaine de caractère et retourne le resultat sous forme de chaine.
        /// </summary>
        /// <param name="s">chaine de caratère à encoder</param>
        /// <returns>La chaine encrpytée ou une chaine vide</returns>
        public static string Code(string s)
        {
            // Only the empty string is rejected here. A null string reaches GetBytes in Encrypte,
            // which throws ArgumentNullException and returns null, so Code still returns empty but
            // with the "résultat vide" message.
            if (s == string.Empty)
            {
                sMsgErreur = "[Code] - Paramètre vide";
                return string.Empty;
            }

            byte[] byEncodé = Encrypte(s);

            if (byEncodé != null)
            {
                // An RSA block is as long as the key modulus, so a 128-byte block always becomes
                // 172 Base64 characters.
                return System.Convert.ToBase64String(byEncodé);
            }

            sMsgErreur = "[Code] - erreur d'encodage: résultat vide";
            return string.Empty;
        }

        /// <summary>
        /// Encode une chaine de caractères et retourne le résultat sous forme de tableau d'octet
        /// </summary>
        /// <param name="s">chaine de caractère à encoder</param>
        /// <returns>tableau d'octets contenant le résultat ou null si erreur</returns>
        public static byte[] ByteCode(string s)
        {
            if (s == string.Empty)
            {
                sMsgErreur = "[Code] - Paramètre vide";
                return null;
            }

            byte[] byEncodé = Encrypte(s);

            if (byEncodé == null)
            {
                sMsgErreur = "[Code] - erreur d'encodage: résultat vide";
                return null;
            }

            return byEncodé;
        }


        /// <summary>
        /// Takes raw bytes, so Base64 text from Code must go through Convert.FromBase64String
        /// first. Null or empty input returns null, while a failed decryption returns an empty
        /// string.
        /// </summary>
        public static string Décode(byte[] byCodé)
        {
            byte[] byDécodé;

            if (byCodé == null || byCodé.Length == 0)
            {
                sMsgErreur = "[Décode] - Paramètres nulls ou invalides";
                return null;
            }

            try
            {

                // Passing true exports the private exponent as well, which decryption needs.
                byDécodé = RSADecrypt(byCodé, rsa.ExportParameters(true));

                if (byDécodé != null)
                {
                    return uniEncodeur.GetString(byDécodé);
                }
            }
            catch (System.ArgumentNullException ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("[Décode] : " + ex.Message);
                sMsgErreur = "[Décode] - Exception: " + ex.Message;
            }

            return string.Empty;

        }

        private static byte[] Encrypte(string s)
        {
            byte[] byAChiffrer;

            if (uniEncodeur == null || rsa == null)
            {
                sMsgErreur = "[Encrypte] - Paramètre(s) null(s)";
                return null;
            }

            try
            {
                // UTF-16 uses two bytes per character. With PKCS#1 v1.5 padding a 1024-bit key
                // holds at most 117 bytes, which is 58 characters. Longer text makes Encrypt throw
                // a CryptographicException, and RSAEncrypt catches it and returns null.
                byAChiffrer = uniEncodeur.GetBytes(s);
                return RSAEncrypt(byAChiffrer, rsa.ExportParameters(false));
            }
            catch (System.ArgumentNullException ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("[Encrypte] : " + ex.Message);
                sMsgErreur = "[EncryptePsw] - Exception: " + ex.Message;
                return null;
            }
        }

        private static byte[] RSAEncrypt(byte[] byAChiffrer, RSAParameters InfoClé)
        {
            if (byAChiffrer == null || byAChiffrer.Length == 0)
            {
                sMsgErreur = "[RSAEncrypt] - Paramètres nulls ou invalides";
                return null;
            }

            try
            {
                // This local provider hides the static field and holds only the imported
                // parameters.
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.ImportParameters(InfoClé);
                // false selects PKCS#1 v1.5 padding instead of OAEP, and RSADecrypt must use the
                // same padding.
                return rsa.Encrypt(byAChiffrer, false);
            }
            catch (CryptographicException ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("[RSAEncrypt] : " + ex.Message);
                sMsgErreur = "[RSAEncrypt] - Exception: " + ex.Message;
                return null;
            }
        }

        private static byte[] RSADecrypt(byte[] byCodé, RSAParameters InfoClé)
        {
            if (byCodé == null || byCodé.Length == 0)
            {
                sMsgErreur = "[RSADecrypt] - Paramètres nulls ou invalides";
                return null;
            }

            try
            {
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.ImportParameters(InfoClé);
                return rsa.Decrypt(byCodé, false);
            }
            catch (CryptographicException ex)
            {
                Cyvelix.Core.Diagnostic.CyvelixLog.Error("[RSADecrypt] : " + ex.Message);
                sMsgErreur = "[RSADecrypt] - Exception: " + ex.Message;
                return null;
            }
        }
    }
}
